/*
 * Plain data holders that pair shop-side records (employees, salesmen, stores) with ERP-side
 * records. Each row carries its shop id, an int state and a message next to the paired fields.
 * There is also an upload-log shape for store, customer and employee links, and a row tying a
 * store to a store type. None of these classes has any logic; they only carry values between other
 * layers.
 */
namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 员工对区分类
    /// </summary>
    public class RaldalinEmployeeRelations
    {
        public int ID { get; set; }
        public string EcShopEmployeeID { get; set; }
        public string EcShopEmployeeNo { get; set; }
        public string EcShopEmployeeName { get; set; }
        /// <summary>
        /// The ERP id is an int while the shop-side employee id is a string, so matching the two
        /// needs a conversion on one side.
        /// </summary>
        public int ErpEtypeID { get; set; }
        public string ErpEtypeNo { get; set; }
        public string ERPType { get; set; }
        public string ErpEtypeName { get; set; }
        public string ErpEtypeTel { get; set; }
        public string CreateTime { get; set; }
        public int shopID { get; set; }
        public string Reason { get; set; }
        public int state { get; set; }
        public string message { get; set; }
    }
    /// <summary>
    /// Same mapping shape as RaldalinEmployeeRelations but keyed on the shop's salesman fields
    /// instead of employee fields.
    /// </summary>
    public class RaldalinEmployeeSalesManRelations
    {
        public int ID { get; set; }
        public string EcShopSalesManID { get; set; }
        public string EcShopSalesManNo { get; set; }
        public string EcShopSalesManName { get; set; }
        public int ErpEtypeID { get; set; }
        public string ERPType { get; set; }
        public string ErpEtypeNo { get; set; }
        public string ErpEtypeName { get; set; }
        public string ErpEtypeTel { get; set; }
        public string CreateTime { get; set; }
        public int shopID { get; set; }
        public string Reason { get; set; }
        public int state { get; set; }
        public string message { get; set; }
    }
    /// <summary>
    /// Every field here is a string, including the ids, State and ShopId, unlike the int-typed
    /// relation classes above. Values copied between them must be converted.
    /// </summary>
    public class RaldalinCustomerSalesManRelationUploadLog
    {
        public int ID { get; set; }
        public string EcShopStoreID { get; set; }
        public string EcShopStoreNo { get; set; }
        public string EcShopStoreName { get; set; }
        public string ErpBtypeID { get; set; }
        public string ErpBtypeNo { get; set; }
        public string ErpBtypeName { get; set; }
        public string EcShopEmployeeID { get; set; }
        public string EcShopEmployeeNo { get; set; }
        public string EcShopEmployeeName { get; set; }

        public string ErpEtypeId { get; set; }
        public string ErpEtypeNo { get; set; }
        public string ErpEtypeName { get; set; }

        public string CreateDate { get; set; }
        public string UpdateTime { get; set; }
        public string Message { get; set; }
        public string State { get; set; }
        public string ShopId { get; set; }
    }
    /// <summary>
    /// Pairs a store id with a store type id and name, all held as strings.
    /// </summary>
    public class EcShopStoreTypeInfo
    {
        public string StoreId { get; set; }
        public string StoreTypeId { get; set; }
        public string StoreTypeName { get; set; }

    }
}
