using RALDALIN.Client.Infrastructure.Excel;

namespace RALDALIN.Client.Model.Excel
{
    //店铺供应商对应关系Excel模型
    public class ExcelForSupplierRelationDto
    {
        /// <summary>
        /// 电商平台的供应商ID
        /// </summary>
        [ImportExcel(0)]
        public string EcShopSupplierID { get; set; }

        /// <summary>
        /// 电商平台的供应商编号
        /// </summary>
        [ImportExcel(1)]
        public string EcShopSupplierNo { get; set; }

        /// <summary>
        /// 电商平台的供应商名称
        /// </summary>
        [ImportExcel(2)]
        public string EcShopSupplierName { get; set; }

        /// <summary>
        /// ERP的供应商编号
        /// </summary>
        [ImportExcel(3)]
        public string ErpBtypeNo { get; set; }
    }
}
