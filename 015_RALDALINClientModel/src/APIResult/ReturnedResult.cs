/*
 * Holds a paged list of returned orders, each with its line items, as plain settable properties.
 * Only the item type adds logic: four getters substitute a fallback when their backing field is
 * null or empty, giving the base quantity, price, unit or a rate of "1" instead. The fallbacks are
 * computed on every read and never written back. A later change to returnedQty, returnedPrice or
 * returnedUnit therefore shows through any max value that was never set.
 */
using RALDALIN.Client.Model.APIParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// Paging envelope whose counts are kept as received, with no check that they agree with the
    /// list length.
    /// </summary>
    public class ReturnedResult
    {
        public int total { get; set; }
        public int currentPage { get; set; }
        public int pageSize { get; set; }
        public int pageCount { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null unless a value is assigned.
        /// </summary>
        public List<returnedOrderListResult> returnedOrderList { get; set; }
    }

    public class returnedOrderListResult
    {
        public string returnedOrderID { get; set; }
        public string orderID { get; set; }
        public string ownerType { get; set; }
        public string ownerID { get; set; }

        public string userID { get; set; }
        public string userCode { get; set; }
        public string userName { get; set; }
        public string examinantId { get; set; }
        public string examinant { get; set; }
        public string createTime { get; set; }
        public string modifyTime { get; set; }
        public string returnedFee { get; set; }
        public string returnedOrderStatus { get; set; }
        public string description { get; set; }
        public string remark { get; set; }

        /// <summary>
        /// 退单店长ID
        /// </summary>
        public string clerkid { get; set; }

        // 收件人信息
        public string SenderName { get; set; } = "";
        /// <summary>
        /// Like SenderName, these start as empty strings, so an order built without them serializes
        /// "" rather than null.
        /// </summary>
        public string SenderTel { get; set; } = "";
        public string SenderMobile { get; set; } = "";
        public string SenderProvinceName { get; set; } = "";
        public string SenderCityName { get; set; } = "";
        public string SenderDistrictName { get; set; } = "";
        public string SenderTownName { get; set; } = "";
        public string SenderDetailAddr { get; set; } = "";

        /// <summary>
        /// 收货人ID
        /// </summary>
        public string takerId { get; set; }
        /// <summary>
        /// 开单人ID
        /// </summary>
        public string makerId { get; set; }
        /// <summary>
        /// 移动方式，快递，自提
        /// </summary>
        public string MoveMode { get; set; } = "";

        /// <summary>
        /// 仓库ID
        /// </summary>
        public string warehouseId { get; set; }

        /// <summary>
        /// No initializer, unlike the address strings above, so it is null until assigned.
        /// </summary>
        public List<returnedItemsResult> returnedItems { get; set; }

        /// <summary>
        /// 是否批量退单：0-否 1-是
        /// </summary>
        public string isBatch { get; set; }
    }

    public class returnedItemsResult
    {
        /// <summary>
        /// Backing field for returnedMaxQty; null or empty means unset, and the getter then falls
        /// back to returnedQty.
        /// </summary>
        private string _returnedMaxQty;
        /// <summary>
        /// 项目ID
        /// </summary>
        public string returnedItemID { get; set; }
        /// <summary>
        /// 库存ID
        /// </summary>
        public string skuId { get; set; }
        /// <summary>
        /// 货号
        /// </summary>
        public string skuNo { get; set; }
        /// <summary>
        /// 货品名
        /// </summary>
        public string skuName { get; set; }
        /// <summary>
        /// 购买数量
        /// </summary>
        public string buyQty { get; set; }
        /// <summary>
        /// 已退数量
        /// </summary>
        public string alreadyReturnedQty { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public string returnedQty { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string returnedUnit { get; set; } = "";

        /// <summary>
        /// 最大退货数量
        /// </summary>
        public string returnedMaxQty {
            get
            {
               // Example: with returnedQty "5" and nothing set here, this returns "5"; after
               // setting "2" it returns "2"; setting "" brings back the fallback.
               return string.IsNullOrEmpty(_returnedMaxQty)? returnedQty: _returnedMaxQty;
            }
            set
            {
                // Stored as given, with no parsing or comparison against returnedQty.
                _returnedMaxQty = value;
            }
        }
        /// <summary>
        /// 最大退货数量价格
        /// </summary>
        public string returnedMaxPrice
        {
            get
            {
                // Falls back to returnedPrice, which has no initializer, so this getter can still
                // return null.
                return string.IsNullOrEmpty(_returnedMaxPrice) ? returnedPrice : _returnedMaxPrice;
            }
            set
            {
                _returnedMaxPrice = value;
            }
        }
        /// <summary>
        /// 最大退货数量单位
        /// </summary>
        public string returnedMaxUnit
        {
            get
            {
                // Falls back to returnedUnit, which starts as "", so an untouched item yields ""
                // rather than null.
                return string.IsNullOrEmpty(_returnedMaxUnit) ? returnedUnit : _returnedMaxUnit;
            }
            set
            {
                _returnedMaxUnit = value;
            }
            
        }

        /// <summary>
        /// Backing fields for the fallback getters; declaring them after the properties does not
        /// change how they behave.
        /// </summary>
        private string _returnedMaxPrice;
        private string _returnedMaxUnit;
        private string _returnedUnitRate;
        /// <summary>
        /// 最大退货单位与基础单位的换算关系
        /// </summary>
        public string returnedUnitRate {
            get
            {
                // Unset or empty reads as "1", so readers never get null or empty here; any other
                // stored text, "0" included, is returned unchanged.
                return string.IsNullOrEmpty(_returnedUnitRate) ? "1" : _returnedUnitRate;
            }
            set
            {
                _returnedUnitRate = value;
            }
        }
        /// <summary>
        /// 退货价
        /// </summary>
        public string returnedPrice { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public string returnedTotal { get; set; }
        /// <summary>
        /// 库存所属机构类型(0=总部,1=门店)
        /// </summary>
        public string skuOwnerType { get; set; }
        /// <summary>
        /// 库存所属机构ID
        /// </summary>
        public string skuOwnerID { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string warehouseId { get; set; }
        /// <summary>
        /// 买家留言
        /// </summary>
        public string buyerMemo { get; set; }
        /// <summary>
        /// 生产批号
        /// </summary>
        public string batchProduced { get; set; }
        /// <summary>
        /// 失效批号
        /// </summary>
        public string batchExpire { get; set; }
        /// <summary>
        /// 生产序列号
        /// </summary>
        public string batchNumber { get; set; }

    }

}
