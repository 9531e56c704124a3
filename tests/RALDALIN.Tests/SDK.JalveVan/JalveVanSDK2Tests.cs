using System.Linq;
using RALDALIN.SDK.JalveVan;
using Xunit;

namespace RALDALIN.Tests.SDK.JalveVan
{
    public class JalveVanSDK2Tests
    {
        [Fact]
        public void SaleOrderCreate_posts_the_json_with_the_app_headers_and_returns_the_answer()
        {
            using (var server = new Loopback("{\"code\":\"0\",\"data\":\"SO-1\"}"))
            {
                // The last argument is the redirect URI, which is sent only on the token exchange.
                var sdk = new JalveVanSDK2(server.Url, "key1", "secret1", "sk", "open1", "http://cb");
                var answer = sdk.SaleOrderCreate("{\"dto\":{\"Code\":\"SO-1\"}}");

                Assert.Equal("{\"code\":\"0\",\"data\":\"SO-1\"}", answer);
                var request = server.Requests.Single();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/tplus/api/v2/saleOrder/Create", request.Path);
                // The JSON string is posted byte for byte, with no wrapping or re-serialising.
                Assert.Equal("{\"dto\":{\"Code\":\"SO-1\"}}", request.Body);
                Assert.Equal("key1", request.Headers["appKey"]);
                Assert.Equal("secret1", request.Headers["appSecret"]);
                Assert.Equal("open1", request.Headers["openToken"]);
            }
        }

        [Fact]
        public void GetPerpetualUserToken_trades_the_code_by_get_without_an_open_token()
        {
            using (var server = new Loopback("{\"code\":\"0\",\"result\":{\"access_token\":\"at\",\"refresh_token\":\"rt\"}}"))
            {
                // With a null open token, the openToken header must be left out entirely.
                var sdk = new JalveVanSDK2(server.Url, "key1", "secret1", "sk", null, "http://cb");
                var result = sdk.GetPerpetualUserToken("c1");

                Assert.Equal("at", result.result.access_token);
                Assert.Equal("rt", result.result.refresh_token);
                var request = server.Requests.Single();
                Assert.Equal("GET", request.Method);
                Assert.Equal("/auth/v2/getToken", request.Path);
                // The redirect URI appears in the query exactly as given, without escaping.
                Assert.Equal("redirectUri=http://cb&code=c1&grantType=authorization_code", request.Query);
                Assert.Null(request.Headers["openToken"]);
            }
        }

        [Fact]
        public void An_error_answer_is_returned_without_line_breaks_or_backslashes()
        {
            // On a 400 the error body is still returned, but with CR, LF and every backslash
            // removed. For example, "bad\\path" becomes "badpath" and the result is no longer
            // parsed JSON.
            using (var server = new Loopback().Answer(400, "{\"code\":\"E1\",\r\n\"message\":\"bad\\\\path\"}"))
            {
                var sdk = new JalveVanSDK2(server.Url, "key1", "secret1", "sk", "open1", "");
                Assert.Equal("{\"code\":\"E1\",\"message\":\"badpath\"}", sdk.PartnerCreate("{}"));
            }
        }
    }
}
