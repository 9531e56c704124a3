/*
 * Models order data in several shapes. OrdersListResult pages OrderIndexResult orders, and
 * OrderDetailListResult pairs an order id with its item list. OrderIndexCommonResult holds the
 * header fields shared by orders and child orders, including a ParentOrderId that falls back to
 * orderID when unset. OrderIndexResult adds item and child-order lists, and each
 * OrderChildrensResult adds ChildOrderItemsResult lines that extend OrderDetailResult.
 * OrderIndexResult and OrderDetailResult both offer a shallow Clone. Amounts, quantities, statuses
 * and times are strings.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 订单返回数据列表
    /// </summary>
    public class OrdersListResult
    {
        public int total { get; set; }
        public int currentPage { get; set; }
        public int pageSize { get; set; }
        public int pageCount { get; set; }
        /// <summary>
        /// Null when not assigned.
        /// </summary>
        public List<OrderIndexResult> orders { get; set; }
    }

    /// <summary>
    /// 订单详情返回
    /// </summary>
    public class OrderDetailListResult
    {
        /// <summary>
        /// Spelled orderId with a lowercase d, unlike orderID on the other order types, so the two
        /// are distinct properties.
        /// </summary>
        public string orderId { get; set; }
        public List<OrderDetailResult> orderItems { get; set; }
    }

    /// <summary>
    /// 子订单、订单列表数据内容行，公用
    /// </summary>
    public class OrderIndexCommonResult
    {
        /// <summary>
        /// Backing field for ParentOrderId. It is null until set, and the getter treats an empty
        /// string the same as unset.
        /// </summary>
        private string _ParentOrderId;

        public string orderID { get; set; }
        public string source { get; set; }
        public string userID { get; set; }
        public string userType { get; set; }
        public string userCode { get; set; }
        public string userName { get; set; }
        public string userIdCard { get; set; }
        public string createTime { get; set; }
        public string modifyTime { get; set; }
        public string ReceiveTime { get; set; }
        public string DeliveryTime { get; set; }
        public string itemsQty { get; set; }
        public string addName { get; set; }
        public string addTel { get; set; }
        public string addMobile { get; set; }
        public string addProvince { get; set; }
        public string addCity { get; set; }
        public string addDistrict { get; set; }
        public string addStreet { get; set; }
        public string addAddr { get; set; }
        public string addZip { get; set; }
        public string longitude { get; set; }
        public string latitude { get; set; }
        public string dlyFee { get; set; }
        public string itemsFee { get; set; }
        public string pmtFee { get; set; }
        public string couponFaceValue { get; set; }
        public string finalFee { get; set; }
        public string tradeStatus { get; set; }
        public string payStatus { get; set; }
        public string buyerMemo { get; set; }
        public string sellerMemo { get; set; }
        public string payMent { get; set; }
        public string payMannerID { get; set; }
        public string payName { get; set; }
        /// <summary>
        /// 开票
        /// </summary>
        public string taxcompany { get; set; }

        public string payedDateTime { get; set; }
        public string logicStatus { get; set; }
        public string dlyCorpCode { get; set; }
        public string dlyCorpName { get; set; }
        public string waybill { get; set; }
        public string salesmanID { get; set; }
        public string salesmanMobile { get; set; }
        public string salesmanName { get; set; }
        public string createrId { get; set; }
        public string createrName { get; set; }
        public string StorageId { get; set; }
        public string StorageName { get; set; }

        /// <summary>
        /// Reading returns the stored parent id, or orderID when that id is null or empty, so an
        /// order without a parent reports itself as its own parent. For example, with orderID "A1"
        /// and nothing set, the getter returns "A1". After setting "P9" it returns "P9", and after
        /// setting "" it returns "A1" again. Any code that reads the getter, a serializer included,
        /// sees the fallback value rather than the empty stored value.
        /// </summary>
        public string ParentOrderId
        {
            get
            {
                if (string.IsNullOrEmpty(_ParentOrderId))
                {
                    return orderID;
                }
                else
                {
                    return _ParentOrderId;
                }
            }
            set
            {
                // Stores the value as given, null or empty included, and the getter then treats
                // either as unset.
                _ParentOrderId = value;
            }
        }

        public string ownerID { get; set; }

        /// <summary>
        /// Custom fields of the order header; null when not assigned, and separate from the
        /// customizeFields on each line item.
        /// </summary>
        public List<OrderCustomizeFieldsResult> customizeFields { get; set; }

        /// <summary>
        /// 搬仓方式（2-仅修改供应商；3-搬仓搬单）
        /// </summary>
        public string MoveMode { get; set; }

        /// <summary>
        /// 代收货物款
        /// </summary>
        public string CollectionMoney { get; set; }
    }

    /// <summary>
    /// 订单数据返回
    /// </summary>
    public class OrderIndexResult : OrderIndexCommonResult
    {
        /// <summary>
        /// AssignId, SupplierId and IsSupplierIdDeliver are PascalCase here but camelCase (assignId
        /// and so on) on OrderChildrensResult, so the two types do not share these properties.
        /// </summary>
        public string AssignId { get; set; }
        public string SupplierId { get; set; }
        public string IsSupplierIdDeliver { get; set; }
        public List<OrderDetailResult> orderItems { get; set; }
        public List<OrderChildrensResult> orderChildrens { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. orderItems, orderChildrens, customizeFields and
        /// every other list reference are shared, so adding or removing entries through the clone
        /// also changes the original's lists. Strings, being immutable, can only be replaced, not
        /// changed in place. The return type is object, so callers cast back to OrderIndexResult.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// 是否是 分批发货订单
        /// </summary>
        public bool IsWaveOrder { get; set; }
    }

    /// <summary>
    /// 子订单返回
    /// </summary>
    public class OrderChildrensResult : OrderIndexCommonResult
    {
        /// <summary>
        /// Sits beside the inherited orderID and ParentOrderId, and nothing here sets one from the
        /// other.
        /// </summary>
        public string childOrderID { get; set; }
        public string assignId { get; set; }
        public string supplierId { get; set; }
        public string isSupplierIdDeliver { get; set; }

        /// <summary>
        /// Holds this child order's item lines. Each line is an OrderDetailResult with an added
        /// childOrderItemId.
        /// </summary>
        public List<ChildOrderItemsResult> childOrderChildrens { get; set; }
    }

    /// <summary>
    /// 子订单商品详细
    /// </summary>
    public class ChildOrderItemsResult : OrderDetailResult
    {
        /// <summary>
        /// Kept beside the inherited orderItemID; neither is derived from the other.
        /// </summary>
        public string childOrderItemId { get; set; }
    }

    /// <summary>
    /// 订单详情返回数据子项
    /// </summary>
    public class OrderDetailResult
    {
        public string orderID { get; set; }
        public string orderItemID { get; set; }
        public string skuId { get; set; }
        public string skuOwnerID { get; set; }
        public string skuOwnerCode { get; set; }
        public string skuOwnerType { get; set; }
        public string skuNo { get; set; }
        public string skuName { get; set; }
        public string productID { get; set; }
        public string productNo { get; set; }
        public string productName { get; set; }
        public string productType { get; set; }
        public string GiftType { get; set; }
        public string props { get; set; }
        /// <summary>
        /// cost, price, mktPrice and the other line amounts are strings. total, payables and
        /// feeTotal are not computed from price and qty here; they keep whatever value was
        /// assigned.
        /// </summary>
        public string cost { get; set; }
        public string pmtFee { get; set; }
        public string couponFaceValue { get; set; }
        public string price { get; set; }
        public string mktPrice { get; set; }
        /// <summary>
        /// 最大数量
        /// </summary>
        public string qty { get; set; }
        public string payables { get; set; }
        public string total { get; set; }
        public string feeTotal { get; set; }
        /// <summary>
        /// maxUnit and maxUnitRate go with the max-prefixed price and quantity fields below. No
        /// conversion between unit and maxUnit is done in this type.
        /// </summary>
        public string maxUnit { get; set; }
        public string maxUnitRate { get; set; }
        /// <summary>
        /// 基本单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public string maxPrice { get; set; }
        /// <summary>
        /// 市场价
        /// </summary>
        public string maxMktPrice { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public string maxQty { get; set; }

        /// <summary>
        /// 仓库Id
        /// </summary>
        public string StorageId { get; set; }

        public string buyerMemo { get; set; }

        public string discountType { get; set; }

        public string discountDesc { get; set; }

        /// <summary>
        /// 进价 目前只有医药在使用
        /// </summary>
        public string costPrice { get; set; }
        /// <summary>
        /// Custom fields of this line; null when not assigned.
        /// </summary>
        public List<OrderCustomizeFieldsResult> customizeFields { get; set; }

        /// <summary>
        /// Shallow copy: customizeFields is shared with the original, so changes to that list show
        /// in both. The result is typed object, so callers cast it back. On a ChildOrderItemsResult
        /// it returns a ChildOrderItemsResult, because MemberwiseClone copies the runtime type.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
