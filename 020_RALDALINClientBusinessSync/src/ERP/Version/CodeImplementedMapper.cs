using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// 实现映射类
    /// </summary>
    public class CodeImplementedMapper
    {
        /// <summary>
        /// 说明备注
        /// </summary>
        public string VersionName { get; set; }

        /// <summary>
        /// 对应版本接口编码
        /// </summary>
        public string VersionCode { get; set; }

        /// <summary>
        /// 实现类型
        /// </summary>
        public string Implemented { get; set; }
    }
}
