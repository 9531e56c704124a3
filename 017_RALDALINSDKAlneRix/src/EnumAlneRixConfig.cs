using RALDALIN.Client.Infrastructure;
using System.ComponentModel;

namespace RALDALIN.SDK.AlneRix
{
    public enum EnumAlneRixConfig
    {
        /// <summary>
        /// The descriptions name the setting for the interface URL, user and token;
        /// AlneRixAPPToken repeats the user description.
        /// </summary>
        [Description("好帮你系统接口地址")]
        AlneRixAPIUrl,
        [Description("好帮你系统接口用户")]
        AlneRixAPPId,
        [Description("好帮你系统接口用户")]
        AlneRixAPPToken
    }
}
