using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.SDK.SELDAZO.ModelParam;
using Xunit;

namespace RALDALIN.Tests.SDK.SELDAZO
{
    public class CJLWMSSDKTests
    {
        [Fact]
        public void SaleOrderAdd_PostsSignedJsonToMethodPath_AndReadsTheAnswer()
        {
            using (var server = new LoopbackServer(h => LoopbackServer.Answer(200, "{\"result\":true,\"msg\":\"ok\",\"data\":{\"order_Id\":7,\"orderCode\":\"SO-7\"}}")))
            {
                // The URL gets a trailing space and the secret is padded on both sides. The
                // expected signature below uses "secret1" unpadded, so the SDK must trim both
                // before signing.
                var sdk = new CJLWMSSDK(server.BaseUrl + " ", " secret1 ", "app1");

                var result = sdk.Sale_OrderAdd(new WMSParamSaleOrderAdd { storeOrderCode = "E100", consignorCode = "C1" });

                var hit = server.Hits.Single();
                Assert.Equal("POST", hit.Method);
                Assert.Equal("/api/outbound/order/add", hit.Path);
                Assert.Contains("\"storeOrderCode\":\"E100\"", hit.Body);
                Assert.Equal("client", hit.Headers["apiType"]);
                Assert.Equal("app1", hit.Headers["appKey"]);
                // signature = MD5 of every character of appId+appSecret+timestamp+nonce+body, sorted ascending
                var chars = ("app1" + "secret1" + hit.Headers["timestamp"] + hit.Headers["nonce"] + hit.Body).ToList();
                // Sorted by character code, an ordinal order, so the result does not depend on the
                // culture.
                chars.Sort((a, b) => a - b);
                using (var md5 = MD5.Create())
                {
                    var expected = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(chars)))).Replace("-", "");
                    Assert.Equal(expected, hit.Headers["signature"]);
                }
                // The SDK's nonce is always 11 characters long.
                Assert.Equal(11, hit.Headers["nonce"].Length);
                Assert.True(result.result);
                Assert.Equal("SO-7", result.data.orderCode);
            }
        }
    }
}
