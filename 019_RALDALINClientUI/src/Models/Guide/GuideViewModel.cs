/*
 * Bundles the setup guide's settings: a SelectSetting for products plus grouped price,
 * storage-stock, customer and order settings, with no logic.
 */
using RALDALIN.Client.Model;

namespace RALDALIN.Client.UI.Models.Guide
{
    public class GuideViewModel
    {
        public SelectSetting ProductSyncSetting { get; set; }
        public PriceSyncSetting PriceSyncSetting { get; set; }
        public StorageStockSyncSetting StorageStockSyncSetting { get; set; }
        public CustomerSyncSetting CustomerSyncSetting { get; set; }
        public OrderSyncSetting OrderInfoSetting { get; set; }
    }
}
