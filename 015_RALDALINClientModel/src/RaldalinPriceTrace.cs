/*
 * One price record for an ERP product and unit, tied to an Ecshop SKU and store, with price,
 * discounted price, discount rate and taxed price. It also gives display strings for the price and
 * for the creation time.
 */
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 价格跟踪
    /// </summary>
    public class RaldalinPriceTrace
    {
        public int ID { get; set; }

        public string ErpProductID { get; set; }
        public string ErpBtypeId { get; set; }
        public string ErpBtypeNo { get; set; }
        public string ErpBtypeName { get; set; }
        public string ErpProductNo { get; set; }
        public string ErpProductName { get; set; }
        /// <summary>
        /// 电商仓库的skuID
        /// </summary>
        public string EcShopSkuNo { get; set; }

        public string EcShopSkuName { get; set; }

        public int SkuId { get; set; }
        public string SkuOwnerId { get; set; }
        public int ProductID { get; set; }
        public string StypeId { get; set; }
        //电商仓库ID
        public int storeId { get; set; }
        public string storeName { get; set; }
        public int SyncQty
        {
            get;set;
        }

        

        public decimal Price { get; set; }

        public decimal DisPrice { get; set; }

        //媒介优惠率 erp优惠率
        public decimal DisCount { get; set; }

        /// <summary>
        /// A Price of exactly -1 shows the fixed text "已删除"; any other value, zero included, shows
        /// the number as decimal.ToString gives it.
        /// </summary>
        public string PriceStr {
            get {
                return Price == -1M ? "已删除" : Price.ToString();
                   }
        }

        
        public decimal TaxedPrice { get; set; }

        public int ErpUnitId { get; set; }

        public string ErpUnit { get; set; }

        public int ShopID { get; set; }

        /// <summary>
        /// Stored as a long, not a DateTime; CreateTimeStr turns it into a DateTime through
        /// DateTimeHelper.ToDateTime with the flag true and formats it as 24-hour year-month-day
        /// text.
        /// </summary>
        public long CreateTime { get; set; }

        public string CreateTimeStr { get { return DateTimeHelper.ToDateTime(this.CreateTime, true).ToString("yyyy-MM-dd HH:mm:ss"); } }

        public long UpdateTime { get; set; }

        public string itemUserCode { get; set; }

        public string ItemTypeId { get; set; }
        public string itemFullName { get; set; }
    }
}
