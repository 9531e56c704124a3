/*
 * Imports shop orders into an ERP database as bill headers and sale lines, and queries that
 * database for the sync state of orders. ImportOrder, ImportWaveOrder and ImportOrderByLog all
 * pass their orders to AddErpOrder. AddErpOrder checks the configuration and opens one
 * transaction, in which it writes the header through AddOrderIndex, the item lines through
 * AddOrderDetail, an optional delivery-fee line through AddOrderDetailDlyFee, and a relation
 * record; it commits only when every step succeeds and logs the outcome. Parameters are staged on
 * the shared IDataBase object with AddInParam or AddInWhere just before the query or procedure
 * call that uses them. AddErpOrder returns "1" when the order is imported, "" when the bill
 * already exists and "0" on failure. The remaining methods read or delete bills by joining the
 * order table to the bill index on erpOrderNo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using MethodResult = RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK;
using static System.Collections.Specialized.BitVector32;
using QueryGoodsBatchParam = RALDALIN.Client.Model.QueryParam.QueryGoodsBatchParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    /// <summary>
    ///  订单同步
    /// </summary>
    public class OrderM3 : IOrderM3
    {
        /// <summary>
        /// 同步标记
        /// </summary>
        public const string Billtype = "11";


       /// <summary>
       /// 删除erp中未过账的草稿订单
       /// </summary>
       /// <param name="db"></param>
       /// <param name="cfg"></param>
       /// <param name="order"></param>
       /// <returns></returns>
        public override bool delErpOrder(IDataBase db,RaldalinConfig cfg, OrderIndexResult order)
        {
            // Finds this shop's uncancelled order joined to its bill by erpOrderNo = Billcode.
            // Because the where clause tests b.draft = 1, an order with no matching bill produces
            // no row, even though the join is a left join.
            string strSql = $@"select a.orderID,a.erpOrderNo,a.issync,b.draft,b.BillID
                            from RaldalinNewOrder a
                            left join BillIndex b on a.erpOrderNo = b.Billcode
                            where a.isCancel =0  and b.draft=1 and a.shopId = '{cfg.shopID}' and a.orderID=@orderID";
            // Adds the bill type condition to the query above, so a draft of another bill type
            // that shares the same code is not matched.
            db.AddInWhere("b.billtype",Billtype);
            db.AddInParam("orderID", order.orderID);

            // A null row means the order has no uncancelled draft of this type. The method treats
            // the deletion as already done and reports success.
            var dr = db.GetDataRow(strSql);
            if (dr == null)
            {
                return true;
            }
            // The query already requires draft = 1, so any row that was returned passes this
            // check.
            if (dr["draft"].ToBoolean())
            {
                  // Deletes the sale lines first and then the header. Both statements again
                  // require draft = 1 and Billtype, so a bill whose draft flag was cleared after
                  // the select is left untouched.
                  strSql = $@"delete from SaleBill where BillId in (select BillId from BillIndex where billId=@BillId and draft=1 and billtype=@billtype);
                        delete from BillIndex where BillId=@BillId and draft=1 and billtype=@billtype";
                db.AddInParam("BillId",dr["BillId"].ToString());
                db.AddInParam("billtype", Billtype);
                // Returns false only when the delete statement fails. Every other path returns
                // true.
                var flag = db.ExecSQL(strSql);
                if (!flag)
                {
                    return flag;
                }
            }
            return true;
        }
        /// <summary>
        /// 根据erp单据编号获取商城单据详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            //erp所有商品(货主)->设置的erp商品关系(对应商城商品)==订单返回的商城商品 &&货主相同
            //ERP订单明细->ERP商品关系对应的商品明细里的货主编码(货主如果为空无需判断)->商城订单
            string strSql = @"
                        select distinct
                        b.typeId,a.Qty,b.rec,q.EcShopSkuID,c.itemID
                        from vSaleBill a
                        left join ptype b on  a.prec=b.rec
                        left join RaldalinProductRelations q on b.rec=q.ErpProductID and q.shopID=@shopID 
                        left join RaldalinNewOrderItems c on c.orderID=@orderId and c.shopID=@shopID  and c.goodsID=q.EcShopSkuID and c.goodsOwnerID=q.OwnerID 
                        where 
                        a.BillID in(
                        select a1.BillID from vbillindex a1 
                            where a1.Billcode=@erpOrder and  a1.ifchecked=1 and a1.billtype=11
                        )
                        ";
            // cfg.shopID limits both the product relations and the order items to the current
            // shop.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpOrder", erpOrder);

            

            // Each row pairs an ERP sale line (typeId, Qty, rec) with the shop SKU mapped to that
            // product and with the order item that has the same SKU and owner. Left joins keep
            // lines that have no mapping or no matching item, with null columns. Only checked
            // bills (ifchecked = 1) with the given code contribute lines, and distinct merges
            // identical rows.
            return db.GetDataTable(strSql);

        }
        /// <summary>
        /// 获取已同步本地单据需要取消审核的同步单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Lists this shop's uncancelled orders whose bill has checke = 0 and draft = 1. For
            // callers, b.checked is exposed as draft and billID as vchcode.
            string strSql = $@"select a.orderID,a.erpOrderNo,issync,b.checked as draft,b.billID as vchcode
                            from RaldalinNewOrder a
                            left join billindex b on a.erpOrderNo = b.billcode
                            where  a.isCancel = 0 and b.checke=0 and b.draft=1  and a.shopId = '{cfg.shopID.ToString()}'";
            // Appends the bill type condition through AddInWhere, in the same way as delErpOrder.
            db.AddInWhere("b.BillType", Billtype);
            return db.GetDataTable(strSql);
        }

        /// <summary>
        /// 获取未同步订单
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Formats the current local time as a SQL literal, so only orders whose NextSyncTime
            // has passed are returned.
            var dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Returns unsynced orders whose bill is a checked non-draft of Billtype, that have
            // failed fewer than 6 times and whose next sync time has come, newest id first.
            // storageID is the bill's krec cast to text. Orders without a bill drop out because
            // the where clause tests columns of c.
            string strSql = $@" select a.orderID,erpOrderNo,issync,cast(c.krec as VARCHAR) as storageID
                            from  RaldalinNewOrder a 
                            left join vBillIndex c on c.BillCode=a.erpOrderNo and a.shopId={shopId} and c.draft=0 and c.BillType={Billtype}
                            where a.issync=0 and c.billtype={Billtype} and c.draft=0  and c.ifchecked=1 and a.shopId={shopId} 
                            and a.faileCount<6 and a.NextSyncTime<='{dt}'
                            order by id desc";

            return db.GetEntityList<RaldalinNewOrder>(strSql);
        }


        #region 订单导入
        /// <summary>
        /// 导入订单(API处理)
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult mresult = new ImportOrderResult {successCount = 0, failCount = 0};
            // Null or empty input returns the fresh result at once, without opening a database.
            if (orders == null || orders.Count == 0) return mresult;//无订单

            // Each order is imported in its own transaction inside AddErpOrder, so a failure on
            // one order does not undo the orders imported before it.
            for (var i = 0; i < orders.Count; i++)
            {
                string result = AddErpOrder(cfg, JobbatchId, orders[i]);
                // Maps AddErpOrder's code: "1" counts as success, "" as an existing bill and
                // anything else as a failure. For example, the codes "1", "" and "0" give one
                // success, one existing and one failure.
                switch (result)
                {
                    case "1":
                        mresult.successCount++;
                        break;
                    case "":
                        mresult.existCount++;
                        break;
                    default:
                        mresult.failCount++;
                        break;
                }

                // A bill that already exists is also reported to callEvent as handled, the same as
                // a new import.
                bool isSuccess = result == "1" || result == "";//="1" =""都为成功
                callEvent(cfg, orders[i], isSuccess);
            }
            return mresult;
        }
        /// <summary>
        /// 导入波次订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            ImportOrderResult mresult = new ImportOrderResult();
            // Opens this shop's database so the number of earlier splits of this order can be
            // read.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var orderDal = new RaldalinOrderDal();
            // The count of records already stored for this order becomes a suffix. For example,
            // order A with 2 existing records is converted from "A_2", so each split gets its own
            // bill code.
            int orderCount = orderDal.Count(db, cfg.shopID, order.orderID);//同一个订单拆分成几个单据
            // getErpNumber turns the suffixed id into a bill code for this shop. Passing this code
            // to AddErpOrder replaces the default code, which is derived from the order id alone.
            string erpOrderNo = OrderImportUtil.getErpNumber(order.orderID + "_" + orderCount, cfg.shopID);//转换成erp允许长度订单号
            string result = AddErpOrder(cfg, 0, order, erpOrderNo);
            mresult = new ImportOrderResult();
            // Exactly one of the three counters is set to 1, following the same code mapping as
            // ImportOrder.
            switch (result)
            {
                case "1":
                    mresult.successCount++;
                    break;
                case "":
                    mresult.existCount++;
                    break;
                default:
                    mresult.failCount++;
                    break;
            }
            return mresult;
        }
        /// <summary>
        /// 重新下载指定订单(API处理)
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            #region  基本关联
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            // Loads the log entry for this shop. A missing entry returns a message instead of
            // throwing.
            var orderLog = logDal.GetModel(db, logId, cfg.shopID);
            if (orderLog == null) return "日志不存在";
            // Fetches the order again from the shop API by the logged order id, so the import uses
            // current shop data and not anything stored in the log.
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var reqestParm = new Dictionary<string, string>() { { "orderID", orderLog.OrderId } };
            CoreAPIResult<OrdersListResult> orders = api.OrderGetAll(reqestParm);
            // An empty order list returns a not-found message. Only the first order returned is
            // imported.
            if (orders == null || orders.result.orders.Count == 0) return "商城订单已不存在";
            string result = AddErpOrder(cfg, 0, orders.result.orders[0]);
            // An imported or already existing order marks the log entry successful. Here "0" means
            // success, the opposite of what "0" means from AddErpOrder.
            if (result != "1" && result != "") return "同步失败";
            else logDal.UpdateState(db, logId, (int)MethodResult.Log_State.成功, orderLog.OrderId,cfg.shopID.ToString());
            #endregion
            return "0";
        }
        #endregion

        #region erp添加订单API

        /// <summary>
        /// 生成订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="jobbatchId"></param>
        /// <param name="order"></param>
        /// <returns>1成功,0失败,""已存在</returns>
        virtual public string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            // An empty code makes AddOrderIndex derive the bill code from the order id.
            return AddErpOrder(cfg, jobbatchId, order, "");
        }
        /// <summary>
        /// 生成订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="jobbatchId"></param>
        /// <param name="order"></param>
        /// <param name="ErpOrderNo">erp单据编号</param>
        /// <returns>1成功,0失败,""已存在</returns>
        virtual public string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            // Takes one database handle per call for this shop. The transaction begun below lives
            // on this handle.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                #region 数据验证
                //校验配置
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    logDal.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)MethodResult.Log_State.失败, "0");
                    return "0";
                }

                //获取业务员信息  如果存在平台（商城）业务员 且匹配成功则设置为erp默认业务员 反之则为系统默认
                var btypeResult = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                // When a customer match with a BtypeID exists, its Brec replaces both the result's
                // BtypeID and erpcfg.BTypeId, and BtypeID2 becomes BTypeId2. erpcfg is changed in
                // place.
                if(btypeResult != null&&!string.IsNullOrEmpty(btypeResult.BtypeID))
                {
                    btypeResult.BtypeID = btypeResult.Brec.ToString();
                    erpcfg.BTypeId = btypeResult.Brec.ToString();
                    erpcfg.BTypeId2 = btypeResult.BtypeID2;
                }
                // Combines the configuration, the customer match and the order into the settings
                // that drive the header and the lines.
                RaldalinConfigErp erpSetting = OrderImportUtil.GetOrderErpCfg(db,erpcfg, btypeResult, cfg,order);
                // Rewrites order.createTime to midnight of the same day, for example 15:42 becomes
                // 00:00:00.000. The header's BillDate and MoneyDate and the fee call below all see
                // only the date.
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                #endregion
                // From here until commit, one transaction holds the header, the lines, the fee
                // line, the relation and the success log.
                db.BeginTransaction();
                //添加订单头
                int indexId = AddOrderIndex(db, cfg, order, erpSetting, ErpOrderNo);
                // -1 from AddOrderIndex marks an existing bill with this code and type. The method
                // rolls back, writes no log and returns "".
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                else if (indexId < 1)
                {
                    // Any other value below 1 is an error code, and QFHelper turns it into the
                    // failure message that is logged.
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, QFHelper.GetAddOrderIndexErrorMeg(indexId), (int)MethodResult.Log_State.失败, "0");
                    return "0";
                }
                // An empty string means all item lines were written. Otherwise the text is the
                // reason logged after the rollback.
                string result = AddOrderDetail(db, cfg, erpSetting, indexId, order);
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, result, (int)MethodResult.Log_State.失败, "0");
                    return "0";
                }
                // The fee line receives the midnight-truncated date set above.
                result = AddOrderDetailDlyFee(db, cfg, erpSetting, indexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, result, (int)MethodResult.Log_State.失败, "0");
                    return "0";
                }
                //添加到订单关联
                if (!new RaldalinOrderDal().addRelation(db, cfg, order, ErpOrderNo, Billtype.ToInt32IfNull(), "销售出库单"))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", (int)MethodResult.Log_State.失败, "0");
                    return "0";
                }
                // The success log is written with db, so it goes through the transactional handle
                // before commit. The failure logs above are written after rollback, without db.
                logDal.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", (int)MethodResult.Log_State.成功, ErpOrderNo, db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                // Any exception rolls back and is logged with its message in the exception state.
                // Control then falls through to return "0".
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + e.Message, (int)MethodResult.Log_State.异常, "0");

            }
            finally
            {
                // Runs on every path, including the early returns, so the transaction object is
                // always released.
                db.DestroyTransaction();
            }
            return "0";
        }
        /// <summary>
        /// 添加订单头部
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <param name="erpcfg"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        virtual protected int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, RaldalinConfigErp erpcfg, string ErpOrderNo = "")
        {
            //生成ERP订单的单号
            string BillCode = ErpOrderNo;
            // When no code is supplied, the bill code is built from the order id and the shop id.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                BillCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            //获取是否存在同号单据信息
            DataTable dt = ExistsBill(db, BillCode, Billtype);
            // An existing bill with the same code and type returns -1 before any parameter is
            // staged. AddErpOrder treats -1 as "already exists".
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }
            // Uses the Erec of EtypeInfo when it is present, otherwise ETypeId. The same value
            // fills ERec, CheckE, BillE and LoginUserID.
            string currentETypeID = erpcfg.EtypeInfo?.Erec.ToString() ?? erpcfg.ETypeId;
            //erp订单数据组装
            //BillDate
            db.AddInParam("BillDate", index.createTime);
            //BillCode
            db.AddInParam("BillCode", BillCode);
            //BillType
            db.AddInParam("BillType", Billtype);
            //Comment
            db.AddInParam("Comment", OrderImportUtil.GetCommentStr(index, cfg, 255));
            //ARec
            db.AddInParam("ARec", 0);
            //BREc
            db.AddInParam("BREc", erpcfg.BTypeId);
            //ERec
            db.AddInParam("ERec", currentETypeID);
            //KRec
            db.AddInParam("KRec", erpcfg.KTypeId);
            //KRec2
            db.AddInParam("KRec2", 0);
            //CheckE
            db.AddInParam("CheckE", currentETypeID);
            //checked
            db.AddInParam("ifchecked", 0);

            //BillE
            db.AddInParam("BillE", currentETypeID);
            //TotalMoney
            var TotalMoney = index.finalFee.ToDecimalIfNull() + index.pmtFee.ToDecimalIfNull();
            // TotalMoney is finalFee plus pmtFee, and dlyFee is subtracted only when fee import is
            // off. For example, finalFee 100, pmtFee 10 and dlyFee 8 give 102 without fee import
            // and 110 with it, because with fee import the fee becomes its own line.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                TotalMoney -= index.dlyFee.ToDecimalIfNull();// 如果同步运费 则不减运费
            }
            db.AddInParam("TotalMoney", TotalMoney);

            //TotalQty
            db.AddInParam("TotalQty", index.itemsQty);
            //BenefitMoney
            var BenefitMoney = index.pmtFee.ToDecimal() + index.couponFaceValue.ToDecimal();
            // TotalInMoney is fixed at 0. BenefitMoney, computed above, is pmtFee plus
            // couponFaceValue; for example, 10 and 5 give 15.
            db.AddInParam("TotalInMoney", 0);
            //BenefitMoney
            db.AddInParam("BenefitMoney", BenefitMoney);
            //jsyetotal
            db.AddInParam("jsyetotal", 0);
            //Tax
            db.AddInParam("Tax", 0);
            //Explain
            db.AddInParam("Explain", BillCode);
            //OrderId
            db.AddInParam("OrderId", 0);
            //posid   
            db.AddInParam("posid", erpcfg.BTypeId3);

            //MoneyDate
            db.AddInParam("MoneyDate", index.createTime);

            //QualityStatus
            db.AddInParam("QualityStatus", 0);
            //GSPID                     
            db.AddInParam("GSPID", 0);
            //UniqueBillid
            db.AddInParam("UniqueBillid", Guid.NewGuid().ToString());
            //BillStatus
            db.AddInParam("BillStatus", 0);
            //PrintTime
            db.AddInParam("PrintTime", 0);
            //nSysFlag
            db.AddInParam("nSysFlag", 0);

            //NextBillId
            db.AddInParam("NextBillId", null);
            //OfficeId       
            db.AddInParam("OfficeId", 0);
            //OutStockLaw
            db.AddInParam("OutStockLaw", 0);
            //SendWay
            db.AddInParam("SendWay", "");
            //RedBillid
            db.AddInParam("RedBillid", null);
            //BillDetailCount
            db.AddInParam("BillDetailCount", index.orderItems.Count);
            //InvoiceID    
            db.AddInParam("InvoiceID", null);
            //HandOverTime
            db.AddInParam("HandOverTime", null);
            //invoice
            db.AddInParam("invoice", "");
            //JsFlag
            db.AddInParam("JsFlag", "");
            //BillID
            db.AddInParam("BillID", 0);
            //KeepBillID
            db.AddInParam("KeepBillID", 0);
            //flag
            db.AddInParam("flag", 0);
            //增值税
            if (!string.IsNullOrWhiteSpace(erpcfg.DTypeId))
            {
                // DRec is staged only when DTypeId is configured. Otherwise the procedure receives
                // no DRec parameter at all.
                db.AddInParam("DRec", erpcfg.DTypeId);
            }
            //VipCardID      
            db.AddInParam("VipCardID", 0);

            //BTYPEAttorneyid
            db.AddInParam("BTYPEAttorneyid", 0);
            //YS_Weway
            db.AddInParam("YS_Weway", "");
            //YS_ADDR
            db.AddInParam("YS_ADDR", "");
            //YS_DW
            db.AddInParam("YS_DW", "");
            //YS_Date
            db.AddInParam("YS_Date", null);
            //YS_WKFS
            db.AddInParam("YS_WKFS", "");
            //YS_WKZT
            db.AddInParam("YS_WKZT", "");
            //YS_DHWD
            db.AddInParam("YS_DHWD", "");
            //CGJLSinge
            db.AddInParam("CGJLSinge", "");
            //ZGJLSinge
            db.AddInParam("ZGJLSinge", "");

            //TSChecker  
            db.AddInParam("TSChecker", 0);
            //IPAddress  
            db.AddInParam("IPAddress", "");
            //ComputerName
            db.AddInParam("ComputerName", "");
            //LoginUserID 
            db.AddInParam("LoginUserID", currentETypeID);

            //Auditid
            db.AddInParam("Auditid", 0);
            //WTPosid
            db.AddInParam("WTPosid", 0);
            //pricetype
            db.AddInParam("pricetype", 0);
            //costrate
            db.AddInParam("costrate", 0);
            //JSBRec
            db.AddInParam("JSBRec", erpcfg.BTypeId2);
            //DealBlackJGM
            db.AddInParam("DealBlackJGM", 0);

          

            // The procedure's return value is the result. A value of 1 or more is used by
            // AddErpOrder as the BillID of every line, and a value below 1 is an error code.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            return db.GetReturnValue<int>();
        }
        /// <summary>
        /// 检测编码是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        virtual protected DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Looks up vBillIndex by code and type with parameters. Any returned row means the
            // code is already taken.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable($"select billcode from vBillIndex where BillCode=@billcode and BillType=@BillType");
        }
        /// <summary>
        /// 添加订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns>成功-空字符串，失败错误信息</returns>
        virtual protected string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index)
        {
            DateTime BillDate = index.createTime.ToDateTimeIfNull();
            List<OrderDetailResult> details = index.orderItems;

            //商品仓库对应关系
            List<RaldalinStorageRelations> KTypes = OrderImportUtil.GetKTypeList(db, cfg,details);
            //生成明细
            RaldalinDal dal = new RaldalinDal();
            // Product mappings for all SKUs of the order are fetched once, before the loop, and
            // each line searches them by EcShopSkuID.
            var goodsInfoAPI = SyncFactory.GetProduct(cfg.shopID.ToString());

            var ptypes = goodsInfoAPI.GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<Common.QFPtypeInfo>();
           
           
            var stockAPI = SyncFactory.GetStock(cfg.shopID.ToString());
            // batch is replaced by a fresh lookup for each line.
            Model.QueryResult.GoodsBatchQuery batch = new GoodsBatchQuery();
            // Lines are written in order. The first failing line returns its message, and the
            // caller's rollback removes the lines already written.
            for (int i = 0; i < details.Count; i++)
            {
                #region 商品对应关系验证
                //获取货品ID和货品信息
                var pbResult = ptypes.Find(x => x.EcShopSkuID == details[i].skuId);
               
                // A SKU without a mapping stops the whole import with a message naming the
                // product.
                if (pbResult == null)
                {
                    return $"商品：【{details[i].skuName}】未设置商品对应关系";
                }
                string ptypeId = pbResult.PtypeID;
                // A mapping whose PtypeID is empty is rejected the same way.
                if (string.IsNullOrEmpty(ptypeId))
                {
                    return $"商品：【{details[i].skuName}】未在erp中查询到，请重新设置商品对应关系";
                }
                #endregion


                //门店名称对应的仓库 转换
                string KTypeId = OrderImportUtil.GetKType(cfg, erpcfg, KTypes, details[i].StorageId);
                // Prec identifies the product for the batch lookup and the PRec column. tax goes
                // to the tax helper together with the order line.
                var PRec = pbResult.Prec;
                var tax = pbResult.tax;
                /// 税金计算辅助类
                QFOrderTaxHelper goodsTaxHelper = new QFOrderTaxHelper(ptypeId, details[i], tax, cfg, pbResult);


                #region 批次获取

                // The batch query uses Prec, not PtypeID, and the warehouse resolved from this
                // line's StorageId.
                var p = new QueryGoodsBatchParam {  cfg = cfg, ptypeId = PRec.ToString(), ktypeId = KTypeId };
                ///批次查询
                batch = stockAPI.GetGoodsBatchInfo(db, p);

                // No batch record means the line cannot be costed, so the import fails with a
                // restock message.
                if (batch == null)
                {
                    return $"商品：【{details[i].skuName}】未获取到库存批次信息请补足库存后在下载订单";
                }

                #endregion

                // Every line is attached to the header by indexId. Quantity, prices, discount, tax
                // and unit come from goodsTaxHelper. Cost price and batch fields come from the
                // batch above, and blank batch dates are staged as null.
                db.AddInParam("BillID", indexId);
                //KRec
                db.AddInParam("KRec", KTypeId);
                //GRec
                db.AddInParam("GRec", batch.CargoId.ToInt32IfNullOrEmpty());
                //PRec
                db.AddInParam("PRec", pbResult.Prec);
                //Qty
                db.AddInParam("Qty", goodsTaxHelper.qty);
                //AssQty
                db.AddInParam("AssQty", goodsTaxHelper.qty);
                //单价
                db.AddInParam("SalePrice", goodsTaxHelper.Price);
                //辅单位含税单价
                db.AddInParam("AssSalePrice", goodsTaxHelper.Price);
                //discount
                db.AddInParam("discount", goodsTaxHelper.disCount);
                //辅单位折扣价
                db.AddInParam("DiscountPrice", goodsTaxHelper.disPrice);
                //辅单位折扣价
                db.AddInParam("AssDiscountPrice", goodsTaxHelper.disPrice);

                //Total
                db.AddInParam("total", goodsTaxHelper.disMoney);
                //tax
                db.AddInParam("tax", goodsTaxHelper.tax);
                //TaxPrice
                db.AddInParam("TaxPrice", goodsTaxHelper.TaxedPrice);
                //辅单位含税单价
                db.AddInParam("AssTaxPrice", goodsTaxHelper.TaxedPrice);
                //CostPrice
                db.AddInParam("CostPrice", batch.price);
                //TaxTotal
                db.AddInParam("TaxTotal", goodsTaxHelper.TaxedMoney);
                //jobnumber
                db.AddInParam("jobnumber", batch.JobNumber);
                //OutFactoryDate
                db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(batch.OutFactoryDate) ? null : batch.OutFactoryDate);
                //ValidityPeriod 
                db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(batch.UsefulEndDate) ? null : batch.UsefulEndDate);
                //JobCode
                db.AddInParam("JobCode", string.IsNullOrWhiteSpace(batch.JobCode) ? "" : batch.JobCode);
                //GermJobNumber
                db.AddInParam("GermJobNumber", string.IsNullOrWhiteSpace(batch.GermJobNumber) ? "" : batch.GermJobNumber);
                //CheckReportNo
                db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(batch.CheckReportNo) ? "" : batch.CheckReportNo);
                //ProviderId 
                int ProviderId = string.IsNullOrEmpty(batch.GoodsOrderID) ? 0 : Convert.ToInt32(batch.GoodsOrderID);
                // ProviderId is 0 when GoodsOrderID is empty. A non-numeric value makes
                // Convert.ToInt32 throw, and AddErpOrder's handler then rolls back.
                db.AddInParam("ProviderId", ProviderId);
                //PtypeSource    
                db.AddInParam("PtypeSource", 0);
                //comment
                db.AddInParam("comment", "");
                //Eligible      
                db.AddInParam("Eligible", "合格");
                //unit
                db.AddInParam("unit", goodsTaxHelper.unitId);
                //UnitRate
                db.AddInParam("UnitRate", goodsTaxHelper.unitRate);
                //Retailprice 
                db.AddInParam("retailprice", 0);
                //ord
                db.AddInParam("ord", i + 1);
                //BackQty 
                db.AddInParam("BackQty", 0);
                //StockUniqueID
                var guid = string.IsNullOrEmpty(batch.GoodsBatchID) ? Guid.NewGuid().ToString() : batch.GoodsBatchID;
                // Reuses the batch's GoodsBatchID as StockUniqueId, or a fresh GUID when the batch
                // has none.
                db.AddInParam("StockUniqueId", guid);
                //SaleETypeID
                db.AddInParam("SaleETypeID", 0);
                //PriceType
                db.AddInParam("PriceType", details[i].productType);
                //invocetotal      
                db.AddInParam("invocetotal", 0);
                //PromotionID
                db.AddInParam("PromotionID", 0);
                //PromotionBillCode
                db.AddInParam("PromotionBillCode", "");
                //PromotionComment
                db.AddInParam("PromotionComment", "");
                //PromotionBillID
                db.AddInParam("PromotionBillID", 0);
                //BackReason
                db.AddInParam("BackReason", "");
                //OLDBILLCODE
                db.AddInParam("OLDBILLCODE", "");
                //SNTEXT
                db.AddInParam("SNTEXT", "");
                //JGMQty
                db.AddInParam("JGMQty", 0);
                // ord is i + 1, so item lines are numbered from 1. A return value below 0 fails
                // this line and the whole import.
                db.AddReturnParam();
                db.ExecProc("GP_InsertSaleBill");
                int re = db.GetReturnValue<int>();
                if (re < 0)
                {
                    return $"导入订单明细失败【{details[i].skuName}】";
                }
            }
            // An empty string tells AddErpOrder that every line was inserted.
            return "";
        }

        /// <summary>
        /// 获取erp转换单位  计量单位对接,订单商品数量不做单位换算
        /// </summary>
        /// <returns></returns>
        virtual public PtypeUnitAdpterResult GetPtypeUnit(IDataBase db, RaldalinConfig cfg, Common.QFPtypeInfo ptypeInfo, OrderDetailResult orderDetail)
        {
            // A null product returns null.
            if (ptypeInfo == null) return null;
            // With unit matching enabled, the unit name and rate on the order line choose the ERP
            // unit. Otherwise the base unit (unitId "1", rate 1) is used with the order quantity
            // unchanged.
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return GetPtypeUnit(db, ptypeInfo, orderDetail);
            }
            return new PtypeUnitAdpterResult
            {
                unit = ptypeInfo.Unit1,
                unitId = "1",
                Rate = 1,
                qty = orderDetail.qty.ToDecimalIfNull()
            };
        }

        /// <summary>
        /// 获取erp转换单位  计量单位对接,订单商品数量不做单位换算
        /// </summary>
        /// <returns></returns>
        virtual public PtypeUnitAdpterResult GetPtypeUnit(IDataBase db, Common.QFPtypeInfo ptypeInfo, OrderDetailResult orderDetail)
        {
            if (ptypeInfo == null) return null;
            string mproductUnit = orderDetail.maxUnit; //计量单位名称（在接口请求参数设置计量单位）
            decimal mconversion = orderDetail.maxUnitRate.ToDecimalIfNull();//与ERP基本单位的转换系数，如转换系数为15，表示基本单位为1是计量单位为15
            decimal mSkuAmount = orderDetail.qty.ToDecimalIfNull(); //商品数量换算成店铺单位数量
            // A unit is chosen only when both name and rate agree: the base unit with rate 1,
            // Unit2 with UnitRate1, or Unit3 with UnitRate2. For example, maxUnit equal to Unit2
            // with rate 12 and UnitRate1 12 gives unitId "2" and Rate 12. The quantity is never
            // multiplied by the rate.
            PtypeUnitAdpterResult result = null;
            //对接计量单位名称(mproductUnit)与erp的单位组名称(erp基本单位，辅助单位1，辅助单位2)匹配
            if (mproductUnit == ptypeInfo.Unit1 && mconversion == 1)
            {
                result = new PtypeUnitAdpterResult
                {
                    unit = ptypeInfo.Unit1,
                    unitId = "1",
                    Rate = 1,
                    qty = mSkuAmount
                };
            }
            else if (mproductUnit == ptypeInfo.Unit2 && mconversion == ptypeInfo.UnitRate1)
            {
                result = new PtypeUnitAdpterResult
                {
                    unit = ptypeInfo.Unit2,
                    unitId = "2",
                    Rate = ptypeInfo.UnitRate1,
                    qty = mSkuAmount
                };
            }
            else if (mproductUnit == ptypeInfo.Unit3 && mconversion == ptypeInfo.UnitRate2)
            {
                result = new PtypeUnitAdpterResult
                {
                    unit = ptypeInfo.Unit3,
                    unitId = "3",
                    Rate = ptypeInfo.UnitRate2,
                    qty = mSkuAmount
                };
            }
            // No match returns null, as a null product does.
            return result;
        }
        /// <summary>
        /// 运费转换订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        virtual protected string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            var dlyFee = index.dlyFee.ToDecimalIfNull();
            // The fee line is written only when dlyFeePrec is configured and the fee is above 0.
            // Otherwise "" lets AddErpOrder go on. This is the same dlyFeePrec test AddOrderIndex
            // uses to decide whether the fee stays in TotalMoney.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)//判断是否启用运费导入； 当前订单运费大于0才会导入运费
            {
                return "";
            }
            // Uses the same insert procedure as the item lines.
            string proc = "GP_InsertSaleBill";
            // Looks up a batch for the configured fee product in the default warehouse KTypeId.
            QueryGoodsBatchParam query = new QueryGoodsBatchParam {  cfg = cfg, ptypeId = erpcfg.DlyFeePTypeId, ktypeId = erpcfg.KTypeId };
            global::RALDALIN.Client.Model.QueryResult.GoodsBatchQuery batch = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, query);
            // A missing batch fails the import in the same way as an item line without stock.
            if (batch == null)
            {
                return $"商品：【{index.itemsQty}】未获取到库存批次信息请补足库存后在下载订单";
            }
            //BillID
            db.AddInParam("BillID", indexId);
            //KRec
            db.AddInParam("KRec", erpcfg.KTypeId);
            //GRec
            db.AddInParam("GRec", 0);
            //PRec
            db.AddInParam("PRec", erpcfg.DlyFeePTypeId);
            //Qty
            db.AddInParam("Qty", 1);
            //AssQty
            db.AddInParam("AssQty", 1);
            //单价
            db.AddInParam("SalePrice", dlyFee);
            //辅单位含税单价
            db.AddInParam("AssSalePrice", dlyFee);
            //discount
            db.AddInParam("discount", 1.ToString());
            //辅单位折扣价
            db.AddInParam("DiscountPrice", 0);
            //辅单位折扣价
            db.AddInParam("AssDiscountPrice", dlyFee);
            //Total
            db.AddInParam("total", dlyFee);
            //tax
            db.AddInParam("tax", 0);
            //TaxPrice
            db.AddInParam("TaxPrice", dlyFee);
            //辅单位含税单价
            db.AddInParam("AssTaxPrice", dlyFee);
            //TaxTotal
            db.AddInParam("TaxTotal", dlyFee);
            //CostPrice
            db.AddInParam("CostPrice", batch.price);
            //jobnumber
            db.AddInParam("jobnumber", batch.JobNumber);
            //OutFactoryDate
            db.AddInParam("OutFactoryDate", string.IsNullOrWhiteSpace(batch.OutFactoryDate) ? null : batch.OutFactoryDate);
            //ValidityPeriod 
            db.AddInParam("ValidityPeriod", string.IsNullOrWhiteSpace(batch.UsefulEndDate) ? null : batch.UsefulEndDate);
            //JobCode
            db.AddInParam("JobCode", string.IsNullOrWhiteSpace(batch.JobCode) ? "" : batch.JobCode);
            //GermJobNumber
            db.AddInParam("GermJobNumber", string.IsNullOrWhiteSpace(batch.GermJobNumber) ? "" : batch.GermJobNumber);    
            //CheckReportNo
            db.AddInParam("CheckReportNo", string.IsNullOrWhiteSpace(batch.CheckReportNo) ? "" : batch.CheckReportNo);
            //ProviderId
            int ProviderId = string.IsNullOrEmpty(batch.GoodsOrderID) ? 0 : Convert.ToInt32(batch.GoodsOrderID);
            // The same ProviderId rule as for item lines applies to the fee batch.
            db.AddInParam("ProviderId", ProviderId);
            //PtypeSource    
            db.AddInParam("PtypeSource", 0);
            //comment
            db.AddInParam("comment", "");
            //Eligible      
            db.AddInParam("Eligible", "合格");
            //unit
            db.AddInParam("unit", 1);
            //UnitRate
            db.AddInParam("UnitRate", 0);
            //Retailprice 
            db.AddInParam("retailprice", 0);
            //ord
            db.AddInParam("ord", index.orderItems.Count + 1);
            //BackQty 
            db.AddInParam("BackQty", 1);
            //StockUniqueID
            var guid = string.IsNullOrEmpty(batch.GoodsBatchID) ? Guid.NewGuid().ToString() : batch.GoodsBatchID;
            // StockUniqueId follows the same rule as item lines: the batch id or a new GUID.
            db.AddInParam("StockUniqueId", guid);
            //SaleETypeID
            db.AddInParam("SaleETypeID", 0);
            //PriceType
            db.AddInParam("PriceType", 0);
            //invocetotal      
            db.AddInParam("invocetotal", 1);
            //PromotionID
            db.AddInParam("PromotionID", 0);
            //PromotionBillCode
            db.AddInParam("PromotionBillCode", "");
            //PromotionComment
            db.AddInParam("PromotionComment", "");
            //PromotionBillID
            db.AddInParam("PromotionBillID", 0);
            //BackReason
            db.AddInParam("BackReason", "");    
            //OLDBILLCODE
            db.AddInParam("OLDBILLCODE", "");
            //SNTEXT
            db.AddInParam("SNTEXT", "");
            //JGMQty
            db.AddInParam("JGMQty", "");
            db.AddReturnParam();
            db.ExecProc(proc);
            int re = db.GetReturnValue<int>();
            if (re < 0)
            {
                return "将运费导为订单明细失败";
            }
            return "";
        }
        #endregion
        /// <summary>
        /// Returns the orders among the given ids that already have a bill with the same code in
        /// vBillIndex for this shop. No bill type filter applies here.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // ToJoinSqlString joins the ids into the text placed inside the in (...) list.
            var ids = orderIds.ToJoinSqlString();
            string strSql = $@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            inner JOIN  vBillIndex b on a.erpOrderNo=b.BillCode
                            where
                             a.orderID in ({ids}) and a.shopID='{shopId}';";
            return db.GetDataTable(strSql).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 获取一定时间内按月统计所有未同步的订单
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string,int> GetAllOrderCountByDateTime(IDataBase db,DateTime start,DateTime end)
        {
            // Counts type-11 bills per month between start and end that no order row points to.
            // CONVERT style 23 gives yyyy-mm-dd and varchar(7) keeps yyyy-mm, so a bill on the
            // 15th of March falls under its year and "-03". end is compared as midnight of that
            // day.
            string strSql = $@"select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] 
                            from vBillIndex a
                            where BillType=11 
                            and BillDate >= '{start.ToString("yyyy-MM-dd")}' and BillDate <= '{end.ToString("yyyy-MM-dd")}'
                            and not exists (select 1 from RaldalinNewOrder where a.BillCode=erpOrderNo)
                            group by CONVERT(varchar(7),BillDate, 23);";

            // The month text becomes the key and its count the value. Months without matching
            // bills do not appear.
            return db.GetDataTable(strSql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull());
        }
    }
}
