/*
 * Links one shop store to an ERP Btype record inside one database named by dbName and dbInfoId.
 * This lets a shop keep a separate mapping per database. RelationId stays 0 unless it is set
 * explicitly.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinMultiCustomerRelations
    {
        public int ID { get; set; }
        public int RelationId { get; set; } = 0;
        public int shopId { get; set; }
        public string dbName { get; set; }
        public int dbInfoId { get; set; }
        public string EcShopStoreID { get; set; }
        public string EcShopStoreNo { get; set; }
        public string EcShopStoreName { get; set; }
        public string ErpBtypeID { get; set; }
        public string ErpBtypeNo { get; set; }
        public string ErpBtypeName { get; set; }
        public string createTime { get; set; }
        public string updateTime { get; set; }
    }

}
