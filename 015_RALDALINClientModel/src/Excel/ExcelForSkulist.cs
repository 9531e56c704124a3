using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Excel;

namespace RALDALIN.Client.Model.Excel
{
    /// <summary>
    /// 商品SKU项
    /// </summary>
    public class ExcelForSkulist
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        [ImportExcel(0)]
        public string productID { get; set; }
        /// <summary>
        /// skuID
        /// </summary>
        [ImportExcel(1)]
        public string skuID { get; set; }
        /// <summary>
        /// SKU编码
        /// </summary>
        [ImportExcel(2)]
        public string skuNo { get; set; }
        /// <summary>
        /// SKU名称
        /// </summary>
        [ImportExcel(3)]
        public string skuName { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        [ImportExcel(4)]
        public string price { get; set; }
        /// <summary>
        /// 市场价
        /// </summary>
        [ImportExcel(5)]
        public string mktPrice { get; set; }
        /// <summary>
        /// 商品成本
        /// </summary>
        [ImportExcel(6)]
        public string cost { get; set; }
        /// <summary>
        /// 条形码
        /// </summary>
        [ImportExcel(7)]
        public string barCode { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        [ImportExcel(8)]
        public string specification { get; set; }
        /// <summary>
        /// SKU图片
        /// </summary>
        [ImportExcel(9)]
        public string skuPicture { get; set; }
        /// <summary>
        /// 所有者类型
        /// </summary>
        [ImportExcel(10)]
        public string ownerType { get; set; }
        /// <summary>
        /// 所有者ID
        /// </summary>
        [ImportExcel(11)]
        public string ownerID { get; set; }
        /// <summary>
        /// 厂家编码
        /// </summary>
        [ImportExcel(12)]
        public string ownerNo { get; set; }
        /// <summary>
        /// 厂家名称
        /// </summary>
        [ImportExcel(13)]
        public string ownerName { get; set; }

        /// <summary>
        /// 副标题
        /// </summary>
        [ImportExcel(14)]
        public string viceTitle { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        [ImportExcel(15)]
        public string weight { get; set; }

        /// <summary>
        /// 商品保质期
        /// </summary>
        [ImportExcel(16)]
        public string shelfLife { get; set; }

        /// <summary>
        /// 包装规格
        /// </summary>
        [ImportExcel(17)]
        public string packageSpec { get; set; }

        /// <summary>
        /// 库位商品列表
        /// </summary>
        public List<ExcelForSkuStock> skuStockList { get; set; } = new List<ExcelForSkuStock>();
        /// <summary>
        /// 商品单位列表
        /// </summary>
        public List<ExcelForUnit> units { get; set; } = new List<ExcelForUnit>();
    }
}
