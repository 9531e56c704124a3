using System.Collections.Generic;

namespace RALDALIN.SDK.SELDAZO.ModelParam
{
    /// <summary>
    /// The waybill body has two top-level JSON keys: wayBillInfo for the header and wayBillDetails
    /// for the lines.
    /// </summary>
    public class WMSParamWayBillAdd
    {
        public WMSParamWayBillInfo wayBillInfo { get; set; }

        public List<WMSParamWayBillDetailsItem> wayBillDetails { get; set; }
        

    }


    /// <summary>
    /// This is the waybill header. grandTotal is a float while the detail amounts are decimal, and
    /// weight and actualWeight are strings. Nothing here ties totalQuantityOrder or grandTotal to
    /// the detail lines; the caller fills them in.
    /// </summary>
    public class WMSParamWayBillInfo
    {
        /// <summary>
        /// 出运物流的仓库名称
        /// </summary>
        public string storageName { get; set; }

        /// <summary>
        /// 运单编号
        /// </summary>
        public string wayBillCode { get; set; }

        /// <summary>
        /// 客户订单编号 
        /// </summary>
        public string customerOrderNo { get; set; }

        /// <summary>
        /// 预估重量(kg) 
        /// </summary>
        public string weight { get; set; }

        /// <summary>
        /// 商品总数
        /// </summary>
        public int totalQuantityOrder { get; set; }
        
        /// <summary>
        /// 订单总金额
        /// </summary>
        public float grandTotal { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        public string orderType { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string orderStatus { get; set; }

        /// <summary>
        /// 发货人
        /// </summary>
        public string billingName { get; set; }


        /// <summary>
        /// 发货人电话
        /// </summary>
        public string billingMobile { get; set; }

        /// <summary>
        /// 发货地址
        /// </summary>
        public string billingAddress { get; set; }

        /// <summary>
        /// 收货人姓名
        /// </summary>
        public string consigneeName { get; set; }

        /// <summary>
        /// 收货人手机
        /// </summary>
        public string consigneeMobile { get; set; }

        /// <summary>
        /// 收货人身份证
        /// </summary>
        public string consigneeIdcard { get; set; }
        /// <summary>
        /// 收货人邮编
        /// </summary>
        public string consigneePostCode { get; set; }

        /// <summary>
        /// 省
        /// </summary>
        public string provinceName { get; set; }

        /// <summary>
        /// 市
        /// </summary>
        public string cityName { get; set; }

        /// <summary>
        /// 区
        /// </summary>
        public string regionName { get; set; }

        /// <summary>
        /// 收货详细地址
        /// </summary>
        public string consigneeAddress { get; set; }

        /// <summary>
        /// 订单的预估重量
        /// </summary>
        public string actualWeight { get; set; }

        /// <summary>
        /// 备注
        /// </summary> 
        public string remark { get; set; }

        /// <summary>
        /// 申报总毛重 取品牌毛重（actualGrossWeight字段）
        /// </summary> 
        public decimal grossWeight { get; set; }

        /// <summary>
        /// 货主名称 保税区发货根据仓库获取对应的货主信息
        /// </summary>
        public string consignorName { get; set; }

    }

    /// <summary>
    /// One waybill line. Per its comment, salePrice carries the price times 100, so 12.50 is sent
    /// as 1250. rowTotal is not computed here.
    /// </summary>
    public class WMSParamWayBillDetailsItem
    {
        /// <summary>
        /// 商品（sku）编码
        /// </summary>
        public string productCode { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int quantityOrder { get; set; }

        /// <summary>
        /// 商品售价*100
        /// </summary>
        public decimal salePrice { get; set; }

        /// <summary>
        ///小计  商品售价*商品数量
        /// </summary>
        public decimal rowTotal { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal weight { get; set; }

        /// <summary>
        /// 毛重
        /// </summary>
        public decimal grossWeight { get; set; }


        /// <summary>
        /// 计量单位（中文）
        /// </summary>
        public string smallUnit { get; set; }

    }
}
