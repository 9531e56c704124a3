/*
 * Names two push channels, 0 and 1.
 */
namespace RALDALIN.Client.Model.ExtCfg
{
    public enum PushMsgType
    {
        /// <summary>
        /// 企业微信
        /// </summary>
        QiyeWeixin,

        /// <summary>
        /// 钉钉
        /// </summary>
        DingTalk,
        /// <summary>
        /// Aliases reuse values: QiYeWeixin and WeWork are 0, DingDing is 1.
        /// </summary>
        QiYeWeixin = QiyeWeixin,
        WeWork = QiyeWeixin,
        DingDing = DingTalk,
    }
}
