using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// One page of stores, with all paging counters held as strings.
    /// </summary>
    public  class StoreResult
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
        /// 门店列表
        /// </summary>
        public List<StoreModel> storeList { get; set; }
    }

    /// <summary>
    /// A store record. Both mobile and LinkMobile are described as the main contact's phone, so
    /// check which one the consumer actually reads.
    /// </summary>
    public  class StoreModel
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public string storeID { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string storeNo { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string storeName { get; set; }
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
        /// 电话
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// 主要联系人电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 主要联系人电话
        /// </summary>
        public string LinkMobile { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 是否禁用
        /// </summary>
        public string isDisable { get; set; }

        /// <summary>
        /// 机构编码
        /// </summary>
        public string ErpId { get; set; }
        /// <summary>
        /// ERP 类型
        /// </summary>
        public string ErpTypeId { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string contacts { get; set; }

        /// <summary>
        /// The store type, salesperson and region members below carry no description. They bind to
        /// JSON keys of exactly these names.
        /// </summary>
        public string storeTypeId { get; set; }
        public string salesmanId { get; set; }
        public string salesmanName { get; set; }

        public string regionName { get; set; }
        public string regionId { get; set; }
    }
}
