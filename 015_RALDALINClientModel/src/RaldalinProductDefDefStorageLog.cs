/*
 * Records how one shop SKU and its shop storage slot map to an ERP product and an ERP storage
 * slot, with a state and a message, and exposes both timestamps as ready-formatted text.
 */
using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 商品仓位数据
    /// </summary>
    public class RaldalinProductDefDefStorageLog
    {
        /// <summary>
        /// 数据主键
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        ///  店铺识别码
        /// </summary>
        public int ShopID { get; set; }

        public string EcShopProductId { get; set; }

        public string EcShopSkuId { get; set; }

        public string EcShopSkuNo { get; set; }

        public string EcShopSkuName { get; set; }

        public string EcShopStorageID { get; set; }

        public string EcShopStorageNo { get; set; }

        public string EcShopStorageName { get; set; }

        public string ErpProductId { get; set; }

        public string ErpProductNo { get; set; }

        public string ErpProductName { get; set; }

        public string ErpStorageID { get; set; }

        public string ErpStorageNo { get; set; }

        public string ErpStorageName { get; set; }

        public string Message { get; set; }

        public string State { get; set; }

        public System.DateTime CreateTime { get; set; }

        public string CreateTimeStr { get {
                // Recomputed on every read, with no setter; the pattern gives a 24-hour,
                // zero-padded value, and ':' follows the current culture's time separator.
                return CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            } }

        public System.DateTime UpdateTime { get; set; }

        public string UpdateTimeStr {
            get
            {
                // Uses the same format as CreateTimeStr; an unset UpdateTime yields the
                // DateTime.MinValue text, not an empty string.
                return UpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
    }
}
