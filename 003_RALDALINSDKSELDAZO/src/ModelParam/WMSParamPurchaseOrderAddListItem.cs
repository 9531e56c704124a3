/*
 * One purchase order line inside WMSParamPurchaseOrderAdd.Purchase_OrderList. Like its parent,
 * every field is a string, so the caller formats numbers, dates and flags.
 */
namespace RALDALIN.SDK.SELDAZO.ModelParam
{
    public class WMSParamPurchaseOrderAddListItem
    {
        public string OrderList_Id { get; set; }
        /// <summary>
        /// Order_Id repeats the parent's id but is not filled from it automatically.
        /// </summary>
        public string Order_Id { get; set; }
        public string SourceType { get; set; }
        public string SourceMainID { get; set; }
        public string SourceListID { get; set; }
        public string Product_Id { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string ProductModel { get; set; }
        public string ProductSpec { get; set; }
        public string SpecAlias { get; set; }
        public string ProductBarCode { get; set; }
        /// <summary>
        /// Quantity, EnterQuantity and ReturnQuantity are independent strings, and no relation
        /// between them is checked or computed here.
        /// </summary>
        public string Quantity { get; set; }
        public string EnterQuantity { get; set; }
        public string Overcharges { get; set; }
        public string PurchasePrice { get; set; }
        /// <summary>
        /// PurchaseMoney, RatePrice and RateMoney are not derived from price, quantity or Rate
        /// here; each is sent exactly as set.
        /// </summary>
        public string PurchaseMoney { get; set; }
        public string RelationCode { get; set; }
        public string BatchNumber { get; set; }
        public string ProduceDate { get; set; }
        public string ShelfLifeDate { get; set; }
        public string NoReceivingDate { get; set; }
        public string PlateCode { get; set; }
        public string Rate { get; set; }
        public string RatePrice { get; set; }
        public string RateMoney { get; set; }
        public string ReturnQuantity { get; set; }
        public string CustomProduct { get; set; }
        public string SingleSignCode { get; set; }
        public string AppendParameter { get; set; }
        public string DeliveryDate { get; set; }
        public string SmallUnit { get; set; }
        public string URL { get; set; }
        public string DeclareNo { get; set; }
        public string FromOrderIds { get; set; }
        public string BigUnit { get; set; }
        /// <summary>
        /// UnitConvertText is not built from UnitConvert, BigUnit or SmallUnit, so the caller keeps
        /// them in step.
        /// </summary>
        public string UnitConvert { get; set; }
        public string UnitConvertText { get; set; }
        public string Enable { get; set; }
        public string Remark { get; set; }
        public string CreateID { get; set; }
        public string Creator { get; set; }
        public string CreateDate { get; set; }
        public string ModifyID { get; set; }
        public string Modifier { get; set; }
        public string ModifyDate { get; set; }
        public string SourceId { get; set; }
        public string RecordAction { get; set; }
    }
}
