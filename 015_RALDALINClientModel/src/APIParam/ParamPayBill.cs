using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// A payment bill. WMSBillNo is left empty when adding and set to the returned number when
    /// closing; a reused number is accepted only once. Both config objects start non-null, so
    /// callers can set their fields directly.
    /// </summary>
    public class ParamPayBill
    {
        /// <summary>
        /// WMS单号（新增时不传，关闭时回传新增时返回的单号，作为更新时使用）
        /// <para>如果传新增时返回的单号,那么同一个相同deletionStateCode单号只能提交一次,多次提交视为无效</para>  
        /// </summary>
        public string WMSBillNo { get; set; }
        /// <summary>
        /// 营运机构名称（必传）
        /// </summary>  
        public string OwnerName { get; set; }
        /// <summary>
        /// 弃用
        /// </summary>  
        public string isDraft { get; set; }
        /// <summary>
        /// 经办人编号（员工编号）（新增时必传）
        /// </summary>  
        public string userNo { get; set; }
        /// <summary>
        /// 经办人名称（新增时必传）
        /// </summary>  
        public string userName { get; set; }
        /// <summary>
        /// 弃用
        /// </summary>  
        public string empNo { get; set; }
        /// <summary>
        /// 弃用
        /// </summary>  
        public string empName { get; set; }  
        /// <summary>
        /// 单据日期 yyyy-MM-dd HH:mm:ss（新增时必传）
        /// </summary>  
        public string billDate { get; set; }
        /// <summary>
        /// 备注（选配）
        /// </summary>  
        public string remark { get; set; }
        /// <summary>
        /// 单据优惠金额  （必传）
        /// </summary>  
        public string discountTotal { get; set; }
        /// <summary>
        /// 单据金额（必传）
        /// </summary>  
        public string total { get; set; }
        /// <summary>
        /// 收/付款列表  （必传，同属性）
        /// </summary>  
        public List<PaymentListItem> paymentList { get; set; }

        /// <summary>
        /// 对应ERP单据（金蝶有做此处业务）
        /// </summary>
        public List<ERPBillNos> ERPBillNos { get; set; }

        /// <summary>
        /// 出库单配置(选用）
        /// </summary>
        public RaldalinConfig RaldalinConfig { get; set; } = new RaldalinConfig();
        /// <summary>
        /// 出库单配置(选用）
        /// </summary>
        public RaldalinConfigErp raldalinConfigErp { get; set; } = new RaldalinConfigErp();
    }

    /// <summary>
    /// 支付列表项目
    /// </summary>
    public class PaymentListItem
    {
        /// <summary>
        /// 账户编码
        /// </summary>
        public string atypeNo { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public string money { get; set; }
    }

    /// <summary>
    /// ERP单据编号
    /// </summary>
    public class ERPBillNos
    {
        /// <summary>
        /// ERP单号
        /// </summary>
        public string erpBillNo { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public string money { get; set; } = "0";
    }
}
