/*
 * Holds only autoDownLoadCustomer, with the same Name and Description as that setting in the other
 * link configs.
 */
namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    public class KingdeeKISExtendConfig:BaseExtendedConfig
    {

            /// <summary>
            /// (客户名称相同、编号相同、手机号相同）自动设置对应关系
            /// </summary>
            [System.ComponentModel.Description("(客户名称相同、编号相同、手机号相同）自动设置对应关系")]
            [Name("自动下载新客户")]
            public string autoDownLoadCustomer { get; set; }
      
    }
}
