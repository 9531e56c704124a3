using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 更新产品列表
    /// </summary>
    public class SkuListResult
    {
        /// <summary>
        /// 记录总数
        /// </summary>
        public string total { get; set; }
        /// <summary>
        /// 每页面显示记录数
        /// </summary>
        public string pageSize { get; set; }
        /// <summary>
        /// 页数
        /// </summary>
        public string pageCount { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public string currentPage { get; set; }
        /// <summary>
        /// sku 产品列表
        /// </summary>
        public List<SkuModel> skuList { get; set; }
    }
    /// <summary>
    /// sku 产品信息
    /// </summary>
    public class SkuModel
    {
        /// <summary>
        /// skuID
        /// </summary>
        public string skuID { get; set; }
        /// <summary>
        /// productID
        /// </summary>
        public string productID { get; set; }
        
        /// <summary>
        /// 货号
        /// </summary>
        public string skuNo { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string skuName { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// 市场参考价
        /// </summary>
        public string mktPrice { get; set; }
        /// <summary>
        /// 进货价
        /// </summary>
        public string cost { get; set; }
        /// <summary>
        /// 条形码
        /// </summary>
        public string barCode { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string specification { get; set; }
        /// <summary>
        /// 库存信息
        /// </summary>
        public List<SkuStockModel> skuStockList { get; set; }
        /// <summary>
        /// 销售单位列表
        /// </summary>
        public List<SkuUnitModel> units { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string skuPicture { get; set; }
        /// <summary>
        /// 所属机构ID
        /// </summary>
        public string ownerID { get; set; }
        /// <summary>
        /// 所属机构类型(0=总部，1=门店)
        /// </summary>
        public string ownerType { get; set; }
        /// <summary>
        /// 所属机构号
        /// </summary>
        public string ownerNo { get; set; }
        /// <summary>
        /// 所属机构名
        /// </summary>
        public string ownerName { get; set; }
    }

    /// <summary>
    /// 单位信息
    /// </summary>
    public class SkuUnitModel
    {
        /// <summary>
        /// 单位名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 与基本单位的换算比例
        /// </summary>
        public string rate { get; set; }
        /// <summary>
        /// 是否是基本单位
        /// </summary>
        public string baseUnit { get; set; }
        /// <summary>
        /// 单位的价格
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// 单位条码
        /// </summary>
        public string barCode { get; set; }
    }
    /// <summary>
    /// 库存信息
    /// </summary>
    public class SkuStockModel
    {
        /// <summary>
        /// SKUID
        /// </summary>
        public string skuID { get; set; }
        /// <summary>
        /// 产品ID
        /// </summary>
        public string productID { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string storageID { get; set; }       
        /// <summary>
        /// 有效库存
        /// </summary>
        public string qty { get; set; }
    }
}
