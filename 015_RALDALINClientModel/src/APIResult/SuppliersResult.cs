using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// One page of suppliers, with the paging counters held as strings that may need parsing.
    /// </summary>
    public class SuppliersResult
    {
        /// <summary>
        /// 记录总数
        /// </summary>
        public string total { get; set; }
        /// <summary>
        /// 每页面显示记录数
        /// </summary>
        public string pageSize { get; set; }
        /// <summary>
        /// 页数
        /// </summary>
        public string pageCount { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public string currentPage { get; set; }
        /// <summary>
        /// 供应商列表
        /// </summary>
        public List<SuppliersModel> suppliersList { get; set; }
    }

    /// <summary>
    /// 供应商信息
    /// </summary>
    public class SuppliersModel
    {
        /// <summary>
        /// 供应商ID
        /// </summary>
        public string suppliersID { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string suppliersNo { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string suppliersName { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string addr { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string contacts { get; set; }
        /// <summary>
        /// 主要联系电话
        /// </summary>
        public string linkMobile { get; set; }
        /// <summary>
        /// 联系人手机
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 是否禁用
        /// </summary>
        public string isDisable { get; set; }
    }
}
