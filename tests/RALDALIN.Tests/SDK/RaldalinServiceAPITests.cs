/*
 * Tests RaldalinServiceAPI, CoreAPI and the two SignHelper classes against Loopback, an in-process
 * HTTP server that gives out queued answers in order and records every request. PointShopAt writes
 * ShopId's Web.config, so the shop's calls go to the loopback URL, and it must run before the API
 * is used. Fields splits a recorded form post into a dictionary, which AssertSigned checks against
 * a recomputed signature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using Xunit;

namespace RALDALIN.Tests.SDK
{
    public class RaldalinServiceAPITests
    {
        /// <summary>
        /// Fixed shop id whose Web.config PointShopAt rewrites; both server tests use it.
        /// </summary>
        const int ShopId = 91801;

        // The shop's own Web.config names its API server, as the sync service reads it.
        static void PointShopAt(string url)
        {
            var path = WebConfigHelper.GetWebConfigPath(ShopId.ToString());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path,
                "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"apiurl\" value=\"" + url + "\"/></appSettings></configuration>");
        }

        static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        // The sign is MD5 of every other field as lower-case key=value, sorted, then "secret=".
        static void AssertSigned(Dictionary<string, string> f, string secret)
        {
            // Ordinal ordering compares character codes, so the order does not depend on the
            // current culture.
            var pairs = f.Where(p => p.Key != "sign").Select(p => p.Key.ToLower() + "=" + p.Value).OrderBy(s => s, StringComparer.Ordinal);
            Assert.Equal(Md5(string.Concat(pairs) + "secret=" + secret), f["sign"]);
        }

        [Fact]
        public void OrderGetStatus_posts_a_signed_form_to_the_shop_server_and_keeps_the_identity_for_the_next_call()
        {
            // Two answers are queued, one for each of the two calls made below.
            using (var server = new Loopback("{\"code\":0,\"message\":\"\",\"result\":[{\"orderID\":\"O1\"}]}", "{\"code\":0,\"result\":null}"))
            {
                PointShopAt(server.Url);
                var api = new RaldalinServiceAPI("sec1", "tok1", ShopId);
                var result = api.OrderGetStatus(new Dictionary<string, string> { { "beginTime", "2024-01-01" } });

                Assert.Equal("O1", result.result.Single().orderID);
                var request = server.Requests[0];
                Assert.Equal("POST", request.Method);
                Assert.Equal("qctclient", request.Headers["raldalin-client-app"]);
                // The machine name travels base64-encoded in a header.
                Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(Environment.MachineName)), request.Headers["X-ComputerName"]);
                var f = Loopback.Fields(request);
                Assert.Equal("Order.GetStatus", f["method"]);
                Assert.Equal("tok1", f["accessToken"]);
                Assert.Equal(ShopId.ToString(), f["ecshop"]);
                Assert.Equal("1", f["version"]);
                Assert.Equal("json", f["format"]);
                Assert.Equal("2024-01-01", f["beginTime"]);
                AssertSigned(f, "sec1");

                // The second call reuses the same instance: the token carries over, and the extra
                // beginTime field from the first call must not.
                api.GetStoreList(new Dictionary<string, string>());
                var next = Loopback.Fields(server.Requests[1]);
                Assert.Equal("Store.GetAllStore", next["method"]);
                Assert.Equal("tok1", next["accessToken"]);
                Assert.False(next.ContainsKey("beginTime"));
                AssertSigned(next, "sec1");
            }
        }

        [Fact]
        public void An_access_token_sign_covers_the_timestamp_that_is_sent()
        {
            // The sign string is appid, timestamp and secret run together with no separators, then
            // hashed. Both SignHelper classes must produce the same value.
            var expected = Md5("appid=a1timestamp=1700000000000secret=s1");
            Assert.Equal(expected, RALDALIN.SDK.SignHelper.GetAccessTokenSign("a1", "s1", "1700000000000"));
            Assert.Equal(expected, RALDALIN.Client.Infrastructure.SignHelper.GetAccessTokenSign("a1", "s1", "1700000000000"));
        }

        [Fact]
        public void A_failed_answer_gives_no_result_and_a_call_without_token_is_refused()
        {
            using (var server = new Loopback().Answer(500, "oops"))
            {
                PointShopAt(server.Url);
                Assert.Null(new RaldalinServiceAPI("sec1", "tok1", ShopId).OrderGetStatus(new Dictionary<string, string>()));
                // A 500 answer yields null, and only one request was made.
                Assert.Single(server.Requests);
            }
            var noToken = new RaldalinServiceAPI("sec1");
            // An instance built without a token throws this Exception when a token-needing call is
            // made.
            Assert.Equal("请使用构造函数将accessToken传入", Assert.Throws<Exception>(() => noToken.OrderGetAll(new Dictionary<string, string>())).Message);
        }

        [Fact]
        public void Login_sends_the_user_encrypted_and_keeps_the_name_when_the_server_leaves_it_out()
        {
            using (var server = new Loopback("{\"code\":0,\"message\":\"\",\"result\":{\"ID\":5,\"UserName\":\"\"}}"))
            {
                var api = new CoreAPI();
                api.APIUrl = server.Url;
                var result = api.Login("u1", "p1");

                Assert.Equal(5, result.result.ID);
                // The server sent an empty UserName, and the result keeps the name passed to
                // Login.
                Assert.Equal("u1", result.result.UserName);
                var request = server.Requests.Single();
                // The is-encrypt header marks the data field as ciphertext. The test decrypts it
                // with InternalConst values in CBC mode, and the form is signed with InternalSign
                // as the secret.
                Assert.Equal("1", request.Headers["is-encrypt"]);
                var f = Loopback.Fields(request);
                Assert.Equal("User.Login", f["method"]);
                var sent = Newtonsoft.Json.JsonConvert.DeserializeObject<RaldalinUserResult>(
                    EncryptHelper.DecryptAES(f["data"], InternalConst.InternalSign, InternalConst.RaldalinClientAppId, CipherMode.CBC));
                Assert.Equal("p1", sent.Password);
                AssertSigned(f, InternalConst.InternalSign);
            }
        }
    }
}
