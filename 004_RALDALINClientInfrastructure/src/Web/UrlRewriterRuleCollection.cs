using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Infrastructure.Web
{
    /// <summary>
    /// Url重写规则：请求地址（不分大小写）对应重写后的地址
    /// </summary>
    public class UrlRewriterRuleCollection : Dictionary<string, string>
    {
        /// <summary>
        /// Keys compare ordinally ignoring case, so adding "/A" after "/a" throws
        /// ArgumentException.
        /// </summary>
        public UrlRewriterRuleCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    /// <summary>
    /// 域名解析规则：域名（不分大小写）对应解析到的值
    /// </summary>
    public class DomainResolveRuleCollection : Dictionary<string, string>
    {
        /// <summary>
        /// "Example.com" and "example.com" are treated as the same key.
        /// </summary>
        public DomainResolveRuleCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
