/*
 * Holds one shop SKU paired with an ERP product inside a specific database, identified by dbName
 * and dbInfoId. It also carries owner fields and creation and update times as strings.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinMultiProductRelations
    {
        public int ID { get; set; }
        /// <summary>
        /// Starts at 0, so 0 means no relation id has been assigned to this row.
        /// </summary>
        public int RelationId { get; set; } = 0;
        public int shopId { get; set; }
        public string dbName { get; set; }
        public int dbInfoId { get; set; }
        public string EcShopSkuID { get; set; }
        public string EcShopProductID { get; set; }
        public string EcShopSkuNo { get; set; }
        public string EcShopSkuName { get; set; }
        public string EcShopSpecification { get; set; }
        /// <summary>
        /// OwnerID is an int while the ERP product id is a string, so the two need different
        /// handling when they are compared or stored.
        /// </summary>
        public int OwnerID { get; set; }
        public string OwnerNo { get; set; }
        public string OwnerName { get; set; }
        public string ErpProductID { get; set; }
        public string ErpProductNo { get; set; }
        public string ErpProductName { get; set; }
        public string createTime { get; set; }
        public string updateTime { get; set; }
        /// <summary>
        /// 标记是否多库匹配关系
        /// 仅在多库修改关系时有用
        /// </summary>
        public bool IsMutiRelation { get; set; }

    }

}
