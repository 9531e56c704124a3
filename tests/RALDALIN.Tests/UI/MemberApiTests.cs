using System;
using System.Linq;
using System.Web;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.API;
using Xunit;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// The open API's member calls (API.ashx, method LANMENEX.Member.*) answer with what the shop's
    /// ERP version does; a version that lacks the member says so instead of answering as if the ERP
    /// held no data.
    /// </summary>
    public class MemberApiTests
    {
        private const int ShopId = 93125;
        private const string Token = "token-93125";
        private static readonly RaldalinUserResult Owner = new RaldalinUserResult
        {
            ID = 95, appId = "0123456789abcdef", appsercet = "fedcba9876543210fedcba9876543210",
            RaldalinUserEcshop = new[] { new RaldalinUserEcshopResult { ID = ShopId } }.ToList(),
        };

        [Fact]
        public void Integral_of_a_version_without_member_integral_is_reported_not_implemented()
        {
            UiSite.Shop(ShopId);
            WebConfigHelper.SetShopAppSetting(ShopId, "Version", "JWPOS.Base");
            var query = $"method=LANMENEX.Member.GetIntegral&accessToken={Token}&ecshop={ShopId}&data={HttpUtility.UrlEncode("{\"cardNo\":\"C-001\"}")}";
            var sign = SignHelper.Sign(query.Split('&').Select(p => p.Split('=')).Select(p => p[0].ToLower() + "=" + HttpUtility.UrlDecode(p[1])).ToArray(), Owner.appsercet);

            var json = UiSite.Run(new global::RALDALIN.Client.UI.API.API(), "/API/API.ashx", query + "&Sign=" + sign, null,
                prepare: () => new APIBase().Set(Token, Owner));

            Assert.Equal("{\"errorCode\":-10000000,\"errorMsg\":\"" + new NotImplementedException().Message + "\"}", json);
        }
    }
}
