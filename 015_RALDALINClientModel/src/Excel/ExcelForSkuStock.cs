using RALDALIN.Client.Infrastructure.Excel;


namespace RALDALIN.Client.Model.Excel
{
    /// <summary>
    /// Sku库位商品
    /// </summary>
    public class ExcelForSkuStock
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
        /// 仓库ID
        /// </summary>
        [ImportExcel(2)]
        public string storageID { set; get; }
        /// <summary>
        /// 数量
        /// </summary>
        [ImportExcel(3)]
        public string qty { set; get; }

    }
}
