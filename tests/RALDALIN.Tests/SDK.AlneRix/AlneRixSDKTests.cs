using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RALDALIN.SDK.AlneRix;
using RALDALIN.SDK.AlneRix.Param;
using Xunit;

namespace RALDALIN.Tests.SDK.AlneRix
{
    /// <summary>
    /// These tests run the AlneRix client against a loopback server, so no outside endpoint is
    /// contacted.
    /// </summary>
    public class AlneRixSDKTests
    {
        [Fact]
        public void AddOrder_posts_the_order_as_json_with_the_account_and_reads_the_bill_id()
        {
            using (var server = new Loopback("{\"flag\":true,\"billid\":\"XS-9\",\"msg\":\"\"}"))
            {
                // The username is set to "other" on purpose, because the body must carry the
                // account given to the constructor ("user1") rather than this value.
                var order = new ParamAddOrder
                {
                    username = "other",
                    bill = new BillInfo { customerid = "C1", sourceid = "T100" },
                    goodsjson = new List<GoodsItem> { new GoodsItem { goodsid = "G1", unitnum = "2" } }
                };
                var result = new AlneRixSDK(server.Url.TrimEnd('/'), "user1", "tok1").AddOrder(order);

                // The answer's flag and billid fields are read straight into the result.
                Assert.True(result.flag);
                Assert.Equal("XS-9", result.billid);
                var request = server.Requests.Single();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/sales/interface/addOrder.do", request.Path);
                var body = JObject.Parse(request.Body);
                // The constructor's account and token are added to the order body itself, not to
                // headers.
                Assert.Equal("user1", (string)body["username"]);
                Assert.Equal("tok1", (string)body["token"]);
                Assert.Equal("T100", (string)body["bill"]["sourceid"]);
                Assert.Equal("G1", (string)body["goodsjson"][0]["goodsid"]);
            }
        }

        /// <summary>
        /// None of these cases has a server behind it, so each one must throw ArgumentNullException
        /// before any request is made.
        /// </summary>
        [Fact]
        public void Missing_settings_or_order_parts_are_refused_before_any_request()
        {
            // A whitespace-only URL counts as missing, the same as an empty or null setting.
            Assert.Throws<ArgumentNullException>(() => new AlneRixSDK(" ", "u", "t"));
            Assert.Throws<ArgumentNullException>(() => new AlneRixSDK("http://unused", "", "t"));
            Assert.Throws<ArgumentNullException>(() => new AlneRixSDK("http://unused", "u", null));
            var sdk = new AlneRixSDK("http://unused", "u", "t");
            Assert.Throws<ArgumentNullException>(() => sdk.AddOrder(null));
            // This order has a goods list but no bill, and the next line checks the reverse case.
            Assert.Throws<ArgumentNullException>(() => sdk.AddOrder(new ParamAddOrder { goodsjson = new List<GoodsItem>() }));
            Assert.Throws<ArgumentNullException>(() => sdk.AddOrder(new ParamAddOrder { bill = new BillInfo() }));
        }
    }
}
