using System;
using System.IO;
using System.Net;
using RALDALIN.PlatformServer;
using RALDALIN.SDK;
using Xunit;

namespace RALDALIN.Tests.SDK
{
    // 018's CoreAPI against the platform stand-in (stubs/RALDALIN.PlatformServer), started on a
    // free loopback port with an accounts file of the test's own.
    public class PlatformServerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, accounts
        /// file and server.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "platform-" + Guid.NewGuid().ToString("N"));
        readonly PlatformApiServer server;

        public PlatformServerTests()
        {
            Directory.CreateDirectory(dir);
            var accounts = Path.Combine(dir, "accounts.json");
            // EcshopAuthorityText is a JSON object stored as a string, so its quotes are escaped
            // inside the verbatim literal.
            File.WriteAllText(accounts, @"{""users"":[{""ID"":7,""UserName"":""u7"",""Password"":""pw7"",
                ""RaldalinUserEcshop"":[{""ID"":70,""UserID"":7,""EcshopName"":""S70"",""EcshopType"":3,""EcshopAuthorityText"":""{\""isSyncProduct\"":\""1\""}""}]}]}");
            int port = Loopback.FreePort();
            server = new PlatformApiServer(port, accounts);
        }

        CoreAPI Api()
        {
            return new CoreAPI { APIUrl = server.Url };
        }

        [Fact]
        public void Login_with_the_right_password_gives_the_user_and_then_their_shops()
        {
            var login = Api().Login("u7", "pw7");

            Assert.Equal(0, login.code);
            Assert.Equal(7, login.result.ID);
            Assert.Equal("u7", login.result.UserName);
            // The password is never echoed back in the login answer.
            Assert.Null(login.result.Password);
            // The shop list is looked up by the ID the login returned.
            var shop = Assert.Single(Api().GetShopListByUserId(login.result.ID));
            Assert.Equal(70, shop.ID);
            Assert.Equal("S70", shop.EcshopName);
            Assert.Equal(3, shop.EcshopType);
            Assert.Equal("{\"isSyncProduct\":\"1\"}", shop.EcshopAuthorityText);
        }

        [Theory]
        [InlineData("u7", "wrong")]
        [InlineData("nobody", "pw7")]
        public void A_wrong_password_or_user_is_refused(string user, string password)
        {
            var login = Api().Login(user, password);

            Assert.NotEqual(0, login.code);
            Assert.Null(login.result);
        }

        // 018's own Get calls with nothing posted: answered in the shape their result class reads,
        // lists empty, so the client returns them rather than throwing.
        [Fact]
        public void Gets_with_nothing_posted_give_empty_lists()
        {
            // A fresh client for each call, so nothing carries over from one call to the next.
            // Shop 70 is the one in the accounts file.
            Func<RaldalinServiceAPI> api = () => new RaldalinServiceAPI("secret", "token", 70) { APIUrl = server.Url };

            Assert.Empty(api().GetPayManner());
            var keywords = api().GetDesensitizeData();
            Assert.Equal(0, keywords.code);
            Assert.Empty(keywords.result);
            Assert.Empty(keywords.blackList);
        }

        public void Dispose()
        {
            server.Dispose();
            // This runs after the server is disposed; the recursive delete takes the accounts file
            // with it.
            Directory.Delete(dir, true);
        }
    }
}
