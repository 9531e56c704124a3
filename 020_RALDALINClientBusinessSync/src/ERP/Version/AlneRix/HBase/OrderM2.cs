/*
 * Creates AlneRix ERP sales orders from shop orders using mapped ERP settings and product
 * mappings. ImportOrder gives each order a cloned config and runs AddErpOrder under MutexHelper
 * keyed by order ID. AddErpOrder resolves the customer and ERP config, then asks GetIndexParam for
 * the bill header. GetIndexParam returns null, and AddErpOrder returns "", when ExistsBill already
 * finds a mapped sales order. GetDetialParam maps every SKU to an ERP product before the SDK call,
 * and the bill mapping and log are written afterwards.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.SDK.AlneRix;
using System.Linq;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.AlneRix.Param;

namespace RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.HBase
{
    /// <summary>
    /// AlneRix order import for the M2 flow, built from overridable steps.
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            return true;
        }

        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            // Each order gets its own RaldalinConfig from cfg.Clone(), and that instance is what
            // the mutex call and callEvent receive.
            for (int i = 0, len = orders.Count; i < len; i++)
            {
                RaldalinConfig clone = (RaldalinConfig)cfg.Clone();
                MutexHelperAction ad = AddErpOrder;
                var rst = MutexHelper.GetMutexExec(orders[i].orderID, ad, clone, JobbatchId, orders[i]);
                switch (rst)
                {
                    case "1":
                        result.successCount++;
                        break;
                    case "":
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                // Unlike Order, an already-imported order ("") also reports success to callEvent.
                bool tf = rst == "1" || rst == "";
                callEvent(clone, orders[i], tf);
            }
            return result;
        }

        /// <summary>
        /// Here "" comes from the existence check in GetIndexParam, so a log for an order that is
        /// already imported is still marked handled.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var _log = new RALDALINOrderLogDal();
            var logModel = _log.GetModel(db, logId, cfg.shopID);
            if (logModel == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> filters = new Dictionary<string, string>();
            filters["orderID"] = logModel.OrderId;
            var result = sdk.OrderGetAll(filters);
            if (result == null || result.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            string rst = AddErpOrder(cfg, 0, result.result.orders[0]);
            if (rst != "1" && rst != "")
            {
                return "同步失败";
            }
            _log.UpdateState(db, logId, 1, logModel.OrderId, cfg.shopID.ToString());
            return "0";
        }
        /// <summary>
        /// Uses a connection carried on the config when one is set, otherwise the shop's database.
        /// </summary>
        protected virtual IDataBase getCurrentDB(RaldalinConfig cfg)
        {
            if (cfg.currentDB != null)
            {
                return (IDataBase)cfg.currentDB;
            }
            return DataBaseHelper.GetDB(cfg.shopID.ToString());
        }
        /// <summary>
        /// Returns a row only when the shop order has a mapping and its erpOrderNo matches an
        /// existing t_sales_order id; there is no shop filter.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode)
        {
            db.AddInParam("billCode", billCode);
            return db.GetDataTable(@"select b.OrderId as Number from t_sales_order a 
                                                    inner join raldalin_sys_data.RaldalinNewOrder b on a.id=b.erpOrderNo
                                                    where b.OrderId=@billCode");
        }
        /// <summary>
        /// Returns "1" on success, "" when the order is already imported (nothing is logged), and
        /// "0" after logging a failure or a caught exception.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            RALDALINOrderLogDal orderLogDal = new RALDALINOrderLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                var erp = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                if (erp == null)
                {
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                var
                 btypeinfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);

                // A mapped customer replaces both BTypeId and BTypeId2; otherwise the config keeps
                // its defaults.
                if (btypeinfo != null && !string.IsNullOrEmpty(btypeinfo.BtypeID))
                {
                    erp.BTypeId = btypeinfo.BtypeID;
                    erp.BTypeId2 = btypeinfo.BtypeID2;
                }
                // GetOrderErpCfg's result replaces erp, and that result supplies the customer,
                // salesperson and warehouse used below.
                erp = OrderImportUtil.GetOrderErpCfg(db, erp, btypeinfo, cfg, order);
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd");
                //传的是系统给的token
                string hbnuser = cfg.ExtInfo?.Find(x => x.KeyWord.ToLower() == EnumAlneRixConfig.AlneRixAPIUrl.ToString().ToLower())?.KeyValue;
                string hbnpwd = cfg.ExtInfo?.Find(x => x.KeyWord.ToLower() == EnumAlneRixConfig.AlneRixAPPId.ToString().ToLower())?.KeyValue;
                string hbntoken = cfg.ExtInfo?.Find(x => x.KeyWord.ToLower() == EnumAlneRixConfig.AlneRixAPPToken.ToString().ToLower())?.KeyValue;
                var sdk = new AlneRixSDK(hbnuser, hbnpwd, hbntoken);

                var paramOrder = new ParamAddOrder
                {
                    token = hbntoken,
                    username = hbnpwd
                };
                // A null header means ExistsBill found a mapping, so no ERP call is made.
                paramOrder.bill = GetIndexParam(db, cfg, erp, order);
                if (paramOrder.bill == null)
                {
                    return "";
                }
                string errInfo = "";
                // A product-mapping error is logged and stops the import before anything is sent
                // to the ERP.
                paramOrder.goodsjson = GetDetialParam(db, cfg, erp, order.orderItems, out errInfo);
                if (!string.IsNullOrEmpty(errInfo))
                {
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, errInfo, 2, "0", db: db);
                    return "0";
                }
                var rst = sdk.AddOrder(paramOrder);
                if (!rst.flag || string.IsNullOrWhiteSpace(rst.billid))
                {
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, rst.msg ?? "返回单据编号为空", 2, "0");
                    return "0";
                }

                if (!new RaldalinOrderDal().addRelation(db, cfg, order, rst.billid))
                {
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }

                // The success log records the returned ERP bill id.
                orderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, rst.billid, db: db);
                return "1";
            }
            catch (Exception ex)
            {
                orderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
                return "0";
            }
        }
        /// <summary>
        /// Builds the bill header, or returns null when the order is already mapped to an ERP sales
        /// order.
        /// </summary>
        protected virtual BillInfo GetIndexParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult order)
        {
            var dt = ExistsBill(db, order.orderID);
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                return null;
            }
            // Customer, salesperson and warehouse come from the resolved ERP config rather than
            // fixed values.
            return new BillInfo()
            {
                businessdate = order.createTime, //(业务日期）
                customerid = erpcfg.BTypeId,//  [客户ID]  非必填
                salesdept = "", //     [销售部门]  非必填
                salesuser = erpcfg.ETypeId, // 【销售人员】 非必填 
                storageid = erpcfg.KTypeId,//仓库选项勾选时候必填，不勾选可不填
                sourceid = order.orderID,//[来源编号]  非必填 
                remark = OrderImportUtil.GetCommentStr(order, cfg)
            };
        }

        /// <summary>
        /// Looks up products for all SKU ids in one query, then maps each line in order. The first
        /// unmapped line sets errInfo with its SKU name and returns null. For example, with lines A
        /// and B where only A is mapped, the error names B and nothing is sent. Empty details give
        /// an empty list and no error.
        /// </summary>
        protected virtual List<GoodsItem> GetDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<OrderDetailResult> details, out string errInfo)
        {
            errInfo = "";
            List<GoodsItem> items = new List<GoodsItem>();
            List<PtypeInfo> ptypes = SyncFactory.GetProduct(cfg.shopID.ToString()).
             GetProductByEcshopSkuIds(db, new QueryPtypeParam
             {
                 BtypeId = erpcfg.BTypeId,
                 shopID = cfg.shopID,
                 skuIds = details.Select(x => x.skuId).ToList(),
                cfg=cfg
             }).ptype.ToEntitiyList<PtypeInfo>();
            GoodsItem item = null;
            foreach (var detail in details)
            {
                // Matches on EcShopSkuID and takes the first match; a match without a PtypeID
                // counts as unmapped.
                var pInfo = ptypes.Find(x => x.EcShopSkuID == detail.skuId);
                if (pInfo == null || string.IsNullOrEmpty(pInfo.PtypeID))
                {
                    errInfo = $"商品：【{detail.skuName}】未设置商品对应关系";
                    return null;
                }
                // The mapped PtypeID becomes the goods id, and the buyer memo becomes the line
                // remark.
                item = new GoodsItem()
                {
                    goodsid = pInfo.PtypeID,
                    unitnum = detail.qty,//[数量] 必填
                    taxprice = detail.price,//[单价]  非必填
                    deliverytype = detail.productType,//[交货类型]  非必填 
                    remark = detail.buyerMemo
                };
                items.Add(item);
            }
            return items;
        }
    }
}
