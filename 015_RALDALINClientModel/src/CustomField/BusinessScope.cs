using System;

namespace RALDALIN.Client.Model.CustomField
{
    using System;

    /// <summary>
    /// 经营范围实体
    /// </summary>
    [Serializable]
    public class BusinessScope
    {
        /// <summary>
        /// 服务器记录标识
        /// </summary>
        public int PRec { set; get; }
        /// <summary>
        /// 经营范围标识
        /// </summary>
        public int BusinessScopeId { set; get; }
        /// <summary>
        /// 经营范围描述
        /// </summary>
        public string BusinessScopeName { set; get; }
        /// <summary>
        /// 用于以后分类而已预留
        /// 一期只有一种类型0
        /// </summary>
        public string ScopeType { get; set; }
    }
}
