using System;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// erp中表信息
    /// </summary>
    [Serializable]
    public class ErpTableInfo
    {
        /// <summary>
        /// 索引表
        /// </summary>
        public string TableIndexName { get; set; }
        /// <summary>
        /// 详细表
        /// </summary>
        public string TableDetialName { get; set; }
        /// <summary>
        /// 连接id
        /// </summary>
        public string IdTo { get; set; }
    }
}
