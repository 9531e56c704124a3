/*
 * Plain data shapes for the guide settings. SelectSetting pairs a Value string with a List of
 * KeyAndValue entries, and the price, storage-stock and order groups each hold several
 * SelectSetting instances. CustomerSyncSetting extends SelectSetting with SyncCustomerType.
 */
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.UI.Models.Guide
{
    public class SelectSetting
    {
        /// <summary>
        /// Value is set on its own; nothing here checks that it matches any Key or Value in List.
        /// </summary>
        public string Value { get; set; }
        public List<KeyAndValue> List { get; set; }
    }

    public class CustomerSyncSetting: SelectSetting
    {
        public string SyncCustomerType { get; set; }
    }

    public class PriceSyncSetting
    {
        public SelectSetting SalePriceSetting { get; set; }
        public SelectSetting MktPriceSetting { get; set; }
        public SelectSetting CostPriceSetting { get; set; }
    }
    public class StorageStockSyncSetting
    {
        public SelectSetting StorageSyncSetting { get; set; }
        public SelectSetting StockSyncSetting { get; set; }
    }
    
    public class OrderSyncSetting
    {
        public SelectSetting OrderTypeSetting { get; set; }
        public StypeInfo Stype { get; set; }
        public BtypeInfo Btype { get; set; }
        public EtypeInfo Etype { get; set; }
        public KtypeInfo Ktype { get; set; }
        public DtypeInfo Dtype { get; set; }
    }
    public class KeyAndValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }


}
