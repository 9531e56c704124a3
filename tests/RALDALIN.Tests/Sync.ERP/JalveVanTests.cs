using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using Xunit;
using JalveVan = RALDALIN.Client.Business.Sync.ERP.Version.JalveVan;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// JalveVan: a line's taxed and net prices by the shop's tax type, and the older T+ login that takes
    /// over a session still open (EXSM0004) by logging in again and reports any other refusal.
    /// </summary>
    public class JalveVanTests
    {
        /// <summary>
        /// Tax type 0 keeps the amount as both prices; 1 takes it as net and adds 13 % (100 x 1.13
        /// = 113); 2 takes it as taxed and removes 13 % (113 / 1.13 = 100).
        /// </summary>
        [Theory]
        [InlineData(0, 113, 113, 113)]
        [InlineData(1, 100, 113, 100)]
        [InlineData(2, 113, 113, 100)]
        public void LineTaxFollowsTheShopsTaxType(int taxType, decimal amount, decimal taxed, decimal net)
        {
            var line = JalveVan.JalveVanOrderTaxHelper.GetBackTaxHelper(new RaldalinConfig { OrderTaxType = taxType }, 0.13m, amount, amount);

            Assert.Equal(taxed, line.TaxedMoney);
            Assert.Equal(taxed, line.TaxedPrice);
            Assert.Equal(net, line.disPrice);
        }

        [Fact]
        public void AnOpenLoginIsTakenOverByLoggingInAgain()
        {
            // The loopback serves its answers in order: first a 400 with code EXSM0004, then a
            // token for the second login.
            using (var server = new Loopback().Answer(400, "{\"code\":\"EXSM0004\",\"message\":\"online\"}").Answer(200, "{\"access_token\":\"t2\"}"))
            {
                var cfg = new RaldalinConfig { ExtInfo = new List<RaldalinExtConfig>() };
                foreach (var kv in new[] { new[] { "TPlusAPIUrl", server.Url }, new[] { "TPlusUser", "u1" }, new[] { "TPlusPsw", "p1" }, new[] { "TPlusAccountNumber", "001" } })
                    cfg.ExtInfo.Add(new RaldalinExtConfig { KeyWord = kv[0], KeyValue = kv[1] });

                var sdk = new JalveVan.V120.Order().GetYYSDK(null, cfg);

                Assert.Equal("t2", sdk.Token);
                // The token comes from the ReLogin call, made only after the plain login is
                // refused with EXSM0004.
                Assert.Equal(new[] { "/Authorization", "/Authorization/ReLogin" }, server.Requests.Select(r => r.Path).ToArray());
                Assert.Contains("\"AccountNumber\":\"001\"", server.Requests[0].Body);
            }
        }

        [Fact]
        public void ARefusedLoginIsReportedAndNotKept()
        {
            // Only the first call meets the refusal; the second answer is left for the next call.
            using (var server = new Loopback().Answer(400, "{\"code\":\"EXSM0001\",\"message\":\"wrong password\"}").Answer(200, "{\"access_token\":\"t2\"}"))
            {
                var cfg = new RaldalinConfig { ExtInfo = new List<RaldalinExtConfig>() };
                foreach (var kv in new[] { new[] { "TPlusAPIUrl", server.Url }, new[] { "TPlusUser", "u1" }, new[] { "TPlusPsw", "p1" }, new[] { "TPlusAccountNumber", "001" } })
                    cfg.ExtInfo.Add(new RaldalinExtConfig { KeyWord = kv[0], KeyValue = kv[1] });
                var buy = new JalveVan.V120.Buy();

                Assert.Equal("wrong password", Assert.Throws<RALDALIN.SDK.JalveVan.RestException>(() => buy.GetYYSDK(null, cfg)).Message);
                // The refusal is not kept, so the next call logs in again and gets the token.
                Assert.Equal("t2", buy.GetYYSDK(null, cfg).Token);
            }
        }
    }
}
