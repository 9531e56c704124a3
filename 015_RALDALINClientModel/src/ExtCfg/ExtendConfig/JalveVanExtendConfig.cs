/*
 * Keeps the connection and sync settings for one external accounting interface as string
 * properties labelled by Description and Name attributes. The connection part is the interface
 * address, login account, password, temporary authorization code and account number. The sync
 * options cover product-name format, automatic customer download, excluded warehouses, paid-order
 * sync, volume and weight upload, and the longest bill number the ERP accepts.
 */
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// MaxBillNumberLength is a string, so any length limit has to be read from text before use,
    /// and it is null when unset. The summary of productNameFormat lists the allowed patterns,
    /// built from product number, name, specification, theme and author joined by hyphens, for
    /// example name-specification or number-name-specification. ExceptWarehouse and isSyncPayment
    /// likewise hold plain text, not a list or a bool.
    /// </summary>
    public class JalveVanExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        /// 用友T+接口地址
        /// </summary>
        [System.ComponentModel.Description("用友T+接口地址")]
        [Name("用友T+接口地址")]
        public string TPlusAPIUrl { set; get; }

        /// <summary>
        /// 用友T+接口登录账号
        /// </summary>
        [System.ComponentModel.Description("用友T+接口登录账号")]
        [Name("用友T+接口登录账号")]
        public string TPlusUser { set; get; }

        /// <summary>
        /// 用友T+接口登录密码
        /// </summary>
        [System.ComponentModel.Description("用友T+接口登录密码")]
        [Name("用友T+接口登录密码")]
        public string TPlusPsw { set; get; }

        /// <summary>
        /// 用友T+接口临时授权码
        /// </summary>
        [System.ComponentModel.Description("用友T+接口临时授权码")]
        [Name("用友T+接口临时授权码")]
        public string TPlusCode { set; get; }

        /// <summary>
        /// 用友T+AccountNumber
        /// </summary>
        [System.ComponentModel.Description("用友T+AccountNumber")]
        [Name("用友T+AccountNumber")]
        public string TPlusAccountNumber { set; get; }

        /// <summary>
        /// 同步商品名称格式(商品名称-规格-题材-作者|商品名称-规格|商品名称|商品编号-商品名称-规格-题材-作者|商品编号-商品名称-规格|商品编号-商品名称)
        /// </summary>
        [System.ComponentModel.Description("同步商品名称格式")]
        [Name("同步商品名称格式")]
        public string productNameFormat { set; get; }

        /// <summary>
        ///  (客户名称相同、编号相同、手机号相同）自动设置对应关系
        /// </summary>
        [System.ComponentModel.Description("(客户名称相同、编号相同、手机号相同）自动设置对应关系")]
        [Name("自动下载新客户")]
        public string autoDownLoadCustomer { set; get; }


        /// <summary>
        /// 例外仓库不同步订单
        /// </summary>
        [System.ComponentModel.Description("设置例外仓库不同步订单")]
        [Name("设置例外仓库不同步订单")]
        public string ExceptWarehouse { set; get; }

        /// <summary>
        /// 同步付款订单
        /// </summary>
        [System.ComponentModel.Description("同步付款订单")]
        [Name("同步付款订单")]
        public string isSyncPayment { set; get; }

        /// <summary>
        /// 上载商品体积字段
        /// </summary>
        [System.ComponentModel.Description("上载商品体积字段")]
        [Name("上载商品体积字段")]
        public string UpVolume { get; set; }

        /// <summary>
        /// 上载商品重量字段
        /// </summary>
        [System.ComponentModel.Description("上载商品重量字段")]
        [Name("上载商品体积字段")]
        public string UpWeight { get; set; }

        /// <summary>
        /// ERP最大单据编号支持长度
        /// </summary>
        [System.ComponentModel.Description("ERP最大单据编号支持长度")]
        [Name("ERP最大单据编号支持长度")]
        public string MaxBillNumberLength { get; set; }
    }
}
