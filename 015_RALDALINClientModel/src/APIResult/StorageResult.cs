using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 仓库列表
    /// </summary>
    public class StorageResult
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
        /// 仓库列表
        /// </summary>
        public List<StorageModel> storageList { get; set; }
    }

    /// <summary>
    /// 仓库信息
    /// </summary>
    public class StorageModel
    {
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string storageID { get; set; }
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string storageNo { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string storageName { get; set; }
        /// <summary>
        /// 省
        /// </summary>
        public string province { get; set; }
        /// <summary>
        /// 市
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// 区
        /// </summary>
        public string district { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string addr { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string contacts { get; set; }
        /// <summary>
        /// 手机号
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
        /// <summary>
        /// 所属机构类型(0=总部，1=门店)
        /// </summary>
        public string ownerType { get; set; }
        /// <summary>
        /// 所属机构ID
        /// </summary>
        public string ownerID { get; set; }

    }
}
