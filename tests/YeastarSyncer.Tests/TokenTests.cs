using System.Linq;
using Xunit;
using Yeastar_Syncer;

namespace YeastarSyncer.Tests
{
    public class TokenTests
    {
        [Fact]
        public void FirstLoginStoresTheToken()
        {
            using (new TestEnvironment())
            {
                var service = new Service1();
                string token = service.GetToken().Result;

                Assert.False(string.IsNullOrEmpty(token));
                Assert.Equal(token, service.accessToken);
                Assert.Equal(token, service.Get_INI("API", "accessToken", ""));
            }
        }

        [Fact]
        public void ANewServiceUsesTheStoredTokenThatIsStillValid()
        {
            using (new TestEnvironment())
            {
                // nextStart is a separate instance, so it can only get this token from config.ini.
                string token = new Service1().GetToken().Result;

                var nextStart = new Service1();
                Assert.Equal(token, nextStart.GetToken().Result);
                Assert.Equal(token, nextStart.accessToken);
                var contacts = nextStart.Get_Contacts();
                TestEnvironment.Await(contacts);
                Assert.Empty(contacts.Result);
            }
        }

        [Fact]
        public void AnExpiredTokenIsRenewedWithTheRefreshToken()
        {
            using (new TestEnvironment())
            {
                var service = new Service1();
                string token = service.GetToken().Result;
                string refreshToken = service.Get_INI("API", "refreshToken", "");
                // An expiry long past marks the stored access token as expired, so nextStart has
                // to renew it rather than reuse it.
                service.Write_INI("API", "accessTokenExpiry", "2000-01-01T00:00:00");

                var nextStart = new Service1();
                string renewed = nextStart.GetToken().Result;

                Assert.NotEqual(token, renewed);
                Assert.Equal(renewed, nextStart.accessToken);
                // Renewal is expected to replace the refresh token in config.ini as well.
                Assert.NotEqual(refreshToken, nextStart.Get_INI("API", "refreshToken", ""));
                Assert.Empty(nextStart.Get_Contacts().Result);
            }
        }

        [Fact]
        public void WrongCredentialsOrAnUnreachableTokenEndpointStopThePass()
        {
            using (var env = new TestEnvironment(clientSecret: "falsch"))
            {
                TestEnvironment.Sql("INSERT INTO NfonKontakte (id, Nachname, Mobil) VALUES (1, 'Muster', '0171 2345678')");
                var service = new Service1();
                TestEnvironment.Await(service.SynchronizeContacts());

                Assert.Equal("1", service.Get_INI("API", "TokenError", "0"));
                Assert.Equal(System.DBNull.Value, TestEnvironment.Sql("SELECT YeastarID FROM NfonKontakte"));
                Assert.False(System.IO.File.Exists(TestEnvironment.ResultPath));

                env.Dispose();
                TestEnvironment.Await(service.SynchronizeContacts());
                // The last line of the log is expected to end with this reason text.
                Assert.EndsWith(";API-Token nicht abrufbar", System.IO.File.ReadAllLines(TestEnvironment.LogPath).Last());
                Assert.False(System.IO.File.Exists(TestEnvironment.ResultPath));
            }
        }
    }
}
