using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RALDALIN.Client.Model.ErpAPI;
using RALDALIN.SDK.SymeVia;
using Xunit;

namespace RALDALIN.Tests.SDK.SymeVia
{
    public class SymeViaSDKTests
    {
        private const string TokenPath = "/raldalin/api/v1/token/get";

        // The token cache is shared per shop id, so every test uses its own shop.
        private static SymeViaLoginUser User(string url, int shopId)
        {
            return new SymeViaLoginUser { apiUrl = url, database = "db1", shopId = shopId, appId = "app1", secret = "s3cret" };
        }

        /// <summary>
        /// ExpireTime is a day ahead, so the fetched token stays cached for the next call.
        /// </summary>
        private static string TokenAnswer(string token)
        {
            return "{\"success\":true,\"code\":0,\"data\":{\"Token\":\"" + token + "\",\"ExpireTime\":\"" + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "\"}}";
        }

        /// <summary>
        /// The four strings are timestamp, nonce, body and secret, sorted ordinally and joined.
        /// Their SHA-256 over ASCII bytes is written as lower-case hex. Non-ASCII body characters
        /// would become '?' here.
        /// </summary>
        private static string ExpectedSign(LoopbackServer.Hit hit, string body)
        {
            var parts = new List<string> { hit.Headers["X-Timestamp"], hit.Headers["X-Nonce"], body, "s3cret" };
            parts.Sort(StringComparer.Ordinal);
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.ASCII.GetBytes(string.Concat(parts)))).Replace("-", "").ToLower();
        }

        [Fact]
        public void SaveSaleBill_FetchesASignedToken_ThenPostsTheSignedBill()
        {
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(200, h.Path == TokenPath
                ? TokenAnswer("tk-1")
                : "{\"success\":true,\"code\":0,\"data\":[{\"Vchcode\":5,\"Number\":\"XS5\",\"Success\":true}]}")))
            {
                var sdk = new SymeViaSDK(User(server.BaseUrl, 91001));

                var result = sdk.SaveSaleBill(new SymeViaBillAddParam { Number = "XS5" });

                Assert.Equal(2, server.Hits.Count);
                var token = server.Hits[0];
                Assert.Equal(TokenPath, token.Path);
                Assert.Equal("db1", token.Headers["X-ErpDataBase"]);
                Assert.Equal("91001", token.Headers["X-ShopId"]);
                // The token request is signed like any other request, with an empty body.
                Assert.Equal(ExpectedSign(token, ""), token.Headers["X-Signature"]);
                var bill = server.Hits[1];
                Assert.Equal("POST", bill.Method);
                Assert.Equal("/raldalin/api/v1/bill/sale", bill.Path);
                Assert.Equal("tk-1", bill.Headers["Authorization"]);
                Assert.Equal("app1", bill.Headers["X-App-Id"]);
                // The bill is sent wrapped in an "items" array.
                Assert.StartsWith("{\"items\":[{", bill.Body);
                Assert.Equal(ExpectedSign(bill, bill.Body), bill.Headers["X-Signature"]);
                Assert.True(result.success);
                Assert.Equal("XS5", result.data.Single().Number);
            }
        }

        [Theory]
        [InlineData(401, "{\"success\":false,\"code\":401}")]
        [InlineData(200, "{\"success\":false,\"code\":-401,\"message\":\"token expired\"}")]
        public void AnExpiredTokenAnswer_DropsTheCachedToken(int status, string expiredAnswer)
        {
            // tokens counts token fetches; bills counts bill calls, and only the first bill call
            // gets the expired answer.
            int bills = 0, tokens = 0;
            using (var server = new LoopbackServer(h =>
            {
                if (h.Path == TokenPath) return LoopbackServer.Answer(200, TokenAnswer("tk-" + ++tokens));
                return ++bills == 1
                    ? LoopbackServer.Answer(status, expiredAnswer)
                    : LoopbackServer.Answer(200, "{\"success\":true,\"code\":0,\"data\":[]}");
            }))
            {
                // Each case gets its own shop and so its own cached token: 91002 + 401 = 91403 and
                // 91002 + 200 = 91202.
                var sdk = new SymeViaSDK(User(server.BaseUrl, 91002 + status));

                var first = sdk.CancelSaleBill(new SymeViaBillCancelParam { Number = "XS6" });
                var second = sdk.CancelSaleBill(new SymeViaBillCancelParam { Number = "XS6" });

                // A 401 status may give no result at all, and a -401 code gives a failed one.
                Assert.True(first == null || !first.success);
                Assert.True(second.success);
                // The first call does not retry after the expired answer. The second call fetches
                // a fresh token and sends it.
                Assert.Equal(2, tokens);
                Assert.Equal("tk-2", server.Hits.Last().Headers["Authorization"]);
            }
        }

        [Fact]
        public void ATokenRefusal_ComesBackAsAFailedResult()
        {
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(200, "{\"success\":false,\"code\":1,\"message\":\"unknown app\"}")))
            {
                var sdk = new SymeViaSDK(User(server.BaseUrl, 91003));

                var result = sdk.SaveOrderBill(new SymeViaOrderBillAddParam());

                // After the token is refused, the bill is never posted. The result carries -1
                // instead of the token answer's code, but keeps its message.
                Assert.Single(server.Hits);
                Assert.False(result.success);
                Assert.Equal(-1, result.code);
                Assert.Equal("unknown app", result.message);
            }
        }
    }
}
