using System;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// A shop pushed from the online side for one user. ID is the local shop key and PushID is the
    /// shop's own ID on the pushing side, so the two must not be swapped. CreatTime holds a
    /// 13-digit timestamp in milliseconds, not seconds.
    /// </summary>
    [Serializable]
    public class RaldalinUserEcshopPush
    {
        /// <summary>
        /// 店铺ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 店铺名称
        /// </summary>
        public string EcshopName { get; set; }

        /// <summary>
        /// 店铺路径
        /// </summary>
        public string EcshopUrl { get; set; }

        /// <summary>
        /// 创建时间13位时间戳
        /// </summary>
        public long CreatTime { get; set; }

        /// <summary>
        /// 在线推送过来的店铺类型
        /// </summary>
        public int EcshopType { get; set; }

        /// <summary>
        /// 在线推送过来的店铺ID
        /// </summary>
        public int PushID { get; set; }
    }
}
