/*
 * Lists choices for syncing cost price: none, real-time cost, or latest purchase price.
 */
using System.ComponentModel;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    public enum ECostPriceType
    {
        [Description("不同步成本价格")]
        OutSync = 0,
        [Description("实时成本")]
        RealTimeCostPrice,
        [Description("最近采购价格")]
        LatestBuyPrice
    }
}
