using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.Model;
using RALDALIN.SDK.RENMETRA.ModelParam;
using Xunit;

namespace RALDALIN.Tests.SDK.RENMETRA
{
    /// <summary>
    /// Every CMSQAPI request is a signed form carrying the account, database and API parameter from
    /// the settings.
    /// </summary>
    public class CMSQAPITests
    {
        static RENMETRAApiInfo Info(string url)
        {
            return new RENMETRAApiInfo
            {
                UserId = "u1",
                DBName = "db1",
                SignKey = "key1",
                ApiServerAddress = url,
                ApiParam = "ap",
                ExpirationTime = DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss")
            };
        }

        static string Md5(string text)
        {
            // This produces lowercase hex, and the sign checks compare ignoring case.
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        // The sign is MD5 of every other field as key+value in key order, then the sign key.
        static void AssertSigned(Dictionary<string, string> f, string signKey)
        {
            // Keys are sorted in ordinal order, so capitals sort before lowercase. For example,
            // apiparam "ap" then dbname "db1" gives "apiparamapdbnamedb1…", and the sign key goes
            // at the end.
            var text = string.Concat(f.Keys.Where(k => k != "sign").OrderBy(k => k, StringComparer.Ordinal).Select(k => k + f[k]));
            Assert.Equal(Md5(text + signKey), f["sign"], ignoreCase: true);
        }

        [Fact]
        public void SaleOrderAdd_posts_a_signed_sale_order_and_reads_the_bill_id()
        {
            using (var server = new Loopback("{\"code\":1207,\"message\":\"\",\"response\":[]}"))
            {
                // 6 is sent as the process type unchanged, while SaleOrderAdd fixes vchtype at
                // 151.
                var result = new CMSQAPI(Info(server.Url)).SaleOrderAdd(new ParamSaleOrderAdd { number = "SO-1" }, 6);

                Assert.Equal(1207, result.code);
                var f = Loopback.Fields(server.Requests.Single());
                Assert.Equal("151", f["vchtype"]);
                Assert.Equal("6", f["processtype"]);
                Assert.Equal("GraspCMServerApi", f["managename"]);
                Assert.Equal("db1", f["dbname"]);
                Assert.Equal("ap", f["apiparam"]);
                Assert.Equal("SO-1", (string)JObject.Parse(f["billdata"])["number"]);
                AssertSigned(f, "key1");
            }
        }

        [Fact]
        public void A_refused_bill_is_sent_once_more_under_the_new_manager_name_and_both_errors_are_kept()
        {
            // The first reply has code 0, which triggers one retry under the ".dll" manager name.
            // The second reply fails as well.
            using (var server = new Loopback(
                "{\"code\":0,\"message\":\"A\",\"response\":[{\"errormessage\":\"e1\"}]}",
                "{\"code\":-1,\"message\":\"B\",\"response\":[{\"errormessage\":\"e2\"}]}"))
            {
                var result = new CMSQAPI(Info(server.Url)).BuyAdd(new ParamBuyAdd { number = "B-1" });

                var sent = server.Requests.Select(Loopback.Fields).ToList();
                Assert.Equal(2, sent.Count);
                Assert.Equal("34", sent[0]["vchtype"]);
                Assert.Equal("GraspCMServerApi", sent[0]["managename"]);
                Assert.Equal("GraspCMServerApi.dll", sent[1]["managename"]);
                // The retry is signed again because managename changed.
                AssertSigned(sent[1], "key1");
                // Messages are joined newest first with ';', and errors are listed in the same
                // order.
                Assert.Equal("B;A", result.message);
                Assert.Equal(new[] { "e2", "e1" }, result.response.Select(r => r.errormessage));
            }
        }

        [Fact]
        public void A_retry_that_gets_no_answer_gives_back_the_first_refusal()
        {
            // Here the retry gets a 500, so the result falls back to the first refusal alone.
            using (var server = new Loopback("{\"code\":0,\"message\":\"A\",\"response\":[]}").Answer(500, "oops"))
            {
                var result = new CMSQAPI(Info(server.Url)).BuyAdd(new ParamBuyAdd { number = "B-2" });

                Assert.Equal(2, server.Requests.Count);
                Assert.Equal("A", result.message);
            }
        }

        [Fact]
        public void OutOrderQuery_asks_for_sale_bills_and_reads_the_typed_page()
        {
            using (var server = new Loopback("{\"code\":1,\"message\":\"\",\"pagecount\":3,\"response\":[{\"vchcode\":77,\"vchtype\":11}]}"))
            {
                var result = new CMSQAPI(Info(server.Url)).OutOrderQuery(new ParamBillQuery { Number = "N1" });

                Assert.Equal(3, result.pagecount);
                Assert.Equal(77, result.response.Single().vchcode);
                var f = Loopback.Fields(server.Requests.Single());
                Assert.Equal("DlySaleData", f["paramkey"]);
                // OutOrderQuery fixes the paramkey and puts VchType 11 into paramjson.
                Assert.Equal(11, (int)JObject.Parse(f["paramjson"])["VchType"]);
                AssertSigned(f, "key1");
            }
        }

        [Fact]
        public void Version_225_signs_the_first_request_with_the_new_manager_name()
        {
            using (var server = new Loopback("{\"code\":9,\"message\":\"\",\"response\":[]}"))
            {
                // CMSQAPI225 uses the ".dll" name from the first request. A code of 9 causes no
                // retry, so only one request is sent.
                var result = new CMSQAPI225(Info(server.Url)).OtherInOrderAdd(new ParamOtherInOrder());

                Assert.Equal(9, result.code);
                var f = Loopback.Fields(server.Requests.Single());
                Assert.Equal("140", f["vchtype"]);
                Assert.Equal("GraspCMServerApi.dll", f["managename"]);
                AssertSigned(f, "key1");
            }
        }

        [Fact]
        public void The_client_refuses_settings_without_account_or_database()
        {
            // Missing settings throw CMSQAPIException, not an argument exception, and a
            // whitespace-only account counts as missing.
            Assert.Throws<CMSQAPIException>(() => new CMSQAPI(null));
            var noUser = Info("http://unused/");
            noUser.UserId = " ";
            Assert.Equal("客户账号为空", Assert.Throws<CMSQAPIException>(() => new CMSQAPI(noUser)).Message);
            var noDb = Info("http://unused/");
            noDb.DBName = "";
            Assert.Equal("数据库名称为空", Assert.Throws<CMSQAPIException>(() => new CMSQAPI(noDb)).Message);
        }

        [Fact]
        public void GetSignKey_posts_json_signed_with_the_app_secret()
        {
            using (var server = new Loopback("{\"RetCode\":0,\"RetMsg\":\"{\\\"SignKey\\\":\\\"sk\\\"}\"}"))
            {
                var api = new RENMETRAConfigAPI();
                // Only the URL is set here, and AppKey and SercretKey keep the values the class
                // starts with.
                api.APIUrl = server.Url;
                var result = api.GetSignKey();

                Assert.Equal("{\"SignKey\":\"sk\"}", result.RetMsg);
                var body = JObject.Parse(server.Requests.Single().Body);
                Assert.Equal("graspcm.cmapi.getsignstr", (string)body["MethodName"]);
                Assert.Equal(api.AppKey, (string)body["AppKey"]);
                string rand = (string)body["RandamStr"];
                // The random string is always 11 digits.
                Assert.Matches("^[0-9]{11}$", rand);
                var compact = DateTime.ParseExact((string)body["InvalidTime"], "yyyy-MM-dd HH:mm:ss", null).ToString("yyyyMMddHHmmss");
                // The sign uses InvalidTime with dashes, spaces and colons removed. It is hashed
                // over the fields in the fixed order AppKey, InvalidTime, RandamStr, followed by
                // the secret.
                Assert.Equal(Md5("AppKey" + api.AppKey + "InvalidTime" + compact + "RandamStr" + rand + api.SercretKey), (string)body["SignStr"], ignoreCase: true);
            }
        }
    }
}
