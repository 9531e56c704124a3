using System.ComponentModel.DataAnnotations;

namespace RALDALIN.Client.UI.Models.MiniApi
{
    /// <summary>
    /// 时间查询参数
    /// </summary>
    public class TimeQueryParam
    {
        /// <summary>
        /// 10位数时间戳
        /// </summary>
        public string startTime { get; set; }
        /// <summary>
        /// 10位数时间戳
        /// </summary>
        public string endTime { get; set; }
    }



}
