using System;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.API;
using Xunit;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// The open API's single entry (API.ashx): a request is answered only when its Sign is the MD5 of
    /// its other parameters with the token owner's app secret; "method" then names class and action.
    /// </summary>
    public class OpenApiTests
    {
        private const int ShopId = 93103;
        private const string Token = "token-93103";
        private static readonly RaldalinUserResult Owner = new RaldalinUserResult
        {
            ID = 93, appId = "0123456789abcdef", appsercet = "fedcba9876543210fedcba9876543210",
            RaldalinUserEcshop = new[] { new RaldalinUserEcshopResult { ID = ShopId } }.ToList(),
        };

        private static string Call(string query, string sign)
        {
            // Only the marker "signed" is replaced by a computed signature: each parameter becomes
            // lower-cased key=URL-decoded value, signed with the owner's app secret. Any other
            // value is sent unchanged, and null sends no Sign at all.
            if (sign == "signed")
                sign = SignHelper.Sign(query.Split('&').Select(p => p.Split('=')).Select(p => p[0].ToLower() + "=" + HttpUtility.UrlDecode(p[1])).ToArray(), Owner.appsercet);
            // The token is registered for Owner before the request runs, so accessToken resolves
            // to this app's secret.
            return UiSite.Run(new global::RALDALIN.Client.UI.API.API(), "/API/API.ashx", query + (sign == null ? "" : "&Sign=" + sign), null,
                prepare: () => new APIBase().Set(Token, Owner));
        }

        [Fact]
        public void Signed_call_gets_the_shops_connection_settings_encrypted_with_the_app_secret()
        {
            var dbFile = UiSite.Shop(ShopId);
            var json = Call($"method=LANMENEX.Shop.GetErpConnectInfo&accessToken={Token}&ecshop={ShopId}", "signed");

            var reply = JObject.Parse(json);
            Assert.Equal(0, (int)reply["code"]);
            // The data field comes back encrypted and opens only with the owner's app secret and
            // app id in CBC mode.
            var settings = JObject.Parse(EncryptHelper.DecryptAES((string)reply["data"], Owner.appsercet, Owner.appId, CipherMode.CBC));
            Assert.Equal(dbFile, (string)settings["dbServer"]);
            Assert.Equal("Sqlite", (string)settings["erpdbtype"]);
        }

        /// <summary>
        /// A missing Sign and a wrong Sign are told apart by their error codes, 4 and 1.
        /// </summary>
        [Theory]
        [InlineData(null, 4)]         // no Sign
        [InlineData("0badc0de", 1)]   // Sign that doesn't match
        public void Unsigned_calls_are_refused(string sign, int errorCode)
        {
            var json = Call($"method=LANMENEX.Shop.GetErpConnectInfo&accessToken={Token}&ecshop={ShopId}", sign);
            Assert.StartsWith("{\"errorCode\":" + errorCode + ",", json);
        }
    }
}
