/*
 * Pairs each to-do count with a menu link. Every count property of the base class has a matching
 * ...Url property that holds a name and a route, so each number comes with the page it belongs to.
 */
namespace RALDALIN.Client.Model.Report
{
    public class RaldalinGetTodoStatisticResult : RaldalinGetTodoStatistic
    {
        public BaseMenuModel OrderTotalUrl { get; set; }
        public BaseMenuModel OrderSyncFailedCountUrl { get; set; }
        public BaseMenuModel OrderSendGoodsFailedCountUrl { get; set; }
        public BaseMenuModel ProductTotalUrl { get; set; }
        public BaseMenuModel ProductSyncFailedCountUrl { get; set; }
        public BaseMenuModel BasePriceSyncFailedCountUrl { get; set; }
        public BaseMenuModel PreSalePriceSyncFailedCountUrl { get; set; }
        public BaseMenuModel PriceTraceSyncFailedCountUrl { get; set; }
        public BaseMenuModel CustomerTotalUrl { get; set; }
        public BaseMenuModel CustomerSyncFailedCountUrl { get; set; }
    }
}
