/*
 * Holds the base-info sync switches for setup. It has per-entity flags for customers, products,
 * storages, stock, suppliers and employees, plus a customer field list, a product name format and
 * several mode choices.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.UI.Models.SetUp
{
    /// <summary>
    /// 配置基础资料
    /// </summary>
    public class SetUpBaseInfoSyncSetting
    {
        /// <summary>
        /// isSyncCustomer is an int, while the customer update, delete and last-order-time flags
        /// are bools, so this switch carries a number rather than true or false.
        /// </summary>
        public int isSyncCustomer { get; set; }
        public bool isSyncUpdateCustomer { get; set; }
        public bool isSyncDeleteCustomer { get; set; }
        public bool isSyncCustomerOrderLastTime { get; set; }

        /// <summary>
        /// Same split as the customer group: isSyncProduct is an int, and the product update,
        /// delete, status and multi-goods switches are bools.
        /// </summary>
        public int isSyncProduct { get; set; }
        public bool isSyncUpdateProduct { get; set; }
        public bool isSyncDeleteProduct { get; set; }
        public bool isSyncProductStatus { get; set; }
        public bool isOpenMatchMutiGoods { get; set; }


        public bool isSyncStorage { get; set; }
        public bool isSyncUpdateStorage { get; set; }
        public bool isSyncDeleteStorage { get; set; }
        public bool isSyncStock { get; set; }

        public bool IsSyncErpCostPriceWhileSyncStock { get; set; }
        public bool isSyncSupplier { get; set; }
        public bool isSyncUpdateSupplier { get; set; }
        public bool isSyncDeleteSupplier { get; set; }

        public bool isSyncEmployee { get; set; }
        public bool isSyncUpdateEmployee { get; set; }
        public bool isSyncDeleteEmployee { get; set; }

        public List<string> customerField { get; set; }

        /// <summary>
        /// productNameFormat is a free string; the settings after it are string or int switches
        /// rather than bools, so their values are compared as text or numbers.
        /// </summary>
        public string productNameFormat { set; get; }

        //同步库存类型选择
        public string StockSyncType { get; set; }
        //同步库存单位类型选择
        public string StockSyncUnitType { set; get; }
        //商品仅同步双单位
        public int ProductOnlySyncSideUnit { get; set; }
        //虚拟可售数量开启库存扣减
        public int VirtualQtyIsDeductStock { get; set; }

        //同步客户类型选择
        public string SyncCustomerType { get; set; }

        //更新订单体积
        public string UpVolume { get; set; }
        //更新订单重量
        public string UpWeight { get; set; }

        //是否开启开启修改电商单据仓库
        public string IsOpenModifyEcShopStoreType { get; set; }
        //是否开启支持配置多条码
        public string IsMultipleBarCodes { get; set; }

        //开启这个,仓库和供应商不生成到本地
        public string BaseInfoOwner { get; set; }

        //开启推送
        public int IsOpenDataPush { get; set; }
    }
}
