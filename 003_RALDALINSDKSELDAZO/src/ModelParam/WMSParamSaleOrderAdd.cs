using System.Collections.Generic;

namespace RALDALIN.SDK.SELDAZO.ModelParam
{
    /// <summary>
    /// This is the body for Sale_OrderAdd, posted to api/outbound/order/add. The lower camel case
    /// names are sent as they stand and are the JSON keys. The amounts grandTotal, subTotal,
    /// shippingAmount and discountAmount are strings, and nothing here checks them against the
    /// detail lines.
    /// </summary>
    public class WMSParamSaleOrderAdd
    {
        /// <summary>
        /// 销售出库编号
        /// </summary>
        public string storeOrderCode { get; set; } 

        /// <summary>
        /// 状态
        /// </summary>
        public string statusText { get; set; }

        /// <summary>
        /// 订单类型 同销售出库
        /// </summary>
        public string orderType { get; set; }

        /// <summary>
        /// 货主CODE同销售出库
        /// </summary>
        public string consignorCode { get; set; }


        /// <summary>
        /// 货主ID,
        /// </summary>
        public string consignor_Id { get; set; }

        /// <summary>
        /// 货主名称
        /// </summary>
        public string consignorName { get; set; }

        /// <summary>
        /// 仓库ID
        /// </summary>
        public string storage_Id { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary> 
        public string storageName { get; set; }

        /// <summary>
        /// 出库总金额
        /// </summary>
        public string grandTotal { get; set; }

        /// <summary>
        /// 出库小计
        /// </summary>
        public string subTotal { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 省名称
        /// </summary>
        public string provinceName { get; set; }

        /// <summary>
        /// 市名称
        /// </summary>
        public string cityName { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>
        public string regionName { get; set; }


        /// <summary>
        /// 收货名称
        /// </summary>
        public string shippingName { get; set; }

        /// <summary>
        /// 收货地址
        /// </summary>
        public string shippingAddress { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 申请时间
        /// </summary>
        public string applyDate { get; set; }

        /// <summary>
        /// 快递费
        /// </summary>
        public string shippingAmount { get; set; }


        /// <summary>
        /// 快递号
        /// </summary>
        public string expressCode { get; set; }

        /// <summary>
        /// 快递公司名称
        /// </summary>
        public string expressCorpName { get; set; }

        /// <summary>
        /// 优惠总金额
        /// </summary>
        public string discountAmount { get; set; }

        /// <summary>
        ///电话
        /// </summary>
        public string telephone { get; set; }

        /// <summary>
        ///客户ID
        /// </summary>
        public string client_Id { get; set; }

        /// <summary>
        ///客户编号
        /// </summary>
        public string clientCode { get; set; }

        /// <summary>
        ///客户简称
        /// </summary>
        public string clientShortName { get; set; }

        /// <summary>
        /// 明细集合
        /// </summary>
        public List<WMSParamSaleOrderAddDetail> details { get; set; }
    }

    /// <summary>
    /// One outbound line. quantityOrder is an int and is sent as a JSON number, while the prices
    /// stay strings. An unset quantity goes out as 0.
    /// </summary>
    public class WMSParamSaleOrderAddDetail{


        /// <summary>
        /// 订单明细ID
        /// </summary>
        public string storeItemId { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string productCode { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string productName { get; set; }
        /// <summary>
        /// 商品型号
        /// </summary>
        public string productModel { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int quantityOrder { get; set; }
        /// <summary>
        /// 销售单价
        /// </summary>
        public string salePrice { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string smallUnit { get; set; }
        /// <summary>
        /// 促销单价（折扣后单价）
        /// </summary>
        public string salePriceDiscount { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string productSpec { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 销售出库id
        /// </summary>
        public string storeOrderId { get; set; }
    }
}
