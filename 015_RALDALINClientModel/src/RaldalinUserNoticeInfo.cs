using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 用户通知对象
    /// </summary>
    public class RaldalinUserNoticeInfo
    {
        /// <summary>
        /// 通知记录ID
        /// </summary>
        public int Id { get; set; } = 0;

        /// <summary>
        /// 店铺ID
        /// </summary>
        public int ShopId { get; set; } = 0;

        /// <summary>
        /// ERP单号
        /// </summary>
        public string ErpBillNo { get; set; }

        /// <summary>
        /// 第三方单号
        /// </summary>
        public string ThirdBillNo { get; set; }

        /// <summary>
        /// 第3方通知Url
        /// </summary>
        public string NoticeUrl { get; set; }

        /// <summary>
        /// 通知类型
        /// </summary>
        public string NoticeType { get; set; }

        /// <summary>
        /// 通知记录
        /// </summary>
        public string NoticeInfo { get; set; }

        /// <summary>
        /// 通知次数
        /// </summary>
        public int NoticeCount { get; set; } = 0;

        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 错误信息记录
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
