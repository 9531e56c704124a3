using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// User account returned by the server. Every member is marked not required, so absent JSON
    /// keys leave the default value in place: 0 for numbers and null for strings and the shop list.
    /// Callers must therefore check RaldalinUserEcshop for null before iterating it.
    /// </summary>
    [Serializable]
    public class RaldalinUserResult
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public int ID { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public string Password { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public string Company { get; set; }

        /// <summary>
        /// 创建时间13位时间戳
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public long CreateTime { get; set; }

        /// <summary>
        /// 获取密钥
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public string AccessToken { get; set; }

        /// <summary>
        /// 最后一次获取密钥时间
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public long AccessTokenLastTime { get; set; }

        /// <summary>
        /// 用户下的在线店铺集合
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public List<RaldalinUserEcshopResult> RaldalinUserEcshop { get; set; }

        /// <summary>
        /// SaasModel的userid
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public int sm_UserId { get; set; }
        /// <summary>
        /// 有效起始时间
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public long Begintime { get; set; }
        /// <summary>
        /// 有效结束时间
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public long EndTime { get; set; }
        /// <summary>
        /// 是否锁定
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public int IsLocked { get; set; }

        /// <summary>
        /// The web login and app credential members below carry no description. Their names are
        /// taken exactly as the server sends them, including the spelling of appsercet, since
        /// renaming one stops it from binding.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public string webcookie { get; set; }

        [DataMemberAttribute(IsRequired = false)]
        public long webLastLoginTime { get; set; }

        [DataMemberAttribute(IsRequired = false)]
        public string webLastLogin_IP { get; set; }

        [DataMemberAttribute(IsRequired = false)]
        public string appId { get; set; }

        [DataMemberAttribute(IsRequired = false)]
        public string appsercet { get; set; }

        [DataMemberAttribute(IsRequired = false)]
        public string webClientCookie { get; set; }

        [DataMemberAttribute(IsRequired = false)]
        public long webClientLoginTime { get; set; }

        [DataMemberAttribute(IsRequired = false)]
        public string webClientCache { get; set; }
    }
}
