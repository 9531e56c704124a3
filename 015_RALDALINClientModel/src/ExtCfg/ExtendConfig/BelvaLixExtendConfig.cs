/*
 * Holds one string setting for this link, shown through its Name and Description attributes like
 * the other link configs.
 */
namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    public class BelvaLixExtendConfig : BaseExtendedConfig
    {

        /// <summary>
        /// 捷科接口接收标识
        /// </summary>
        [System.ComponentModel.Description("捷科接口接收标识")]
        [Name("捷科接口接收标识")]
        public string ReceivingSystemIdentification { get; set; }
    }
}
