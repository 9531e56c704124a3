using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Excel;

namespace RALDALIN.Client.Model.Excel
{
    /// <summary>
    /// 商品表
    /// </summary>
    public class ExcelForProductDto
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        [ImportExcel(0)]
        public string productID { set; get; }
        /// <summary>
        /// 商品编号
        /// </summary>
        [ImportExcel(1)]
        public string productNo { set; get; }
        /// <summary>
        /// 商品名称
        /// </summary>
        [ImportExcel(2)]
        public string productName { set; get; }
        /// <summary>
        /// 商品条形码
        /// </summary>
        [ImportExcel(3)]
        public string barCode { set; get; }
        /// <summary>
        /// 所有者类型
        /// </summary>
        [ImportExcel(4)]
        public string ownerType { set; get; }
        /// <summary>
        /// 所有者
        /// </summary>
        [ImportExcel(5)]
        public string ownerID { set; get; }
        /// <summary>
        /// 最小单位
        /// </summary>
        [ImportExcel(6)]
        public string unit { set; get; }
        /// <summary>
        /// 商品类型
        /// </summary>
        [ImportExcel(7)]
        public string productType { set; get; }

        /// <summary>
        /// 产品分类
        /// </summary>
        [ImportExcel(8)]
        public string productClass { set; get; }
        /// <summary>
        /// 品牌
        /// </summary>
        [ImportExcel(9)]
        public string productBrand { set; get; }
        /// <summary>
        /// 产品区域ID
        /// </summary>
        [ImportExcel(10)]
        public string productArea { set; get; }
        /// <summary>
        /// 是否销售
        /// </summary>
        [ImportExcel(11)]
        public string isonsale { set; get; }

        /// <summary>
        /// 是否停止采购
        /// </summary>
        [ImportExcel(12)]
        public string inrecycled { set; get; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [ImportExcel(13)]
        public string created { set; get; }
        /// <summary>
        /// 时间戳 
        /// </summary>
        [ImportExcel(14)]
        public string modified { set; get; }
        /// <summary>
        /// 商品图片
        /// </summary> 
        [ImportExcel(15)]
        public string productPicture { set; get; }
        /// <summary>
        /// 包装规格
        /// </summary>
        [ImportExcel(16)]
        public string packageSpec { get; set; }

        /// <summary>
        /// 副标题
        /// </summary>
        [ImportExcel(17)]
        public string viceTitle { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        [ImportExcel(18)]
        public string weight { get; set; }
        /// <summary>
        /// 保质期
        /// </summary>
        [ImportExcel(19)]
        public string shelfLife { get; set; }

        /// <summary>
        /// SKU列表
        /// </summary>
        public List<ExcelForSkulist> skuList { get; set; } = new List<ExcelForSkulist>();
        /// <summary>
        /// 商品单位列表
        /// </summary>
        public List<ExcelForUnit> units { get; set; } = new List<ExcelForUnit>();
    }
}
