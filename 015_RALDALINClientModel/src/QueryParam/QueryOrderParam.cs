using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.QueryParam
{
    /// <summary>
    /// 订单管理 查询参数
    /// </summary>
    public class QueryOrderParam
    {
        /// <summary>
        /// 订单ID
        /// </summary>
        public string OrderId { get; set; }
        /// <summary>
        /// 单据编号(ERP单据编号)
        /// </summary>
        public string ErpBillNo { get; set; }

        /// <summary>
        /// 单据号查询方式（0包含：查询模式下，查询包含单据编号的单据,1等于：查询模式下查询指定单据编号的单据。）
        /// </summary>
        public int ErpBillNoSearchType { get; set; }
        /// <summary>
        /// End订货通客户ID
        /// 客户编号：由管家婆ERP中的打单支持的往来户编号
        /// </summary>
        public string ErpCustomerId { get; set; }
        /// <summary>
        /// End订货通客户编号
        /// </summary>
        public string ErpCustomerNo { get; set; }
        /// <summary>
        /// End订货通客户ID:电商平台往来户ID
        /// </summary>
        public string EcCustomerId { get; set; }
        /// <summary>
        /// End订货通业务员ID
        /// 业务员编号：管家婆ERP中的打单支持的业务员编号
        /// </summary>
        public string ErpEmployeeId { get; set; }
        /// <summary>
        /// 电商对应的业务编号
        /// </summary>
        public string ErpEmployeeNo { get; set; }
        /// <summary>
        /// End订货通业务员ID
        /// </summary>
        public string EcEmployeeId { get; set; }
        /// <summary>
        /// 订单日期开始时间
        /// </summary>
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// 订单日期结束时间
        /// </summary>
        public DateTime? EndDate { get; set; }       
        /// <summary>
        /// 是否查草稿
        ///  0 查审核 1查草稿
        /// </summary>
        public bool IsDraft { get; set; }
        /// <summary>
        /// 电商店铺ID
        /// </summary>
        public int ShopId { get; set; }
        /// <summary>
        /// WMS用户ID
        /// </summary>
        public int WmsShopId { get; set; }
        /// <summary>
        /// Wms伺服对应编码
        /// </summary>
        public string WmsAppId { get; set; }
        /// <summary>
        /// 分页页序号
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 分页页大小
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 电商状态
        /// 15:已接单，20:已截单，30:已打印,31:已拣货，40:部分发货，50:全部发货
        /// </summary>
        public List<int> state { get; set; }
        /// <summary>
        /// 红字单据 0正常单据，1回写红字订单
        /// </summary>
        public int RedWord { get; set; }
    }
}
