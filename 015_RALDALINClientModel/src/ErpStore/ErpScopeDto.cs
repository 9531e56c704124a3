using System;

namespace RALDALIN.Client.Model.ErpStore
{
    /// <summary>
    /// 往来户类型
    /// </summary>
    public class ErpScopeDto
    {
        /// <summary>
        /// ERP类型名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// ERP账户名
        /// </summary>
        public string LAName { get; set; }
        /// <summary>
        /// ERP备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// ERP往来户类型 supper/store
        /// </summary>
        public string Type { get; set; }
    }
}
