using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using Xunit;
using YYU8 = RALDALIN.Client.Business.Sync.ERP.Version.YYU8;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// U8 keeps unit rates as fractions of the big unit; YYU8 V101's unit list turns them round
    /// for a SKU with several units whose smallest rate is at most 1: that unit becomes 1 and the
    /// largest becomes 1 / smallest, rounded up.
    /// </summary>
    public class YYU8Tests
    {
        [Fact]
        public void FractionalUnitRatesAreTurnedRound()
        {
            var units = new List<ErpSkuUnitInfo>
            {
                new ErpSkuUnitInfo { skuId = "A", skuUnitRate = 0.3m },
                new ErpSkuUnitInfo { skuId = "A", skuUnitRate = 1m },
                new ErpSkuUnitInfo { skuId = "B", skuUnitRate = 0.5m },
                new ErpSkuUnitInfo { skuId = "C", skuUnitRate = 2m },
                new ErpSkuUnitInfo { skuId = "C", skuUnitRate = 6m },
            };
            typeof(YYU8.V101.ExtractProduct).GetMethod("ChangeUnitRate", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new YYU8.V101.ExtractProduct(), new object[] { new PageResult<List<ErpSkuUnitInfo>> { data = units } });

            Assert.Equal(new[] { 1m, 4m, 0.5m, 2m, 6m }, units.Select(u => u.skuUnitRate));
        }
    }
}
