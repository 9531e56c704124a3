/*
 * Imports mall orders into the ERP order tables as draft bills of type billtype and reads those
 * bills back for sync and callbacks. ImportOrder runs AddErpOrder for each order under a mutex
 * keyed by orderID. AddErpOrder resolves the ERP settings, then, inside one transaction, writes
 * the header through addOrderIndex, the product lines through addOrderDetail, the freight line
 * through addOrderDetailDlyFee and the order relation, committing only if every step succeeds.
 * GetUnSyncList, the GetEshopOrderDetailItem methods, delErpOrder and the count queries later find
 * those bills again by matching erpOrderNo against Number or UserDefined03. Every query relies on
 * parameters being added to the same IDataBase object just before the statement that uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.Utils;
using System.Data;
using System.Xml.Serialization;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    /// <summary>
    /// 商城订单同步-业务实现M2
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// VchType written to every header and detail line and used by the lookups here;
        /// GetEshopOrderDetailItem, GetEshopOrderDetailItemMulti and GetAllOrderCountByDateTime
        /// repeat the value 151 literally in their SQL, so those must stay equal to this constant.
        /// </summary>
        public const string billtype = "151";
        /// <summary>
        /// Deletes the ERP bill of one mall order, but only while it is still a draft (draft 1)
        /// header of type billtype for a non-cancelled order of this shop, and only if no draft-2
        /// sale of type 11 made from it exists without a row in RaldalinOrderM2CallBack. Every path
        /// returns true, including when nothing matched.
        /// </summary>
        public override bool delErpOrder(IDataBase db ,RaldalinConfig cfg, OrderIndexResult order)
        {
            // The join matches either Number or UserDefined03 because addOrderIndex stores the
            // same order code in both. The b.draft=1 condition in WHERE drops orders that have no
            // header, so the left join acts as an inner join here.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndxorder b on (a.erpOrderNo = b.Number  or a.erpOrderNo=b.UserDefined03)
                            where a.isCancel = 0  and b.draft=1  and b.Vchtype=@b_Vchtype and a.shopId = '{0}' and a.orderID=@a_orderID
                            AND NOT EXISTS(select a1.vchcode
                                                    from dlysale a1
                                                    inner JOIN dlyndx b1 on  a1.vchcode = b1.vchcode and b1.vchtype = 11
                                                    where a1.sourceVchcode = b.Vchcode and b1.vchtype = 11 and b1.draft = 2
                                                    and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo = b1.number))
                            ", cfg.shopID);

            db.AddInParam("a_orderID", order.orderID);
            db.AddInWhere("b_Vchtype", billtype);
            var dr = db.GetDataRow(sql);
            // No matching draft bill means there is nothing to delete, which is treated as
            // success.
            if (dr == null) return true; 
            // The query already restricted rows to draft=1, so this reads the same flag from the
            // returned row before anything is deleted.
            if (dr["draft"].ToInt32IfNull(0) == 1)//第二期开始这里可能是审核过的单据，再判断一次凭证号
            {
                // Detail lines in BakDly are removed first because their subquery finds the
                // vchcode through the header row; deleting the header first would leave that
                // subquery empty and the lines behind. Both deletes repeat draft=1 and the bill
                // type as a guard.
                sql = @"delete from BakDly where vchcode in (select Vchcode from DlyNdxOrder where Vchcode=@Vchcode and draft=1 and VchType=@billtype);
                        delete from dlyndxorder where Vchcode=@Vchcode and draft=1 and VchType=@billtype";
                db.AddInParam("Vchcode", dr["Vchcode"].ToString());
                db.AddInParam("billtype", billtype);
                db.ExecSQL(sql);
            }
            return true;
        }

        /// <summary>
        /// 获取订单回传数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {

            string sql = @"
                select * from (
                        select 
                         a.PtypeId,(a.toqty-c.erpQty)as Qty,b.rec as Pid,q.EcShopSkuID,a.DetailSign AS IsGift,q.OwnerID,0 as itemID,bill.Number as ErpOrderId
                        from BakDlyOrder a
                        left JOIN DlyNdxOrder bill on  a.vchcode=bill.vchcode and bill.vchtype='151'
                        left join ptype b on  a.PtypeId=b.typeid
                        left join RaldalinProductRelations q on b.rec=q.ErpProductID  and q.shopID=@shopId
						left join RaldalinNewOrderItems c on c.orderID=@orderId and c.shopID=@shopID and c.goodsID=q.EcShopSkuID and c.goodsOwnerID=q.OwnerID and c.goodsType=a.DetailSign
                    where bill.Number=@erpBillcode or bill.UserDefined03=@erpBillcode
                ) y where qty>0;";
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var ds = db.GetDataSet(sql);
            OrderCallBackParam orderCB = new OrderCallBackParam() { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] };

            // A copy of the ERP table is taken before GetOrderItems runs and is assigned back
            // afterwards, so the returned ErpDt holds the rows exactly as queried, whatever
            // GetOrderItems does with the table it was given.
            var ErpDt = ds.Tables[0].Copy();
            orderCB.ecdt = OrderCallBackUtil.GetOrderItems(orderCB);//设置赠品行
            orderCB.ErpDt = ErpDt;
            

            return orderCB;
        }

        /// <summary>
        /// 获取订单回传数据 //体验店ERP回传，处理了采购关联订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {

            string sql = @"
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
            var ds = db.GetDataSet(sql);
            OrderCallBackParam orderCB = new OrderCallBackParam() { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] };

            // As in GetEshopOrderDetailItem, the copy restores the queried ERP rows after
            // GetOrderItemsMultiM2 has used the original table.
            var ErpDt = ds.Tables[0].Copy();
            orderCB.ecdt = OrderCallBackUtil.GetOrderItemsMultiM2(orderCB);//设置赠品行
            orderCB.ErpDt = ErpDt;


            return orderCB;
        }
        /// <summary>
        /// Returns at most 500 orders of the shop, newest id first, whose ERP bill still has more
        /// quantity than the erpqty reported back. Only orders with issync 0 or 2, fewer than 6
        /// failures and a NextSyncTime that has arrived qualify. When logistics columns are
        /// configured in ExtInfo, the matching audited sale adds carrier and waybill columns to
        /// each row.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            var cfg = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            var dt = getFiled(cfg.ExtInfo);
            string selectStr = "";
            string joinstr = "";
            // With neither logistics key configured, selectStr and joinstr stay empty, so the
            // query gets no extra columns and no sales join.
            if (dt.Any())//有配置物流信息
            {
                string billSql = "";
                // The configured value is a column name placed into the SQL as it stands. Each key
                // adds matching text to both the outer select and the derived table. For example,
                // a value of ColA yields ",b1.ColA as ErpdlyCorpcode" inside and
                // ",bill.ErpdlyCorpcode" outside.
                if(dt.TryGetValue(EnumIdentification.tms_dlycorpName,out string dlycorpName) && !string.IsNullOrWhiteSpace(dlycorpName))
                {
                    selectStr += ",bill.ErpdlyCorpcode";
                    billSql += $",b1.{dlycorpName} as ErpdlyCorpcode";
                }
                if(dt.TryGetValue(EnumIdentification.tms_dlyCode, out string dlyCode) && !string.IsNullOrWhiteSpace(dlyCode))
                {
                    selectStr += ",bill.ErpWaybillcode";
                    billSql += $",b1.{dlyCode} as ErpWaybillcode";
                }
                // The derived table numbers the audited sales of each source order, so every order
                // gets its own sale with the highest vchcode and no callback.
                joinstr = $@"

                    left  join(
                            select a1.sourcevchcode{billSql},
                                        ROW_NUMBER() over(partition by a1.sourcevchcode order by b1.Vchcode desc) as bill_rn
                                        from dlysale  a1
                                        inner join dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11
                                        where a1.vchtype=11 and b1.draft=2 and a1.SourceVchcode<>0
                                        and not exists(select id from RaldalinOrderM2CallBack where erporderno=b1.number)
                            ) bill on bill.SourceVchcode=b.Vchcode and bill.bill_rn=1
                     ";
            }
            // Local time is formatted as text and compared directly with NextSyncTime in the SQL.
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The placeholders are {0} for the logistics columns, {1} for billtype, {2} and {4}
            // for the shop, {3} for the join and {5} for the current time. Subquery b sums the
            // toqty of each header's lines and keeps only headers whose UserDefined03 is
            // non-empty, joined on erpOrderNo. Subquery raldalin sums erpqty per order. For
            // example, a bill total of 10 against an erpqty sum of 6 is returned, while a sum of
            // 10 is not.
            string sql = string.Format(@"select top 500 a.orderID,erpOrderNo,issync,b.ktypeid as storageID,a.AssignId,a.parentOrderId{0} 
                            from  RaldalinNewOrder a 
                            inner join(
							select 
								Vchcode,Number,UserDefined03,a.ktypeid,(
								select SUM(toqty) as toqty from bakdlyorder where Vchcode=a.Vchcode
								) as toqty
								from DlyNdxOrder a
								where VchType='{1}' and a.UserDefined03 <> '' -- 排除不是全程通同步的订单解决超时 
							) b on b.UserDefined03=a.erpOrderNo
						    inner join(
								select shopID,orderId,SUM(erpqty) as erpqty
							   from RaldalinNewOrderItems
							   where shopID={2}
							   group by shopID,orderID
						    ) raldalin on raldalin.orderID=a.orderID
                            {3}
                            where (a.issync=0 or a.issync=2)   and b.toqty>erpqty
                            and a.shopId='{4}'  
                            AND a.faileCount<6 AND a.NextSyncTime<='{5}'
                            order by a.id desc", selectStr, billtype, shopId, joinstr, shopId, date);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        /// <summary>
        /// 返回从其他表获取指定字段值
        /// </summary>
        /// <returns></returns>
        protected virtual Dictionary<EnumIdentification,string> getFiled(List<RaldalinExtConfig> extConfig)
        {
            Dictionary<EnumIdentification, string> dicList = new Dictionary<EnumIdentification, string>();
            if (extConfig == null || !extConfig.Any())
            {
                return dicList;
            }
            string dlycorpName = extConfig.Find(x => x.KeyWord == EnumIdentification.tms_dlycorpName.ToString())?.KeyValue;
            if (!string.IsNullOrEmpty(dlycorpName))
            {
                dicList.Add(EnumIdentification.tms_dlycorpName, dlycorpName);
            }
            string dlyCode = extConfig.Find(x => x.KeyWord == EnumIdentification.tms_dlyCode.ToString())?.KeyValue;
            if (!string.IsNullOrEmpty(dlyCode))
            {
                dicList.Add(EnumIdentification.tms_dlyCode, dlyCode);
            }
            return dicList;
        }
        /// <summary>
        /// 导入订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult importOrderResult = new ImportOrderResult();
            importOrderResult.successCount = 0;
            importOrderResult.failCount = 0;
            if(orders==null||orders.Count==0)
            {
                return importOrderResult;
            }
            for (int j = 0, b = orders.Count; j < b; j++)
            {
                MutexHelperAction mutexHelperAction = new MutexHelperAction(AddErpOrder);
                var flag = MutexHelper.GetMutexExec(orders[j].orderID, mutexHelperAction, cfg, JobbatchId, orders[j]);
                switch (flag)
                {
                    case "1":
                        importOrderResult.successCount++;
                        break;
                    case "":
                        importOrderResult.existCount++;
                        break;
                    default:
                        importOrderResult.failCount++;
                        break;
                }
                // An order that already exists in ERP is reported to callEvent as successful, the
                // same as a new import.
                callEvent(cfg, orders[j], flag == "1" || flag == "" ? true : false);
            }
            return importOrderResult;
        }

        /// <summary>
        /// Month number as text, without a leading zero, from 1 to 12. Detail lines use this value
        /// as their period, while addOrderIndex writes the header period as year and month.
        /// </summary>
        public virtual string getPeriod()
        {
            return DateTime.Now.Month.ToString();
        }

        /// <summary>
        /// Reads the first allrate value from T_GBL_SysDataCW; ISNULL gives 0 when no row exists.
        /// </summary>
        public virtual decimal GetOrderTax(IDataBase db)
        {
            string sql = "select ISNULL((select top 1  subValue from T_GBL_SysDataCW where SubName='allrate'),0) as allrate";
            return db.GetDecimal(sql);
        }

        /// <summary>
        /// Unit matching is applied only when OrderImportUtil.isMatchUnit allows it for this shop;
        /// otherwise every line uses unit 1.
        /// </summary>
        public virtual int GetUnitID(RaldalinConfig cfg, RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            if (OrderImportUtil.isMatchUnit(cfg)) return GetUnitID(ptype, MaxUnitName, rate);
            else return 1;
        }

        /// <summary>
        /// Returns 3 when the trimmed unit name and the rate both match the second big unit, 2 when
        /// they match the first, and 1 otherwise, including for an empty name. The second unit is
        /// checked first, so it wins when both match. For example, " box " with rate 12 against
        /// bigUnit1 "box" and UnitRate1 12 gives 2.
        /// </summary>
        public virtual int GetUnitID(RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            if (string.IsNullOrEmpty(MaxUnitName)) return 1;
            else if (ptype.bigUnit2 == MaxUnitName.Trim() && ptype.UnitRate2.ToDecimalIfNull() == rate) return 3;
            else if (ptype.bigUnit1 == MaxUnitName.Trim() && ptype.UnitRate1.ToDecimalIfNull() == rate) return 2;
            else return 1;
        }
        /// <summary>
        /// Looks up headers of the given type whose Number or UserDefined03 equals billCode. The
        /// caller checks the row count, so an empty table means no bill exists.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            return db.GetDataTable("select Number from DlyndxOrder where (Number=@Number or UserDefined03=@Number) and VchType=@VchType");
        }



        /// <summary>
        /// Returns the orders of the shop, among orderIds, that already have an ERP header of any
        /// bill type. Because the WHERE repeats the join condition, orders without a header are
        /// excluded.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            string orderids = orderIds.ToJoinSqlString();
            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN  DlyndxOrder b on (a.erpOrderNo=b.Number or a.erpOrderNo=b.UserDefined03)
                            where (a.erpOrderNo=b.Number or a.erpOrderNo=b.UserDefined03)  
                            and a.orderID in ({0}) and a.shopID='{1}';", orderids, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 添加订单到erp
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <param name="JobbatchId"></param>
        /// <returns>
        /// 返回0，导入失败
        /// 返回1，导入成功
        /// 返回空字符串，单据已存在
        /// </returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            var logDal = new RALDALINOrderLogDal();
            var RDB = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());//读取数据库
            try
            {

                //订单对应关系确认
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(RDB, cfg);
                // Without an ERP type configuration, an order whose bill already exists still
                // returns "" so it counts as existing. Otherwise the configuration error is logged
                // and "0" is returned.
                if (erpcfg == null)
                {
                    string orderCode = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    var erpTable = ExistsBill(RDB, orderCode, billtype);  //判断单据是否存在已审核
                    if (erpTable != null && erpTable.Rows.Count > 0)
                    {
                        return "";//记录状态改为成功
                    }
                    else
                    {
                        logDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogLevel.Failure, "0");
                    }
                    return "0";
                }
                var btype = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(RDB, cfg, order);
                //设置默认值；如果为空，说明同步发货的时候，买家已删除，这个地方需要取到买家的第一个erp配置
                erpcfg.BTypeId = ((btype == null) || string.IsNullOrEmpty(btype.BtypeID)) ? erpcfg.BTypeId : btype.BtypeID;
                erpcfg.ETypeId = OrderImportUtil.GetEtypeID(RDB, erpcfg, btype, cfg, order);
                erpcfg = OrderImportUtil.GetOrderErpCfg(RDB, erpcfg, btype, cfg, order);
                //开始导入数据
                RDB.BeginTransaction();//开启事物
                int IndexId = addOrderIndex(RDB, cfg, erpcfg, order);//添加表头
                // -1 means addOrderIndex found the bill already present and inserted nothing; the
                // order is reported as existing.
                if (IndexId == -1)
                {
                    RDB.RollbackTransaction();
                    return "";//记录状态改为成功
                }
                // Any other value below 1 means the header insert returned no identity.
                if (IndexId < 1)
                {
                    RDB.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)LogLevel.Failure, "0");
                    return "0";
                }
                string errMsg = addOrderDetail(RDB, cfg, erpcfg, IndexId, order.orderItems, order.createTime.ToDateTimeIfNull());//添加表体
                if (!string.IsNullOrEmpty(errMsg))
                {
                    RDB.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, errMsg, (int)LogLevel.Failure, "0");
                    return "0";
                }
                //运费详情
                errMsg = addOrderDetailDlyFee(RDB, cfg, erpcfg, IndexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(errMsg))
                {
                    RDB.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, errMsg, (int)LogLevel.Failure, "0");
                    return "0";
                }
                // Writing the link between the mall order and the ERP bill is the last step; if it
                // fails, the header and lines are rolled back as well.
                if (!new RaldalinOrderDal().addRelation(RDB, cfg.shopID, order))
                {
                    RDB.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)LogLevel.Failure, "0");
                    return "0";
                }
                // The success log is given RDB and written before the commit.
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", (int)LogLevel.Success, "", RDB);
                RDB.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception in the steps above rolls back and ends at the "0" return below.
                RDB.RollbackTransaction();
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, (int)LogLevel.Exception, "0");
            }
            return "0";

        }
        /// <summary>
        /// 添加表头
        /// </summary>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual int addOrderIndex(IDataBase db,RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            string OrderCode = ErpOrderNo;
            if (string.IsNullOrEmpty(OrderCode))
            {
                OrderCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            var dataTable = ExistsBill(db, OrderCode, billtype);  //判断单据是否存在已审核
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                return -1;
            }
            string strSql = @"INSERT INTO [dlyndxorder] 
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
            // Running select @@IDENTITY in the same batch returns the new header's vchcode, which
            // addOrderDetail and addOrderDetailDlyFee use as the foreign key of every line.
            strSql += "select @@IDENTITY;";
            string period = getPeriod();
            // The header period is stored as the four-digit year followed by the two-digit month,
            // replacing the value from getPeriod.
            period = DateTime.Now.ToString("yyyyMM");
            // The comment text is built with a 255 limit and then cut to 255 characters again.
            string summary = OrderImportUtil.GetCommentStr(index, cfg, 255);
            summary = OrderImportUtil.SubOrderCommentLength(summary, 255);
            string area = erpcfg.CargoID;
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", OrderCode);
            db.AddInParam("VchType", billtype);
            db.AddInParam("Summary", summary);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Period", period);
            db.AddInParam("inputno", erpcfg.EtypeInfo?.EFullName);
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");
            // Total adds the promotion and coupon amounts back onto the paid amount. For example,
            // finalFee 90, pmtFee 8 and couponFaceValue 2 give orderDif 10 and Total 100.
            decimal orderDif = index.pmtFee.ToDecimalIfNull() + index.couponFaceValue.ToDecimalIfNull();
            decimal total = index.finalFee.ToDecimalIfNull() + orderDif;
            if (orderDif > 0)
            {
                db.AddInParam("ifcheck", "0000400006");
                db.AddInParam("DifAtype", "1");
            }
            else
            {
                db.AddInParam("ifcheck", "");
                db.AddInParam("DifAtype", "0");
            }
            db.AddInParam("GatheringDate",OrderImportUtil.GetOrderDeTimeString(index));
            db.AddInParam("Projectid", erpcfg.DTypeId ?? "");
            db.AddInParam("ETypeID2", "");
            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceVchtype", 0);
            db.AddInParam("dTotal", total);
            db.AddInParam("szTemp2", 0);
            //设置发货快递公司
            db.AddInParam("UserDefined01", index.dlyCorpName);
            db.AddInParam("UserDefined02", "");
            //电商订单编号
            db.AddInParam("UserDefined03", OrderCode);
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");
            db.AddInParam("Acc", 1);
            db.AddInParam("settlebtypeid", erpcfg.BTypeId);
            string address = "收货地址：" + index.addAddr;
            string pay = "支付方式：" + index.payName;
            // The address is cut to 50 characters including its label. The payment text is written
            // at full length.
            db.AddInParam("UserDefined06", address.Length> 50? address.Substring(0, 50): address);
            db.AddInParam("UserDefined07", pay);

            // The header identity is converted to int, with 0 when no value is returned.
            return db.ExecSQLReturnObj(strSql).ToInt32IfNull(0);
        }


        /// <summary>
        /// 商品明细添加
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                return @"insert into BakDly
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
                               @Tax_total,@tax,@vchtype,@Projectid,@Costmode,@Redword,@unit,@DetailSign)";
            }
        }
        /// <summary>
        /// Loads the storage relations and the product relations for all details once, then inserts
        /// one BakDly row per detail. Returns the error text at the first detail without a product
        /// relation or ERP type, or at the first failed insert, and "" when every line is written.
        /// An empty list writes nothing and returns "". It does not roll back on its own;
        /// AddErpOrder does that when it receives the message.
        /// </summary>
        public virtual string addOrderDetail(IDataBase db,RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            List<RaldalinStorageRelations> ktypeList = OrderImportUtil.GetKTypeList(db, cfg, details);
            string strSql = detailSql;
            var rdList = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var ptypelist = rdList.ptype.ToEntitiyList<RaldalinProductRelations>();
            PtypeInfo ptypeinfo = null;
            for (int i = 0, count = details.Count; i < count; i++)
            {
                // The relation's numeric SKU is compared as text with the mall skuId.
                var ptype = ptypelist.Find(x => x.EcShopSkuID.ToString() == details[i].skuId);
                if (ptype == null || string.IsNullOrEmpty(ptype.ERPType))
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                int unit = GetUnitID(cfg, ptype, details[i].maxUnit, details[i].maxUnitRate.ToDecimalIfNull());//抢测默认传入最小单位到MaxUnitName和bigUnit1
                // The system tax rate is read at most once per call, and only when OrderTaxType is
                // above 0. Otherwise ptypeinfo stays null when it is passed to OrderTaxHelper.
                if (cfg.OrderTaxType > 0 && ptypeinfo == null)
                {
                    ptypeinfo = new PtypeInfo();
                    ptypeinfo.tax = GetOrderTax(db);
                }
                // Any unit other than the base unit 1 counts as a big unit for the price
                // calculation.
                bool isbigUnit = unit == 1 ? false : true;
                OrderTaxHelper orderTaxHelper = new OrderTaxHelper(details[i], ptypeinfo, cfg.OrderTaxType, isbigUnit);

                string tax = orderTaxHelper.tax.ToString();

                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                //库房对应选择商品级别和店铺级别
                string ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, ktypeList, details[i].StorageId);
                db.AddInParam("ktypeid", ktypeid);
                db.AddInParam("ptypeId", ptype.ERPType);
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", orderTaxHelper.disCount);//折扣
                db.AddInParam("DiscountPrice", orderTaxHelper.disPrice);//折后单价
                db.AddInParam("Discounttotal", orderTaxHelper.disMoney);//折后金额
                db.AddInParam("CostTotal", orderTaxHelper.Money);//成本金额
                db.AddInParam("CostPrice", orderTaxHelper.Price);//成本单价
                db.AddInParam("Blockno", "");//批次号
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", orderTaxHelper.Price);//单价
                db.AddInParam("total", orderTaxHelper.Money);//金额
                db.AddInParam("tax", tax);//税率
                db.AddInParam("TaxPrice", orderTaxHelper.TaxedPrice);//含税单价
                db.AddInParam("TaxTotal", orderTaxHelper.TaxMoney);//含税金额
                db.AddInParam("Tax_total", orderTaxHelper.TaxedMoney);//价税合计
                db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(details[i].buyerMemo, 255));//备注
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", getPeriod());
                db.AddInParam("vchtype", billtype);
                db.AddInParam("Projectid", erpcfg.DTypeId ?? "");
                db.AddInParam("Costmode", 0);
                db.AddInParam("Redword", "F");// 正反字
                db.AddInParam("unit", unit);
                // A productType of 1 stores DetailSign 1 and anything else stores 0. The callback
                // queries read this back as IsGift and match it against the mall item's goodsType.
                db.AddInParam("DetailSign", details[i].productType.ToInt32IfNull() == 1 ? 1 : 0);
                if (!db.ExecSQL(strSql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }
        /// <summary>
        /// 订单运费行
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
           

            decimal dlyFee = index.dlyFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ptypeId", erpcfg.DlyFeePTypeId);
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);//折扣
            db.AddInParam("DiscountPrice", dlyFee);//折后单价
            db.AddInParam("Discounttotal", dlyFee);//折后金额
            db.AddInParam("CostTotal", dlyFee);//成本金额
            db.AddInParam("CostPrice", dlyFee);//成本单价
            db.AddInParam("Blockno", "");//批次号
            db.AddInParam("goodsno", 0);
            db.AddInParam("Price", dlyFee);//单价
            db.AddInParam("total", dlyFee);//金额
            decimal TaxPrice = 0, TaxTotal = 0, Tax_total = 0;
            string tax = "0";
            // Freight carries no tax. For example, a fee of 12 gives Price, total, TaxPrice and
            // Tax_total of 12 with TaxTotal 0.
            TaxPrice = dlyFee; TaxTotal = 0; Tax_total = dlyFee;
            db.AddInParam("tax", tax);//税率
            db.AddInParam("TaxPrice", TaxPrice);//含税单价
            db.AddInParam("TaxTotal", TaxTotal);//含税金额
            db.AddInParam("Tax_total", Tax_total);//价税合计
            db.AddInParam("Comment", "");//备注
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", getPeriod());
            db.AddInParam("vchtype", billtype);
            db.AddInParam("Projectid", erpcfg.DTypeId ?? "");
            db.AddInParam("Costmode", 0);
            db.AddInParam("Redword", "F");// 正反字
            db.AddInParam("unit", 1);
            db.AddInParam("DetailSign", 0);
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }


        /// <summary>
        /// Lists every non-cancelled order of the shop together with its header's draft and
        /// vchcode, matched on UserDefined03 only. Because this is a left join, orders without a
        /// header return NULL in those columns.
        /// </summary>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db,RaldalinConfig cfg)
        {
            string sql = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndxorder b on a.erpOrderNo = b.UserDefined03
                            where  a.isCancel = 0  and a.shopId = '"+ cfg.shopID.ToString() + "'";
            return db.GetDataTable(sql);
        }
        /// <summary>
        /// 手动补单
        /// </summary>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());//读取数据库
            var logDal = new RALDALINOrderLogDal();
            var log = logDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            var raldalinApi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["orderID"] = log.OrderId;
            var res = raldalinApi.OrderGetAll(dic);
            if (res == null || res.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            var flag = AddErpOrder(cfg, 0, res.result.orders[0]);
            if (flag != "1" && flag != "")
            {
                return "同步失败";
            }
            logDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            return "0";
        }

        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Counts bill-type-151 headers per yyyy-MM month within the inclusive date range,
            // leaving out bills linked to a RaldalinNewOrder record.
            string sql = @"select CONVERT(varchar(7),[date], 23) as [date],count(vchcode) as [count] 
                            from dlyndxorder a
                            where Vchtype = 151
                            and CONVERT(date, [date]) >= '"+ start.ToString("yyyy-MM-dd") + @"' and CONVERT(date, [date]) <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.number )
                            group by CONVERT(varchar(7),[date], 23); ";
            // CONVERT style 23 gives year-month-day text and varchar(7) keeps only the year-month
            // part, so each dictionary key is one month and each value is that month's count.
            return db.GetDataTable(sql).ToDictionary<string,int>(k => k["date"].ToString(),v => v["count"].ToInt32IfNull());
        }
    }
}
