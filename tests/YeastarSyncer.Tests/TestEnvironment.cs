using System;
using System.Collections.Concurrent;
using System.Data.Odbc;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using YeastarApi;

// All tests share config.ini in the common application data folder and one database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace YeastarSyncer.Tests
{
    /// <summary>
    /// A phone-system stand-in on a free port, config.ini pointing at it and at MariaDB
    /// (database, user and password as the README sets them up), and a fresh NfonKontakte table.
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Yeastar Syncer");
        public static readonly string ConfigPath = Path.Combine(Folder, "config.ini");
        public static readonly string ResultPath = Path.Combine(Folder, "result.csv");
        public static readonly string LogPath = Path.Combine(Folder, "service.log");
        public const string Database = "Driver={MySQL ODBC 8.0 UNICODE Driver};Server=localhost;Database=yeastar_syncer;User=syncer;Password=syncer;";

        public readonly string BaseUrl;
        private readonly YeastarApiStub api;

        public TestEnvironment(string clientSecret = "apipass")
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            api = new YeastarApiStub(BaseUrl + "/", "apiuser", "apipass");
            api.Start();

            WriteConfig($@"[API]
BaseUrl = {BaseUrl}
ClientId = apiuser
ClientSecret = {clientSecret}
TokenError = 0

[Database]
Server = localhost
Username = syncer
Password = syncer
DatabaseName = yeastar_syncer
Port = 3306
Tabelle = NfonKontakte
Typ = 8.0 32Bit Unicode

[Settings]
Verzögerung = 0

[Mapping]
Firstname = Vorname
Lastname = Nachname
Company = Firma
Email = Email
Strasse = Strasse
PLZ = PLZ
Ort = Ort
Telefon_Privat = TelPrivat
Telefon_Geschaeft = TelGeschaeft
Mobiltelefon1 = Mobil
Mobiltelefon2 =
Fax_Privat =
Fax_Geschaeft = FaxGeschaeft
SyncField = YeastarID
IDField = id
");
            File.Delete(ResultPath);
            Sql("DROP TABLE IF EXISTS NfonKontakte");
            Sql(@"CREATE TABLE NfonKontakte (id INT PRIMARY KEY, Vorname VARCHAR(50), Nachname VARCHAR(50),
                  Firma VARCHAR(100), Email VARCHAR(100), Strasse VARCHAR(100), PLZ VARCHAR(10), Ort VARCHAR(50),
                  TelPrivat VARCHAR(30), TelGeschaeft VARCHAR(30), Mobil VARCHAR(30), FaxGeschaeft VARCHAR(30), YeastarID INT NULL)");
        }

        /// <summary>
        /// Writes config.ini as the program does, UTF-8 with a byte order mark.
        /// </summary>
        public static void WriteConfig(string text)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(ConfigPath, text, Encoding.UTF8);
        }

        private static readonly BlockingCollection<System.Threading.Tasks.Task> windowWork = StartWindowThread();

        /// <summary>
        /// Runs a test that makes windows on the one thread that makes them all. Mono's WinForms
        /// hands posted work, such as the rest of a click handler after an await, to the thread
        /// that made the process's first control, so windows on any other thread never get it.
        /// </summary>
        public static void OnWindowThread(Action test)
        {
            var run = new System.Threading.Tasks.Task(test);
            windowWork.Add(run);
            run.GetAwaiter().GetResult();
        }

        private static BlockingCollection<System.Threading.Tasks.Task> StartWindowThread()
        {
            var work = new BlockingCollection<System.Threading.Tasks.Task>();
            new Thread(() =>
            {
                foreach (var test in work.GetConsumingEnumerable())
                {
                    test.RunSynchronously();
                }
            }) { IsBackground = true }.Start();
            return work;
        }

        public static object Sql(string statement)
        {
            using (var connection = new OdbcConnection(Database))
            using (var command = new OdbcCommand(statement, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Waits for a call of Service1, failing the test where it would run on without end.
        /// </summary>
        public static void Await(System.Threading.Tasks.Task task)
        {
            Assert.True(task.Wait(TimeSpan.FromSeconds(60)), "Service1 did not finish within a minute");
        }

        public void Dispose()
        {
            api.Stop();
        }
    }
}
