using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.Model;
using RALDALIN.SDK.FxS3.ModelParam;
using Xunit;

namespace RALDALIN.Tests.SDK.FxS3
{
    /// <summary>
    /// Version 1.2 AES-encrypts the content and RSA-encrypts the AES key and app secret to the
    /// server key. V2 instead sends a plain form signed with MD5.
    /// </summary>
    public class IxsaVanS3SDKTests
    {
        /// <summary>The 1.2 client, with the client key pair (a fixed key in the product) set by the test.</summary>
        private class TestSdk : IxsaVanS3SDK
        {
            public TestSdk(IxsaVanS3SDKConfig cfg, string clientPrivateKey) : base(cfg)
            {
                // The test holds this private key's pair, so it can encrypt the reply's AES key in
                // a form the client can read.
                clientprivatekey = clientPrivateKey;
            }
            /// <summary>
            /// These expose the client's own AES helpers, so the test builds and reads content with
            /// exactly the scheme the client uses.
            /// </summary>
            public string AesEncrypt(string source, string key) { return Encrypt(source, key); }
            public string AesDecrypt(string source, string key) { return Descrypt(source, key); }
        }

        private static RSACryptoServiceProvider NewRsa()
        {
            // Each test gets fresh 1024-bit pairs, exported as Base64 CSP blobs, which is the form
            // the config and client key take.
            return new RSACryptoServiceProvider(1024);
        }

        private static string Rsa(RSACryptoServiceProvider rsa, string text, bool encrypt)
        {
            // This mirrors the client's RSA: UTF-16 text, PKCS#1 v1.5 padding (no OAEP), and
            // Base64 output.
            return encrypt
                ? Convert.ToBase64String(rsa.Encrypt(Encoding.Unicode.GetBytes(text), false))
                : Encoding.Unicode.GetString(rsa.Decrypt(Convert.FromBase64String(text), false));
        }

        private static Dictionary<string, string> Form(string body)
        {
            // The body is split on the first '=' only, because Base64 values can end in '='. '+'
            // is turned into a space before unescaping, as form encoding requires.
            return body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
        }

        private static IxsaVanS3SDKConfig Config(string url, RSACryptoServiceProvider server)
        {
            // ExportCspBlob(false) exports only the public key, so the client can encrypt to the
            // server but never decrypt.
            return new IxsaVanS3SDKConfig { APIUrl = url, APPID = "app1", AppSecret = "sec1", Token = "tok1", AESKey = "aeskey-0123456789", ServerPublicKey = Convert.ToBase64String(server.ExportCspBlob(false)) };
        }

        [Fact]
        public void SaleOrderBillSave_SendsEncryptedForm_AndDecryptsTheEncryptedAnswer()
        {
            var serverRsa = NewRsa();
            var clientRsa = NewRsa();
            // The handler needs the client's AES helper, so sdk is declared first and assigned
            // before any request is sent.
            TestSdk sdk = null;
            using (var server = new LoopbackServer(h =>
            {
                var replyKey = "reply-aes-key";
                var body = "{\"Errors\":null,\"Result\":{\"BillNumberid\":42,\"Message\":\"saved\"}}";
                // The reply brings its own AES key, RSA-encrypted to the client key. The client
                // has to recover that key first, then decrypt Result with it.
                return LoopbackServer.Answer(200, JsonConvert.SerializeObject(new { AESKey = Rsa(clientRsa, replyKey, true), Result = sdk.AesEncrypt(body, replyKey) }));
            }))
            {
                sdk = new TestSdk(Config(server.BaseUrl, serverRsa), Convert.ToBase64String(clientRsa.ExportCspBlob(true)));

                var result = sdk.SaleOrderBillSave(new FxERPS3SaleOrderIndex { BillCode = "XS-1", Details = new List<FxERPS3SaleOrderDetailsItem>() });

                var hit = server.Hits.Single();
                Assert.Equal("/FxApi/ApiGateway.Gspx", hit.Path);
                Assert.StartsWith("application/x-www-form-urlencoded", hit.ContentType);
                var form = Form(hit.Body);
                Assert.Equal("app1", form["appid"]);
                // The method name is lowercased, so "FxApi.AllocateToken" becomes
                // "fxapi.allocatetoken".
                Assert.Equal("fxapi.saleorderbill.save", form["method"]);
                Assert.Equal("1.2", form["version"]);
                Assert.Equal("tok1", form["token"]);
                Assert.Equal("aeskey-0123456789", Rsa(serverRsa, form["aeskey"], false));
                Assert.Equal("sec1", Rsa(serverRsa, form["appsecret"], false));
                // The content is a JSON object with the order under the key "fxS3Order".
                var content = JsonConvert.DeserializeObject<Dictionary<string, FxERPS3SaleOrderIndex>>(sdk.AesDecrypt(form["content"], "aeskey-0123456789"));
                Assert.Equal("XS-1", content["fxS3Order"].BillCode);
                Assert.Equal(42, result.Result.BillNumberid);
            }
        }

