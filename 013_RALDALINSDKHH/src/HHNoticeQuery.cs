using RALDALIN.Client.Model;

namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 辉煌推送查询对象
    /// </summary>
    public class HHNoticeQuery : BasePageRequest
    {
        /// <summary>
        /// 通知标识
        /// </summary>
        public int? NoticeId { get; set; }

        /// <summary>
        /// 推送类型
        /// </summary>
        public int? PushType { get; set; }

        /// <summary>
        /// 通知开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 通知结束时间
        /// </summary>
        public string endTime { get; set; }
    }
}
