namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 即时库存模型
    /// </summary>
    public class StockInfo
    {
        /// <summary>
        /// Shop whose stock this row belongs to.
        /// </summary>
        public int shopId { set; get; }

        /// <summary>
        ///  数量精度
        /// </summary>
        public string Prec { get; set; }

        /// <summary>
        /// 商品ID
        /// </summary>
        public string ErpProductID { set; get; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string ErpProductNo { set; get; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string ErpProductName { set; get; }

        /// <summary>
        /// 商品规则
        /// </summary>
        public int ErpSizeId { set; get; } = 0;

        /// <summary>
        /// 商品颜色
        /// </summary>
        public int ErpColorId { set; get; } = 0;

        /// <summary>
        /// 商品扩展
        /// </summary>
        public int ErpKWId { set; get; } = 0;

        /// <summary>
        /// 商品明细ID
        /// </summary>
        public int Krec { set; get; } = 0;

        /// <summary>
        /// 仓库ID
        /// </summary>
        public string ErpStorageID { set; get; }

        /// <summary>
        /// 仓库编码
        /// </summary>
        public string ErpStorageNo { set; get; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string ErpStorageName { set; get; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public string Qty { get; set; } = "0";

        /// <summary>
        /// 虚拟购物车
        /// </summary>
        public string VirtualQty { get; set; } = "0";

        /// <summary>
        /// 草稿购物车
        /// </summary>
        public string RaldalinDraftQty { get; set; } = "0";

        /// <summary>
        /// 商品SKUID
        /// </summary>
        public string EcShopSkuID { set; get; }

        /// <summary>
        /// 商品SKU编码
        /// </summary>
        public string EcShopSkuNo { set; get; }

        /// <summary>
        /// 商品SKU名称
        /// </summary>
        public string EcShopSkuName { set; get; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string EcShopSpecification { set; get; }

        /// <summary>
        /// 店铺仓库ID
        /// </summary>
        public string EcShopStorageID { set; get; }

        /// <summary>
        /// 往来单位ID
        /// </summary>
        public int OwnerID { set; get; } = 0;

        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { set; get; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime { set; get; }

        /// <summary>
        /// 更新时间戳 数据传输用使用
        /// </summary>
        public long RaldalinUpdateTime { set; get; }

        /// <summary>
        /// 同步提示
        /// </summary>
        public string Msg { set; get; }

        /// <summary>
        /// 数据状态 0,没有同步  1 已同步   2 同步失败
        /// </summary>
        public int State { set; get; }
        /// <summary>
        /// 成本价
        /// </summary>
        public string ErpCostPrice { set; get; }

        /// <summary>
        /// Item code, type id and full name as read from the ERP item table.
        /// </summary>
        public string itemUserCode { set; get; }
        public string ItemTypeId { set; get; }
        public string itemFullName { set; get; }
    }
}
