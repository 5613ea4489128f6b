/*
 * Runs Service1 against the database and API server that TestEnvironment provides. The cases are a
 * sync pass over four table rows, a second pass after a change, and a reset that must survive a
 * failed login and a renamed table and column. Contact search and the API test are covered too.
 * Each check reads back both sides: the contacts the server holds and the ids written back to the
 * table.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Yeastar_Syncer;

namespace YeastarSyncer.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Fills the table with four rows and runs one sync pass over them.
        /// </summary>
        private static Service1 SyncedService()
        {
            // One row for each case the assertions cover: a full contact, a company with no name
            // and an invalid e-mail, a row whose only number is too short, and a row with only a
            // business fax.
            TestEnvironment.Sql(@"INSERT INTO NfonKontakte (id, Vorname, Nachname, Firma, Email, Strasse, PLZ, Ort, TelPrivat, TelGeschaeft, Mobil, FaxGeschaeft) VALUES
                (1, 'Anna', 'Muster', 'Muster GmbH', 'anna@muster.de', 'Hauptstr. 1', '10115', 'Berlin', '', '+49 (30) 123456', '', ''),
                (2, '', '', 'Firma Ohne Namen AG', 'kein-mail', '', '', '', '', '', '040 555666', ''),
                (3, 'Carla', 'Kurz', 'Kurz KG', '', '', '', '', '12', '', '', ''),
                (4, 'Dora', 'Fax', '', '', '', '', '', '', '', '', '0711 998877')");
            var service = new Service1();
            TestEnvironment.Await(service.SynchronizeContacts());
            return service;
        }

        private static object StoredId(int row)
        {
            return TestEnvironment.Sql($"SELECT YeastarID FROM NfonKontakte WHERE id = {row}");
        }

        [Fact]
        public void SyncCreatesContactsWritesTheirIdsBackAndUpdatesThemOnTheNextPass()
        {
            using (new TestEnvironment())
            {
                var service = SyncedService();

                var contacts = service.Get_Contacts().Result;
                // Three of the four rows arrive: the row with only a two-digit number is expected
                // to be skipped, and a contact with no name takes the company as its name.
                Assert.Equal(new[] { "Anna Muster", "Dora Fax", "Firma Ohne Namen AG" }, contacts.Select(c => c.Contact_name));
                Assert.Equal(new[] { "004930123456", "Muster GmbH", "anna@muster.de" }, new[] { contacts[0].Business, contacts[0].Company, contacts[0].Email });
                Assert.Equal("0711998877", contacts[1].Business_fax);
                // The invalid e-mail is expected to be empty, and so is the company once it serves
                // as the name.
                Assert.Equal(new[] { "040555666", "", "" }, new[] { contacts[2].Mobile, contacts[2].Company, contacts[2].Email });
                Assert.Equal(contacts[0].Id, StoredId(1));
                Assert.Equal(contacts[2].Id, StoredId(2));
                // The skipped row keeps a database null as its id.
                Assert.Equal(System.DBNull.Value, StoredId(3));
                Assert.EndsWith(";1;3;0;0;0", File.ReadAllLines(TestEnvironment.ResultPath).Last());

                TestEnvironment.Sql("UPDATE NfonKontakte SET Firma = 'Muster AG' WHERE id = 1");
                var nextStart = new Service1();
                // A fresh Service1 is expected to find the stored ids and update instead of
                // creating, so there are still three contacts and row 1 keeps its id.
                TestEnvironment.Await(nextStart.SynchronizeContacts());

                Assert.Equal(new[] { "Muster AG" }, nextStart.SearchContact("Anna").Result.Select(c => c.Company));
                Assert.Equal(3, nextStart.Get_Contacts().Result.Count);
                Assert.Equal(contacts[0].Id, StoredId(1));
                Assert.EndsWith(";1;0;3;0;0", File.ReadAllLines(TestEnvironment.ResultPath).Last());
            }
        }

        [Fact]
        public void ResetDeletesEveryContactAndClearsTheStoredIds()
        {
            using (new TestEnvironment())
            {
                var service = SyncedService();
                Assert.Equal(3, service.Get_Contacts().Result.Count);

                // Without a token nothing is deleted, so the stored ids stay.
                service.Write_INI("API", "ClientSecret", "falsch");
                // The saved tokens are cleared as well, so the reset has to log in again with the
                // wrong secret.
                service.Write_INI("API", "accessToken", "");
                service.Write_INI("API", "refreshToken", "");
                TestEnvironment.Await(new Service1().ResetContacts());
                Assert.Equal(3L, TestEnvironment.Sql("SELECT COUNT(YeastarID) FROM NfonKontakte"));
                // The right secret is restored so that later logins succeed.
                service.Write_INI("API", "ClientSecret", "apipass");

                // More contacts than one page of the list, in a table and column of other names.
                for (int i = 0; i < 22; i++)
                    TestEnvironment.Await(service.AddCompanyContact(new CreateContact { last_name = "Weitere " + i, number_list = new List<NumberList>() }));
                TestEnvironment.Sql("DROP TABLE IF EXISTS Kunden");
                // The INI keys below point the service at the renamed table and column.
                TestEnvironment.Sql("ALTER TABLE NfonKontakte RENAME TO Kunden, RENAME COLUMN YeastarID TO KontaktID");
                service.Write_INI("Database", "Tabelle", "Kunden");
                service.Write_INI("Mapping", "SyncField", "KontaktID");
                var nextStart = new Service1();

                TestEnvironment.Await(nextStart.ResetContacts());

                // There are 25 contacts in all, 3 synced and 22 added, so an empty list means the
                // reset went past the first page.
                Assert.Empty(nextStart.Get_CompanyContactsList().Result);
                Assert.Equal(0L, TestEnvironment.Sql("SELECT COUNT(KontaktID) FROM Kunden"));
            }
        }

        [Fact]
        public void SearchFindsContactsByNameOrNumber()
        {
            using (new TestEnvironment())
            {
                var service = SyncedService();

                Assert.Equal(new[] { "Anna Muster" }, service.SearchContact("muster").Result.Select(c => c.Contact_name));
                // The search value is the number in its cleaned form.
                Assert.Equal(new[] { "Dora Fax" }, service.SearchContact("0711998877").Result.Select(c => c.Contact_name));
                Assert.Empty(service.SearchContact("Niemand").Result);
            }
        }

        [Fact]
        public void TestApiAnswersSuccessOrTheSystemsMessage()
        {
            using (var env = new TestEnvironment())
            {
                var service = new Service1();
                Assert.Equal("Erfolgreich", service.TestAPI(env.BaseUrl, "apiuser", "apipass").Result);
                // A wrong secret is expected to return the server's own errmsg rather than a fixed
                // text.
                Assert.Equal("USERNAME OR PASSWORD ERROR", service.TestAPI(env.BaseUrl, "apiuser", "falsch").Result);
            }
        }
    }
}
