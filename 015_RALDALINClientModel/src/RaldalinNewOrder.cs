/*
 * Order header exchanged between a shop and the ERP, with item lines in OrderItemList and
 * out-storage details in ErpOutStorageOrderInfo. Three properties use backing fields so they can
 * start with set values: IsAddBuyBill at 9999, BillType at 0 and BillTypeName at "-". The item
 * list and out-storage object have no initialiser and start null.
 */
using System;
using RALDALIN.Client.Model.APIParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Model
{
    public class RaldalinNewOrder
    {
        /// <summary>
        /// 9999 lies outside the 0–2 codes listed on IsAddBuyBill, so an untouched order can be
        /// told apart from one explicitly set to 0.
        /// </summary>
        private int _IsAddBuyBill = 9999;
        private int _BillType;
        /// <summary>
        /// An unset bill type name reads as "-" rather than null or empty.
        /// </summary>
        private string _BillTypeName = "-";

        public int ID { get; set; }
        public int shopID { get; set; }
        public string stypeId { get; set; }
        public string orderID { get; set; }
        public string ErpOrderNo { get; set; }
        public string userCode { get; set; }
        public string userName { get; set; }
        public string OrderState { get; set; }
        public int itemsQty { get; set; }
        public decimal finalFee { get; set; }
        public decimal dlyFee { get; set; }

        public int issync { get; set; }

        public int isCancel { get; set; }
        public string parentID { get; set; }

        public DateTime createTime { get; set; }
        public DateTime updateTime { get; set; }
        public string storageID { get; set; }
        public string Erptypeid { get; set; }
        public string EcShopStorageID { get; set; }
        public string ErpdlyCorpcode { get; set; }
        public string ErpWaybillcode { get; set; }

        public string erpTEL { get; set; }
        public string Erpdraft { get; set; }
        public string OriginalInfo { get; set; }
        public string OldOriginalInfo { get; set; }
        public int faileCount { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue and compares earlier than any real
        /// time.
        /// </summary>
        public DateTime NextSyncTime { get; set; }
        /// <summary>
        /// This is separate from parentID above, and nothing in this class keeps the two in step.
        /// </summary>
        public string parentOrderId { get; set; }
        /// <summary>
        /// 订单指派实施ID 不为空则自动入库、出库
        /// </summary>
        public string AssignId { get; set; }

        /// <summary>
        /// 采购单号
        /// </summary>
        public string ErpBuyBillNo { get; set; }
        /// 0：是[失败则重试]，
        /// 1：是 [不重试]，首次失败也重试]，
        /// 2：保持原有状态
        public int IsAddBuyBill { get { return _IsAddBuyBill; } set { _IsAddBuyBill = value; } }
        public int SyncPayState { get; set; }
        public string message { get; set; }

        public int SyncOrderStopOutStorage { get; set; }

        public int BillType { get { return _BillType; } set { _BillType = value; } }//erpoutstorage.BillType
        
        public string BillTypeName { get { return _BillTypeName; } set { _BillTypeName = value; } }
        /// <summary>
        /// 数据版本
        /// </summary>
        public string dataVersion { get; set; }
        public List<RaldalinNewOrderItems> OrderItemList { get; set; }
        public ParamErpOrderInfo ErpOutStorageOrderInfo { get; set; }
    }
}
