using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 网店订单与ERP 订单映射类
    /// </summary>
    public class RaldalinNewBuy
    {
        /// <summary>
        /// 表记录Id
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 店铺识别码
        /// </summary>
        public int shopID { get; set; }
        /// <summary>
        /// 交易订单号
        /// </summary>
        public string orderID { get; set; }
        /// <summary>
        /// Erp订单号
        /// </summary>
        public string ErpOrderNo { get; set; }
        /// <summary>
        /// 用户编号：如果是分支机构那么为录入的用户，具体参见后面的说明
        /// </summary>
        public string userCode { get; set; }
        /// <summary>
        /// 用户姓名：如果是分支机构那么为录入的用户，具体参见后面的说明
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// 条目的数量
        /// </summary>
        public int itemsQty { get; set; }
        /// <summary>
        /// 订单总价
        /// </summary>
        public decimal finalFee { get; set; }
        /// <summary>
        /// 物流总价
        /// </summary>
        public decimal dlyFee { get; set; }
        /// <summary>
        /// 是否同步
        /// </summary>
        public int issync { get; set; }
        /// <summary>
        /// 网店父ID
        /// </summary>
        public string parentID { get; set; }
        /// <summary>
        /// 添加Erp订单时间
        /// </summary>
        public DateTime createTime { get; set; }
        /// <summary>
        /// 更新erp订单时间
        /// </summary>
        public DateTime updateTime { get; set; }

        /// <summary>
        /// 仓库编号(erpStoreageId
        /// </summary>
        public string storageID { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string Erptypeid { get; set; }

        /// <summary>
        /// erp 仓库Id
        /// </summary>
        public int EcShopStorageID { get; set; }

        /// <summary>
        /// 快递单号(订单快递单号)
        /// </summary>
        public string erpWaybillcode { get; set; }
        /// <summary>
        /// 订单收货人电话
        /// </summary>
        public string erpTEL { get; set; }
        /// <summary>
        /// 订单备注
        /// </summary>
        public string Erpdraft { get; set; }
    }
}
