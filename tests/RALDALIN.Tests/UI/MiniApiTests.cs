using RALDALIN.Client.Business.Sync.MyDBHelper;
using Xunit;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// The mini program's endpoint: the x-target-method header names handler and method, the JSON
    /// body is the method's one parameter, and the reply carries errorCode.
    /// </summary>
    public class MiniApiTests
    {
        private static string Call(string method, string body, int? shopId) =>
            UiSite.Run(new global::RALDALIN.Client.UI.MiniAPI.api(), "/MiniAPI/api.ashx", "", shopId, body, new[] { "x-target-method", method });

        [Fact]
        public void IndexStatistics_counts_the_shops_failed_products()
        {
            const int shopId = 93102;
            UiSite.Shop(shopId);
            // One failed product inside the queried range, so the count must be exactly 1.
            DataBaseHelper.GetDB(shopId.ToString()).ExecSQL($"insert into RaldalinProductFail(CreateTime,ErpProductID,message,ShopID,state) values('2024-05-01','P1','no unit',{shopId},'0')");

            var json = Call("DataQueryHandler.IndexStatistics", "{\"startTime\":\"2024-05-01\",\"endTime\":\"2024-05-31\"}", shopId);

            Assert.StartsWith("{\"errorCode\":0,", json);
            Assert.Contains("\"failProductCount\":1", json);
        }

        [Theory]
        [InlineData("DataQueryHandler.IndexStatistics", "{\"startTime\":\"2024-05-01\"}", 93102, "错误信息：开始时间和时间参数异常")]
        [InlineData("DataQueryHandler.IndexStatistics", "{}", null, "错误信息：登录凭证信息已过期,请重新登录")]
        [InlineData("IndexStatistics", "{}", null, "错误信息：不支持接口类型:IndexStatistics")]
        public void Refuses_bad_calls(string method, string body, int? shopId, string message)
        {
            if (shopId.HasValue) UiSite.Shop(shopId.Value);
            Assert.Equal("{\"errorCode\":-1,\"errorMsg\":\"" + message + "\"}", Call(method, body, shopId));
        }
    }
}
