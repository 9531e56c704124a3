using RALDALIN.Client.Infrastructure.Excel;

namespace RALDALIN.Client.Model.Excel
{
    /// <summary>
    /// 商品单位项
    /// </summary>
    public class ExcelForUnit
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        [ImportExcel(0)]
        public string productID { set; get; }
        /// <summary>
        /// skuID
        /// </summary>
        [ImportExcel(1)]
        public string skuID { set; get; }
        /// <summary>
        /// 单位名称
        /// </summary>
        [ImportExcel(2)]
        public string name { set; get; }
        /// <summary>
        /// 单位比率
        /// </summary>
        [ImportExcel(3)]
        public string rate { get; set; }
        /// <summary>
        /// 是否基本单位
        /// </summary>
        [ImportExcel(4)]
        public string baseUnit { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        [ImportExcel(5)]
        public string price { get; set; }
        /// <summary>
        /// 条形码
        /// </summary>
        [ImportExcel(6)]
        public string barCode { get; set; }
    }
}
