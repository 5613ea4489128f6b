/*
 * Runs as a Windows service that copies rows of one configured database table, read over ODBC as
 * SQL Server or MySQL, into the company contacts of a remote HTTP API under /openapi/v1.0. OnStart
 * starts a loop that rereads config.ini each cycle, checks the database, the API settings and the
 * base URL, and then calls SynchronizeContacts. SynchronizeContacts hands each selected row to
 * ProcessContact, which updates the remote contact named by the row's sync column or creates one
 * and stores its new id. Contact calls put accessToken into the URL, and GetToken keeps tokens
 * current in config.ini. Counts go to result.csv, messages to service.log and error.log.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.ServiceProcess;
using Newtonsoft.Json.Linq;
using IniParser;
using IniParser.Model;
using Newtonsoft.Json;
using System.IO;
using System.Data.Common;
using System.Threading;
using System.Text.RegularExpressions;


namespace Yeastar_Syncer
{
    /// <summary>
    /// One instance keeps the settings loaded by LoadConfiguration, the current token state and one
    /// HttpClient for contact requests. SynchronizeContacts and ResetContacts accept a null
    /// shutdown event and a null progress reporter, in which case they neither stop early nor
    /// report progress.
    /// </summary>
    public class Service1 : ServiceBase
    {
        /// <summary>
        /// Upper length of the company name that ProcessContact passes to
        /// LimitStringWithoutCuttingWords; it is public and static, so a change affects every
        /// instance.
        /// </summary>
        public static int CompanyMaxLength = 60;
        /// <summary>
        /// Numbers with fewer digits than this after ValidateTelephoneNumber has cleaned them are
        /// dropped; with 6, "12-345" becomes "12345" and is dropped.
        /// </summary>
        public static int TelephoneMinLength = 6;

        /// <summary>
        /// Counts how many times in a row GetToken reused the stored access token; FetchNewToken
        /// and RefreshToken reset it to 0, and once it is above 2 a token that fails the check
        /// leads to a full login instead of a refresh.
        /// </summary>
        public int TokenCount = 0;
        /// <summary>
        /// Token placed into the URL of every contact request; GetToken, FetchNewToken and
        /// RefreshToken set it, and it starts empty.
        /// </summary>
        public string accessToken = "";

        /// <summary>
        /// Full path of config.ini, which holds both the settings and the token state that the
        /// token methods write back.
        /// </summary>
        private readonly string configFilePath;

        /// <summary>
        /// The service and error logs are deleted and restarted when nothing was written to them
        /// for seven days; the result file has no such rotation.
        /// </summary>
        private readonly string LogFilePath;
        private readonly string ErrorFilePath;
        private readonly string ResultFilePath;
        /// <summary>
        /// Set by OnStop; the service loop, the row loop of SynchronizeContacts and the delete loop
        /// of ResetContacts poll it with WaitOne(0), which returns at once.
        /// </summary>
        private readonly ManualResetEvent shutdownEvent = new ManualResetEvent(false);

        /// <summary>
        /// Copies of the token values in config.ini; GetToken reloads them from the file on every
        /// call, so the file is the lasting store.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Written by the token methods as local time and read back by GetToken converted to UTC.
        /// </summary>
        private DateTime _accessTokenExpiry;

        private string _refresh_token;
        private DateTime _refreshTokenExpiry;
        /// <summary>
        /// Shared by the contact calls; the token requests, TestAPI and the reachability check
        /// create their own short-lived clients.
        /// </summary>
        private readonly HttpClient _client;
        private string apiBaseUrl = "";
        private string clientId = "";
        private string clientSecret = "";
        private string databaseName = "";
        private string databasePort = "";
        private string dbPassword = "";
        private string dbServer = "";
        private string dbUsername = "";
        private string dbTabelle = "";
        /// <summary>
        /// Exactly "MSSQL" keeps bracket quoting and ISNULL in the SQL; any other value switches
        /// the queries to backticks and IFNULL, and GetConnectionString picks the driver from the
        /// same value.
        /// </summary>
        private string dbtype = "MSSQL";
        /// <summary>
        /// Column names of the configured table for each contact value; they are placed into the
        /// SQL text as they stand, and the SELECT renames them to the fixed aliases that
        /// ProcessContact reads.
        /// </summary>
        private string mp_Firstname = "";
        private string mp_Lastname = "";
        private string mp_Company = "";
        private string mp_Email = "";
        private string mp_Strasse = "";
        private string mp_PLZ = "";
        private string mp_Ort = "";
        private string mp_Telefon_Privat = "";
        private string mp_Telefon_Geschaeft = "";
        private string mp_Mobiltelefon1 = "";
        private string mp_Mobiltelefon2 = "";
        private string mp_Fax_Privat = "";
        private string mp_Fax_Geschaeft = "";
        /// <summary>
        /// SyncField holds the remote contact id of a row, with NULL read as 0 meaning not yet
        /// created; IDField is the row key used to write that id back.
        /// </summary>
        private string mp_SyncField = "";
        private string mp_IDField = "";

        /// <summary>
        /// Minutes to wait before the first cycle and between cycles; LoadConfiguration resets it
        /// to 5 unless Settings/Verzögerung parses as an integer.
        /// </summary>
        private int Verzögerung = 5;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Makes sure the data folder and config.ini exist before LoadConfiguration reads the file,
        /// so even the first start has settings and a value for the first wait.
        /// </summary>
        public Service1()
        {
            InitializeComponent();
            _client = new HttpClient();


            // Alle Benutzer
            string commonAppDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Yeastar Syncer"
            );
            // The folder sits under the machine-wide application data path, so every account that
            // runs the service shares one config file and one set of logs.
            if (!Directory.Exists(commonAppDataPath))
            {
                Directory.CreateDirectory(commonAppDataPath);
            }

            configFilePath = Path.Combine(commonAppDataPath, "config.ini");
            LogFilePath = Path.Combine(commonAppDataPath, "service.log");
            ErrorFilePath = Path.Combine(commonAppDataPath, "error.log");
            ResultFilePath = Path.Combine(commonAppDataPath, "result.csv");

            // A first start writes a template with empty values; until it is filled in, each cycle
            // only logs that the configuration is missing.
            if (!File.Exists(configFilePath))
            {
                CreateDefaultConfigFile(configFilePath);
            }

            LoadConfiguration();
        }

        /// <summary>
        /// True when every required mapping is set; Mobiltelefon2, Fax_Privat and Fax_Geschaeft are
        /// optional, and the SQL in SynchronizeContacts leaves their columns out when they are
        /// empty. The list matches the "# Erforderlich" entry in the default config.
        /// </summary>
        public bool AreAllFieldsFilled()
        {
            return !string.IsNullOrEmpty(mp_Firstname)
                && !string.IsNullOrEmpty(mp_Lastname)
                && !string.IsNullOrEmpty(mp_Company)
                && !string.IsNullOrEmpty(mp_Email)
                && !string.IsNullOrEmpty(mp_Strasse)
                && !string.IsNullOrEmpty(mp_PLZ)
                && !string.IsNullOrEmpty(mp_Ort)
                && !string.IsNullOrEmpty(mp_Telefon_Privat)
                && !string.IsNullOrEmpty(mp_Telefon_Geschaeft)
                && !string.IsNullOrEmpty(mp_Mobiltelefon1)
                && !string.IsNullOrEmpty(mp_SyncField)
                && !string.IsNullOrEmpty(mp_IDField);
        }
        /// <summary>
        /// Posts one new contact and returns its remote id, -1 when the API answers with another
        /// error code, -2 on an exception or HTTP error status, and -3 when no token could be got
        /// after errcode 10004. CreateAndSaveNewContact counts only values above 0 as success.
        /// </summary>
        public async Task<int> AddCompanyContact(CreateContact contact)
        {
            try
            {
                // accessToken is read when the URL is built, so the retry below picks up the token
                // that GetToken has just stored in that field.
                var url = $"{apiBaseUrl}/openapi/v1.0/company_contact/create?access_token={this.accessToken}";
                // The anonymous type's property names become the JSON keys, so the CreateContact
                // member names are the keys the API receives.
                var requestBody = new
                {
                    contact.first_name,
                    contact.last_name,
                    contact.company,
                    contact.email,
                    contact.phonebook_id_list,
                    contact.remark,
                    contact.zip_code,
                    contact.street,
                    contact.city,
                    contact.state,
                    contact.country,
                    contact.number_list
                };

                var content = new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8, "application/json");

                // EnsureSuccessStatusCode throws for a non-success status, which ends in -2 rather
                // than in a token retry.
                var response = await _client.PostAsync(url, content);
                response.EnsureSuccessStatusCode();

                var responseBody = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(responseBody);

                if (json.ContainsKey("errcode"))
                {
                    // int.Parse throws on a non-numeric errcode; the catch turns that into -2.
                    int errorCode = int.Parse(json["errcode"].ToString());
                    // errcode 10004 is handled as an expired token: GetToken(false) checks or
                    // renews it and, when a token comes back, the whole call runs again; each
                    // further 10004 answer repeats this.
                    if (errorCode == 10004)
                    {
                        Console.WriteLine("Token abgelaufen. Neuen Token anfordern.");
                        // The local variable only tells whether renewal worked; the repeated call
                        // uses the field accessToken, which every non-null return path of GetToken
                        // sets.
                        string accessToken = await GetToken(false);
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            // Erneut versuchen, den Kontakt hinzuzufügen
                            return await AddCompanyContact(contact);
                        }
                        else
                        {
                            Console.WriteLine("Fehler beim Abrufen des neuen Tokens.");
                            return -3;
                        }

                    }
                }
                // All other codes land here; an answer without errcode makes json["errcode"] null
                // and this line throw, which also ends in -2.
                if (json["errcode"].ToString() == "0")
                {
                    // The id of the answer becomes the return value, which CreateAndSaveNewContact
                    // writes into the sync column.
                    var contactId = Convert.ToInt32(json["id"]);
                    return contactId;
                }
                else
                {
                    Console.WriteLine($"Fehler beim Hinzufügen des Firmenkontakts: {json["errmsg"]}");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Hinzufügen des Firmenkontakts: " + ex.Message);
                return -2;
            }
        }

        /// <summary>
        /// Adds a typed entry only for a non-empty number, so number_list holds just the numbers
        /// ValidateTelephoneNumber kept; a row with only a mobile number yields one mobile_number
        /// entry.
        /// </summary>
        private void AddNumberIfNotEmpty(List<NumberList> numberList, string numType, string number)
        {
            if (!string.IsNullOrEmpty(number))
            {
                numberList.Add(new NumberList { num_type = numType, number = number });
            }
        }

        /// <summary>
        /// Creates the contact remotely, then writes the returned ID into the sync column of the
        /// row whose ID field equals Counter. Returns true once the remote create succeeds, and false
        /// again if the database write-back fails. The error log records a failed write-back, and
        /// the next run will create the same contact again.
        /// </summary>
        public async Task<Boolean> CreateAndSaveNewContact(string firstName, string lastName, string company, string email, string zipCode, string street, string city,
                                            string privatePhone, string mobile1, string mobile2, string businessPhone, string privateFax, string businessFax, string Counter)
        {
            bool Respone = false;

            var newContact = new CreateContact
            {
                first_name = firstName,
                last_name = lastName,
                company = company,
                email = email,
                phonebook_id_list = new List<int>(),
                remark = "",
                zip_code = zipCode,
                street = street,
                city = city,
                state = "",
                country = "",
                number_list = new List<NumberList>()
            };

            // These slot names and their order match the update list built in ProcessContact, so a
            // change must be made in both places.
            AddNumberIfNotEmpty(newContact.number_list, "home_number", privatePhone);
            AddNumberIfNotEmpty(newContact.number_list, "mobile_number", mobile1);
            AddNumberIfNotEmpty(newContact.number_list, "mobile_number2", mobile2);
            AddNumberIfNotEmpty(newContact.number_list, "business_number", businessPhone);
            AddNumberIfNotEmpty(newContact.number_list, "home_fax", privateFax);
            AddNumberIfNotEmpty(newContact.number_list, "business_fax", businessFax);

            int contactId = await AddCompanyContact(newContact);

            // Only a positive id counts; the negative codes of AddCompanyContact all end in the
            // else branch and the error log.
            if (contactId > 0)
            {
                Respone = true;
                // Table and column names come from config.ini inside brackets, e.g. UPDATE
                // [Kunden] SET [YId] = ? WHERE [Nr] = ?.
                string updateSQL = $"UPDATE  [{dbTabelle}] SET [{mp_SyncField}] = ? WHERE [{mp_IDField}] = ?";
                // Any type other than MSSQL gets MySQL quoting, so [Kunden] becomes `Kunden`.
                if (dbtype != "MSSQL")
                {
                    updateSQL = updateSQL.Replace("[", "`").Replace("]", "`").Replace("ISNULL", "IFNULL");
                }

                try
                {
                    using (var updateConnection = new OdbcConnection(GetConnectionString()))
                    {
                        await updateConnection.OpenAsync();
                        using (var cmdUpdate = new OdbcCommand(updateSQL, updateConnection))
                        {
                            // ODBC binds ? placeholders by position, not by name, so the first
                            // value added fills SET and the second WHERE; the names passed to
                            // AddWithValue do not matter.
                            cmdUpdate.Parameters.AddWithValue($"{mp_SyncField}", contactId);
                            // Counter arrives as the text of the IDField value; a non-numeric key
                            // throws here, and the catch returns false after the contact was
                            // already created remotely.
                            cmdUpdate.Parameters.AddWithValue($"{mp_IDField}", Convert.ToInt32(Counter));

                            // Ausführung des Update-Befehls
                            int rowsAffected = await cmdUpdate.ExecuteNonQueryAsync();
                            // Zero affected rows, for example when the key no longer exists, is
                            // only written to the console and still returns true.
                            if (rowsAffected > 0)
                            {
                                Console.WriteLine($"Kontakt wurde erfolgreich erstellt und ID: {contactId} in der Datenbank aktualisiert.");
                            }
                            else
                            {
                                Console.WriteLine("Kein Datensatz wurde aktualisiert.");
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Respone = false;
                    Console.WriteLine("Fehler bei der Aktualisierung des Kontakts: " + ex.Message);
                    Write_ErrorLogFile("Fehler bei der Aktualisierung des Kontakts: " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("Fehler beim Erstellen des Kontakts.");
                Write_ErrorLogFile("Fehler beim Erstellen des Kontakts.");
            }
            return Respone;
        }

        /// <summary>
        /// Writes a template with empty connection and mapping values and the defaults TokenError
        /// 0, Typ MSSQL and Verzögerung 5; keys that start with # hold help text, while
        /// LoadConfiguration and the token methods read the named keys. Calling it with an existing
        /// file replaces that file's contents.
        /// </summary>
        public void CreateDefaultConfigFile(string configFilePath)
        {
            // Create a new INI file parser
            var parser = new FileIniDataParser();

            // Create a new INI data object
            var data = new IniData();

            // Add sections and key-value pairs to the INI data object
            data.Sections.AddSection("# API-Einstellungen");
            data["API"]["BaseUrl"] = "";
            data["API"]["ClientId"] = "";
            data["API"]["ClientSecret"] = "";
            data["API"]["TokenError"] = "0";


            data.Sections.AddSection("# Datenbank-Einstellungen");
            data["Database"]["Server"] = "";
            data["Database"]["Username"] = "";
            data["Database"]["Password"] = "";
            data["Database"]["DatabaseName"] = "";
            data["Database"]["Port"] = "";
            data["Database"]["Tabelle"] = "";
            // The hint lists exactly the Typ values GetConnectionString has a case for, besides
            // MSSQL.
            data["Database"]["# Typ"] = "MSSQL oder MySQL (z. B. 8.0 32Bit Unicode, 8.0 32Bit Ansi, 8.1 64Bit Unicode, 8.1 64Bit Ansi, 3.51)";
            data["Database"]["Typ"] = "MSSQL";

            data.Sections.AddSection("# Einstellungen");
            data["Settings"]["Verzögerung"] = "5";

            data.Sections.AddSection("# Zuordnungen");
            // Lists the mappings that AreAllFieldsFilled requires, though it is written into the
            // Database section rather than Mapping.
            data["Database"]["# Erforderlich"] = "Firstname,Lastname,Company,Email,Strasse,PLZ,Ort,Telefon_Privat,Telefon_Geschaeft,Mobiltelefon1,SyncField,IDField";

            data["Mapping"]["Firstname"] = "";
            data["Mapping"]["Lastname"] = "";
            data["Mapping"]["Company"] = "";
            data["Mapping"]["Email"] = "";
            data["Mapping"]["Strasse"] = "";
            data["Mapping"]["PLZ"] = "";
            data["Mapping"]["Ort"] = "";
            data["Mapping"]["Telefon_Privat"] = "";
            data["Mapping"]["Telefon_Geschaeft"] = "";
            data["Mapping"]["Mobiltelefon1"] = "";
            data["Mapping"]["Mobiltelefon2"] = "";
            data["Mapping"]["Fax_Privat"] = "";
            data["Mapping"]["Fax_Geschaeft"] = "";
            data["Mapping"]["SyncField"] = "";
            data["Mapping"]["IDField"] = "";


            // Write the INI data object to the file
            parser.WriteFile(configFilePath, data);
        }

        /// <summary>
        /// Deletes one remote contact by id through a GET request and returns true only for errcode
        /// 0; API errors, HTTP errors and exceptions return false, and exceptions also go to the
        /// error log.
        /// </summary>
        public async Task<bool> Delete_CompanyContact(int contactId)
        {
            try
            {
                var url = $"{apiBaseUrl}/openapi/v1.0/company_contact/delete?id={contactId}&access_token={this.accessToken}";

                var response = await _client.GetAsync(url);
                response.EnsureSuccessStatusCode();

                var responseBody = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(responseBody);

                if (json.ContainsKey("errcode"))
                {
                    int errorCode = int.Parse(json["errcode"].ToString());
                    if (errorCode == 10004)
                    {
                        Console.WriteLine("Token abgelaufen. Versuche, einen neuen Token anzufordern.");
                        string accessToken = await GetToken(false);
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            return await Delete_CompanyContact(contactId); // Erneut versuchen, den Kontakt zu löschen
                        }
                        else
                        {
                            Console.WriteLine("Fehler beim Abrufen des neuen Tokens.");
                            return false;
                        }
                    }
                }

                if (json["errcode"].ToString() == "0")
                {
                    Console.WriteLine($"Kontakt mit ID {contactId} erfolgreich gelöscht.");
                    return true;
                }
                else
                {
                    Console.WriteLine($"Fehler beim Löschen des Kontakts: {json["errmsg"]}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Löschen des Kontakts: " + ex.Message);
                Write_ErrorLogFile("Fehler beim Löschen des Kontakts: " + ex.Message);
                return false;
            }
        }

        // Überprüft API und Benutzerdaten
        public async Task<string> TestAPI(string url, string username, string password)
        {
            // Logs in with the given URL and credentials instead of the configured ones and stores
            // nothing; it returns "Erfolgreich" when a token comes back, the server's errmsg for a
            // positive errcode, and the generic text for an HTTP error or an answer without token.
            // It has no catch, so exceptions such as an unreachable host reach the caller.
            var tokenRequestBody = new
            {
                username,
                password
            };
            string authUrl = url + "/openapi/v1.0/get_token";
            using (HttpClient httpClient = new HttpClient())
            {
                // The token requests send a User-Agent of OpenAPI; the shared _client used for
                // contact calls gets no such header in this class.
                httpClient.DefaultRequestHeaders.Add("User-Agent", "OpenAPI");
                var content = new StringContent(JsonConvert.SerializeObject(tokenRequestBody), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(authUrl, content);

                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    var json = JObject.Parse(responseBody);
                    int errorCode = int.Parse(json["errcode"].ToString());
                    if (errorCode > 0)
                    {
                        return json["errmsg"].ToString();
                    }
                    else if (json.ContainsKey("access_token"))
                    {
                        return "Erfolgreich";
                    }
                }
                return "Fehler beim Abrufen des Tokens.";
            }
        }

        /// <summary>
        /// Logs in with ClientId and ClientSecret read fresh from config.ini and sent as username
        /// and password. On success it stores both tokens and their expiry times in the file and
        /// the fields, sets accessToken and clears TokenCount and TokenError. A positive errcode
        /// sets TokenError to 1, which makes SynchronizeContacts stop after the current row. Null
        /// means no token.
        /// </summary>
        private async Task<string> FetchNewToken()
        {
            var parser = new FileIniDataParser();
            IniData data = parser.ReadFile(configFilePath);

            var tokenRequestBody = new
            {
                username = data["API"]["ClientId"],
                password = data["API"]["ClientSecret"]
            };
            string authUrl = apiBaseUrl + "/openapi/v1.0/get_token";
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "OpenAPI");

                var content = new StringContent(JsonConvert.SerializeObject(tokenRequestBody), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(authUrl, content);
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    var json = JObject.Parse(responseBody);
                    int errorCode = int.Parse(json["errcode"].ToString());
                    if (errorCode > 0)
                    {
                        Console.WriteLine($"Fehler beim Abrufen des Tokens. {json["errmsg"]}");
                        Write_ErrorLogFile($"Fehler beim Abrufen des Tokens. {json["errmsg"]}");
                        data["API"]["TokenError"] = "1";
                        parser.WriteFile(configFilePath, data);
                        return null;
                    }
                    else if (json.ContainsKey("access_token"))
                    {
                        _accessToken = json["access_token"].ToString();

                        // Expire times are seconds from now; 1800 puts the stored expiry 30
                        // minutes ahead, written as yyyy-MM-ddTHH:mm:ss.
                        int expiresIn = Convert.ToInt32(json["access_token_expire_time"]);
                        // The expiry is stored as local time in the file, and GetToken reads it
                        // back as local time.
                        _accessTokenExpiry = DateTime.UtcNow.AddSeconds(expiresIn).ToLocalTime();
                        data["API"]["accessTokenExpiry"] = _accessTokenExpiry.ToString("yyyy-MM-ddTHH:mm:ss");
                        data["API"]["accessToken"] = _accessToken;

                        _refresh_token = json["refresh_token"].ToString();

                        expiresIn = Convert.ToInt32(json["refresh_token_expire_time"]);
                        _refreshTokenExpiry = DateTime.UtcNow.AddSeconds(expiresIn).ToLocalTime();
                        data["API"]["refreshTokenExpiry"] = _refreshTokenExpiry.ToString("yyyy-MM-ddTHH:mm:ss");
                        data["API"]["refreshToken"] = _refresh_token;
                        data["API"]["TokenError"] = "0";
                        // WriteFile writes back the whole IniData read at the start of this
                        // method, settings included.
                        parser.WriteFile(configFilePath, data);

                        httpClient.DefaultRequestHeaders.Remove("User-Agent");
                        // Update des Feldes accessToken
                        this.accessToken = _accessToken;
                        this.TokenCount = 0;
                        return _accessToken;
                    }
                }
                // Reached for an HTTP error status or an answer with errcode 0 but no
                // access_token; TokenError is left unchanged in these cases.
                Console.WriteLine("Fehler beim Abrufen des Tokens.");
                return null;
            }
        }

        /// <summary>
        /// Builds the ODBC connection string from the Typ setting: each of the five MySQL variants
        /// gets its named driver, with Port only when one is set, and any other value, MSSQL
        /// included, uses the SQL Server driver.
        /// </summary>
        public string GetConnectionString()
        {

            string providerString;
            switch (dbtype)
            {
                case "8.0 32Bit Unicode":
                    // Braces are doubled in the interpolated string, so the output reads
                    // Driver={MySQL ODBC 8.0 UNICODE Driver}.
                    providerString = !string.IsNullOrEmpty(databasePort)
                        ? $"Driver={{MySQL ODBC 8.0 UNICODE Driver}};Server={dbServer};Port={databasePort};Database={databaseName};User={dbUsername};Password={dbPassword};Option=3;"
                        : $"Driver={{MySQL ODBC 8.0 UNICODE Driver}};Server={dbServer};Database={databaseName};User={dbUsername};Password={dbPassword};Option=3;";
                    break;

                case "8.0 32Bit Ansi":
                    providerString = !string.IsNullOrEmpty(databasePort)
                        ? $"Driver={{MySQL ODBC 8.0 ANSI Driver}};Server={dbServer};Port={databasePort};Database={databaseName};User={dbUsername};Password={dbPassword};Option=3;"
                        : $"Driver={{MySQL ODBC 8.0 ANSI Driver}};Server={dbServer};Database={databaseName};User={dbUsername};Password={dbPassword};Option=3;";
                    break;

                case "8.1 64Bit Unicode":
                    providerString = !string.IsNullOrEmpty(databasePort)
                        ? $"Provider=MSDASQL;Driver={{MySQL ODBC 8.1 UNICODE Driver}};Server={dbServer};Port={databasePort};Database={databaseName};User={dbUsername};Password={dbPassword};Option=3;"
                        : $"Provider=MSDASQL;Driver={{MySQL ODBC 8.1 UNICODE Driver}};Server={dbServer};Database={databaseName};User={dbUsername};Password={dbPassword};Option=3;";
                    break;
                case "8.1 64Bit Ansi":
                    providerString = !string.IsNullOrEmpty(databasePort)
                        ? $"Provider=MSDASQL;Driver={{MySQL ODBC 8.1 ANSI Driver}};Server={dbServer};Port={databasePort};Database={databaseName};User={dbUsername};Password={dbPassword};Option=3;"
                        : $"Provider=MSDASQL;Driver={{MySQL ODBC 8.1 ANSI Driver}};Server={dbServer};Database={databaseName};User={dbUsername};Password={dbPassword};Option=3;";
                    break;

                case "3.51":
                    providerString = !string.IsNullOrEmpty(databasePort)
                        ? $"Driver={{MySQL ODBC 3.51 Driver}};Server={dbServer};Database={databaseName};User={dbUsername};Password={dbPassword};Port={databasePort};Option=3;"
                        : $"Driver={{MySQL ODBC 3.51 Driver}};Server={dbServer};Database={databaseName};User={dbUsername};Password={dbPassword};Option=3;";
                    break;

                default:
                    // SQL Server takes the port after a comma in Server, so server db01 with port
                    // 1433 gives Server=db01,1433; without a port only the server name is used.
                    string server = !string.IsNullOrEmpty(databasePort) ? $"{dbServer},{databasePort}" : dbServer;
                    providerString = $"Driver={{SQL Server}};Server={server};Database={databaseName};Uid={dbUsername};Pwd={dbPassword};";
                    break;
            }

            return providerString;
        }

        /// <summary>
        /// Returns a usable access token or null, judged from the token data in config.ini. With
        /// NewToken it refreshes when a refresh token is stored and otherwise logs in. Without it,
        /// in order: an unexpired stored access token that passes IsTokenValid is reused; if that
        /// fails and TokenCount is above 2, it logs in; an unexpired refresh token is used to
        /// refresh; in all other cases it logs in anew.
        /// </summary>
        public async Task<string> GetToken(bool NewToken = false)
        {
            var parser = new FileIniDataParser();
            IniData data = parser.ReadFile(configFilePath);

            // The file is reread on every call, so tokens stored by earlier calls or earlier runs
            // are picked up.
            _accessToken = data["API"]["accessToken"];
            _refresh_token = data["API"]["refreshToken"];

            if (NewToken)
            {
                if (!string.IsNullOrEmpty(_refresh_token))
                {
                    _accessToken = await RefreshToken();
                    if (!string.IsNullOrEmpty(_accessToken))
                    {
                        return _accessToken;
                    }
                }
                return await FetchNewToken();
            }

            string refreshTokenExpiryString = data["API"]["refreshTokenExpiry"];
            string accessTokenExpiryString = data["API"]["accessTokenExpiry"];

            // AssumeLocal with AdjustToUniversal reads the local time written by the token methods
            // and converts it to UTC, matching the DateTime.UtcNow comparisons below; a missing or
            // unparsable value leaves the field as it was.
            if (DateTime.TryParseExact(refreshTokenExpiryString, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeLocal, out var refreshTokenExpiry))
            {
                _refreshTokenExpiry = refreshTokenExpiry;
            }

            if (DateTime.TryParseExact(accessTokenExpiryString, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeLocal, out var accessTokenExpiry))
            {
                _accessTokenExpiry = accessTokenExpiry;
            }

            // Prüfung, ob AccessToken gültig ist
            if (!string.IsNullOrEmpty(_accessToken) && DateTime.UtcNow < _accessTokenExpiry)
            {
                // Führe einen einfachen API-Request durch, um die Gültigkeit des AccessTokens zu überprüfen
                bool isTokenValid = await IsTokenValid(_accessToken);
                if (isTokenValid)
                {
                    // Only successful reuses raise the counter; FetchNewToken and RefreshToken set
                    // it back to 0.
                    this.TokenCount++;
                    this.accessToken = _accessToken;
                    return _accessToken;
                }
            }
            // Example: three reuses leave TokenCount at 3, so when the token next fails the check
            // a full login runs even if a refresh token is still valid.
            if (this.TokenCount > 2)
            {
                return await FetchNewToken();
            }
            // Prüfung, ob Refresh-Token gültig ist
            if (!string.IsNullOrEmpty(_refresh_token) && DateTime.UtcNow < _refreshTokenExpiry)
            {
                return await RefreshToken();
            }

            // Wenn beide Prüfung fehlschlagen wird ein neues Token abgerufen
            return await FetchNewToken();
        }

        /// <summary>
        /// Fetches one contact by id and returns null when it does not exist (errcode 60001), when
        /// the answer has no data, when the token cannot be renewed or on any exception;
        /// ProcessContact treats every null as a reason to create the contact anew.
        /// </summary>
        public async Task<Contact> Get_CompanyContact(int contactId)
        {
            try
            {
                var url = $"{apiBaseUrl}/openapi/v1.0/company_contact/get?access_token={this.accessToken}&id={contactId}";

                var response = await _client.GetAsync(url);
                response.EnsureSuccessStatusCode();

                var responseBody = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(responseBody);

                if (json.ContainsKey("errcode"))
                {
                    int errorCode = int.Parse(json["errcode"].ToString());
                    if (errorCode == 0)
                    {
                        if (json.ContainsKey("data"))
                        {
                            var contactDetail = json["data"].ToObject<Contact>();
                            return contactDetail;
                        }
                        else
                        {
                            Console.WriteLine("Kontakt nicht gefunden oder Fehler beim Abrufen der Kontaktinformationen.");
                            return null;
                        }
                    }
                    if (errorCode == 60001)
                    {
                        Console.WriteLine("Kontakt nicht gefunden (Fehlercode 60001).");
                        return null; // Kontakt nicht gefunden, zurückgeben von null
                    }
                    if (errorCode == 10004)
                    {
                        Console.WriteLine("Token abgelaufen. Versuche, einen neuen Token anzufordern.");
                        string accessToken = await GetToken(false);
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            return await Get_CompanyContact(contactId); // Erneut versuchen, den Kontakt abzurufen
                        }
                        else
                        {
                            Console.WriteLine("Fehler beim Abrufen des neuen Tokens.");
                            return null;
                        }
                    }
                }

                // Other non-zero codes fall through to here and succeed only if the answer still
                // carries data.
                if (json.ContainsKey("data"))
                {
                    var contactDetail = json["data"].ToObject<Contact>();
                    return contactDetail;
                }
                else
                {
                    Console.WriteLine("Kontakt nicht gefunden oder Fehler beim Abrufen der Kontaktinformationen.");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Abrufen des Kontakts: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The server answers one page at a time: while a page holds fewer than total_number
        /// contacts, the next page is requested and added, until one comes back empty.
        /// </summary>
        public async Task<List<Contact>> Get_CompanyContactsList(int page = 1)
        {
            try
            {
                var url = $"{apiBaseUrl}/openapi/v1.0/company_contact/list?access_token={this.accessToken}&page={page}";

                var response = await _client.GetAsync(url);
                response.EnsureSuccessStatusCode();

                var responseBody = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(responseBody);

                if (json.ContainsKey("errcode"))
                {
                    int errorCode = int.Parse(json["errcode"].ToString());
                    if (errorCode == 10004)
                    {
                        Console.WriteLine("Token abgelaufen. Versuche, einen neuen Token anzufordern.");
                        string accessToken = await GetToken(false);
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            return await Get_CompanyContactsList(page); // Erneut versuchen, die Kontaktliste abzurufen
                        }
                        else
                        {
                            Console.WriteLine("Fehler beim Abrufen des neuen Tokens.");
                            return new List<Contact>(); // Leere Liste zurückgeben, falls Token-Abruf fehlschlägt
                        }
                    }
                }

                if (json.ContainsKey("data"))
                {
                    var contactList = json["data"].ToObject<List<Contact>>();
                    // Each page is compared with total_number on its own: with total_number 120
                    // and 100 contacts per page, page 1 (100) and page 2 (20) both lead to another
                    // request, and the empty page 3 ends it. An error or exception on a later page
                    // adds an empty list, so the result can hold fewer contacts than total_number.
                    if (contactList.Count > 0 && contactList.Count < ((int?)json["total_number"] ?? 0))
                    {
                        contactList.AddRange(await Get_CompanyContactsList(page + 1));
                    }
                    return contactList;
                }
                else
                {
                    Console.WriteLine("Keine Kontakte gefunden oder Fehler beim Abrufen der Kontakte.");
                    return new List<Contact>(); // Leere Liste zurückgeben
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Abrufen der Kontaktliste: " + ex.Message);
                return new List<Contact>(); // Leere Liste zurückgeben bei Ausnahme
            }
        }

        /// <summary>
        /// Requests the list sorted by contact_name without a page number and returns that single
        /// answer, without following further pages as Get_CompanyContactsList does; failures give
        /// an empty list.
        /// </summary>
        public async Task<List<Contact>> Get_Contacts()
        {
            try
            {
                var url = $"{apiBaseUrl}/openapi/v1.0/company_contact/list?access_token={this.accessToken}&sort_by=contact_name";

                var response = await _client.GetAsync(url);
                response.EnsureSuccessStatusCode();

                var responseBody = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(responseBody);

                if (json.ContainsKey("errcode"))
                {
                    int errorCode = int.Parse(json["errcode"].ToString());
                    if (errorCode == 10004)
                    {
                        Console.WriteLine("Token abgelaufen. Versuche, einen neuen Token anzufordern.");
                        string accessToken = await GetToken(false);
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            return await Get_Contacts(); // Erneut versuchen, die Kontaktliste abzurufen
                        }
                        else
                        {
                            Console.WriteLine("Fehler beim Abrufen des neuen Tokens.");
                            return new List<Contact>(); // Leere Liste zurückgeben, falls Token-Abruf fehlschlägt
                        }
                    }
                }

                if (json.ContainsKey("data"))
                {
                    var contactList = json["data"].ToObject<List<Contact>>();
                    return contactList;
                }
                else
                {
                    Console.WriteLine("Keine Kontakte gefunden oder Fehler beim Abrufen der Kontakte.");
                    return new List<Contact>(); // Leere Liste zurückgeben
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Abrufen der Kontakte: " + ex.Message);
                return new List<Contact>(); // Leere Liste zurückgeben bei Ausnahme
            }
        }

        /// <summary>
        /// Checks the fields as last loaded; LoadConfiguration must run first to see changes to
        /// config.ini.
        /// </summary>
        public bool IsAPIConfigured()
        {
            return !string.IsNullOrEmpty(apiBaseUrl) &&
                        !string.IsNullOrEmpty(clientId) &&
                        !string.IsNullOrEmpty(clientSecret);
        }

        /// <summary>
        /// The port is optional because GetConnectionString leaves it out when empty; the column
        /// mappings are checked separately by AreAllFieldsFilled.
        /// </summary>
        public bool IsDatabaseConfigured()
        {
            return !string.IsNullOrEmpty(dbServer) &&
                        !string.IsNullOrEmpty(dbUsername) &&
                        !string.IsNullOrEmpty(dbPassword) &&
                        !string.IsNullOrEmpty(databaseName) &&
                        !string.IsNullOrEmpty(dbTabelle);
        }

        /// <summary>
        /// Probes the token with a one-entry list request; errcode 0 means valid, while any other
        /// code, an HTTP error or an exception means invalid, so GetToken moves on to refresh or
        /// login.
        /// </summary>
        private async Task<bool> IsTokenValid(string accessToken)
        {
            try
            {
                // Einfacher API-Request, um die Gültigkeit des AccessTokens zu überprüfen
                string url = apiBaseUrl + $"/openapi/v1.0/company_contact/list?access_token={accessToken}&page=1&page_size=1";

                var response = await _client.GetAsync(url);
                response.EnsureSuccessStatusCode();

                var responseBody = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(responseBody);

                // Hier nehmen wir an, dass ein Fehlercode von 0 auf ein gültiges Token hindeutet
                if (json.ContainsKey("errcode"))
                {
                    int errorCode = int.Parse(json["errcode"].ToString());
                    if (errorCode == 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Token-Gültigkeitsprüfung fehlgeschlagen: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Joins str1 and the trimmed str2 with a space and shortens the result to maxLength,
        /// cutting back to the last space found after the first character. Example with maxLength
        /// 12: "Alpha Beta Gamma" and "Delta" give "Alpha Beta Gamma Delta", cut to "Alpha Beta G",
        /// then back to "Alpha Beta". With an empty str2 the result ends in a space, which
        /// ProcessContact trims.
        /// </summary>
        public static string LimitStringWithoutCuttingWords(string str1, string str2, int maxLength)
        {
            // Kombiniere die beiden Strings
            string combinedString = str1 + " " + (str2 ?? "").Trim();

            // Überprüfe, ob die Länge des kombinierten Strings größer als die maximale Länge ist
            if (combinedString.Length > maxLength)
            {
                // Wenn ja, schneide den String auf maxLength Zeichen zu
                combinedString = combinedString.Substring(0, maxLength);

                // Suche nach dem letzten Leerzeichen, um das letzte Wort nicht abzuschneiden
                int lastSpaceIndex = combinedString.LastIndexOf(' ');

                // Wenn ein Leerzeichen gefunden wird, schneide den String am letzten Leerzeichen ab
                if (lastSpaceIndex > 0)
                {
                    // A single long word with no space before maxLength keeps the hard cut.
                    combinedString = combinedString.Substring(0, lastSpaceIndex);
                }
            }

            return combinedString;
        }

        /// <summary>
        /// Sends a HEAD request to the base URL with a 5-second limit; a timeout, an exception or
        /// any non-success status, including a server that answers HEAD with an error, counts as
        /// unreachable.
        /// </summary>
        public async Task<bool> IsApiBaseUrlReachable()
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // Setze maximale Wartezeit auf 5 Sekunden
                    httpClient.Timeout = TimeSpan.FromSeconds(5);

                    HttpResponseMessage response = await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Head, apiBaseUrl));
                    return response.IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies all settings from config.ini into the fields, with the ?? fallbacks covering keys
        /// absent from the file. It runs in the constructor and again at the start of each loop
        /// cycle, so edits to the file take effect on the next cycle.
        /// </summary>
        public void LoadConfiguration()
        {
            var parser = new FileIniDataParser();
            IniData data = parser.ReadFile(configFilePath);

            apiBaseUrl = data["API"]["BaseUrl"] ?? "";
            clientId = data["API"]["ClientId"] ?? "";
            clientSecret = data["API"]["ClientSecret"] ?? "";

            dbServer = data["Database"]["Server"] ?? "";
            dbUsername = data["Database"]["Username"] ?? "";
            dbPassword = data["Database"]["Password"] ?? "";
            databaseName = data["Database"]["DatabaseName"] ?? "";
            databasePort = data["Database"]["Port"] ?? "";
            dbTabelle = data["Database"]["Tabelle"] ?? "";
            dbtype = data["Database"]["Typ"] ?? "MSSQL";

            mp_Firstname = data["Mapping"]["Firstname"] ?? "";
            mp_Lastname = data["Mapping"]["Lastname"] ?? "";
            mp_Company = data["Mapping"]["Company"] ?? "";
            mp_Email = data["Mapping"]["Email"] ?? "";
            mp_Strasse = data["Mapping"]["Strasse"] ?? "";
            mp_PLZ = data["Mapping"]["PLZ"] ?? "";
            mp_Ort = data["Mapping"]["Ort"] ?? "";
            mp_Telefon_Privat = data["Mapping"]["Telefon_Privat"] ?? "";
            mp_Telefon_Geschaeft = data["Mapping"]["Telefon_Geschaeft"] ?? "";
            mp_Mobiltelefon1 = data["Mapping"]["Mobiltelefon1"] ?? "";
            mp_Mobiltelefon2 = data["Mapping"]["Mobiltelefon2"] ?? "";
            mp_Fax_Privat = data["Mapping"]["Fax_Privat"] ?? "";
            mp_Fax_Geschaeft = data["Mapping"]["Fax_Geschaeft"] ?? "";
            mp_SyncField = data["Mapping"]["SyncField"] ?? "";
            mp_IDField = data["Mapping"]["IDField"] ?? "";

            // Reset first so that a missing or non-numeric value gives 5 minutes; a value of 10
            // makes each wait 600000 ms.
            Verzögerung = 5;
            if (int.TryParse(data["Settings"]["Verzögerung"], out int verzögerungWert))
            {
                Verzögerung = verzögerungWert;
            }
        }

        /// <summary>
        /// The loop runs on a pool thread so OnStart returns promptly to the service control
        /// manager. Its task is not awaited, so the loop catches the failures of each cycle itself.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Write_LogFile("Ixdavia_Yeastar_Syncer started");
            Task.Run(() => StartSynchronizationLoop());
        }

        /// <summary>
        /// Waits Verzögerung minutes and then runs cycles until the shutdown event is set; the
        /// event is tested before each cycle and after each wait, and SynchronizeContacts also
        /// tests it between rows.
        /// </summary>
        private async Task StartSynchronizationLoop()
        {
            // With the default of 5 the first cycle starts 300000 ms after OnStart.
            await Task.Delay(Verzögerung * 60 * 1000);
            while (true)
            {
                if (shutdownEvent.WaitOne(0))
                {
                    break;
                }

                // A failure in one cycle, such as a briefly locked config file, goes to the error
                // log and the loop goes on after the delay.
                try
                {
                    // Prüfen, ob Syncer bereits läuft.
                    if (Get_INI("Syncer", "Running", "0") == "1")
                    {
                        // While Syncer/Running is "1" in config.ini, the cycle is skipped and
                        // checked again a minute later, bypassing the longer wait at the end of
                        // the loop.
                        await Task.Delay(60000);
                        continue;
                    }

                    LoadConfiguration(); // Konfiguration neu laden

                    // TestDatabaseConnection opens a real connection, so the database must be
                    // reachable before any API work in a cycle.
                    if (IsDatabaseConfigured() && TestDatabaseConnection())
                    {
                        if (IsAPIConfigured())
                        {
                            var isReachable = await IsApiBaseUrlReachable();
                            if (isReachable)
                            {
                                // SynchronizeContacts gets the shutdown event but no progress
                                // reporter, so it stops between rows after OnStop.
                                await Task.Run(() => SynchronizeContacts(shutdownEvent));
                                await Task.Delay(10000);
                            }
                            else
                            {
                                Write_LogFile($"API-URL ist nicht erreichbar.");
                            }
                        }
                        else
                        {
                            Write_LogFile($"API-Konfiguration fehlt{Environment.NewLine}Bitte Daten in {configFilePath} eintragen");
                        }
                    }
                    else
                    {
                        Write_LogFile($"Datenbankkonfiguration fehlt oder Datenbankverbindung konnte nicht hergestellt werden.{Environment.NewLine}Bitte Daten in {configFilePath} eintragen");
                    }
                }
                catch (Exception ex)
                {
                    Write_ErrorLogFile("Fehler bei der Synchronisierung der Kontakte: " + ex.Message);
                }

                // ContinueWith turns the finished wait into the current state of the shutdown
                // event, so the loop ends when OnStop ran during the wait; the token source is not
                // cancelled anywhere, so the wait lasts its full length.
                if (await Task.Delay(Verzögerung * 60 * 1000, new CancellationTokenSource().Token).ContinueWith(t => shutdownEvent.WaitOne(0)))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Only signals the loop; a cycle or row already under way finishes its current step before
        /// the event is seen.
        /// </summary>
        protected override void OnStop()
        {
            shutdownEvent.Set();
            Write_LogFile("Ixdavia_Yeastar_Syncer stopped");

        }

        /// <summary>
        /// Turns one row of the SynchronizeContacts reader into a remote contact and returns 0 when
        /// skipped, 1 updated, 2 created, 3 update failed, 4 create failed and -1 on an exception;
        /// SynchronizeContacts counts these and stops at any negative value. Columns are read by
        /// the aliases of that SELECT, so both must change together.
        /// </summary>
        public async Task<int> ProcessContact(DbDataReader reader)
        {
            try
            {
                // The SELECT turns a NULL sync field into 0; a non-numeric value there makes
                // Convert.ToInt32 throw and gives -1, which stops the whole run.
                string YeastarID = reader["YeastarID"] != DBNull.Value ? reader["YeastarID"].ToString() : "0";

                // YeastarID konvertieren
                int yeastarID = Convert.ToInt32(YeastarID);

                string firstName = reader["FirstName"] as string ?? "";
                string lastName = reader["LastName"] as string ?? "";

                // The company name is held to CompanyMaxLength characters without splitting a
                // word.
                string company = LimitStringWithoutCuttingWords((reader["Firma"] as string), "", CompanyMaxLength).Trim(); // Firmenname auf maximale Länge kürzen

                // An address that fails ValidateEmail is sent as an empty email rather than
                // keeping the contact from being synced.
                string email = ValidateEmail(reader["Email"] as string ?? "") ? (reader["Email"] as string ?? "") : "";
                string zipCode = reader["PLZ"] as string ?? "";
                string street = reader["Strasse"] as string ?? "";
                string city = reader["Ort"] as string ?? "";

                // Each number is cleaned and length-checked; one that fails becomes empty and is
                // left out of number_list.
                string mobile1 = ValidateTelephoneNumber(reader["Mobiltelefon1"] as string ?? "", TelephoneMinLength);
                string privatePhone = ValidateTelephoneNumber(reader["Telefon_Privat"] as string ?? "", TelephoneMinLength);
                string businessPhone = ValidateTelephoneNumber(reader["Telefon_Geschaeft"] as string ?? "", TelephoneMinLength);

                string mobile2 = "";
                // These aliases exist in the reader only when their mapping is set, so each read
                // is guarded by the same check as the SELECT in SynchronizeContacts.
                if (!string.IsNullOrEmpty(mp_Mobiltelefon2))
                    mobile2 = ValidateTelephoneNumber(reader["Mobiltelefon2"] as string ?? "", TelephoneMinLength);
                string businessFax = "";
                if (!string.IsNullOrEmpty(mp_Fax_Geschaeft))
                    businessFax = ValidateTelephoneNumber(reader["Fax_Geschaeft"] as string ?? "", TelephoneMinLength);
                string privateFax = "";
                if (!string.IsNullOrEmpty(mp_Fax_Privat))
                    privateFax = ValidateTelephoneNumber(reader["Fax_Privat"] as string ?? "", TelephoneMinLength);

                // Falls FirstName und LastName leer sind, wird die Firma als LastName verwendet und Firma auf "" gesetzt
                if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
                {
                    // Example: no first or last name and Firma "Muster GmbH" give last_name
                    // "Muster GmbH" and an empty company.
                    lastName = company;
                    company = "";
                }

                // Falls keine Telefonnummer vorhanden oder LastName leer ist, ignoriere den Datensatz
                bool hasValidPhoneNumber = !string.IsNullOrEmpty(mobile1) || !string.IsNullOrEmpty(mobile2) || !string.IsNullOrEmpty(privatePhone) || !string.IsNullOrEmpty(businessPhone) || !string.IsNullOrEmpty(businessFax) || !string.IsNullOrEmpty(privateFax);
                // A row that passed the SQL filter can still end here when all its numbers fail
                // the length check.
                if (!hasValidPhoneNumber || string.IsNullOrEmpty(lastName))
                {
                    Console.WriteLine("Kein gültiger Name oder keine Telefonnummer.");
                    return 0;
                }

                // A positive sync id means the row was created before; the remote contact is
                // looked up first and created again if the lookup returns null.
                if (yeastarID > 0)
                {
                    // Abrufen des bestehenden Kontakts
                    Contact existingContact = await Get_CompanyContact(yeastarID);

                    if (existingContact != null)
                    {
                        // Erfolgreich abgerufen
                        Console.WriteLine($"Kontakt gefunden: {existingContact.Id}");

                        // The update carries the whole current row, so values emptied in the
                        // database are sent as empty too.
                        var newContact = new UpdateContact
                        {
                            id = yeastarID,
                            first_name = firstName,
                            last_name = lastName,
                            company = company,
                            email = email,
                            phonebook_id_list = new List<int>(),
                            remark = "",
                            zip_code = zipCode,
                            street = street,
                            city = city,
                            state = "",
                            country = "",
                            number_list = new List<NumberList>()
                        };

                        AddNumberIfNotEmpty(newContact.number_list, "home_number", privatePhone);
                        AddNumberIfNotEmpty(newContact.number_list, "mobile_number", mobile1);
                        AddNumberIfNotEmpty(newContact.number_list, "mobile_number2", mobile2);
                        AddNumberIfNotEmpty(newContact.number_list, "business_number", businessPhone);
                        AddNumberIfNotEmpty(newContact.number_list, "home_fax", privateFax);
                        AddNumberIfNotEmpty(newContact.number_list, "business_fax", businessFax);

                        Boolean OK = await UpdateCompanyContact(newContact);
                        if (OK)
                        {
                            return 1;
                        }
                        return 3; // Fehler beim Aktualisieren des Kontakts
                    }
                    else
                    {
                        Console.WriteLine("Kontakt konnte nicht abgerufen werden oder existiert nicht.");
                        // Counter is the IDField value aliased in the SELECT;
                        // CreateAndSaveNewContact writes the new id into the row with that key.
                        Boolean OK = await CreateAndSaveNewContact(firstName, lastName, company, email, zipCode, street, city, privatePhone, mobile1, mobile2, businessPhone, privateFax, businessFax, reader["Counter"].ToString());
                        if (OK)
                        {
                            return 2;
                        }
                        return 4; // Fehler beim Anlegen vom neuen Kontakt
                    }
                }
                else
                {
                    Console.WriteLine("Neuer Kontakt.");
                    Boolean OK = await CreateAndSaveNewContact(firstName, lastName, company, email, zipCode, street, city, privatePhone, mobile1, mobile2, businessPhone, privateFax, businessFax, reader["Counter"].ToString());
                    if (OK)
                    {
                        return 2;
                    }
                    return 4; // Fehler beim Anlegen vom neuen Kontakt
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Abrufen der Kontaktdaten: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Clears the TokenError flag, since a flag left at 1 would stop SynchronizeContacts after
        /// its first row; SynchronizeContacts calls it before getting a token.
        /// </summary>
        public void ResetAPIToken(string configFilePath)
        {
            // Create a new INI file parser
            var parser = new FileIniDataParser();
            var data = parser.ReadFile(configFilePath);

            data["API"]["TokenError"] = "0";

            parser.WriteFile(configFilePath, data);
        }

        /// <summary>
        /// Exchanges the refresh token stored in config.ini for a new token pair and stores it like
        /// FetchNewToken does; a positive errcode sets TokenError to 1 and returns null, and an
        /// HTTP error or an answer without refresh_token also returns null.
        /// </summary>
        private async Task<string> RefreshToken()
        {
            var parser = new FileIniDataParser();
            IniData data = parser.ReadFile(configFilePath);
            var tokenRequestBody = new
            {
                refresh_token = data["API"]["refreshToken"],
            };
            string authUrl = apiBaseUrl + "/openapi/v1.0/refresh_token";
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "OpenAPI");

                var content = new StringContent(JsonConvert.SerializeObject(tokenRequestBody), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(authUrl, content);

                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    var json = JObject.Parse(responseBody);
                    int errorCode = int.Parse(json["errcode"].ToString());
                    if (errorCode > 0)
                    {
                        Console.WriteLine($"Fehler beim Abrufen des Tokens. {json["errmsg"]}");
                        Write_ErrorLogFile($"Fehler beim Abrufen des Tokens. {json["errmsg"]}");
                        data["API"]["TokenError"] = "1";
                        parser.WriteFile(configFilePath, data);
                        return null;
                    }
                    else if (json.ContainsKey("refresh_token"))
                    {
                        _accessToken = json["access_token"].ToString();
                        int expiresIn = Convert.ToInt32(json["access_token_expire_time"]);
                        _accessTokenExpiry = DateTime.UtcNow.AddSeconds(expiresIn).ToLocalTime();
                        data["API"]["accessTokenExpiry"] = _accessTokenExpiry.ToString("yyyy-MM-ddTHH:mm:ss");
                        data["API"]["accessToken"] = _accessToken;

                        _refresh_token = json["refresh_token"].ToString();
                        expiresIn = Convert.ToInt32(json["refresh_token_expire_time"]);
                        _refreshTokenExpiry = DateTime.UtcNow.AddSeconds(expiresIn).ToLocalTime();
                        data["API"]["refreshTokenExpiry"] = _refreshTokenExpiry.ToString("yyyy-MM-ddTHH:mm:ss");
                        data["API"]["refreshToken"] = _refresh_token;
                        data["API"]["TokenError"] = "0";
                        parser.WriteFile(configFilePath, data);

                        httpClient.DefaultRequestHeaders.Remove("User-Agent");
                        // Update des Feldes accessToken
                        this.accessToken = _accessToken;
                        this.TokenCount = 0;
                        return _accessToken;
                    }
                }
                Console.WriteLine("Fehler beim Abrufen des Tokens.");
                return null;
            }
        }

        /// <summary>
        /// Deletes every remote company contact returned by Get_CompanyContactsList, one request
        /// each, then sets the sync column to NULL in all rows so the next sync creates them again.
        /// Progress is the share of successful deletions; failed ones are logged and passed over. A
        /// set shutdown event stops it before the database reset.
        /// </summary>
        public async Task ResetContacts(ManualResetEvent shutdownEvent = null, IProgress<int> progress = null)
        {
            try
            {
                // This call refreshes this.accessToken as needed before the list call uses it.
                // Without a token the list would come back empty and only the ids be cleared.
                string accessToken = await GetToken(false);
                if (string.IsNullOrEmpty(accessToken))
                {
                    Console.WriteLine("API-Token nicht abrufbar.");
                    return;
                }
                List<Contact> contacts = await Get_CompanyContactsList(); // Kontakte abrufen

                // With nothing to delete the sync column is still cleared, so rows that pointed to
                // missing contacts start afresh.
                if (contacts == null || contacts.Count == 0)
                {
                    Console.WriteLine("Keine Kontakte vorhanden, die gelöscht werden können.");
                    await ResetYeastarIDInDatabase(); // Datenbank zurücksetzen
                    return;
                }

                int totalContacts = contacts.Count;
                int deletedContacts = 0;

                foreach (Contact contact in contacts)
                {
                    // Checked before each deletion; stopping here leaves the sync column
                    // untouched.
                    if (shutdownEvent != null && shutdownEvent.WaitOne(0)) // Überprüfung, ob der Prozess abgebrochen wurde
                    {
                        Console.WriteLine("Löschvorgang abgebrochen.");
                        return;
                    }

                    bool isDeleted = await Delete_CompanyContact(contact.Id);
                    if (isDeleted)
                    {
                        deletedContacts++;

                        // Example: 3 of 8 deleted reports 3/8*100 = 37.5, truncated to 37.
                        int progressPercentage = (int)(((double)deletedContacts / totalContacts) * 100);
                        progress?.Report(progressPercentage);

                        Console.WriteLine($"Kontakt ID {contact.Id} erfolgreich gelöscht.");

                    }
                    else
                    {
                        Console.WriteLine($"Fehler beim Löschen des Kontakts mit ID {contact.Id}.");
                    }
                }

                // Clears all sync ids whether or not each deletion succeeded.
                await ResetYeastarIDInDatabase(); // Datenbank zurücksetzen

                Console.WriteLine("Alle Kontakte wurden gelöscht.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Zurücksetzen der Kontakte: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the sync column of every row in the table to NULL; failures only reach the console.
        /// </summary>
        public async Task ResetYeastarIDInDatabase()
        {
            try
            {
                using (var connection = new OdbcConnection(GetConnectionString()))
                {
                    await connection.OpenAsync();

                    // SQL-Query zum Setzen des Sync-Feldes in der konfigurierten Tabelle auf NULL
                    string query = $"UPDATE [{dbTabelle}] SET [{mp_SyncField}] = NULL";
                    if (dbtype != "MSSQL")
                    {
                        query = query.Replace("[", "`").Replace("]", "`");
                    }

                    using (var command = new OdbcCommand(query, connection))
                    {
                        int rowsAffected = await command.ExecuteNonQueryAsync();
                        Console.WriteLine($"Erfolgreich {rowsAffected} Datensätze aktualisiert. Das Feld {mp_SyncField} wurde auf NULL gesetzt.");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Fehler beim Zurücksetzen des Feldes {mp_SyncField}: " + ex.Message);
            }
        }

        /// <summary>
        /// Searches contacts by the given text and returns the single answer sorted by
        /// contact_name, or an empty list on any failure; errcode 10004 is retried after GetToken
        /// like the other calls.
        /// </summary>
        public async Task<List<Contact>> SearchContact(string searchValue)
        {
            try
            {
                // Uri.EscapeDataString keeps spaces and & in the search text from breaking the
                // query string, so "A & B" is sent as A%20%26%20B.
                string url = apiBaseUrl + "/openapi/v1.0/company_contact/search?search_value=" + Uri.EscapeDataString(searchValue) + "&access_token=" + this.accessToken + "&sort_by=contact_name";

                var response = await _client.GetAsync(url);
                response.EnsureSuccessStatusCode();

                var responseBody = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(responseBody);

                if (json.ContainsKey("errcode"))
                {
                    int errorCode = int.Parse(json["errcode"].ToString());
                    if (errorCode == 10004)
                    {
                        Console.WriteLine("Token abgelaufen. Versuche, einen neuen Token anzufordern.");
                        string accessToken = await GetToken(false);
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            return await SearchContact(searchValue); // Erneut versuchen, die Kontaktliste abzurufen
                        }
                        else
                        {
                            Console.WriteLine("Fehler beim Abrufen des neuen Tokens.");
                            return new List<Contact>(); // Leere Liste zurückgeben, falls Token-Abruf fehlschlägt
                        }
                    }
                }

                if (json.ContainsKey("data"))
                {
                    var contactList = json["data"].ToObject<List<Contact>>();
                    return contactList;
                }
                else
                {
                    Console.WriteLine("Keine Kontakte gefunden oder Fehler beim Abrufen der Kontakte.");
                    return new List<Contact>(); // Leere Liste zurückgeben
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Abrufen der Kontakte: " + ex.Message);
                return new List<Contact>(); // Leere Liste zurückgeben bei Ausnahme
            }
        }

        /// <summary>
        /// Runs one full pass: checks settings, clears TokenError and gets a token, counts the rows
        /// with at least one number for progress, then reads them ordered by Firma and hands each
        /// to ProcessContact. It stops at the first negative result, when TokenError turns 1, or
        /// when the shutdown event is set. Only an error-free pass appends its counts to
        /// result.csv; a stop by the shutdown event returns before any summary.
        /// </summary>
        public async Task SynchronizeContacts(ManualResetEvent shutdownEvent = null, IProgress<int> progress = null)
        {
            // Voraussetzungen prüfen
            if (!IsDatabaseConfigured())
            {
                return;
            }

            // The same test as IsAPIConfigured, so a direct call without the service loop also
            // stops when a value is missing.
            if (string.IsNullOrEmpty(apiBaseUrl) || string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
            {
                Console.WriteLine("Konfigurationswerte fehlen. Überprüfen Sie die config.ini-Datei.");
                return;
            }

            string accessToken = null;
            try
            {
                // Status zurücksetzen
                ResetAPIToken(configFilePath);

                // Verbindungen initialisieren
                accessToken = await GetToken(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Abrufen des Tokens: " + ex.Message);
            }
            // A failing token request, by exception or by null, ends the pass before any database
            // work.
            if (string.IsNullOrEmpty(accessToken))
            {
                Console.WriteLine("API-Token nicht abrufbar.");
                Write_LogFile("API-Token nicht abrufbar");
                return;
            }

            Write_LogFile("Starte Syncronisation");

            // Counted per ProcessContact result: 0 and unknown codes as ignored, 1 updated, 2 new,
            // 3 failed update, 4 failed create.
            int UCount = 0;
            int NCount = 0;
            int ICount = 0;
            int FUCount = 0;
            int FNCount = 0;

            bool SyncError = false;

            try
            {
                using (var connection = new OdbcConnection(GetConnectionString()))
                {
                    await connection.OpenAsync();

                    // Zählmenge SQL-Abfrage, um die Anzahl der Datensätze zu ermitteln
                    string query = $@"SELECT COUNT(*) 
                        FROM [{dbTabelle}] 
                        WHERE COALESCE([{mp_Telefon_Privat}], '') != '' 
                           OR COALESCE([{mp_Telefon_Geschaeft}], '') != '' 
                           OR COALESCE([{mp_Mobiltelefon1}], '') != ''";
                    // The count uses the same number conditions as the WHERE of the main query, so
                    // totalRecords matches the rows the reader returns when the table does not
                    // change in between.
                    if (!string.IsNullOrEmpty(mp_Mobiltelefon2))
                    {
                        query += $@" OR COALESCE([{mp_Mobiltelefon2}], '') != ''";
                    }
                    if (!string.IsNullOrEmpty(mp_Fax_Privat))
                    {
                        query += $@" OR COALESCE([{mp_Fax_Privat}], '') != ''";
                    }
                    if (!string.IsNullOrEmpty(mp_Fax_Geschaeft))
                    {
                        query += $@" OR COALESCE([{mp_Fax_Geschaeft}], '') != ''";
                    }
                    // COALESCE exists in both SQL Server and MySQL, so only the quoting changes
                    // here.
                    if (dbtype != "MSSQL")
                    {
                        query = query.Replace("[", "`").Replace("]", "`");
                    }
                    using (var countCommand = new OdbcCommand(query, connection))
                    {
                        // Convert.ToInt32 accepts the integer type each driver returns for
                        // COUNT(*).
                        var result = await countCommand.ExecuteScalarAsync();
                        int totalRecords = Convert.ToInt32(result);
                        Write_LogFile($"Datensätze: {totalRecords}");
                        // Haupt-SQL-Abfrage
                        var selectColumns = new List<string>
                        {
                            $"{mp_IDField} AS Counter",
                            $"ISNULL([{mp_Company}], '') AS Firma",
                            $"ISNULL([{mp_Lastname}], '') AS LastName",
                            $"ISNULL([{mp_Firstname}], '') AS FirstName",
                            $"ISNULL([{mp_Email}], '') AS Email",
                            $"ISNULL([{mp_Strasse}], '') AS Strasse",
                            $"ISNULL([{mp_PLZ}], '') AS PLZ",
                            $"ISNULL([{mp_Ort}], '') AS Ort",
                            $"ISNULL([{mp_SyncField}], 0) AS YeastarID",
                            $"ISNULL(REPLACE(REPLACE(REPLACE([{mp_Telefon_Privat}], ' ', ''), '(', ''), ')', ''), '') AS Telefon_Privat",
                            $"ISNULL(REPLACE(REPLACE(REPLACE([{mp_Telefon_Geschaeft}], ' ', ''), '(', ''), ')', ''), '') AS Telefon_Geschaeft",
                            $"ISNULL(REPLACE(REPLACE(REPLACE([{mp_Mobiltelefon1}], ' ', ''), '(', ''), ')', ''), '') AS Mobiltelefon1"
                        };
                        // Optional columns are selected only when mapped; ProcessContact reads
                        // them under the same condition, since asking the reader for an absent
                        // alias throws.
                        if (!string.IsNullOrEmpty(mp_Mobiltelefon2))
                        {
                            selectColumns.Add($"ISNULL(REPLACE(REPLACE(REPLACE([{mp_Mobiltelefon2}], ' ', ''), '(', ''), ')', ''), '') AS Mobiltelefon2");
                        }
                        if (!string.IsNullOrEmpty(mp_Fax_Privat))
                        {
                            selectColumns.Add($"ISNULL(REPLACE(REPLACE(REPLACE([{mp_Fax_Privat}], ' ', ''), '(', ''), ')', ''), '') AS Fax_Privat");
                        }
                        if (!string.IsNullOrEmpty(mp_Fax_Geschaeft))
                        {
                            selectColumns.Add($"ISNULL(REPLACE(REPLACE(REPLACE([{mp_Fax_Geschaeft}], ' ', ''), '(', ''), ')', ''), '') AS Fax_Geschaeft");
                        }

                        var whereConditions = new List<string>
                        {
                            $"COALESCE([{mp_Telefon_Privat}], '') != ''",
                            $"COALESCE([{mp_Telefon_Geschaeft}], '') != ''",
                            $"COALESCE([{mp_Mobiltelefon1}], '') != ''"
                        };
                        if (!string.IsNullOrEmpty(mp_Mobiltelefon2))
                        {
                            whereConditions.Add($"COALESCE([{mp_Mobiltelefon2}], '') != ''");
                        }
                        if (!string.IsNullOrEmpty(mp_Fax_Privat))
                        {
                            whereConditions.Add($"COALESCE([{mp_Fax_Privat}], '') != ''");
                        }
                        if (!string.IsNullOrEmpty(mp_Fax_Geschaeft))
                        {
                            whereConditions.Add($"COALESCE([{mp_Fax_Geschaeft}], '') != ''");
                        }

                        // Example on MSSQL: SELECT Nr AS Counter, ISNULL([Firma1], '') AS Firma,
                        // ... FROM [Kunden] WHERE ... ORDER BY Firma; the SQL already strips
                        // spaces and parentheses from numbers and maps NULL to empty text or 0,
                        // and the IDField column is the one name without brackets.
                        query = $"SELECT {string.Join(", ", selectColumns)} FROM [{dbTabelle}] WHERE {string.Join(" OR ", whereConditions)} ORDER BY Firma";
                        if (dbtype != "MSSQL")
                        {
                            // IFNULL takes the same two arguments in MySQL, so only the name
                            // changes.
                            query = query.Replace("[", "`").Replace("]", "`").Replace("ISNULL", "IFNULL");
                        }

                        // While this reader is open, CreateAndSaveNewContact writes ids back over
                        // a separate connection of its own.
                        using (var command = new OdbcCommand(query, connection))
                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            int processedRecords = 0;

                            while (await reader.ReadAsync())
                            {
                                if (shutdownEvent != null && shutdownEvent.WaitOne(0)) // Überprüfung, ob der Prozess abgebrochen wurde
                                {
                                    return;
                                }

                                // Rows are processed one after another, each waiting for its API
                                // calls before the next row is read.
                                int Respone = await ProcessContact(reader);
                                if (Respone < 0)
                                {
                                    SyncError = true;
                                    break;
                                }

                                // TokenError is reread from config.ini after every row, so a
                                // failed login or refresh during ProcessContact ends the pass.
                                if (Get_INI("API", "TokenError", "0") == "1")
                                {
                                    SyncError = true;
                                    break;
                                }

                                switch (Respone)
                                {
                                    case 0:
                                        ICount += 1;
                                        break;
                                    case 1:
                                        UCount += 1;
                                        break;
                                    case 2:
                                        NCount += 1;
                                        break;
                                    case 3:
                                        FUCount += 1;
                                        break;
                                    case 4:
                                        FNCount += 1;
                                        break;
                                    default:
                                        ICount += 1;
                                        break;
                                }

                                // Fortschritt melden
                                processedRecords++;
                                // Example: 250 counted rows and 100 processed give 40; the cap
                                // holds 100 if more rows are read than were counted.
                                int progressPercentage = (int)(((double)processedRecords / totalRecords) * 100);
                                if (progressPercentage > 100)
                                {
                                    progressPercentage = 100;
                                }
                                progress?.Report(progressPercentage);
                            }// While-Schleife: Lesen der Datensätze
                        }// End using OdbcCommand 
                    } // End using OdbcCommand: Zählmenge SQL-Abfrage
                }// End using OdbcConnection
            }
            catch (Exception ex)
            {
                SyncError = true;
                Console.WriteLine("Fehler bei der Synchronisierung der Kontakte: " + ex.Message);
            }

            // Logged after errors as well; only a stop through the shutdown event skips it.
            Write_LogFile("Syncronisation abgeschlossen");

            if (SyncError)
            {
                Write_LogFile("Fehler bei der Synchronisierung der Kontakte");
            }
            else
            {
                // The order matches the result.csv header: ignored, new, updated, failed insert,
                // failed update.
                Write_Result($"{ICount};{NCount};{UCount};{FNCount};{FUCount}");
            }
        }

        /// <summary>
        /// Opens one connection synchronously and closes it again; any failure, from a missing
        /// driver to wrong credentials, returns false and goes to the console.
        /// </summary>
        public Boolean TestDatabaseConnection()
        {
            try
            {
                using (OdbcConnection connection = new OdbcConnection(GetConnectionString()))
                {
                    connection.Open();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Herstellen der Datenbankverbindung: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Posts the fields of an existing contact id and returns true only for errcode 0; the body
        /// leaves out phonebook_id_list, remark and state. Errors return false, and 10004 is
        /// retried after GetToken as in AddCompanyContact.
        /// </summary>
        public async Task<bool> UpdateCompanyContact(UpdateContact contact)
        {
            try
            {
                var url = $"{apiBaseUrl}/openapi/v1.0/company_contact/update?access_token={this.accessToken}";
                var requestBody = new
                {
                    contact.id,
                    contact.first_name,
                    contact.last_name,
                    contact.company,
                    contact.email,
                    contact.zip_code,
                    contact.street,
                    contact.city,
                    contact.country,
                    contact.number_list
                };

                var content = new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8, "application/json");

                var response = await _client.PostAsync(url, content);
                response.EnsureSuccessStatusCode();

                var responseBody = await response.Content.ReadAsStringAsync();
                var json = JObject.Parse(responseBody);

                if (json.ContainsKey("errcode"))
                {
                    int errorCode = int.Parse(json["errcode"].ToString());
                    if (errorCode == 10004)
                    {
                        Console.WriteLine("Token abgelaufen. Versuche, einen neuen Token anzufordern.");
                        string accessToken = await GetToken(false);
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            return await UpdateCompanyContact(contact); // Erneut versuchen, den Kontakt zu aktualisieren
                        }
                        else
                        {
                            Console.WriteLine("Fehler beim Abrufen des neuen Tokens.");
                            return false;
                        }
                    }
                }

                if (json["errcode"].ToString() == "0")
                {
                    return true;
                }
                else
                {
                    Console.WriteLine($"Fehler beim Aktualisieren des Kontakts: {json["errmsg"]}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Aktualisieren des Kontakts: " + ex.Message);
                return false;
            }
        }

        public static bool ValidateEmail(string emailAddress)
        {
            string pattern = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$"; // Einfaches Muster für E-Mail-Adressen
            return Regex.IsMatch(emailAddress, pattern);
        }

        /// <summary>
        /// Keeps only digits and plus signs, turns each plus into 00 and returns the result if it
        /// has at least MinLength digits, else an empty string; MinLength of 0 or less skips the
        /// length test. Example: "+49 (30) 123-456" becomes "004930123456", 12 digits, kept with
        /// MinLength 6, while "12-34" becomes "1234" and is dropped.
        /// </summary>
        public static string ValidateTelephoneNumber(string phoneNumber, int MinLength)
        {
            // Entfernen von Sonderzeichen
            string cleanedPhoneNumber = Regex.Replace(phoneNumber, @"[^\d+]", "");

            // Ersetzen des + durch 00
            cleanedPhoneNumber = cleanedPhoneNumber.Replace("+", "00");

            // Überprüfung auf leere Zeichenfolge oder nicht-digitale Zeichen
            if (string.IsNullOrEmpty(cleanedPhoneNumber) || !Regex.IsMatch(cleanedPhoneNumber, @"^\d+$"))
            {
                return "";
            }
            // Überprüfung der minimalen Länge
            else if (MinLength > 0)
            {
                return cleanedPhoneNumber.Length >= MinLength ? cleanedPhoneNumber : "";
            }
            else
            {
                return cleanedPhoneNumber;
            }
        }

        /// <summary>
        /// Appends a line in local time as dd.MM.yyyy;HH:mm;message. If the file was last written
        /// more than seven days ago it is deleted first, so the log starts over after a quiet week;
        /// any failure, such as a locked file, only reaches the console.
        /// </summary>
        public void Write_LogFile(string strLog)
        {
            try
            {
                if (File.Exists(LogFilePath))
                {
                    FileInfo fileInfo = new FileInfo(LogFilePath);
                    if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-7))
                    {
                        File.Delete(LogFilePath);
                    }
                }
                DateTime now = DateTime.Now;
                using (StreamWriter stw = File.AppendText(LogFilePath))
                {
                    stw.WriteLine(string.Format("{0:dd.MM.yyyy};{0:HH:mm};{1}", now, strLog));
                    stw.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ein Fehler ist aufgetreten: " + ex.Message);
            }
        }

        /// <summary>
        /// Appends one row of counts to result.csv and writes the header first when the file is
        /// new; the text passed in must hold the five counts in header order, separated by
        /// semicolons.
        /// </summary>
        public void Write_Result(string strLog)
        {
            try
            {
                DateTime now = DateTime.Now;
                bool fileExists = File.Exists(ResultFilePath);

                using (StreamWriter stw = new StreamWriter(ResultFilePath, true))
                {
                    if (!fileExists)
                    {
                        stw.WriteLine("Datum;Uhrzeit;Ignorierte Datensätze;Neue Datensätze;Datensätze upgedatet;Fehlerhafter Insert;Fehlerhafter Update");
                    }
                    stw.WriteLine(string.Format("{0:dd.MM.yyyy};{0:HH:mm};{1}", now, strLog));
                    stw.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ein Fehler ist aufgetreten: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads, changes and rewrites the whole config.ini for a single key; a null section or key
        /// name becomes an empty string.
        /// </summary>
        public void Write_INI(string Section, string Key, string Value)
        {
            // Create a new INI file parser
            var parser = new FileIniDataParser();
            var data = parser.ReadFile(configFilePath);

            data[Section ?? ""][Key ?? ""] = Value;

            parser.WriteFile(configFilePath, data);
        }

        /// <summary>
        /// Rereads config.ini on every call and returns DefaultValue when the key yields null;
        /// SynchronizeContacts calls it after each row and the loop once per cycle.
        /// </summary>
        public string Get_INI(string Section, string Key, string DefaultValue)
        {
            // Create a new INI file parser
            var parser = new FileIniDataParser();
            var data = parser.ReadFile(configFilePath);
            string value = data[Section ?? ""][Key ?? ""] ?? DefaultValue;

            return value;
        }
        /// <summary>
        /// Same weekly restart and line format as Write_LogFile, written to error.log.
        /// </summary>
        public void Write_ErrorLogFile(string strLog)
        {
            try
            {
                if (File.Exists(ErrorFilePath))
                {
                    FileInfo fileInfo = new FileInfo(ErrorFilePath);
                    if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-7))
                    {
                        File.Delete(ErrorFilePath);
                    }
                }
                DateTime now = DateTime.Now;
                using (StreamWriter stw = File.AppendText(ErrorFilePath))
                {
                    stw.WriteLine(string.Format("{0:dd.MM.yyyy};{0:HH:mm};{1}", now, strLog));
                    stw.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ein Fehler ist aufgetreten: " + ex.Message);
            }
        }
        /// <summary>
        /// Disposes the component container when disposing is true, then lets ServiceBase release
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the component container and sets ServiceName, the name by which the service
        /// control manager identifies this service.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
