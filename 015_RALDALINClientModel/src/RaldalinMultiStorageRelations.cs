/*
 * Pairs a shop storage with an ERP storage inside one database identified by DbName and DbInfoId.
 * Unlike the customer and product variants, both storage ids here are ints and property names are
 * Pascal case.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinMultiStorageRelations
    {
        public int ID { get; set; }
        public int RelationId { get; set; } = 0;
        public int ShopId { get; set; }
        public string DbName { get; set; }
        public int DbInfoId { get; set; }
        public int EcShopStorageID { get; set; }
        public string EcShopStorageNo { get; set; }
        public string EcShopStorageName { get; set; }
        public int ErpStorageID { get; set; }
        public string ErpStorageNo { get; set; }
        public string ErpStorageName { get; set; }
        public string CreateTime { get; set; }
        public string UpdateTime { get; set; }
    }

}
