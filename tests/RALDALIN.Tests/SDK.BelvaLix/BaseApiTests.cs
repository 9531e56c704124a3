/*
 * Drives BaseApi against LoopbackServer, an in-process HTTP listener that records each request as
 * a Hit and answers with the status and body its handler returns. Parameters builds the extension
 * config that BaseApi is constructed from: the target Url, a receiving-system id, and an AppConfig
 * JSON array of app numbers with keys and secrets, from which orgId picks one. Requests arrive as
 * multipart form posts. FormFields pulls the simple fields out of the body, and Payload
 * base64-decodes the data field into JSON. Replies are base64 JSON as well, so every handler
 * encodes its answer with Base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RALDALIN.Client.Model;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.BelvaLix.Model;
using RALDALIN.SDK.BelvaLix.Param;
using Xunit;

namespace RALDALIN.Tests.SDK.BelvaLix
{
    public class BaseApiTests
    {
        private static ParameterInformation Parameters(string url, string orgId)
        {
            // There are two apps with distinct keys and secrets, so a test can tell which one the
            // orgId selected.
            var appConfig = "[{\"ErpAppNo\":\"01\",\"ErpAppId\":\"key01\",\"ErpAppSecret\":\"pw01\"},{\"ErpAppNo\":\"02\",\"ErpAppId\":\"key02\",\"ErpAppSecret\":\"pw02\"}]";
            return new ParameterInformation(new List<RaldalinExtConfig>
            {
                new RaldalinExtConfig { KeyWord = "Url", KeyValue = url },
                new RaldalinExtConfig { KeyWord = "ReceivingSystemIdentification", KeyValue = "EAS" },
                new RaldalinExtConfig { KeyWord = "AppConfig", KeyValue = appConfig },
            }, orgId);
        }

        private static Dictionary<string, string> FormFields(string multipartBody)
        {
            // Each match takes a part's name header, the blank line after it, and the value up to
            // the next CRLF. A value that spans lines does not match, and a repeated field name
            // would make ToDictionary throw.
            return Regex.Matches(multipartBody, "name=\"(\\w+)\"\r\n\r\n(.*?)\r\n").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private static JObject Payload(LoopbackServer.Hit hit)
        {
            // The data field is base64 of UTF-8 JSON. Decoding it gives the envelope, which holds
            // the interface type, the receiving-system id and the interface data.
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(FormFields(hit.Body)["data"])));
        }

        [Fact]
        public void PushOrder_PostsTheSignedBase64Envelope_AndDecodesTheAnswer()
        {
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(200, Base64("{\"success\":true,\"code\":0,\"message\":\"received\"}"))))
            {
                // orgId 02 selects the second app, so the form must carry key02 and be signed with
                // pw02.
                var api = new BaseApi(Parameters(server.BaseUrl + "/eas/api", "02"));

                var result = api.PushOrder(new OrderRequest { OnlineSalesOrderNumber = "T1001" }, "1");

                var hit = server.Hits.Single();
                Assert.Equal("/eas/api", hit.Path);
                Assert.StartsWith("multipart/form-data; boundary=", hit.ContentType);
                var form = FormFields(hit.Body);
                Assert.Equal("key02", form["appkey"]);
                Assert.Equal("1", form["ver"]);
                using (var md5 = MD5.Create())
                {
                    // The sign is the MD5 of timestamp, then the still-encoded data, then the app
                    // secret. BitConverter gives upper-case hex pairs joined by dashes, and the
                    // dashes are stripped.
                    var expected = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(form["timestamp"] + form["data"] + "pw02"))).Replace("-", "");
                    Assert.Equal(expected, form["sign"]);
                }
                var payload = Payload(hit);
                Assert.Equal("网上销售订单", (string)payload["接口类型"]);
                Assert.Equal("EAS", (string)payload["接收系统标识"]);
                Assert.Equal("T1001", (string)payload["接口数据"]["网上销售单号"]);
                // Success and Message come from the success and message fields of the decoded
                // answer.
                Assert.True(result.Success);
                Assert.Equal("received", result.Message);
            }
        }

        [Fact]
        public void PushGoods_PostsTheRequestAsAGoodsQuery_AndDecodesThePage()
        {
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(200, Base64("{\"DataCount\":1,\"Details\":[{\"GoodsCode\":\"G1\"}]}"))))
            {
                var api = new BaseApi(Parameters(server.BaseUrl + "/eas/api", "01"));

                var result = api.PushGoods(new GoodsRequest { GoodsCode = "G1", PageIndex = 1, PageSize = 50 }, "1");

                var hit = server.Hits.Single();
                Assert.Equal("/eas/api", hit.Path);
                // Payload parses the recorded body again on each call, so calling it twice is
                // harmless.
                Assert.Equal("商品信息增量", (string)Payload(hit)["接口类型"]);
                Assert.Equal("G1", (string)Payload(hit)["接口数据"]["GoodsCode"]);
                Assert.Equal("G1", result.Details.Single().GoodsCode);
            }
        }

        [Fact]
        public void GetGoodsStock_PostsOncePerCompanyUnit_AndKeepsOnlySuccessfulReplies()
        {
            using (var server = new LoopbackServer(h =>
            {
                // The handler reads the company unit of the first detail and answers success only
                // for unit A, so the two replies can be told apart.
                var unit = (string)Payload(h)["接口数据"]["明细"][0]["公司机构"];
                var ok = unit == "A" ? "true" : "false";
                return LoopbackServer.Answer(200, Base64("{\"success\":" + ok + ",\"details\":[{\"CorporateInstitutions\":\"" + unit + "\",\"skuCode\":\"S-" + unit + "\",\"qty\":\"3\"}]}"));
            }))
            {
                var api = new BaseApi(Parameters(server.BaseUrl, "01"));
                var request = new GoodsStockRequest
                {
                    Details = new List<GoodsStockDetailRequest>
                    {
                        new GoodsStockDetailRequest { CorporateInstitutions = "A", GoodsNumber = "1" },
                        new GoodsStockDetailRequest { CorporateInstitutions = "B", GoodsNumber = "2" },
                        new GoodsStockDetailRequest { CorporateInstitutions = "A", GoodsNumber = "3" },
                    }
                };

                // Three details cover two units. The two expected posts, with both A lines in one
                // request, show the details are grouped by CorporateInstitutions.
                var result = api.GetGoodsStock(request, "1");

                Assert.Equal(2, server.Hits.Count);
                Assert.Equal(2, Payload(server.Hits.Single(h => (string)Payload(h)["接口数据"]["明细"][0]["公司机构"] == "A"))["接口数据"]["明细"].Count());
                // B's reply said success false and is left out of the result. Only A's detail
                // remains, and the overall result still reports success.
                Assert.True(result.Success);
                Assert.Equal("S-A", result.details.Single().skuCode);
            }
        }

        [Fact]
        public void ReturnOrderState_IsAskedForUnderTheFieldNamesOfTheOtherRequests()
        {
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(200, Base64("{\"success\":true,\"code\":0,\"state\":\"已审核\"}"))))
            {
                var api = new BaseApi(Parameters(server.BaseUrl, "01"));

                // BasePush takes the request type, result type and interface type string directly.
                // The test checks that this request's properties go out under the same field names
                // the order and stock requests use.
                var result = api.BasePush<ReturnOrderStateRequest, OrderStatusResult>(new ReturnOrderStateRequest { CorporateInstitutions = "01", OnlineSalesOrderNumber = "R1" }, "网上销售订单退货状态", "1");

                var sent = Payload(server.Hits.Single())["接口数据"];
                Assert.Equal("01", (string)sent["公司机构"]);
                Assert.Equal("R1", (string)sent["网上销售单号"]);
                Assert.Equal("已审核", result.State);
            }
        }

        [Fact]
        public void FindOrderStatus_IsAskedForAsAnOrderStatusQuery()
        {
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(200, Base64("{\"success\":true,\"code\":0,\"state\":\"已审核\"}"))))
            {
                var result = new BaseApi(Parameters(server.BaseUrl, "01")).FindOrderStatus(new OrderStatesRequest { CorporateInstitutions = "01", OnlineSalesOrderNumber = "T1" }, "1");

                Assert.Equal("网上销售订单状态", (string)Payload(server.Hits.Single())["接口类型"]);
                Assert.Equal("已审核", result.State);
            }
        }

        [Fact]
        public void PushOrder_ReturnsNullWhenTheServerFails()
        {
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(500, "internal error")))
            {
                var api = new BaseApi(Parameters(server.BaseUrl, "01"));

                // A 500 answer makes PushOrder return null rather than throw, so callers must
                // check for null.
                Assert.Null(api.PushOrder(new OrderRequest { OnlineSalesOrderNumber = "T1002" }, "1"));
            }
        }
    }
}
