/*
 * Creates ERP order bills from shop orders and provides the queries that match those bills against
 * later sale bills, cancel them and count them. ImportOrder passes each order to AddErpOrder
 * through MutexHelper, keyed on the order ID. AddErpOrder opens one transaction and calls
 * addOrderIndex, addOrderDetail, addOrderFee, addOrderDetailDlyFee and the relation insert in that
 * order, rolling back at the first failure. The header id that addOrderIndex returns becomes the
 * vchcode of every detail row. Parameters are queued on the shared IDataBase with AddInParam just
 * before the statement that uses them.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QueryResult = RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// 销售出库单
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// 订单类型
        /// </summary>
        public const string DlyNdxOrder = "8";

        /// <summary>
        /// 删除订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            //判断订单是否被修改出入库
            string sql = @"select a.orderID,a.erpOrderNo,issync,b.vchcode
                            from RaldalinNewOrder a
                            left join DlyNdxOrder b on a.erpOrderNo = b.Number
                            where a.isCancel = 0  and b.UserOver=0 and b.OrderOver=0 and b.Vchtype=@b_Vchtype and a.shopId = '" + cfg.shopID + "' and a.orderID=@a_orderID";
            // The row is found only when the local order is not cancelled and its linked bill has
            // this type and is neither user-closed nor order-closed (UserOver=0, OrderOver=0).
            // Because the where clause tests columns of b, the left join acts like an inner join,
            // so an order without a bill returns no row.
            db.AddInParam("a_orderID", order.orderID);
            db.AddInWhere("b_Vchtype", DlyNdxOrder);
            DataRow dr = db.GetDataRow(sql);
            // No row covers several cases: the order is missing, it is already cancelled, its bill
            // is closed, or it has no bill. Each case returns true, so the caller sees nothing
            // left to delete.
            if (dr == null)
            {
                return true;
            }
            // The bill's vchcode and the type 8 are written into the procedure call as text. The
            // ExecSQL result alone decides whether the local order is marked cancelled.
            sql = "exec P_HH_DeleteDlyOrderForm " + dr["vchcode"].ToString() + ",8";
            bool iReData = db.ExecSQL(sql);
            if (iReData)
            {
                // orderID is queued as a parameter for the update, while shopID is formatted
                // straight into the statement text.
                db.AddInParam("orderID", order.orderID);
                sql = string.Format("update RaldalinNewOrder set isCancel = 1 where shopID = {0} and orderID = @orderID;", cfg.shopID);
                db.ExecSQL(sql);
            }
            // When the procedure call fails, false is returned and the local order stays
            // uncancelled, so it still matches the query above on a later call.
            return iReData;
        }

        /// <summary>
        /// Returns two tables from one batch. ErpDt holds the lines of sale bills with vchtype 11,
        /// draft 2 and redword 'F' whose dlysale.ordercode points at the order bill numbered
        /// erpOrder, limited to bills whose number is not yet in RaldalinOrderM2CallBack. ecdt
        /// holds all of the shop order's items, sorted by itemID and then goodsType. Lines with
        /// Pstutas 1 get IsGift 1. The where clause p.prec=q.ErpProductID drops lines that have no
        /// product mapping for this shop.
        /// </summary>
        public override OrderCallBackParam GetErpOrderInfoAndEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = @"select 
                            a.PtypeId,
                            a.Qty,
                            p.prec as Pid,
                            p.pusercode,
                            p.pfullname,
                            q.EcShopSkuID,
                            case 
                                when a.Pstutas=1 then 1 
                                else 0
                            end AS IsGift,
                            q.OwnerID,
                            0 as itemID,
                            bill.Number as ErpOrderId
                        from dlysale a
                        left JOIN dlyndx bill on  a.vchcode=bill.vchcode and bill.vchtype=11
                        left join ptype p on  a.PtypeId=p.ptypeid
                        left join RaldalinProductRelations q on p.prec=q.ErpProductID  and q.shopID=@shopID
                        where  p.prec=q.ErpProductID
                        and  a.vchcode in(
                            select a1.vchcode
                            from dlysale  a1
                            inner JOIN dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11
                            inner join DlyNdxOrder o1 on a1.ordercode=o1.Vchcode and o1.vchtype=8
                            where b1.vchtype=11 and b1.draft=2 and a1.redword='F'
                            and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.number)
                            and o1.Number=@erpBillcode
                        );";
            // The second statement's result becomes Tables[1]. The table indexes below depend on
            // this order of statements.
            sql += @" select * from  RaldalinNewOrderItems where  orderID=@orderId and shopID=@shopID order BY itemID asc,goodsType asc;";

            // The three parameters serve both statements of the batch. shopID and orderId are
            // shared by the two statements.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(sql);

            return new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
        }

        /// <summary>
        /// Returns, for each order bill line, the quantity still to be recorded. That is toqty
        /// minus the erpQty already stored on the matching shop item, matched on sku, owner and
        /// gift flag. For example, toqty 5 with erpQty 3 gives Qty 2, and erpQty 5 gives 0, which
        /// the outer qty&gt;0 filter removes. When no shop item matches, c.erpQty is null, so the
        /// difference is null and the row is also dropped.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = @"
                select * from (
                        select  distinct 
                         a.PtypeId,(a.toqty-c.erpQty)as Qty,b.prec as Pid,q.EcShopSkuID,
                        case 
                            when a.Pstutas=1 then 1 
                            else 0
                        end AS IsGift,
                        q.OwnerID,0 as itemID,bill.Number as ErpOrderId
                        from BakDlyOrder a
                        left JOIN DlyNdxOrder bill on  a.vchcode=bill.vchcode and bill.vchtype='8'
                        left join ptype b on  a.PtypeId=b.ptypeid
                        left join RaldalinProductRelations q on b.prec=q.ErpProductID  and q.shopID=@shopId
						left join RaldalinNewOrderItems c on c.orderID=@orderId and c.shopID=@shopID and c.goodsID=q.EcShopSkuID and c.goodsOwnerID=q.OwnerID and c.goodsType=(case when a.Pstutas=1 then 1 else 0 end)
                    where bill.Number=@erpBillcode
                ) y where qty>0;";
            // The second table keeps only shop items with erpQty below qty, that is, items not yet
            // fully recorded.
            sql += @" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(sql);
            OrderCallBackParam param = new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            // The copy is taken before GetOrderItems receives param, so the ErpDt returned has the
            // query's content whatever that call does with the original table.
            var erpDt = ds.Tables[0].Copy();
            // ecdt is replaced by the item table that GetOrderItems builds from both query
            // results.
            param.ecdt = OrderCallBackUtil.GetOrderItems(param);
            param.ErpDt = erpDt;
            return param;
        }

        /// <summary>
        /// Unlike GetEshopOrderDetailItem, Qty here is the full toqty with nothing subtracted. The
        /// shop items also come with their mapped ErpProductID, and the inner join drops any item
        /// with no mapping for this shop. Both tables then go to GetOrderItemsMultiM2.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = @"
                select * from (
                    select 
                        bill.Number as ErpOrderId,
                        a.PtypeId,
                        a.toqty as Qty,
                        b.prec as Pid,
                        case when a.Pstutas=1 then 1 else 0 end AS IsGift,
                        0 as itemID
                    from BakDlyOrder a
                    left JOIN DlyNdxOrder bill on  a.vchcode=bill.vchcode and bill.vchtype='8'
                    left join ptype b on  a.PtypeId=b.ptypeid
                    where bill.Number=@erpBillcode
                ) y where qty>0;";
            sql += @" select 
                            a.*,
                            b.ErpProductID 
                        from  RaldalinNewOrderItems a
                        inner join RaldalinProductRelations b on a.shopID=b.shopID and a.goodsOwnerID=b.OwnerID and a.goodsID=b.EcShopSkuID
                        where orderID=@orderId and a.shopID=@shopID
                        order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(sql);
            OrderCallBackParam param = new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            // As in GetEshopOrderDetailItem, the untouched copy replaces ErpDt after ecdt has been
            // rebuilt.
            var erpDt = ds.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItemsMultiM2(param);
            param.ErpDt = erpDt;
            return param;
        }

        /// <summary>
        /// Picks up to 500 orders, highest id first, with issync 0 or 2, faileCount below 6 and
        /// NextSyncTime already passed. An order qualifies only while its bill's total toqty
        /// exceeds the sum of erpqty over its shop items. For example, toqty 10 against an erpqty
        /// sum of 4 is listed, while a sum of 10 is not.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            RaldalinConfig cfg = new RALDALIN.RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            // Holds the optional custom column names read from the shop's ExtInfo. When the
            // dictionary is empty, both strings below stay empty and the query gets no extra
            // columns or join.
            Dictionary<EnumIdentification, string> dic = getFiled(cfg.ExtInfo);
            // tableName collects the extra columns for the outer select, and tableWhere builds the
            // outer apply they are read from.
            string tableName = "";//扩展表
            string tableWhere = "";//扩展表的关联关系
            if (dic.Any())
            {
              
                // The configured value is a column name of Xw_ndxVsf and is spliced into the SQL
                // as x.<name>. It is exposed to the outer select as temp.ErpdlyCorpcode.
                if (dic.TryGetValue(EnumIdentification.OrderM2ErpDlyCorpCodeField, out var erpDlyCorpCode) && !string.IsNullOrWhiteSpace(erpDlyCorpCode))
                {
                    tableName += ",temp.ErpdlyCorpcode";
                    tableWhere += ",x." + erpDlyCorpCode + " as ErpdlyCorpcode";
                }
                // The waybill column is handled the same way as the delivery company column, under
                // the alias ErpWaybillcode.
                if (dic.TryGetValue(EnumIdentification.OrderM2ErpWaybillCodeField, out var erpWaybillcode) && !string.IsNullOrWhiteSpace(erpWaybillcode))
                {
                    tableName += ",temp.ErpWaybillcode";
                    tableWhere += ",x." + erpWaybillcode + " as ErpWaybillcode";
                }
                // The outer apply takes the newest sale bill (highest Vchcode) of vchtype 11 whose
                // OrderCode points at this order bill and whose number is not yet in the callback
                // table. Orders without such a bill are kept, with null extra columns.
                tableWhere = @"outer apply (
                                select top 1 a1.OrderCode" + tableWhere + @"
                                from dlysale a1
                                LEFT JOIN Xw_ndxVsf x ON a1.Vchcode = x.Vchcode AND a1.VchType = x.vchtype
                                inner JOIN dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11
                                where a1.vchtype = 11 and a1.OrderCode = b.Vchcode";
                tableWhere += @"
                                and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.number)
                                order by b1.Vchcode desc
                            ) temp";
            }

            // The cutoff is local time formatted as text and compared with NextSyncTime inside the
            // SQL.
            string lastSyncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Subquery b sums toqty per order bill over bakdlyorder, and subquery raldalin sums
            // erpqty per order over the shop items. The comparison b.toqty>erpqty then selects
            // orders still outstanding. storageID comes from the bill's ktypeid.
            string sql = $@"select top 500 a.orderID,erpOrderNo,issync,b.ktypeid as storageID,a.AssignId,a.parentOrderId{tableName}
                            from  RaldalinNewOrder a 
                             inner join(
							    select 
								    Vchcode,Number,a.ktypeid,(
								    select SUM(toqty) as toqty from bakdlyorder where Vchcode=a.Vchcode
								    ) as toqty
								    from DlyNdxOrder a
								where VchType='{DlyNdxOrder}'
							) b on b.Number=a.erpOrderNo
                           
						    inner join(
								select shopID,orderId,SUM(erpqty) as erpqty
							   from RaldalinNewOrderItems
							   where shopID='{shopId}'
							   group by shopID,orderID
						    ) raldalin on raldalin.orderID=a.orderID
                            {tableWhere}
                            where (a.issync=0 or a.issync=2)  
                            and b.toqty>erpqty
                            and a.shopId='{shopId}'  
                            and a.faileCount<6 and a.NextSyncTime<='{lastSyncTime}' 
                            order by a.id desc";
            // The columns are mapped by name onto RaldalinNewOrder, including the optional
            // ErpdlyCorpcode and ErpWaybillcode aliases when they are present.
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 获取自定义字段
        /// </summary>
        /// <returns></returns>
        Dictionary<EnumIdentification, string> getFiled(List<RaldalinExtConfig> extConfig)
        {
            // A null or empty config list gives an empty dictionary.
            Dictionary<EnumIdentification, string> result = new Dictionary<EnumIdentification, string>();
            if (extConfig == null || !extConfig.Any())
            {
                return result;
            }
            // Find returns the first entry whose KeyWord equals the enum member's name, so a
            // duplicate keyword after it is ignored. A missing entry or an empty value adds
            // nothing to the result.
            string erpDlyCorpCode = extConfig.Find(x => x.KeyWord == EnumIdentification.OrderM2ErpDlyCorpCodeField.ToString())?.KeyValue;
            if (!string.IsNullOrEmpty(erpDlyCorpCode))
                result.Add(EnumIdentification.OrderM2ErpDlyCorpCodeField, erpDlyCorpCode);

            string erpWaybillcode = extConfig.Find(x => x.KeyWord == EnumIdentification.OrderM2ErpWaybillCodeField.ToString())?.KeyValue;
            if (!string.IsNullOrEmpty(erpWaybillcode))
                result.Add(EnumIdentification.OrderM2ErpWaybillCodeField, erpWaybillcode);
            return result;
        }

        /// <summary>
        /// Imports the orders one at a time and counts the outcomes. Each order gets its own clone
        /// of cfg, and that same clone goes to AddErpOrder and to callEvent. A null or empty list
        /// returns all counts at their defaults.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult reData = new ImportOrderResult();
            reData.successCount = 0;
            reData.failCount = 0;
            if (orders == null || orders.Count == 0) return reData;

            for (int i = 0, length = orders.Count; i < length; i++)
            {
                RaldalinConfig tempcfg = (RaldalinConfig)cfg.Clone();
                MutexHelperAction action = AddErpOrder;
                // GetMutexExec runs AddErpOrder under a lock keyed on the order ID and hands back
                // its result string.
                string flag = MutexHelper.GetMutexExec(orders[i].orderID, action, tempcfg, JobbatchId, orders[i]);
                // "1" means imported, "" means a bill for the order already exists, and any other
                // value counts as a failure.
                switch (flag)
                {
                    case "1":
                        reData.successCount++;
                        break;
                    case "":
                        reData.existCount++;
                        break;
                    default:
                        reData.failCount++;
                        break;
                }
                // An order whose bill already exists is reported to callEvent as a success, the
                // same as a fresh import.
                bool success = flag == "1" || flag == "";
                callEvent(tempcfg, orders[i], success);
            }
            return reData;
        }

        /// <summary>
        /// Returns the Vchcode and number of bills with the given number and type. An empty table
        /// means no such bill exists.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select Vchcode,number from DlyNdxOrder where number=@billcode and VchType=@BillType");
        }

        /// <summary>
        /// Reads the current period from sysdata. When no 'period' row exists, "0" is returned.
        /// </summary>
        public virtual string GetPeriod(IDataBase db)
        {
            string sql = "select top 1 SubValue from sysdata where SubName='period'";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0) return "0";
            return dt.Rows[0]["SubValue"].ToString();
        }

        /// <summary>
        /// Imports one order inside one transaction: header, item lines, fee, freight line, then
        /// the order relation. Each step's failure rolls back everything written so far, logs the
        /// error and returns "0". Returns "1" after commit, or "" when the bill already exists.
        /// DestroyTransaction in finally runs on every path, after the commit or rollback.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            RALDALINOrderLogDal dal = new RALDALINOrderLogDal();
            // The database connection is chosen per shop, so the transaction covers only this
            // shop's database.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();
                //ERP订单配置
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                //配置检测
                if (erpcfg == null)
                {
                    // Even without an ERP config, an existing bill for this order is detected
                    // first, so a repeated import reports "" rather than a configuration failure.
                    string erpNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    DataTable dtExists = ExistsBill(db, erpNumber, DlyNdxOrder);
                    if (dtExists != null && dtExists.Rows.Count > 0) //存在订单
                    {
                        db.RollbackTransaction();
                        return "";
                    }
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                //获取ERPBtype
                var erpBtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                // The customer mapped to the shop user wins. The configured default BTypeId is
                // used only when no mapping or no BtypeID is found.
                string btypeid = erpBtype == null || string.IsNullOrEmpty(erpBtype.BtypeID) ? erpcfg.BTypeId : erpBtype.BtypeID;
                erpcfg.BTypeId = btypeid;
                // The employee is resolved after BTypeId is set, because GetEtypeID receives
                // erpcfg and the customer mapping.
                erpcfg.ETypeId = OrderImportUtil.GetEtypeID(db, erpcfg, erpBtype, cfg, order);
                string period = GetPeriod(db);
                //订单索引
                int indexId = addOrderIndex(db, cfg, erpcfg, order, period, "");
                // -1 means a bill with that number already exists. The transaction is rolled back,
                // and nothing is logged for this outcome.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // Any other value below 1 means the insert gave back no usable identity.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                //订单明细
                DateTime timeCreate = order.createTime.ToDateTimeIfNull(default);
                string error = addOrderDetail(db, cfg, erpcfg, indexId, period, order.orderItems, timeCreate);
                if (!string.IsNullOrEmpty(error))
                {
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, error, 2, "0");
                    return "0";
                }
                //订单费用                
                error = addOrderFee(db, cfg, erpcfg, indexId, order);
                if (!string.IsNullOrEmpty(error))
                {
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, error, 2, "0");
                    return "0";
                }
                //运费
                error = addOrderDetailDlyFee(db, cfg, erpcfg, indexId, period, order, timeCreate);
                if (!string.IsNullOrEmpty(error))
                {
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, error, 2, "0");
                    return "0";
                }
                //关联表
                bool b_raldalin = new RaldalinOrderDal().addRelation(db, cfg, order);
                if (!b_raldalin)
                {
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // The success log receives db, so it is written on the transaction's connection
                // before commit. The failure logs are written after rollback, without db.
                dal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back all steps and is logged with its message under log type
                // 3.
                db.RollbackTransaction();
                dal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
                return "0";
            }
            finally
            {
                db.DestroyTransaction();
            }
        }

        /// <summary>
        /// Inserts the bill header and returns its new identity, which serves as vchcode for the
        /// detail rows. Returns -1 when a bill with the same number and type already exists. The
        /// number is ErpOrderNo when given, and otherwise is derived from the order ID and shop.
        /// </summary>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string period, string ErpOrderNo = "")
        {
            //订单索引
            string erpNumber = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpNumber = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            DataTable dtExists = ExistsBill(db, erpNumber, DlyNdxOrder);
            if (dtExists != null && dtExists.Rows.Count > 0) //存在订单
            {
                return -1;
            }
            string indetail_sql = @"INSERT INTO [DlyNdxOrder] 
	                                                     (	 
	                                                     [Date],
	                                                     [number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [accounte],
	                                                     [inputno],
	                                                     [draft],
	                                                     [DefDiscount],
	                                                     [redword],
	                                                     [ToDate],
	                                                     [Total],
	                                                     [YearPeriod],
	                                                     [DeptID]
                                                        --  ,fcrate,fctotal,fctypeid
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
	                                                     @number,
	                                                     @VchType,
	                                                     @summary,
	                                                     @Comment,
	                                                     @btypeid,
	                                                     @etypeid,
	                                                     @ktypeid,
	                                                     @ktypeid2,
	                                                     @ifcheck,
	                                                     @checke,
	                                                     @Period,
	                                                     @accounte,	
	                                                     @inputno,
	                                                     @draft,
	                                                     @DefDiscount,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @nTotal,
	                                                     @nYearPeriod,
	                                                     @DeptID
                                                       --,  @fcrate,@fctotal,@fctypeid
                                                    );";
            // select @@IDENTITY is added to the same batch so that ExecSQLReturnObj returns the id
            // just generated for the header.
            indetail_sql += "select @@IDENTITY;";
            // The bill date is the order's creation date without its time part.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(default).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", DlyNdxOrder);
            string summary = "gallelia:";
            // The initial "gallelia:" value is overwritten at once; only the result of
            // GetCommentStr, capped at 255 characters, is stored.
            summary = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Summary", summary);
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", period);
            db.AddInParam("accounte", "");
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("draft", 0);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            // ToDate is filled from GetOrderDeTimeString through the szGatheringDate parameter.
            db.AddInParam("szGatheringDate", OrderImportUtil.GetOrderDeTimeString(index));
            // The total is finalFee plus pmtFee. dlyFee is subtracted only when no freight product
            // prec is configured, because only then is no freight line added. For example,
            // finalFee 100, pmtFee 10 and dlyFee 8 give 102 without dlyFeePrec and 110 with it,
            // where the 8 is then carried by a separate freight line.
            decimal nTotal = index.finalFee.ToDecimalIfNull() + index.pmtFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec)) nTotal -= index.dlyFee.ToDecimalIfNull();
            db.AddInParam("nTotal", nTotal);
            db.AddInParam("nYearPeriod", 1);
            // An empty DTypeId is stored as an empty DeptID.
            string DeptID = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            db.AddInParam("DeptID", DeptID);
            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", nTotal);
            db.AddInParam("fctypeid", "00001");
            // The identity comes back as an object and is converted with ToInt32IfNull. A result
            // below 1 is treated as failure by AddErpOrder.
            return db.ExecSQLReturnObj(indetail_sql).ToInt32IfNull();
        }

        //订单明细
        public virtual string detailSql
        {
            // Shared by addOrderDetail and addOrderDetailDlyFee. Every @ name here must be queued
            // by the caller with AddInParam before ExecSQL, and redword is fixed to 'F' in the
            // statement.
            get
            {
                return @"INSERT INTO  [bakdlyorder] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [goodsno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty,
	                                                                         DeptID,jhdate,UBarCode
                                                                            -- ,fcrate,fctotal,fctypeid
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @goodsno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty,	
	                                                                         @DeptID,@jhdate,@UBarCode
                                                                            -- ,@fcrate,@fctotal,@fctypeid
                                                                        );";
            }
        }

        /// <summary>
        /// 订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            // Inserts one bakdlyorder row per order item under header indexId. Returns "" on
            // success, or a message naming the first item that has no mapping or whose insert
            // failed.
            RaldalinDal dal = new RaldalinDal();
            string sql = detailSql;
            string DeptID = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            // The storage relations and the product and unit data for all items are loaded once,
            // before the loop, and then filtered per item in memory.
            List<RaldalinStorageRelations> kList = OrderImportUtil.GetKTypeList(db, cfg, details);
            QueryResult.PtypeQuery query = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            for (int i = 0, length = details.Count; i < length; i++)
            {
                // The sku is escaped with FilterLiteral because it is placed inside a quoted
                // DataTable filter expression.
                DataTable product = query.ptype.FilterDataTable("EcShopSkuID='" + FilterLiteral(details[i].skuId) + "'");
                string PtypeId = product == null || product.Rows.Count == 0 ? "" : product.Rows[0]["ptypeid"].ToString();
                // An empty id, -1 or -2 is treated as an unmapped product, and the whole import
                // stops at the first such item.
                if (string.IsNullOrEmpty(PtypeId) || PtypeId == "-1" || PtypeId == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                DataTable ptypeUnits = query.ptypeUnits.FilterDataTable("ptypeid='" + FilterLiteral(PtypeId) + "'");
                // Only the unit rows of this product are passed in. The returned rate, unit id and
                // auxiliary quantity are used for the Ass fields below.
                PtypeUnitAdpterResult unitResult = new Order().GetPtypeUnit(db, cfg, ptypeUnits, PtypeId, details[i]);
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                // The storage is resolved per item from its StorageId through the preloaded
                // relations and the configs.
                string ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, kList, details[i].StorageId);
                db.AddInParam("ktypeid", ktypeid);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", PtypeId);
                // The barcode is taken from the first product row matching the sku.
                string barcode = product.Rows[0]["barCode"].ToString();
                db.AddInParam("UBarCode", barcode);
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", 1);
                db.AddInParam("DiscountPrice", details[i].price);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", details[i].price);
                db.AddInParam("total", details[i].total);
                db.AddInParam("Prodate", "");
                db.AddInParam("DeptID", DeptID);
                // The tax rate is fixed at 0, so the tax-inclusive price and total equal the
                // item's price and total, and tax is stored as "0.00".
                decimal taxprice = 0, taxtotal = 0;
                string taxAmount = "0";
                taxprice = details[i].price.ToDecimal(0);
                taxtotal = details[i].total.ToDecimal(0);
                db.AddInParam("tax", (decimal.Parse(taxAmount) / 100).ToString("0.00"));
                db.AddInParam("TaxPrice", taxprice);
                db.AddInParam("TaxTotal", taxtotal);
                db.AddInParam("Tax_total", taxtotal);
                db.AddInParam("Comment", "");
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("jhdate", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", period);
                db.AddInParam("discounttotal", details[i].total);
                db.AddInParam("dAssQty", unitResult.maxQty);
                // With a unit rate other than 1, the auxiliary prices use the item's maxPrice.
                // With rate 1, they equal the base price.
                if (unitResult.Rate != 1)
                {
                    db.AddInParam("dAssPrice", details[i].maxPrice);
                    db.AddInParam("dAssDiscountPrice", details[i].maxPrice);
                    db.AddInParam("dAssTaxPrice", details[i].maxPrice);
                }
                else
                {
                    db.AddInParam("dAssPrice", taxprice);
                    db.AddInParam("dAssDiscountPrice", taxprice);
                    db.AddInParam("dAssTaxPrice", taxprice);
                }
                db.AddInParam("dUnitRate", unitResult.Rate);
                db.AddInParam("vchtype", DlyNdxOrder);
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", unitResult.unitId);
                // A line is flagged with Pstutas 1 when productType is "1" or its price is zero.
                // That flag later shows up as IsGift 1 in the callback queries.
                db.AddInParam("nPstatus", details[i].productType == "1" || details[i].price.ToDecimal() == 0 ? 1 : 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                db.AddInParam("fcrate", 1);
                db.AddInParam("fctotal", details[i].total);
                db.AddInParam("fctypeid", "00001");
                // A failed insert stops the loop with an error. The rows written earlier are
                // undone by the caller's rollback.
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted filter literal. For
        /// example, a'b becomes a''b, and a null value becomes an empty string.
        /// </summary>
        private static string FilterLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 订单费用调整
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // The promotion fee and coupon value are summed. The caller checks the result with
            // IsNullOrEmpty, so a null return counts as no error.
            decimal fee = order.pmtFee.ToDecimal(0) + order.couponFaceValue.ToDecimal(0);
            if (fee <= 0)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// 订单运费
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, OrderIndexResult index, DateTime BillDate)
        {
            // The freight line is written only when a freight product prec is configured and
            // dlyFee is above zero. Otherwise "" is returned, which the caller treats as success.
            decimal DlyFee = index.dlyFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || DlyFee <= 0)
            {
                return "";
            }
            string DeptID = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            // The freight line uses the configured freight product, quantity 1, unit 0 and rate 1,
            // with price, total and discount total all equal to the fee. For example, a fee of 8
            // gives Qty 1, Price 8 and total 8.
            db.AddInParam("PtypeId", erpcfg.DlyFeePTypeId);
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", DlyFee);
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsno", 0);
            db.AddInParam("Price", DlyFee);
            db.AddInParam("total", DlyFee);
            db.AddInParam("Prodate", "");
            db.AddInParam("DeptID", DeptID);
            decimal taxprice = 0, taxtotal = 0;
            string taxAmount = "0";
            taxprice = DlyFee;
            taxtotal = DlyFee;
            db.AddInParam("TaxPrice", taxprice);
            db.AddInParam("TaxTotal", taxtotal);
            db.AddInParam("Tax_total", taxtotal);
            db.AddInParam("tax", (decimal.Parse(taxAmount) / 100).ToString("0.00"));
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("jhdate", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", period);
            db.AddInParam("discounttotal", DlyFee);
            db.AddInParam("dAssQty", 1);
            db.AddInParam("dAssPrice", DlyFee);
            db.AddInParam("dAssDiscountPrice", DlyFee);
            db.AddInParam("dAssTaxPrice", taxprice);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", DlyNdxOrder);
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            // The guard above ensures DlyFee is above zero here, so this line always gets Pstutas
            // 0.
            db.AddInParam("nPstatus", DlyFee == 0 ? 1 : 0);
            db.AddInParam("nYearPeriod", 1);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);
            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", DlyFee);
            db.AddInParam("fctypeid", "00001");
            // The same insert statement as the item lines is reused, so the parameter set above
            // has to stay complete.
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }

        /// <summary>
        /// Lists local orders with issync 0 that are not cancelled and have a bill of this type.
        /// The filter on b.vchtype drops orders whose left join found no bill. shopID and the type
        /// are formatted into the text.
        /// </summary>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,b.vchcode
                            from RaldalinNewOrder a
                            left join DlyNdxOrder b on a.erpOrderNo = b.Number
                            where   a.issync=0 and a.isCancel=0 and b.vchtype='{0}'  and a.shopId = '{1}'", DlyNdxOrder, cfg.shopID);
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Re-imports the order named in a log entry by fetching it again from the shop service by
        /// ID and running AddErpOrder with job batch 0. On success, or when the bill already
        /// exists, the log state is set to 1 and "0" is returned. Any other outcome returns a
        /// message string.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal dal = new RALDALINOrderLogDal();
            RALDALINOrderLog log = dal.GetModel(db, logId, cfg.shopID);
            if (log == null) return "日志不存在";
            RaldalinServiceAPI serviceApi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["orderID"] = log.OrderId;
            var result = serviceApi.OrderGetAll(dic);
            // A null result or an empty order list means the shop order can no longer be fetched,
            // and no import is tried.
            if (result == null || result.result.orders.Count == 0) return "商城订单已不存在";
            string res = AddErpOrder(cfg, 0, result.result.orders[0]);
            // As in ImportOrder, "" from AddErpOrder (bill already present) counts as done.
            if (res != "1" && res != "") return "同步失败";
            dal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            return "0";
        }

        /// <summary>
        /// The result maps each month key to its count. Months with no matching bills are missing
        /// from the dictionary rather than zero.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Orders of type 8 are counted per month within the inclusive date range, keyed
            // "yyyy-MM" (style 23 truncated to 7 characters). Bills whose number appears in
            // RaldalinNewOrder are excluded.
            string sql = @"select CONVERT(varchar(7),[date], 23) as [date],count(vchcode) as [count] 
                            from DlyNdxOrder a
                            where Vchtype = 8
                            and CONVERT(date, [date]) >= '" + start.ToString("yyyy-MM-dd") + "' and CONVERT(date, [date]) <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.number )
                            group by CONVERT(varchar(7),[date], 23); ";
            // The keys cannot repeat because the query groups by the same month expression.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull());
        }

        /// <summary>
        /// Whether the feature is open is decided entirely by Order.IsOpenFc for the given
        /// database.
        /// </summary>
        public virtual bool IsOpenFc(IDataBase db) => new Order().IsOpenFc(db);
    }
}
