/*
 * Checks Service1's configuration and input rules with no server involved. The rules covered are
 * which keys make the API, the database and the mapping count as configured, and how the
 * connection string follows the database type. The remaining checks cover how phone numbers,
 * e-mail addresses and company names are cleaned or cut. Each case pairs a given input with the
 * output the test expects.
 */
using System.IO;
using Xunit;
using Yeastar_Syncer;

namespace YeastarSyncer.Tests
{
    public class ServiceRulesTests
    {
        [Fact]
        public void DefaultConfigIsIncompleteUntilApiDatabaseAndRequiredMappingsAreSet()
        {
            // The test expects a new Service1 to create the config file when none exists, with
            // nothing configured yet.
            File.Delete(TestEnvironment.ConfigPath);
            var service = new Service1();
            Assert.True(File.Exists(TestEnvironment.ConfigPath));
            Assert.False(service.IsAPIConfigured());
            Assert.False(service.IsDatabaseConfigured());
            Assert.False(service.AreAllFieldsFilled());

            foreach (string key in new[] { "BaseUrl", "ClientId", "ClientSecret" })
                service.Write_INI("API", key, "x");
            foreach (string key in new[] { "Server", "Username", "Password", "DatabaseName", "Tabelle" })
                service.Write_INI("Database", key, "x");
            // Every mapping key except IDField; Mobiltelefon2 and both fax keys are never set, yet
            // the final check expects the mappings complete once IDField is added.
            foreach (string key in new[] { "Firstname", "Lastname", "Company", "Email", "Strasse", "PLZ", "Ort", "Telefon_Privat", "Telefon_Geschaeft", "Mobiltelefon1", "SyncField" })
                service.Write_INI("Mapping", key, "x");
            // The test reloads before each check, so the keys just written are read into the
            // service.
            service.LoadConfiguration();
            Assert.True(service.IsAPIConfigured());
            Assert.True(service.IsDatabaseConfigured());
            Assert.False(service.AreAllFieldsFilled());

            service.Write_INI("Mapping", "IDField", "x");
            service.LoadConfiguration();
            Assert.True(service.AreAllFieldsFilled());
        }

        [Fact]
        public void ConnectionStringFollowsTheDatabaseType()
        {
            TestEnvironment.WriteConfig("[Database]\nServer = db\nUsername = u\nPassword = p\nDatabaseName = kunden\nPort = 1433\n");
            var service = new Service1();
            // With no Typ, the test expects the SQL Server form, with the port joined to the
            // server by a comma.
            Assert.Equal("Driver={SQL Server};Server=db,1433;Database=kunden;Uid=u;Pwd=p;", service.GetConnectionString());

            service.Write_INI("Database", "Typ", "8.1 64Bit Ansi");
            service.LoadConfiguration();
            // A Typ with a version, 64Bit and Ansi is expected to give an MSDASQL provider, a
            // driver name built from the version and ANSI, and the port as its own item; 3.51 with
            // an empty port drops the provider and the port.
            Assert.Equal("Provider=MSDASQL;Driver={MySQL ODBC 8.1 ANSI Driver};Server=db;Port=1433;Database=kunden;User=u;Password=p;Option=3;", service.GetConnectionString());

            service.Write_INI("Database", "Typ", "3.51");
            service.Write_INI("Database", "Port", "");
            service.LoadConfiguration();
            Assert.Equal("Driver={MySQL ODBC 3.51 Driver};Server=db;Database=kunden;User=u;Password=p;Option=3;", service.GetConnectionString());
        }

        [Fact]
        public void TelephoneNumbersAreCleanedAndShortOnesDropped()
        {
            // Expected: the plus becomes 00 and spaces, brackets and dashes go. The four digits of
            // "12 34" fall below the minimum and give an empty string unless the minimum is 0.
            Assert.Equal("00493012345", Service1.ValidateTelephoneNumber("+49 (30) 123-45", Service1.TelephoneMinLength));
            Assert.Equal("", Service1.ValidateTelephoneNumber("12 34", Service1.TelephoneMinLength));
            Assert.Equal("1234", Service1.ValidateTelephoneNumber("12 34", 0));
            Assert.Equal("", Service1.ValidateTelephoneNumber("n/a", 0));
        }

        [Fact]
        public void EmailMustBeACompleteAddress()
        {
            Assert.True(Service1.ValidateEmail("anna.muster@firma-x.de"));
            Assert.False(Service1.ValidateEmail("anna@firma"));
            Assert.False(Service1.ValidateEmail("Anna Muster <anna@firma.de>"));
        }

        [Fact]
        public void CompanyIsCutAtTheLastWordThatFits()
        {
            Assert.Equal("Alpha Beta", Service1.LimitStringWithoutCuttingWords("Alpha Beta Gamma", "", 12));
            Assert.Equal("Alphabetagam", Service1.LimitStringWithoutCuttingWords("Alphabetagamma", "", 12));
            Assert.Equal("Muster GmbH Berlin", Service1.LimitStringWithoutCuttingWords("Muster GmbH", " Berlin ", 60));
        }
    }
}
