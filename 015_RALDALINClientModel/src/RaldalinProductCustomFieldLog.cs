/*
 * One log row for syncing an ERP product's custom fields, kept as a single string, to an Ecshop
 * product, with SyncState and ErrorMsg holding the outcome.
 */
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinProductCustomFieldLog
    {
        public int Id { get; set; }

        public int ShopId { get; set; }

        public string ErpProductId { get; set; }

        public string ErpProductNo { get; set; }

        public string ErpProductName { get; set; }

        public string CustomFields { get; set; }

        public int SyncState { get; set; }

        public string ErrorMsg { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime UpdateTime { get; set; }

        public string EcShopProductId { get; set; }
    }
}
