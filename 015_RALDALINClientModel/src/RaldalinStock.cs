using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinStock
    {
        /// <summary>
        /// Stock quantity of one accounting product in one accounting warehouse for a shop.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Erp商品编号
        /// </summary>
        public string ErpProductID { get; set; }
        /// <summary>
        /// Erp仓库
        /// </summary>
        public int ErpStorageID { get; set; }
        /// <summary>
        /// 库存
        /// </summary>
        public decimal Qty { get; set; }
        /// <summary>
        /// 电商店铺，查询日志的时候需要
        /// </summary>
        public int ShopID { get; set; }
        public DateTime CreateTime { get; set; }

        public DateTime UpdateTime { get; set; }
        /// <summary>
        /// 库存属性存的成本价
        /// </summary>
        public string ErpCostPrice { get; set; }
    }
}
