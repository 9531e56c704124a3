using RALDALIN.Client.Infrastructure.Excel;

namespace RALDALIN.Client.Model.Excel
{
    //店铺客户对应关系Excel模型
    public class ExcelForCustomerRelationDto
    {
        /// <summary>
        /// 电商平台的客户ID
        /// </summary>
        [ImportExcel(0)]
        public string EcShopStoreID { get; set; }

        /// <summary>
        /// 电商平台的客户编号
        /// </summary>
        [ImportExcel(1)]
        public string EcShopStoreNo { get; set; }

        /// <summary>
        /// 电商平台的客户名称
        /// </summary>
        [ImportExcel(2)]
        public string EcShopStoreName { get; set; }

        /// <summary>
        /// ERP的客户编号
        /// </summary>
        [ImportExcel(3)]
        public string ErpBtypeNo { get; set; }
    }
}
