/*
 * Keeps three string settings for an external interface, its address, app id and app token, each
 * labelled through Description and Name attributes.
 */
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// Values are neither checked nor defaulted here, so each is null until assigned.
    /// </summary>
    public class AlneRixExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        /// 好帮你系统接口地址
        /// </summary>
        [System.ComponentModel.Description("好帮你系统接口地址")]
        [Name("好帮你系统接口地址")]
        public string AlneRixAPIUrl { set; get; }

        /// <summary>
        /// 好帮你系统接口AppId
        /// </summary>
        [System.ComponentModel.Description("好帮你系统接口用户")]
        [Name("好帮你系统接口用户")]
        public string AlneRixAPPId { set; get; }

        /// <summary>
        /// 好帮你系统接口AppToken
        /// </summary>
        [System.ComponentModel.Description("好帮你系统接口用户")]
        [Name("好帮你系统接口用户")]
        public string AlneRixAPPToken { set; get; }
    }
}
