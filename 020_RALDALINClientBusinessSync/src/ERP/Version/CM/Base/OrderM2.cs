/*
 * Imports shop orders into the ERP as draft order bills of type 151 and reads those bills back for
 * quantity call-backs. ImportOrder runs AddErpOrder once per order. AddErpOrder uses one
 * transaction: addOrderIndex writes the header, addOrderDetail and addOrderDetailDlyFee insert
 * lines through detailSql, then the order-to-bill relation is added, and the transaction commits
 * only if every step succeeded. addOrderIndex stores the same ERP number in Number and
 * UserDefined03, and ExistsBill checks both columns before the insert, so an order that already
 * has a bill is reported as existing instead of being inserted again. GetUnSyncList and the two
 * detail-item methods find bills whose quantities still need reporting, and delErpOrder removes a
 * bill that is still a draft.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// The public virtual members let a derived class replace the period, tax, unit, SQL text or
    /// any import step while the overall import flow stays the same.
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// 单据类型为 订单（151）
        /// </summary>
        public const string billtype = "151";

        /// <summary>
        /// 删除ERP订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // A draft order bill is deleted only when it is not cancelled, is still a draft
            // (draft=1), and has no approved sales bill (vchtype 11, draft 2) built from it that
            // still lacks a row in RaldalinOrderM2CallBack. The bill is matched by either Number or
            // UserDefined03, because imported bills store the ERP number in both.
            var sql = string.Format(@"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndxorder b on (a.erpOrderNo = b.Number  or a.erpOrderNo=b.UserDefined03)
                            where a.isCancel = 0  and b.draft=1  and b.Vchtype=@b_Vchtype and a.shopId = '{0}' and a.orderID=@a_orderID
                            AND NOT EXISTS(select a1.vchcode
                                                    from dlysale a1
                                                    inner JOIN dlyndx b1 on  a1.vchcode = b1.vchcode and b1.vchtype = 11
                                                    where a1.sourceVchcode = b.Vchcode and b1.vchtype = 11 and b1.draft = 2
                                                    and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo = b1.number))
                            ", cfg.shopID);

            // Only the order id and bill type are bound as parameters, and their names must match
            // the @a_orderID and @b_Vchtype markers in the query; the shop id is already formatted
            // into the SQL text.
            db.AddInParam("a_orderID", order.orderID);
            db.AddInWhere("b_Vchtype", billtype);
            var row = db.GetDataRow(sql);

            // No row means one of three things: the order has no draft bill, the order is
            // cancelled, or an approved sales bill built from it still has no call-back row.
            // Nothing is deleted and the call still counts as done.
            if (row == null)
            {
                return true;
            }

            if (row["draft"].ToInt32IfNull() == 1)
            {
                // Lines in BakDly go first because their inner select finds the Vchcode through
                // the header row. Both statements repeat draft=1 and the bill type, so a bill
                // approved after the query above is left untouched.
                sql = @"delete from BakDly where vchcode in (select Vchcode from DlyNdxOrder where Vchcode=@Vchcode and draft=1 and VchType=@billtype);
                        delete from dlyndxorder where Vchcode=@Vchcode and draft=1 and VchType=@billtype";
                db.AddInParam("Vchcode", row["Vchcode"].ToString());
                db.AddInParam("billtype", billtype);
                db.ExecSQL(sql);
            }
            // Every path that completes returns true, whether or not anything was deleted.
            return true;
        }

        /// <summary>
        /// 获取订单详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The first query lists the ERP bill's lines with the quantity still to report: toqty
            // minus the erpQty of the shop item matched by SKU, owner and gift flag. Example:
            // toqty 10 and erpQty 4 give Qty 6. A line with no matching shop item has a NULL
            // erpQty, so its Qty is NULL and the qty>0 filter drops it, just as it drops lines
            // already fully reported.
            var sql = @"
                select * from (
                        select distinct 
                         a.PtypeId,(a.toqty-c.erpQty)as Qty,b.rec as Pid,q.EcShopSkuID,a.DetailSign AS IsGift,q.OwnerID,0 as itemID,bill.Number as ErpOrderId
                        from BakDlyOrder a
                        left JOIN DlyNdxOrder bill on  a.vchcode=bill.vchcode and bill.vchtype='151'
                        left join ptype b on  a.PtypeId=b.typeid
                        left join RaldalinProductRelations q on b.rec=q.ErpProductID  and q.shopID=@shopId
						left join RaldalinNewOrderItems c on c.orderID=@orderId and c.shopID=@shopID and c.goodsID=q.EcShopSkuID and c.goodsOwnerID=q.OwnerID and c.goodsType=a.DetailSign
                    where bill.Number=@erpBillcode or bill.UserDefined03=@erpBillcode
                ) y where qty>0;";

            // This second statement runs in the same batch, so GetDataSet returns it as Tables[1].
            // It holds the shop items of this order whose erpQty is still below qty, sorted by
            // itemID and then goodsType.
            sql = sql + " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            // The three parameters are shared by both statements of the batch.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var resultdSet = db.GetDataSet(sql);
            OrderCallBackParam param = new OrderCallBackParam()
            {
                ErpDt = resultdSet.Tables[0],
                ecdt = resultdSet.Tables[1],
            };

            // ErpDt is copied before GetOrderItems runs, and the copy replaces it afterwards. The
            // caller therefore gets the ERP rows as queried, whatever the helper does to the table
            // it was given, while ecdt becomes the helper's result.
            var ErpDtCopy = resultdSet.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItems(param);
            param.ErpDt = ErpDtCopy;
            return param;
        }

        /// <summary>
        /// 获取订单详情（根据货主编码）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Unlike the single-owner version, Qty here is the full toqty with nothing subtracted.
            // Owner and SKU are resolved on the shop side through RaldalinProductRelations, so
            // GetOrderItemsMultiM2 can match by ErpProductID.
            var sql = @"
                select * from (
                    select 
                        bill.Number as ErpOrderId,
                        a.PtypeId,
                        a.toqty as Qty,
                        b.rec as Pid,
                        a.DetailSign AS IsGift,
                        0 as itemID
                    from BakDlyOrder a
                    left JOIN DlyNdxOrder bill on  a.vchcode=bill.vchcode and bill.vchtype='151'
                    left join ptype b on  a.PtypeId=b.typeid
                    where bill.Number=@erpBillcode or bill.UserDefined03=@erpBillcode
                ) y where qty>0;";

            // Unlike the single-owner query, every shop item of the order is returned here,
            // reported or not. Each one is joined to RaldalinProductRelations so its ErpProductID
            // can be paired with the Pid of the ERP lines. Items without a relation row are
            // dropped by the inner join.
            sql = sql + @" select 
                            a.*,
                            b.ErpProductID 
                        from  RaldalinNewOrderItems a
                        inner join RaldalinProductRelations b on a.shopID=b.shopID and a.goodsOwnerID=b.OwnerID and a.goodsID=b.EcShopSkuID
                        where orderID=@orderId and a.shopID=@shopID
                        order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var resultdSet = db.GetDataSet(sql);
            OrderCallBackParam param = new OrderCallBackParam()
            {
                ErpDt = resultdSet.Tables[0],
                ecdt = resultdSet.Tables[1],
            };

            // The same copy-and-restore as in GetEshopOrderDetailItem, except that
            // GetOrderItemsMultiM2 produces ecdt.
            var ErpDtCopy = resultdSet.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItemsMultiM2(param);
            param.ErpDt = ErpDtCopy;
            return param;
        }

        /// <summary>
        /// 获取订单同步列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The shop's config is read from the database by shop id. Its ExtInfo may name ERP
            // columns that hold the express company code and the waybill number.
            var raldalinDal = new RaldalinDal();
            var raldalinCfg = raldalinDal.GetRaldalinConfig(db, shopId.ToString());
            var filedConf = getFiled(raldalinCfg.ExtInfo);

            var fieldsql = "";
            var joinsql = "";
            // When no such columns are configured, fieldsql and joinsql stay empty, so the query
            // neither selects ErpdlyCorpcode and ErpWaybillcode nor joins sales bills.
            if (filedConf.Any())
            {
                string waveField = "";
                if (filedConf.TryGetValue(EnumIdentification.ex_erp_expId, out string corpcode) && !string.IsNullOrWhiteSpace(corpcode))
                {
                    fieldsql = fieldsql + ",bill.ErpdlyCorpcode";
                    // The column name comes from configuration, so it is wrapped in brackets with
                    // any ] doubled, the SQL Server form of a quoted identifier. It is read from
                    // dlyndx in the inner query under a fixed alias that the outer select then
                    // names through fieldsql.
                    waveField = waveField + $",b1.[{corpcode.Replace("]", "]]")}] as ErpdlyCorpcode";
                }
                if (filedConf.TryGetValue(EnumIdentification.ex_erp_waybill, out string wavebill) && !string.IsNullOrWhiteSpace(wavebill))
                {
                    fieldsql = fieldsql + ",bill.ErpWaybillcode";
                    waveField = waveField + $",b1.[{wavebill.Replace("]", "]]")}] as ErpWaybillcode";
                }
                // This numbers the approved sales bills (vchtype 11, draft 2, with a source bill)
                // not called back yet per source order, so every order gets its newest one.
                joinsql = $@"
                    left  join(
                            select a1.sourcevchcode{waveField},
                                        ROW_NUMBER() over(partition by a1.sourcevchcode order by b1.Vchcode desc) as bill_rn
                                        from dlysale  a1
                                        inner join dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11
                                        where a1.vchtype=11 and b1.draft=2 and a1.SourceVchcode<>0
                                        and not exists(select id from RaldalinOrderM2CallBack where erporderno=b1.number)
                            ) bill on bill.SourceVchcode=b.Vchcode and bill.bill_rn=1
                     ";
            }
            


            // NextSyncTime is compared with the local time written as text, so an order qualifies
            // only once its scheduled time has been reached.
            var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Orders are matched to bills through UserDefined03 only. An order qualifies when its
            // issync is 0 or 2, it has failed fewer than 6 times, and the bill's summed toqty
            // exceeds the summed erpqty of its items. Example: toqty 10 against erpqty 4
            // qualifies, but 10 against 10 does not. A bill with no lines has a NULL toqty and
            // never qualifies. At most 500 orders come back, highest id first.
            string sql = $@"select top 500 a.orderID,erpOrderNo,issync,b.ktypeid as storageID,a.AssignId,a.parentOrderId{fieldsql} 
                            from  RaldalinNewOrder a 
                            inner join(
							select 
								Vchcode,Number,UserDefined03,a.ktypeid,(
								select SUM(toqty) as toqty from bakdlyorder where Vchcode=a.Vchcode
								) as toqty
								from DlyNdxOrder a
								where VchType='{billtype}' and a.UserDefined03 <> '' -- 排除不是全程通同步的订单解决超时 
							) b on b.UserDefined03=a.erpOrderNo
						    inner join(
							   select shopID,orderId,SUM(erpqty) as erpqty
							   from RaldalinNewOrderItems
							   where shopID={shopId}
							   group by shopID,orderID
						    ) raldalin on raldalin.orderID=a.orderID
                            {joinsql}
                            where (a.issync=0 or a.issync=2)   and b.toqty>erpqty
                            and a.shopId='{shopId}'  
                            AND a.faileCount<6 AND a.NextSyncTime<='{date}'
                            order by a.id desc";
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// Maps the two ext-config keywords to their configured column names. Each keyword is
        /// matched by the enum member's name. Find takes the first matching entry, so a repeated
        /// keyword later in the list has no effect, and an empty value leaves its key out.
        /// </summary>
        protected virtual Dictionary<EnumIdentification, string> getFiled(List<RaldalinExtConfig> extConfig)
        {
            Dictionary<EnumIdentification, string> field = new Dictionary<EnumIdentification, string>();
            // A null or empty list gives an empty map, which GetUnSyncList treats as having no
            // extra columns.
            if (extConfig == null || !extConfig.Any())
            {
                return field;
            }

            var corpcode = extConfig.Find(x => x.KeyWord == EnumIdentification.ex_erp_expId.ToString())?.KeyValue;
            if (!string.IsNullOrEmpty(corpcode))
            {
                field.Add(EnumIdentification.ex_erp_expId, corpcode);
            }

            var wavebill = extConfig.Find(x => x.KeyWord == EnumIdentification.ex_erp_waybill.ToString())?.KeyValue;
            if (!string.IsNullOrEmpty(wavebill))
            {
                field.Add(EnumIdentification.ex_erp_waybill, wavebill);
            }

            return field;
        }

        /// <summary>
        /// 导入订单的接口
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // successCount and failCount start at zero, and a null or empty list returns the
            // result straight away.
            ImportOrderResult returnVal = new ImportOrderResult();
            returnVal.successCount = 0;
            returnVal.failCount = 0;
            if (orders == null || orders.Count == 0)
            {
                return returnVal;
            }

            int len = orders.Count;

            for (int i = 0; i < len; i++)
            {
                // Each order gets its own clone of cfg, and that same clone is passed to both
                // AddErpOrder and callEvent.
                var cloneCfg = (RaldalinConfig)cfg.Clone();
                var der = new MutexHelperAction(AddErpOrder);
                // AddErpOrder is run through MutexHelper.GetMutexExec with the order id as the
                // key, and the string it returns is what the switch below reads.
                string _string = MutexHelper.GetMutexExec(orders[i].orderID, der, cloneCfg, JobbatchId, orders[i]);

                // AddErpOrder returns "1" for a new bill, "" when the bill already exists, and "0"
                // for a failure; any other string also counts as a failure. Example: results "1",
                // "" and "0" give successCount 1, existCount 1 and failCount 1.
                switch (_string)
                {
                    case "1":
                        returnVal.successCount = returnVal.successCount + 1;
                        break;
                    case "":
                        returnVal.existCount = returnVal.existCount + 1; break;
                    default:
                        returnVal.failCount = returnVal.failCount + 1;
                        break;
                }

                // An order whose bill already existed is reported to callEvent as a success, just
                // like a fresh import.
                var isSuccess = _string == "1" || _string == "";
                callEvent(cloneCfg, orders[i], isSuccess);
            }
            return returnVal;
        }

        public virtual string getPeriod()
        {
            // Returns the month number without padding, "1" to "12"; detail lines and the freight
            // line store this as their period.
            return DateTime.Now.Month.ToString();
        }

        /// <summary>
        /// 获取订单税率
        /// </summary>
        /// <param name="db"></param>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public virtual decimal GetOrderTax(IDataBase db, string typeId)
        {
            // The rate is the first allrate value in T_GBL_SysDataCW, or 0 when there is no such
            // row.
            var sql = "select ISNULL((select top 1  subValue from T_GBL_SysDataCW where SubName='allrate'),0) as allrate";
            return db.GetDecimal(sql);
        }

        /// <summary>
        /// 获取订单单位ID
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="ptype"></param>
        /// <param name="MaxUnitName"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        public virtual int GetUnitID(RaldalinConfig cfg, RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            // When unit matching is off, the line always uses unit 1.
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return GetUnitID(ptype, MaxUnitName, rate);
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// 获取订单单位ID
        /// </summary>
        /// <param name="ptype"></param>
        /// <param name="MaxUnitName"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        public virtual int GetUnitID(RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            // Unit 3 is chosen when the trimmed name and the exact rate match bigUnit2, unit 2
            // when they match bigUnit1, and unit 1 otherwise. bigUnit2 is checked first, so it
            // wins when both match. Example: bigUnit1 "box" with UnitRate1 12, and MaxUnitName "
            // box " with rate 12, give 2, while rate 6 would give 1. A null or empty name gives 1.
            if (string.IsNullOrEmpty(MaxUnitName))
            {
                return 1;
            }
            if (ptype.bigUnit2 == MaxUnitName.Trim() && ptype.UnitRate2.ToDecimalIfNull(0) == rate)
            {
                return 3;
            }
            if (ptype.bigUnit1 == MaxUnitName.Trim() && ptype.UnitRate1.ToDecimalIfNull(0) == rate)
            {
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// 判断单据是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            // A bill counts as existing when either its Number or its UserDefined03 equals the
            // code. Callers look only at whether the returned table has any rows.
            return db.GetDataTable("select Number from DlyndxOrder where (Number=@Number or UserDefined03=@Number) and VchType=@VchType");
        }

        /// <summary>
        /// 获取存在的ERP订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // The ids are joined into the IN list by ToJoinSqlString, and the shop id is formatted
            // into the text.
            string rowJoin = orderIds.ToJoinSqlString();
            // The WHERE clause repeats the join condition, so this LEFT JOIN keeps only orders
            // that have a bill. An order matched by more than one bill comes back once per bill.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN  DlyndxOrder b on (a.erpOrderNo=b.Number or a.erpOrderNo=b.UserDefined03)
                            where (a.erpOrderNo=b.Number or a.erpOrderNo=b.UserDefined03)  
                            and a.orderID in ({0}) and a.shopID='{1}';", rowJoin, shopId);

            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 通过ID获取erp订单编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchcode"></param>
        /// <returns></returns>
        public virtual string GetErpOrderNoById(IDataBase db, int vchcode)
        {
            db.AddInParam("Vchcode", vchcode);
            // Looks up by Vchcode alone, without checking the bill type.
            return db.GetString("select Number from DlyndxOrder where Vchcode=@Vchcode");
        }

        /// <summary>
        /// 添加ERP订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // The whole import of one order runs in a single transaction on the shop's database,
            // and every exit either rolls it back or commits it. Failures are logged with a
            // reason; a bill that already exists returns "" without a log entry.
            var raldalinOrderLogDal = new RALDALINOrderLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();
                var mgr = SyncFactory.GetConfig(cfg.shopID.ToString());
                RaldalinConfigErp erpcfg = mgr.GetErpType(db, cfg);
                // Without an ERP setup the order can't be imported. A bill already present under
                // the order's ERP number still counts as imported, though, so "" is returned in
                // that case.
                if (erpcfg == null)
                {
                    var erpNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    var exstsBill = ExistsBill(db, erpNumber, billtype);
                    if (exstsBill != null && exstsBill.Rows.Count != 0)
                    {
                        db.RollbackTransaction();
                        return "";
                    }
                    // Failure logs are written after the rollback and without passing db. The
                    // success log further down passes db and is committed together with the bill.
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }

                // A business-unit mapping for the buyer's user id replaces both BTypeId and
                // BTypeId2 for this order. The mapping is skipped when none is found or its
                // BtypeID is empty.
                var cfgbi = mgr.GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                if (cfgbi != null && !string.IsNullOrEmpty(cfgbi.BtypeID))
                {
                    erpcfg.BTypeId = cfgbi.BtypeID;
                    erpcfg.BTypeId2 = cfgbi.BtypeID2;
                }
                erpcfg.ETypeId = OrderImportUtil.GetEtypeID(db, erpcfg, cfgbi, cfg, order);//获取业务员
                int indexId = addOrderIndex(db, cfg, erpcfg, order);
                // -1 means the bill already exists, which is reported as "" like the check above.
                // Any other value below 1 means the header was not inserted.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                else if (indexId < 1)
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // The line and freight steps return an empty string on success and an error
                // message otherwise, and that message becomes the log text. The order's createTime
                // is used as the line date.
                string str = addOrderDetail(db, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(str))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, str, 2, "0");
                    return "0";
                }
                //增加运费
                str = addOrderDetailDlyFee(db, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull());

                if (!string.IsNullOrEmpty(str))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, str, 2, "0");
                    return "0";
                }
                // The order-to-bill relation is written last, inside the same transaction, so a
                // failure here also undoes the header and lines.
                var relationStatus = new RaldalinOrderDal().addRelation(db, cfg, order);
                if (!relationStatus)
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // The success log is written through db before the commit, so it becomes part of
                // the same transaction.
                raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back and is logged with its message, then falls through to
                // return "0".
                db.RollbackTransaction();
                raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }

        /// <summary>
        /// 添加订单主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // The ERP number comes from getErpNumber unless the caller passes one. It is stored in
            // both number and UserDefined03, which is why lookups in this class can match on
            // either column.
            string ERpNumber = ErpOrderNo;
            if (string.IsNullOrEmpty(ERpNumber))
            {
                ERpNumber = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            // An existing bill under this number returns -1, so AddErpOrder reports the order as
            // existing instead of inserting a duplicate.
            var exstsBill = ExistsBill(db, ERpNumber, billtype);
            if (exstsBill != null && exstsBill.Rows.Count != 0)
            {
                return -1;
            }
            string sql = @"INSERT INTO [dlyndxorder] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 [period],
	                                                                 [inputno],
	                                                                 [draft],
	                                                                 [Total],
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
	                                                                 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [UserDefined06],
	                                                                 [UserDefined07]
                                                                ) 
                                                                 VALUES 
	                                                                (	 
	                                                                 @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                 @Period,
	                                                                 @inputno,
	                                                                 @draft,
	                                                                 @dTotal,
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @UserDefined06,
	                                                                 @UserDefined07
                                                                );";
            // The batch ends by selecting @@IDENTITY, so ExecSQLReturnObj yields the new header's
            // identity, which addOrderDetail and addOrderDetailDlyFee use as the vchcode of their
            // lines.
            sql += "select @@IDENTITY;";

            // The header period is the current year and month as yyyyMM, while the lines use
            // getPeriod's month number. The bill date is the order's createTime, or today when
            // that can't be read.
            string period = getPeriod();
            period = DateTime.Now.ToString("yyyyMM");
            // The summary text is built from the order and cut to at most 255 characters.
            string commentStr = OrderImportUtil.GetCommentStr(index, cfg, 255);
            commentStr = OrderImportUtil.SubOrderCommentLength(commentStr, 255);

            string warehouseId = erpcfg.CargoID;

            //添加单据主表
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", ERpNumber); //单据号
            db.AddInParam("VchType", billtype);
            db.AddInParam("Summary", commentStr);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Period", period);
            db.AddInParam("inputno", erpcfg.EtypeInfo?.EFullName);
            // draft 1 makes the header a draft, the only state in which delErpOrder will remove
            // it.
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");

            // The bill's Total is the total computed by CMOrderIndexHelper from the order and both
            // configs.
            var orderInfo = new CMOrderIndexHelper(cfg, erpcfg, index);
            decimal fee = orderInfo.fee;
            decimal total = orderInfo.total;

            if (fee > 0)
            {
                db.AddInParam("ifcheck", "0000400006");
                db.AddInParam("DifAtype", "1");
            }
            else
            {
                db.AddInParam("ifcheck", "");
                db.AddInParam("DifAtype", "0");
            }

            db.AddInParam("GatheringDate", OrderImportUtil.GetOrderDeTimeString(index));
            db.AddInParam("Projectid", "");
            db.AddInParam("ETypeID2", "");
            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceVchtype", 0);
            db.AddInParam("dTotal", total);
            db.AddInParam("szTemp2", 0);
            db.AddInParam("UserDefined01", "");
            db.AddInParam("UserDefined02", "");
            db.AddInParam("UserDefined03", ERpNumber);
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");
            db.AddInParam("Acc", 1);
            db.AddInParam("settlebtypeid", erpcfg.BTypeId);

            // Address and payment text each get a fixed prefix. The address value is cut to 50
            // characters including its 5-character prefix, which leaves 45 for the address itself.
            // The payment text is not shortened.
            var addInfo = "收货地址：" + index.addAddr;
            var payInfo = "支付方式：" + index.payName;
            db.AddInParam("UserDefined06", addInfo.Length > 50 ? addInfo.Substring(0, 50) : addInfo);
            db.AddInParam("UserDefined07", payInfo);

            // The identity is converted to int, and AddErpOrder treats any value below 1 as a
            // failed insert.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull();
        }

        /// <summary>
        /// 详情插入sql
        /// </summary>

        public virtual string detailSql => (@"insert into BakDly
                              (vchcode,atypeid,btypeid,etypeid,ktypeid,
                               ptypeId, Qty,discount,DiscountPrice,Discounttotal,
                               CostTotal,CostPrice,Blockno, goodsno,Price,total,
                               TaxPrice,TaxTotal,Comment,date,usedtype,period,
                               Tax_total,tax,vchtype,Projectid,Costmode,Redword,unit,DetailSign
                              )values(
                               @vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,
                               @ptypeId,@Qty,@discount,@DiscountPrice,@Discounttotal,
                               @CostTotal,@CostPrice,@Blockno,@goodsno,@Price,@total,
                               @TaxPrice,@TaxTotal,@Comment,@date,@usedtype,@period,
                               @Tax_total,@tax,@vchtype,@Projectid,@Costmode,@Redword,@unit,@DetailSign)");

        /// <summary>
        /// 添加订单详细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Warehouse relations and product relations for all SKUs are loaded once, before the
            // loop. Product relations are fetched by SKU id together with the order's business
            // unit.
            List<RaldalinStorageRelations> listStory = OrderImportUtil.GetKTypeList(db, cfg, details);
            // Every line, like the freight line, is an insert into BakDly from detailSql, and all
            // 30 of its parameters are added before each ExecSQL.
            string sql = detailSql;
            var productList = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, new Model.QueryParam.QueryPtypeParam()
            {
                BtypeId = erpcfg.BTypeId,
                shopID = cfg.shopID,
                skuIds = details.Select(x => x.skuId).ToList(),
                cfg = cfg,
            }).ptype.ToEntitiyList<RaldalinProductRelations>();

            PtypeInfo ptypeInfo = null;

            for (var i = 0; i < details.Count; i++)
            {
                // The SKU is matched by comparing EcShopSkuID as text with the line's skuId. A
                // missing relation or an empty ERP product stops the loop and returns a message,
                // leaving the lines already inserted for the caller's rollback.
                var ptype = productList.Find(x => x.EcShopSkuID.ToString() == details[i].skuId);
                if (ptype == null || string.IsNullOrEmpty(ptype.ERPType))
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                ptypeInfo = new PtypeInfo();
                ptypeInfo.traceSalePrice = ptype.TraceSalePrice;
                // The system tax rate is read only when OrderTaxType is above zero; otherwise the
                // helper receives a PtypeInfo whose tax was never set.
                if (cfg.OrderTaxType > 0)
                {
                    ptypeInfo.tax = GetOrderTax(db, ptype.ERPType);
                }
                // CMOrderTaxHelper derives the line's quantity, unit, discount, prices and taxed
                // amounts, and the parameters below copy those values unchanged.
                var orderInfo = new CMOrderTaxHelper(details[i], ptypeInfo, cfg, ptype);
                string tax = orderInfo.tax.ToString();
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                // Each line's warehouse is chosen per product from the warehouse relations, not
                // taken from the header's KTypeId.
                var ktypeid = CMOrderImportUtil.GetMatchWarehouse(cfg, erpcfg, ptype, listStory, details[i]);
                db.AddInParam("ktypeid", ktypeid);
                db.AddInParam("ptypeId", ptype.ERPType);
                db.AddInParam("Qty", orderInfo.qty);
                db.AddInParam("discount", orderInfo.disCount);
                db.AddInParam("DiscountPrice", orderInfo.disPrice);
                db.AddInParam("Discounttotal", orderInfo.disMoney);
                db.AddInParam("CostTotal", orderInfo.Money);
                db.AddInParam("CostPrice", orderInfo.Price);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", orderInfo.Price);
                db.AddInParam("total", orderInfo.Money);
                db.AddInParam("tax", tax);
                db.AddInParam("TaxPrice", orderInfo.TaxedPrice);
                db.AddInParam("TaxTotal", orderInfo.TaxMoney);
                db.AddInParam("Tax_total", orderInfo.TaxedMoney);
                db.AddInParam("Comment", details[i].buyerMemo);
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", getPeriod());
                db.AddInParam("vchtype", billtype);
                db.AddInParam("Projectid", "00001");
                db.AddInParam("Costmode", 0);
                db.AddInParam("Redword", "F");
                db.AddInParam("unit", orderInfo.unitId);
                // DetailSign is 1 only when productType is 1, and 0 otherwise; the detail-item
                // queries read it back as IsGift.
                db.AddInParam("DetailSign", details[i].productType.ToInt32IfNull() == 1 ? 1 : 0);
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            // An empty string means every line was inserted. An empty details list inserts nothing
            // and returns it as well.
            return "";
        }


        /// <summary>
        /// 添加订单运费明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // No freight line is added, and the step still counts as a success, when the ext
            // config is missing, dlyFeePrec is empty, or the fee is zero or negative.
            decimal dlyFee = index.dlyFee.ToDecimalIfNull();
            //订单运费不为空 且需要生成运费明细
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }

            // The freight line uses the configured freight product and the header's warehouse,
            // with quantity 1, discount 1 and unit 1.
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ptypeId", erpcfg.DlyFeePTypeId);
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);//折扣
            db.AddInParam("DiscountPrice", dlyFee);//折扣单价
            db.AddInParam("Discounttotal", dlyFee);//折扣金额
            db.AddInParam("CostTotal", dlyFee);//成本金额
            db.AddInParam("CostPrice", dlyFee);//成本单价
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsno", 0);
            db.AddInParam("Price", dlyFee);
            db.AddInParam("total", dlyFee);

            decimal taxPrice, taxtotal, tax_totaltemp;
            taxPrice = taxtotal = tax_totaltemp = 0;
            string tax_total = "0";

            // No tax is split out: the taxed price and taxed total equal the fee, and the tax
            // amount is 0. Example: a fee of 8 gives Price, total, TaxPrice and Tax_total of 8,
            // with TaxTotal 0.
            taxPrice = dlyFee;
            taxtotal = 0;
            tax_totaltemp = dlyFee;

            db.AddInParam("tax", tax_total);
            db.AddInParam("TaxPrice", taxPrice);
            db.AddInParam("TaxTotal", taxtotal);
            db.AddInParam("Tax_total", tax_totaltemp);
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", getPeriod());
            db.AddInParam("vchtype", billtype);
            db.AddInParam("Projectid", "00001");
            db.AddInParam("Costmode", 0);
            db.AddInParam("Redword", "F");
            db.AddInParam("unit", 1);
            db.AddInParam("DetailSign", 0);
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }

            return "";
        }

        /// <summary>
        /// 获取同步订单取消的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Orders are matched to bills by UserDefined03 only, and the LEFT JOIN keeps orders
            // without a bill, whose draft and vchcode come back NULL.
            var sql = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndxorder b on a.erpOrderNo = b.UserDefined03
                            where  a.isCancel = 0  and a.shopId = '" + cfg.shopID.ToString() + "'";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 通过日志导入订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var raldalinLogDal = new RALDALINOrderLogDal();
            // The log is read by id and shop. The order is then fetched again from the shop API
            // using the log's order id and imported with JobbatchId 0.
            var log = raldalinLogDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }

            var sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var pair = new Dictionary<string, string>();
            pair["orderID"] = log.OrderId;
            var orders = sdk.OrderGetAll(pair);
            if (orders == null || orders.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            // Only the first order the API returns is imported.
            var result = AddErpOrder(cfg, 0, orders.result.orders[0]);
            // Both "1" and "" count as success, so an order whose bill already exists also marks
            // the log as done.
            if (result != "1" && result != "")
            {
                return "同步失败";
            }
            raldalinLogDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            // "0" means success here, unlike in AddErpOrder where it means failure; the failure
            // paths of this method return message text instead.
            return "0";
        }

        /// <summary>
        /// 获取获取月统计订单数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Style 23 formats a date as yyyy-mm-dd, and varchar(7) keeps only yyyy-mm, for
            // example "2024-06". Both bounds compare the date part only, so every bill on the end
            // day is included. Bills whose UserDefined03 matches a RaldalinNewOrder row are not
            // counted.
            var sql = @"select CONVERT(varchar(7),[date], 23) as [date],count(vchcode) as [count] 
                            from dlyndxorder a
                            where Vchtype = " + billtype + @"
                            and CONVERT(date, [date]) >= '" + start.ToString("yyyy-MM-dd") + @"' and CONVERT(date, [date]) <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.userdefined03 )
                            group by CONVERT(varchar(7),[date], 23); ";

            // Each row becomes a month key with its bill count; a month with no bills has no key
            // at all.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull());
        }
    }
}
