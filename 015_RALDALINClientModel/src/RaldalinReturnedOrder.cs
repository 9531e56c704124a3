using System;

namespace RALDALIN.Client.Model
{

    /// <summary>
    /// 退货单
    /// </summary>
    public class RaldalinReturnedOrder
    {
        /// <summary>
        /// Row id of this returned order in local storage.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 电商店铺ID
        /// </summary>
        public int shopID { get; set; }

        /// <summary>
        /// 电商退货单主键号
        /// </summary>
        public string returnedOrderID { get; set; }
        /// <summary>
        /// erp退货单主键号
        /// </summary>
        public string erpReturnedOrderID { get; set; }

        /// <summary>
        /// 相关订单号
        /// </summary>
        public string orderID { get; set; }

        /// <summary>
        /// 会员编码
        /// </summary>
        public string userCode { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// 就是运费
        /// </summary>
        public decimal? returnedFee { get; set; }

        /// <summary>
        /// 作用：1、过滤已处理的订单;0 表示下载订单但未处理，1 已处理
        /// </summary>
        public int issync { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime createTime { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime updateTime { get; set; }

        /// <summary>
        /// 电商代销退供单状态
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// ERP退货仓库
        /// </summary>
        public string returnStorageID { get; set; }

        /// <summary>
        /// 退货仓库编码
        /// </summary>
        public string stypeId { get; set; }
    }



    /// <summary>
    /// 退货单
    /// </summary>
    public class RaldalinNewReturnedOrderItems
    {
        /// <summary>
        /// One line of a returned order, joined to its header by returnedOrderID.
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 电商店铺ID
        /// </summary>
        public int shopID { get; set; }

        /// <summary>
        /// 电商退货单主键号
        /// </summary>
        public string returnedOrderID { get; set; }

        public string returnedItemID { get; set; }

        public int skuID { get; set; }

        public string skuNo { get; set; }

        public string skuName { get; set; }



        /// <summary>
        /// Quantities come in as text, so they must be parsed before any sum.
        /// </summary>
        public string buyQty { get; set; }

        public string alreadyReturnedQty { get; set; }

        public string returnedQty { get; set; }

        /// <summary>
        /// Nullable, so a missing price is not read as zero.
        /// </summary>
        public decimal? returnedPrice { get; set; }

        public decimal? returnedTotal { get; set; }

       
    }
}