        [Fact]
        public void AllocateToken_SendsNoTokenOrContent_AndReturnsAPlainAnswerAsIs()
        {
            var serverRsa = NewRsa();
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(200, "{\"Token\":\"new\"}")))
            {
                var sdk = new IxsaVanS3SDK(Config(server.BaseUrl, serverRsa));

                // No token exists yet for this call, so neither token nor content is sent. A reply
                // without an AESKey is returned unchanged.
                var answer = sdk.ToServer("FxApi.AllocateToken", new { });

                var form = Form(server.Hits.Single().Body);
                Assert.Equal("fxapi.allocatetoken", form["method"]);
                Assert.False(form.ContainsKey("token"));
                Assert.False(form.ContainsKey("content"));
                Assert.Equal("sec1", Rsa(serverRsa, form["appsecret"], false));
                Assert.Equal("{\"Token\":\"new\"}", answer);
            }
        }

        [Fact]
        public void ToServer_ReturnsTheErrorBodyOfAFailedCall()
        {
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(500, "gateway down")))
            {
                var sdk = new IxsaVanS3SDK(Config(server.BaseUrl, NewRsa()));

                // A failed call returns its error body as the answer instead of throwing.
                Assert.Equal("gateway down", sdk.ToServer("FxApi.SaleBill.Save", new { }));
            }
        }

        private static string Md5Upper(string text)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }

        [Fact]
        public void V2SaleBillSave_SignsThePlainForm_AndReadsContentOfASuccess()
        {
            var content = JsonConvert.SerializeObject(new { Result = new { BillNumberid = 9, Message = "ok" }, Errors = new object[0] });
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(200, JsonConvert.SerializeObject(new { Code = "SUCCESS", Content = content }))))
            {
                var sdk = new IxsaVanS3SDKV2(server.BaseUrl, "app1", "sec1", "tok1");

                var result = sdk.SaleBillSave(new FxERPS3SaleIndex { BillCode = "XS-2", Details = new List<FxERPS3SaleDetail>() }, false);

                var form = Form(server.Hits.Single().Body);
                Assert.Equal("fxapi.salebill.save", form["method"]);
                Assert.Equal("tok1", form["token"]);
                Assert.Equal("XS-2", JsonConvert.DeserializeObject<FxERPS3SaleIndex>(form["content"]).BillCode);
                // the sign covers only the fields before it, sorted by key, blank values left out
                var signed = new[] { "appid", "appkey", "charset", "content", "encrytype", "format", "signtype", "timestamp", "version" };
                // The pairs are joined as key=value with '&', using the values exactly as sent,
                // and the sign is the uppercase hex MD5 of that text.
                Assert.Equal(Md5Upper(string.Join("&", signed.Select(k => k + "=" + form[k]))), form["sign"]);
                // Code "SUCCESS" maps to 0, and the Content string is parsed as the result.
                Assert.Equal(0, result.Code);
                Assert.Equal(9, result.Result.BillNumberid);
            }
        }

        [Fact]
        public void V2SaleBillPass_ReportsTheServerMessageOfAFailure()
        {
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(200, "{\"Code\":\"Error\",\"Msg\":\"stock short\"}")))
            {
                var sdk = new IxsaVanS3SDKV2(server.BaseUrl, "app1", "sec1", "tok1");

                // Passing true selects the pass method instead of save.
                var result = sdk.SaleBillSave(new FxERPS3SaleIndex { BillCode = "XS-3" }, true);

                Assert.Equal("fxapi.salebill.pass", Form(server.Hits.Single().Body)["method"]);
                // Any other code maps to 1, with no result and the server's Msg as the only error.
                Assert.Equal(1, result.Code);
                Assert.Null(result.Result);
                Assert.Equal("stock short", result.Errors.Single().ErrorMessage);
            }
        }
    }
}
