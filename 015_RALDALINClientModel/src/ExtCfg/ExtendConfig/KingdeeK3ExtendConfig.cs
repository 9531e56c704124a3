/*
 * Holds two string settings for this link: automatic matching of new customers, and carNoFeild.
 */
namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// carNoFeild's Description calls it the custom field that holds the car number.
    /// </summary>
    public class KingdeeK3ExtendConfig : BaseExtendedConfig
    {
        /// <summary>
            /// (客户名称相同、编号相同、手机号相同）自动设置对应关系
            /// </summary>
            [System.ComponentModel.Description("(客户名称相同、编号相同、手机号相同）自动设置对应关系")]
            [Name("自动下载新客户")]
            public string autoDownLoadCustomer { get; set; }

        /// <summary>
        /// 车号字段
        /// </summary>
            [System.ComponentModel.Description("车号自定义字段")]
            [Name("车号自定义字段")]
            public string carNoFeild { get; set; }

    }
}
