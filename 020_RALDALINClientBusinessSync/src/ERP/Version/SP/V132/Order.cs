/*
 * Imports shop orders and returned orders into the ERP bill tables, with a header row in Dlyndx
 * and line rows in bakdly, and runs the queries that later find bills to sync, cancel, count or
 * repair. For each order, addErpOrder opens one transaction per shop database and calls these in
 * order: the header insert (addOrderIndex), the goods lines (addOrderDetail, which resolves units
 * through GetPtypeUnit), the discount row (addOrderFee), the delivery-fee line
 * (addOrderDetailDlyFee) and the relation record. Any error message or exception rolls the whole
 * bill back and is logged. Callers read the status string it returns: "1" means imported, "" means
 * the bill number already exists, and anything else is a failure. Each insert first queues its
 * values with db.AddInParam and then runs its SQL, and ExistsBill checks number plus VchType so
 * the same bill is not written twice.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    /// <summary>
    /// 单据相关操作
    /// </summary>
    public class Order : ERP.Interface.IOrder
    {
        #region V3前置方法
        /// <summary>
        /// 订单单据头编号
        /// </summary>
        public const string VchType = "11";

        /// <summary>
        /// 退货单单据类型
        /// </summary>
        public const string returnedBilltype = "45";

        /// <summary>
        /// 获取对应商品的基本单位与多计量单位
        /// </summary>
        public virtual System.Data.DataTable GetCurrentPtypeMUnitID(Infrastructure.DataBase.IDataBase db,string ptypeid)
        {
            // Reads every unit row of one product (name, rate, id and base flag) from
            // xw_PtypeUnit, using the product id as a parameter.
            db.AddInParam("ptypeid", ptypeid);
            System.Data.DataTable dt= db.GetDataTable(@"SELECT Unit1,URate,Ordid,IsBase
                FROM xw_PtypeUnit where PTypeId=@ptypeid");
            // A null table and a table with zero rows both come back as null, so a caller of this
            // method only has to test for null.
            if (dt != null && dt.Rows.Count != 0)
            {
                return dt;
            }
            return null;
        }


        /// <summary>
        /// 获取当前商品的包装单位
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="dtMunit">对应的商品计量单位</param>
        /// <param name="ptypeId">商品ID</param>
        /// <param name="unit">传入值，优先逻辑去匹配</param>
        /// <returns>包装单位的信息</returns>
        // 如果 erp调整了商品对应计量单位方式,则需重写此方法;如不需要与商城对应计量单位,可把单位方式改成‘不参与匹配计量单位’并重写此方法
        public virtual PtypeUnitAdpterResult GetPtypeUnit(Infrastructure.DataBase.IDataBase db,RaldalinConfig cfg ,System.Data.DataTable dtMunit, string ptypeid, OrderDetailResult detailItemInfo)
        {
            // When the shop config asks for unit matching, the unit named on the shop line
            // decides, through the four-argument overload. Otherwise the line is always written in
            // the base unit with rate 1, whatever unit the shop sent.
            if (OrderImportUtil.isMatchUnit(cfg))
                return GetPtypeUnit(db, dtMunit, ptypeid, detailItemInfo);

            //计量单位为最小单位的时候（default）
            System.Data.DataRow[] baseDrs = dtMunit == null ? null : dtMunit.Select(" IsBase='1' ");
            decimal RetailPrice = 0;
            if (baseDrs != null && baseDrs.Length != 0)
                RetailPrice = baseDrs[0]["RetailPrice"].ToString().ToDecimalIfNull(0);

            // Example: line qty "3" and a base row with RetailPrice "12.5" give qty 3, Rate 1,
            // unitId "0" and ext1 12.5. With no base row, ext1 is 0.
            return new PtypeUnitAdpterResult { unit = "", unitId = "0", Rate = 1, qty = detailItemInfo.qty.ToDecimalIfNull(0), ext1 = RetailPrice };
        }
        /// <summary>
        /// 获取当前商品的包装单位
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="ptypeId">商品ID</param>
        /// <param name="unit">传入值，优先逻辑去匹配</param>
        /// <returns>包装单位的信息</returns>
        public virtual PtypeUnitAdpterResult GetPtypeUnit(Infrastructure.DataBase.IDataBase db, System.Data.DataTable dtMunit, string ptypeid, OrderDetailResult detailItemInfo)
        {
            System.Data.DataTable dt = dtMunit;
            // This default is also the result for an empty table, or when neither rule below
            // matches: unitId "0", rate 1, the line's own qty and a retail price of 0. No branch
            // rescales qty by the rate.
            var result = new PtypeUnitAdpterResult { unit = "", unitId = "0", Rate = 1, qty = detailItemInfo.qty.ToDecimalIfNull(0), ext1 = 0 };
            if (dt == null || dt.Rows.Count == 0)
                return result;

            // The shop line's maxUnit is compared literally with Unit1, so a name that differs
            // only in spelling or spacing falls through to the base unit.
            string unit = detailItemInfo.maxUnit; //商城的单位  当前订单中的单位
            // If several rows carry the same unit name, only the first row found is used.
            System.Data.DataRow[] drs = dt.Select(" Unit1='" + unit + "' ");
            if (drs != null && drs.Length != 0)
            {
                // Example: rows (pcs, URate 1, Ordid 1, IsBase 1) and (box, URate 12, Ordid 2)
                // with maxUnit "box" give unit "box", unitId "2" and Rate 12. addOrderDetail then
                // writes unitId into the unit column and 12 as UnitRate.
                result.unit = drs[0]["Unit1"].ToString();
                result.unitId = drs[0]["Ordid"].ToString();
                // The fallback passed for the rate here is 0, not the 1 used by the default
                // result.
                result.Rate = drs[0]["URate"].ToString().ToDecimalIfNull(0);
                result.ext1 = drs[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                return result;
            }
            //默认传基本单位
            drs = dt.Select(" IsBase='1' ");
            if (drs != null && drs.Length != 0)
            {
                result.unit = drs[0]["Unit1"].ToString();
                result.unitId = drs[0]["Ordid"].ToString();
                result.Rate = drs[0]["URate"].ToString().ToDecimalIfNull(0);
                result.ext1 = drs[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                return result;
            }
            // The table has rows, but none matches the shop unit and none is flagged as base, so
            // the default result built above is returned unchanged.
            return result;
        }
        #endregion

        #region 订单
        /// <summary>
        /// 批量订单添加
        /// </summary>
        /// <param name="cfg">访问配置类</param>
        /// <param name="orders">订单数据</param>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // The counters start at zero so that an empty batch still returns a valid result
            // object.
            var result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns zero counts without opening a database.
            if (orders == null || orders.Count == 0)
                return result;

            for (int i = 0, count = orders.Count; i < count; i++)
            {
                // Each order gets its own delegate to the three-argument addErpOrder. GetMutexExec
                // receives it together with the order id and the arguments, and the status string
                // it hands back is treated as the import status.
                MutexHelperAction mutexHelperAction = new MutexHelperAction(addErpOrder);
                string status = MutexHelper.GetMutexExec(orders[i].orderID, mutexHelperAction, cfg, JobbatchId, orders[i]);
                // The status follows addErpOrder's codes: "1" is a new bill, "" is a bill number
                // that already exists, and any other value is counted as a failure.
                if (status == "1")
                    result.successCount++;
                else if (status == "")
                    result.existCount++;
                else
                    result.failCount++;
                // Both a new import and an already existing bill are reported to callEvent as
                // complete. Only failures pass false.
                bool isComplete = (status == "1" || status == "");
                callEvent(cfg, orders[i], isComplete);
            }
            return result;
        }

        public virtual string SubOrderCommentLength(string comment, int length)
        {
            // The comment is measured in bytes of Encoding.Default, not in characters, and only
            // its first length bytes are decoded again when it is too long.
            string newcomment = System.Text.Encoding.Default.GetByteCount(comment) > length ? System.Text.Encoding.Default.GetString(System.Text.Encoding.Default.GetBytes(comment), 0, length) : comment;
            // When truncation happens, one more character is always removed. This drops a
            // multi-byte character that the byte cut may have split. For example, ASCII "abcdef"
            // with length 4 decodes to "abcd" and returns "abc". A comment within the limit comes
            // back unchanged.
            if (System.Text.Encoding.Default.GetByteCount(comment) > length)
            {
                //为防止出现汉字为乱码的情况,所以在长度长度-1       
                return newcomment.Substring(0, newcomment.Length - 1);
            }
            else
                return newcomment;
        }

        /// <summary>
        /// 添加erp订单(自动生成订单号)
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // Passing an empty ERP number makes addOrderIndex build the bill number from the shop
            // order id and the shop id.
            return addErpOrder(cfg, JobbatchId, order, "");
        }

        /// <summary>
        /// 添加erp订单
        /// </summary>
        /// <param name="cfg">配置</param>
        /// <param name="JobbatchId">日志批次ID</param>
        /// <param name="order">订单信息</param>
        /// <param name="ErpOrderNo">erp订单号(拆分订单需要)</param>
        /// <returns></returns>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal raldalinOrderLogDal = new RALDALINOrderLogDal();
            // The header, lines, fee rows, relation record and success log all run on this one
            // shop database inside one transaction. Either the whole bill commits or none of it
            // does.
            Infrastructure.DataBase.IDataBase db = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();
                // A null ERP config means the shop's basic settings cannot be used, so nothing can
                // be inserted.
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    // Even without a config, a bill that already carries this order's computed
                    // number is reported as "", so the caller counts it as existing rather than
                    // failed.
                    string orderNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    System.Data.DataTable dtExists = ExistsBill(db, orderNumber, VchType);
                    if (dtExists != null && dtExists.Rows.Count > 0)
                    {
                        db.RollbackTransaction();
                        return "";
                    }
                    // The rollback happens before the error log, and the log call gets no db, so
                    // the log entry is not part of the discarded transaction.
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogLev.error, "0");
                    return "0";
                }

                //获取是否是按业务员维度拉取
                var btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                // A customer mapped from the shop user id takes precedence, and the configured
                // default BTypeId is used only when no mapping or an empty BtypeID comes back.
                var arpcode = btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID) ? erpcfg.BTypeId : btypeInfo.BtypeID;
                // Writing the choice back into erpcfg makes every insert below, which all read
                // erpcfg.BTypeId, use the same customer.
                erpcfg.BTypeId = arpcode;
                // This runs after the BTypeId override, so GetEtypeID receives erpcfg with the
                // chosen customer already set, together with btypeInfo.
                erpcfg.ETypeId = OrderImportUtil.GetEtypeID(db, erpcfg, btypeInfo, cfg, order);
                // addOrderIndex returns -1 when the bill number exists, 0 or less when the insert
                // failed, and otherwise the new header id that every line row links to.
                int indexId = addOrderIndex(db, cfg, erpcfg, order, ErpOrderNo);
                // A duplicate number is reported as "", the same code as the existing-bill case
                // above.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)LogLev.error, "0");
                    return "0";

                }
                // The line date comes from the order's createTime, parsed through
                // ToDateTimeIfNull.
                string detailErrmsg = addOrderDetail(db, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(detailErrmsg))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, detailErrmsg, (int)LogLev.error, "0");
                    return "0";
                }

                // addOrderFee returns null on success and when there is no discount, so
                // IsNullOrEmpty is needed here rather than a check against "".
                string feeErrmsg = addOrderFee(db, cfg, erpcfg, indexId, order);
                if (!string.IsNullOrEmpty(feeErrmsg))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, feeErrmsg, (int)LogLev.error, "0");
                    return "0";

                }
                // The delivery-fee line goes in last. It writes a row only when the shop config
                // enables it and the fee is positive.
                var dlyfeerMsg = addOrderDetailDlyFee(db, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(dlyfeerMsg))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, dlyfeerMsg, (int)LogLev.error, "0");
                    return "0";

                }
                var dalqctOrder = new RaldalinOrderDal();
                // The relation record links the shop order to ErpOrderNo. If it fails, the bill
                // rows already inserted are rolled back as well.
                if (!dalqctOrder.addRelation(db, cfg.shopID, order, ErpOrderNo))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)LogLev.error, "0");
                    return "0";

                }
                else
                {
                    // Unlike the failure logs, the success log is given db, so it is written
                    // inside the transaction and commits together with the bill.
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", (int)LogLev.succeed, ErpOrderNo, db);
                }
                // The commit comes only after every step has succeeded, so a partially imported
                // bill is never kept.
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception from the steps above undoes the whole bill, and the exception
                // message goes into the log.
                db.RollbackTransaction();
                raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, (int)LogLev.exception, "0");
                return "0";
            }
            finally
            {
                // DestroyTransaction runs on every path, including each early return after a
                // rollback and the commit path.
                db.DestroyTransaction();
            }
        }

        /// <summary>
        /// 是否存在此单据编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual System.Data.DataTable ExistsBill(Infrastructure.DataBase.IDataBase db, string billCode, string billType)
        {
            // A bill counts as existing only when both the number and the bill type match. The
            // same number under a different VchType is not a conflict.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select number from Dlyndx where number=@billcode and VchType=@BillType");
        }

        /// <summary>
        /// 商城订单
        /// </summary>
        /// <param name="index">表头</param>
        /// <returns>主表ID</returns>
        public virtual int addOrderIndex(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg,RaldalinConfigErp erpcfg, OrderIndexResult index,string ErpOrderNo="")
        {
            // An explicit ERP number, as used by ImportWaveOrder, wins. Otherwise the number is
            // derived from the order id and the shop.
            string OrderCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
                OrderCode=OrderImportUtil.getErpNumber(index.orderID,cfg.shopID);

            // The duplicate check runs before any insert, so a repeat import returns -1 without
            // writing anything.
            System.Data.DataTable dt = ExistsBill(db, OrderCode, VchType);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }
            string addorderindexsql = @"INSERT INTO [Dlyndx] 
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
	                                                     [GatheringDate],
	                                                     [Total],
	                                                     [YearPeriod]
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
	                                                     @Total,
	                                                     @YearPeriod
                                                    );";
            // The appended SELECT @@IDENTITY makes ExecSQLReturnObj return the id of the new
            // header row.
            addorderindexsql += "select @@IDENTITY;";
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", OrderCode);
            db.AddInParam("VchType", VchType);
            //表头备注
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", OrderCode);
            db.AddInParam("VchType", VchType);
            db.AddInParam("Summary", comment);
            // The buyer memo is cut by OrderImportUtil's own SubOrderCommentLength, not by this
            // class's virtual method of the same name.
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", "0"); //软期编号
            db.AddInParam("accounte", "");
            // The input number column gets the same employee id as etypeid.
            db.AddInParam("inputno", erpcfg.ETypeId); //经手人
            // New headers are written with draft 1. delErpOrder and GetSyncOrderCancelAllList act
            // only on bills whose draft is still 1, while GetUnSyncList and
            // GetEshopOrderDetailItem look for draft 2.
            db.AddInParam("draft", 1);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            // GatheringDate is the date of the import, not the order's creation date.
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // Example: finalFee 100, pmtFee 10 and dlyFee 8 give a Total of 102 when no dlyFeePrec
            // is configured. With dlyFeePrec set, the Total is 110, and addOrderDetailDlyFee adds
            // the 8 as its own line.
            var fee = index.finalFee.ToDecimalIfNull(0M) + index.pmtFee.ToDecimalIfNull(0M);
            // The delivery fee is taken out of the header total only when it will not be written
            // as a separate line.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
                fee = fee - index.dlyFee.ToDecimalIfNull(0);
            db.AddInParam("Total", fee);
            db.AddInParam("YearPeriod", 1);
            // A null identity turns into 0, which addErpOrder treats as a failed header insert.
            return db.ExecSQLReturnObj(addorderindexsql).ToInt32IfNull(0);
        }

        /// <summary>
        /// This one INSERT is shared by goods lines and the delivery-fee line, so both callers must
        /// supply every parameter it names. redword is fixed to 'F' inside the SQL, and a subclass
        /// can override the property to change the column set.
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                return @"INSERT INTO  [bakdly] 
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
	                                                                         pgholInqty,RetailPrice,
                                                                             kwtypeid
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
	                                                                         @dpgholInqty,@RetailPrice,
	                                                                         @kwtypeid
                                                                        )";
            }
        }

        /// <summary>
        /// 商城订单明细
        /// </summary>
        /// <param name="details">明细</param>
        /// <returns>执行成功或失败</returns>
        public virtual string addOrderDetail(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            var dal = new RaldalinDal();
            string sql = detailSql;
            // Warehouses and product relations are each loaded once for the whole order, and then
            // filtered in memory per line.
            var storages = OrderImportUtil.GetKTypeList(db, cfg, details);
            PtypeQuery ptypeQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            for (int i = 0,count= details.Count; i < count; i++)
            {
                // Each line is matched to its ERP product through the shop sku id. When several
                // relations match, the first row decides both ptypeid and kwtypeid.
                System.Data.DataTable ptypeall = ptypeQuery.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                string ptypeid = ptypeall == null || ptypeall.Rows.Count == 0 ? "" : ptypeall.Rows[0]["ptypeid"].ToString();
                string kwtypeid = ptypeall == null || ptypeall.Rows.Count == 0 ? "" : ptypeall.Rows[0]["kwtypeid"].ToString();

                // The first unmapped line stops the method. Because addErpOrder then rolls back,
                // lines already inserted for this bill are discarded too.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系"; //"-1"为套件,"-2"代表包装 

                // Only the unit rows of this product are handed to GetPtypeUnit, which picks the
                // unit, rate and retail price.
                System.Data.DataTable ptypeUnits = ptypeQuery.ptypeUnits.FilterDataTable("ptypeid='" + ptypeid + "'");
                var pvalue = GetPtypeUnit(db, cfg, ptypeUnits, ptypeid, details[i]);
                decimal retailPrice = Convert.ToDecimal(pvalue.ext1); //零售价
                // The full set of parameters is added again for every line before its insert runs.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                // The warehouse is chosen per line from its StorageId, using the list loaded once
                // above.
                string ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, storages, details[i].StorageId);
                db.AddInParam("ktypeid", ktypeid);
                db.AddInParam("kwtypeid", kwtypeid);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", ptypeid);
                // Qty is the shop line's quantity as sent, without conversion by the unit rate.
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", 1);
                db.AddInParam("DiscountPrice", details[i].price);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Blockno", "");
                db.AddInParam("Price", details[i].price);
                db.AddInParam("total", details[i].total);
                db.AddInParam("Prodate", "");
                decimal TaxPrice = new decimal();
                TaxPrice = 0;
                decimal TaxTotal = new decimal();
                TaxTotal = 0;
                string tax = "0";
                // With a tax rate of 0, the tax-inclusive price and total are simply the line's
                // price and total, with 0 used when a value does not parse.
                TaxPrice = details[i].price.ToDecimal(0M);
                TaxTotal = details[i].total.ToDecimal(0M);
                db.AddInParam("TaxPrice", TaxPrice);
                db.AddInParam("TaxTotal", TaxTotal);
                db.AddInParam("Tax_total", TaxTotal);
                // The rate string "0" divided by 100 is written as "0.00".
                db.AddInParam("tax", (decimal.Parse(tax) / 100).ToString("0.00"));
                db.AddInParam("Comment", "");
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", "0");
                db.AddInParam("discounttotal", details[i].total); //折扣后金额
                db.AddInParam("dAssQty", pvalue.maxQty);

                // For a non-base unit the auxiliary prices come from the shop line's maxPrice. At
                // rate 1 they repeat the unit price.
                if (pvalue.Rate != 1)
                {
                    db.AddInParam("dAssPrice", details[i].maxPrice);
                    db.AddInParam("dAssDiscountPrice", details[i].maxPrice);
                    db.AddInParam("dAssTaxPrice", details[i].maxPrice);
                }
                else
                {
                    //默认最小单位,辅助单位
                    db.AddInParam("dAssPrice", TaxPrice);
                    db.AddInParam("dAssDiscountPrice", TaxPrice); //辅助单位折扣后单价
                    db.AddInParam("dAssTaxPrice", TaxPrice);
                }
                db.AddInParam("dUnitRate", pvalue.Rate);
                db.AddInParam("vchtype", VchType);
                db.AddInParam("nCostMode", 0); //成本方式
                // The unit column stores the unit id (Ordid), or "0" for the base-unit default,
                // not the unit name.
                db.AddInParam("unit", pvalue.unitId); // 单位
                // Example: a line with productType "1", or any line whose price is 0 or does not
                // parse, is flagged 1. A line with productType "2" and price 9.9 gets 0.
                db.AddInParam("nPstatus", (details[i].productType == "1" || details[i].price.ToDecimal(0M) == 0M) ? 1 : 0); //礼品：0否1是              
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                db.AddInParam("RetailPrice", retailPrice); //零售价
                // A failed insert names the sku. The caller then rolls back every row of the bill.
                if (!db.ExecSQL(sql))
                    return "导入订单明细失败【" + details[i].skuName + "】";
            }

            // An empty string means every line was inserted.
            return "";
        }

        public virtual string addOrderDetailDlyFee(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {

            // A delivery fee that is missing or does not parse counts as 0.
            var dlyfee = index.dlyFee.ToDecimalIfNull(0);
            // The line is written only when dlyFeePrec is configured and the fee is above 0. This
            // is the same setting that keeps the fee inside the header Total in addOrderIndex.
            // Example: a fee of 8 with dlyFeePrec set adds one line, while a fee of 0 adds
            // nothing.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyfee <= 0)
                return "";
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("kwtypeid", "");
            // The fee is booked as the product configured in DlyFeePTypeId, in the header
            // warehouse and with no storage location.
            db.AddInParam("PtypeId", erpcfg.DlyFeePTypeId);
            // One unit at the full fee, so price, discount price and total all equal the fee.
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", dlyfee);
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Blockno", "");
            db.AddInParam("Price", dlyfee);
            db.AddInParam("total", dlyfee);
            db.AddInParam("Prodate", "");
            decimal TaxPrice = new decimal();
            TaxPrice = 0;
            decimal TaxTotal = new decimal();
            TaxTotal = 0;
            string tax = "0";
            TaxPrice = dlyfee;
            TaxTotal = dlyfee;
            db.AddInParam("TaxPrice", TaxPrice);
            db.AddInParam("TaxTotal", TaxTotal);
            db.AddInParam("Tax_total", TaxTotal);
            db.AddInParam("tax", (decimal.Parse(tax) / 100).ToString("0.00"));
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", "0");
            db.AddInParam("discounttotal", dlyfee); //折扣后金额
            db.AddInParam("dAssQty", 1);
            db.AddInParam("dAssPrice", dlyfee);
            db.AddInParam("dAssDiscountPrice", dlyfee);
            db.AddInParam("dAssTaxPrice", TaxPrice);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            // Zero and negative fees returned early, so this flag is always 0 here.
            db.AddInParam("nPstatus", dlyfee == 0 ? 1 : 0);
            db.AddInParam("nYearPeriod", 1);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);
            db.AddInParam("RetailPrice", 0);
            // The same detailSql as the goods lines, so the parameter names above must match those
            // that addOrderDetail sets.
            if (!db.ExecSQL(detailSql))
                return "导入订单明细运费失败";
            return "";
        }


        /// <summary>
        /// 商城订单优惠金额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string addOrderFee(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // The discount row is written only when promotion and coupon amounts together are
            // above 0. Example: pmtFee 10 and couponFaceValue 5 add one row with total 15, and
            // values that do not parse count as 0.
            if (order.pmtFee.ToDecimal(0M) + order.couponFaceValue.ToDecimal(0M) > 0)
            {
                db.AddInParam("vchcode", indexId);
                // This row uses its own account id, different from the one on the goods lines.
                db.AddInParam("atypeid", "000040000390000");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("total", order.pmtFee.ToDecimal(0M) + order.couponFaceValue.ToDecimal(0M));
                db.AddInParam("date", order.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
                // usedtype 2 marks this row apart from the goods and delivery-fee lines, which use
                // 1.
                db.AddInParam("usedtype", 2);
                db.AddInParam("vchtype", VchType);
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("discount", 0);
                db.AddInParam("unit", 0);
                // The insert names only these columns, so every other bakdly column takes its
                // database default.
                string sql = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [total],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [vchtype],
                                                                             [UnitRate],discount,unit
                                                                        ) 
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit)";

                if (!db.ExecSQL(sql))
                    return "导入订单优惠金额出错!";
            }
            // null, not "", is the success value. The caller's IsNullOrEmpty check treats both the
            // same.
            return null;
        }

        /// <summary>
        /// 根据日志导入订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            Infrastructure.DataBase.IDataBase db = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal dal = new RALDALINOrderLogDal();
            // The log entry is looked up by id within the shop. A missing entry returns a message
            // instead of a status code.
            global::RALDALIN.Client.Model.RALDALINOrderLog model = dal.GetModel(db, logId, cfg.shopID);
            if (model == null)
                return "日志不存在";

            global::RALDALIN.SDK.RaldalinServiceAPI api = new global::RALDALIN.SDK.RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> sdkParam = new Dictionary<string, string>();
            // The shop order is fetched again by its id, so the import uses the shop's current
            // data rather than data stored in the log.
            sdkParam["orderID"] = model.OrderId;
            CoreAPIResult<OrdersListResult> result = api.OrderGetAll(sdkParam);
            // An empty result means the shop no longer returns the order.
            if (result == null || result.result.orders.Count == 0)
                return "商城订单已不存在";
            // JobbatchId 0 and an empty ERP number, so the bill number is derived from the order
            // id just as in a batch import.
            string ret = addErpOrder(cfg, 0, result.result.orders[0]);
            // An existing bill ("") counts as done, so the log entry is still marked as handled.
            if (ret != "1" && ret != "")
                return "导入失败";
            dal.UpdateState(db, logId, 1, model.OrderId, cfg.shopID.ToString());
            // "0" is the success value of this method. Every failure path returns a message text
            // instead.
            return "0";
        }

        /// <summary>
        /// 仓单批量订单添加
        /// </summary>
        /// <param name="cfg">访问配置类</param>
        /// <param name="orders">订单数据</param>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            ImportOrderResult result = new ImportOrderResult();
            Infrastructure.DataBase.IDataBase db = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            // The count of existing relation rows for this order becomes a suffix. Example: a
            // count of 2 builds the number from "orderID_2", so each wave import of the same order
            // gets its own ERP number.
            int orderCount = new RaldalinOrderDal().Count(db, cfg.shopID, order.orderID);
            string erpOrderNo = OrderImportUtil.getErpNumber($"{order.orderID}_{orderCount}", cfg.shopID);
            // This call goes straight to addErpOrder, without MutexHelper and without callEvent,
            // unlike ImportOrder.
            string status = addErpOrder(cfg, 0, order, erpOrderNo);
            result = new ImportOrderResult();
            // The status codes are mapped the same way as in ImportOrder, so the result holds
            // exactly one count of 1.
            switch (status)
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
            return result;
        }

        #endregion
        /// <summary>
        /// 取得单据相关的Item
        /// </summary>
        /// <returns></returns>
        public override System.Data.DataTable GetEshopOrderDetailItem(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The first result set lists lines of the draft-2, type-11 bill with this number whose
            // product maps to a shop sku, matching either the exact storage location or a relation
            // with ErpKWId 0. It is limited to skus whose shop items still have erpQty below qty.
            string sqlStr = @"select 
                        a.PtypeId,a.Qty,b.prec as Pid,q.EcShopSkuID,a.Pstutas AS IsGift,q.OwnerID,0 as itemID
                        from dlysale a
                        left join ptype b on  a.PtypeId=b.ptypeid
                        left join kwtype k on a.kwtypeid=k.kwtypeid
                        left join RaldalinProductRelationsDetail q on ((b.prec=q.ErpProductID and k.kwrec=q.ErpKWId) or (b.prec=q.ErpProductID and q.ErpKWId=0)) and q.shopID=@shopID
                        where  b.prec=q.ErpProductID  and 
                        a.vchcode in(
                        select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";
            // The second result set returns those same pending shop items, ordered by itemID and
            // then goodsType.
            sqlStr += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            // Tables[0] and Tables[1] follow the order of the two SELECT statements, so they must
            // stay in this order.
            System.Data.DataSet ds = db.GetDataSet(sqlStr);
            //单据里的DT  单据里面的Detail，  ecdt 商城的详细 orderItems
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] });
        }

        #region 待回写订单列表
        /// <summary>
        /// 取得待同步订单列表
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(Infrastructure.DataBase.IDataBase db, int shopId)
        {
            // Only orders not yet synced and not cancelled, whose ERP bill has draft 2, are
            // returned, newest relation id first, with the bill's warehouse as storageID.
            string strSql = @" select orderID,erpOrderNo,issync,b.ktypeid as storageID
                            from  RaldalinNewOrder a 
                            left join dlyndx b on a.erpOrderNo=b.Number
                            where a.issync=0 and b.draft=2  and a.isCancel=0  and a.shopId='" + shopId.ToString() + "'  order by id desc";
            return db.GetEntityList<RaldalinNewOrder>(strSql);
        }
        #endregion
        #region 待回写退货单列表

        /// <summary>
        /// 导入退货单
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="returnedOrders"></param>
        /// <returns></returns>
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            // An empty list returns a message and does not update the job batch.
            if (returnedOrders == null || returnedOrders.Count == 0)
                return "退货单列表为空信息为空";
            int successCount = 0;
            for (int i = 0, count = returnedOrders.Count; i < count; i++)
            {
                // Each returned order is imported in its own transaction, so one failure does not
                // undo the others.
                if (addErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[i]) == "1")
                    successCount++;
            }

            Infrastructure.DataBase.IDataBase db = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            RaldalinReturnedOrderDal dal = new RaldalinReturnedOrderDal();
            // The failure count is whatever is not a success. Example: 5 orders with 3 imported
            // record 3 successes and 2 failures.
            dal.UpdateJobBatch(db, JobbatchId, successCount, returnedOrders.Count - successCount, raldalinConfig.shopID);
            // "1" is returned even when some returned orders failed. The per-order outcome lives
            // in the job batch and the logs.
            return "1";
        }

        /// <summary>
        /// 导入退货单
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="returnedOrder"></param>
        /// <returns></returns>
        public virtual string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            Infrastructure.DataBase.IDataBase db = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());

            try
            {
                // The header, lines and record row of a returned order share this transaction, so
                // a failure at any step removes all of them.
                db.BeginTransaction();
                var erpcfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogLev.error, "");
                    return "0";
                }
                var btypeInfo= SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
                // The same customer override as for orders. The employee id, however, stays as the
                // ERP config gives it.
                var Btypeid = btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID) ? erpcfg.BTypeId : btypeInfo.BtypeID;
                erpcfg.BTypeId = Btypeid;
                // addReturnedOrderIndex uses the same codes as addOrderIndex: -1 for an existing
                // number, and 0 or less for a failed insert.
                int indexId = addReturnedOrderIndex(db, raldalinConfig, erpcfg, returnedOrder);
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3, "");
                    return "0";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4, "");
                    return "0";
                }
                // Line rows need the new header id, so they can only be inserted after the header.
                string detailErrmsg = addReturnedOrderDetail(db, raldalinConfig, erpcfg, indexId, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(detailErrmsg))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误,"+ detailErrmsg, 5, "");
                    return "0";
                }
                // The returned order is recorded for the later sync. If that fails, the bill is
                // rolled back.
                if (!new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "");
                    return "0";
                }
                else
                {
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", (int)LogLev.succeed, "");
                }
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls the bill back, is logged, and falls through to the "0"
                // below.
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, 7, "");
            }
            return "0";
        }



        /// <summary>
        /// 退货单主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="index"></param>
        /// <returns>0 表示插入失败 -1 表示订单存在 大于0表示成功</returns>
        public virtual int addReturnedOrderIndex(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // Returned orders get their own numbering through getTH_ErpNumber and are checked
            // under bill type 45.
            string erpReturnedOrderID = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            System.Data.DataTable dt = ExistsBill(db, erpReturnedOrderID, returnedBilltype);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }
            string addreturnedOrderindexsql = @"INSERT INTO [DlyNdx] ([Date],[Number],[VchType],[summary],[Comment],[btypeid],[etypeid],[ktypeid],
	                                                             [ifcheck],[checke],[period],[accounte],[inputno],[draft],[DefDiscount],[redword],
	                                                             [GatheringDate],[Total],[YearPeriod])
                                           VALUES(
		                                               @BillDate,@BillCode,@BillType,@Explain,@Comment,@BtypeId,@EtypeId,@Ktypeid,
		                                               @ifcheck,@Checke,@Period,@accounte,@inputno,@draft,@DefDiscount,@RedWord,
		                                               @checkTime,@totalmoney,@nYearPeriod
                                                 );";
            // The appended identity select returns the new header id, as in addOrderIndex.
            addreturnedOrderindexsql += "select @@IDENTITY;";
            db.AddInParam("BillCode", erpReturnedOrderID);
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", returnedBilltype);
            // The summary is built to 255 and then cut again to 250 bytes by this class's
            // SubOrderCommentLength.
            string strSql = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Explain", SubOrderCommentLength(strSql, 250));
            db.AddInParam("Comment", "");
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("Checke", "00001");
            db.AddInParam("Period", "0"); //软期编号
            db.AddInParam("RedWord", "F");
            db.AddInParam("draft", "1");
            // The header total is the sum of the line totals. The nullable Sum skips items that
            // give no value. Example: 20, an unparsable value and 5 give 25.
            var total = (from q in index.returnedItems select q).Sum(e => e.returnedTotal.ToDecimal());
            db.AddInParam("totalmoney", total.HasValue ? total.Value : 0);
            db.AddInParam("accounte", "");
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("ifcheck", "f");
            // GatheringDate is set to the date of the import.
            db.AddInParam("checkTime", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("nYearPeriod", 1);
            return db.ExecSQLReturnObj(addreturnedOrderindexsql).ToInt32IfNull(0);

        }

        /// <summary>
        /// 退货单明细表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addReturnedOrderDetail(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            // A returned order without lines is rejected before any warehouse query runs.
            if (details == null || !details.Any())
            {
                return "退货单明细为空";
            }
            List<string> skuIds = details.Select(i => i.skuId).ToList();
            // Only the first line's owner id filters the storage-location query, so a line with a
            // different owner finds no row there and gets an empty kwtypeid.
            string skuOwnerID = details.FirstOrDefault().skuOwnerID;

            List<string> paramEcShopSkuIds = new List<string>();
            // Each sku gets its own numbered parameter. Example: three lines produce
            // @EcShopSkuID_0, @EcShopSkuID_1 and @EcShopSkuID_2 for the IN list.
            for (int i = 0; i < details.Count; i++)
            {
                paramEcShopSkuIds.Add(string.Format("@EcShopSkuID_{0}", i));
                db.AddInParam(string.Format("EcShopSkuID_{0}", i), details[i].skuId);
            }
            db.AddInParam("ShopId", cfg.shopID);
            db.AddInParam("OwnerId", skuOwnerID);

            var sqlGetKWId = $@"select a.EcShopSkuID,a.OwnerId,a.ErpKWId,b.kwtypeid
                                from RaldalinProductRelationsDetail a
                                inner join KWType b on a.ErpKWId=b.kwrec
                                where ShopId=@ShopId and OwnerId=@OwnerId and EcShopSkuID in ({paramEcShopSkuIds.ToJoinString(',')});";
            System.Data.DataTable dtKw = db.GetDataTable(sqlGetKWId);
            // hasKw lets the loop skip the lookup entirely when no storage-location relation was
            // found.
            bool hasKw = dtKw != null && dtKw.Rows != null && dtKw.Rows.Count > 0;

            string sql = @"INSERT INTO bakdly ([date],[vchcode],[atypeid],[btypeid],[ptypeid],[ktypeid],[qty],[price],[total],[comment],
	                                               [TaxPrice],[TaxTotal],[Tax],[VchType],[usedtype],[tax_total],[discounttotal],[AssQty],[AssPrice],
	                                               [AssDiscountPrice],[AssTaxPrice],[UnitRate],[unit],[PStutas],[kwtypeid])
                                    VALUES
	                                      (
		                                   @DATE,@billNumberID,'0000100001',@btypeid,@ptypeid,@KTypeID,@qty,@SalePrice,@total,@comment,
		                                   @TaxPrice,@TaxTotal,@Tax,@VchType,'1',@tax_total,@discounttotal,@AssQty,@AssPrice,
		                                   @AssDiscountPrice,@AssTaxPrice,@UnitRate,@unit,@PStutas,@kwtypeid)";
            for (int i = 0, count = details.Count; i < count; i++)
            {
                var item = details[i];
                //首先匹配SKUID和拥有者ID
                string ptypeid = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, item.skuId, item.skuOwnerID);
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                    return "商品：【" + item.skuName + "】未设置商品对应关系"; //"-1"为套件,"-2"代表包装 
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ptypeid);
                // The line date is the date of the import, while the header uses the returned
                // order's creation date.
                db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                db.AddInParam("qty", item.returnedQty);
                db.AddInParam("SalePrice", item.returnedPrice);
                db.AddInParam("total", item.returnedTotal);
                db.AddInParam("Comment", "");
                db.AddInParam("TaxPrice", item.returnedPrice);
                db.AddInParam("TaxTotal", 0);
                db.AddInParam("tax_total", item.returnedTotal);
                db.AddInParam("Tax", 0); //税率
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("VchType", returnedBilltype);
                db.AddInParam("discounttotal", item.returnedTotal); //折后价
                db.AddInParam("AssQty", item.returnedQty);
                db.AddInParam("AssPrice", item.returnedPrice);
                db.AddInParam("AssDiscountPrice", item.returnedPrice);
                db.AddInParam("AssTaxPrice", item.returnedPrice);
                db.AddInParam("UnitRate", "1");
                // A line whose returned price is 0 or does not parse is flagged 1.
                db.AddInParam("PStutas", item.returnedPrice.ToDecimal(0M)==0? 1: 0); //礼品
                db.AddInParam("unit", 0);

                string kwtypeid = string.Empty;
                if (hasKw)
                {
                    // The lookup finds the storage location for this line's sku and owner among
                    // the rows loaded above. With no match, kwtypeid stays empty.
                    var targetKw = dtKw.Select("EcShopSkuID=" + item.skuId+" and OwnerID="+item.skuOwnerID).FirstOrDefault();
                    if (targetKw != null)
                        kwtypeid = targetKw["kwtypeid"].ToString();
                }
                db.AddInParam("kwtypeid", kwtypeid);
                // A failed insert names the sku. The caller rolls back the header and the earlier
                // lines.
                if (!db.ExecSQL(sql))
                    return "导入退货单明细失败【" + item.skuName + "】";
            }
            return "";
        }

        #endregion
        #region 取消订单状态回写
        /// <summary>
        /// 修改订单状态回写
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            var db = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            List<RaldalinReturnedOrder> UnSyncList = new List<RaldalinReturnedOrder>();
            // Lists returned orders not yet synced whose ERP bill has draft 2. returnStorageID
            // maps the bill's warehouse through Stock.krec to the shop storage id, and is '0' when
            // there is no mapping.
            string strSql = string.Format(@"select a.ID,returnedOrderID,erpReturnedOrderID,issync,
                            isnull((select cast(ecshopStorageID as varchar(200)) from RaldalinStorageRelations where shopId='{0}' and ErpStorageID=
                            (select krec from Stock where ktypeid=b.ktypeid)),'0') as returnStorageID      
                            from  RaldalinNewReturnedOrder a 
                            left join DlyNdx b on a.erpReturnedOrderID=b.Number
                            where a.issync=0 and b.draft=2 and a.shopId='{0}' ", cfg.shopID);
            return db.GetEntityList<RaldalinReturnedOrder>(strSql);
        }

        #endregion
        #region 取消订单列表

        /// <summary>
        /// 取消订单列表
        /// </summary>
        /// <param name="db">数据库操作对象</param>
        /// <param name="cfg">接口配置</param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetCancelList(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // These starting values are overwritten by GetResultToTable's out arguments.
            rowCount = 1;
            pageCount = 1;
            // Builds a paged query of cancelled orders for the shop, joined to the ERP bill so
            // that its draft state comes back as Erpdraft.
            db.AddSelect(@"RaldalinNewOrder a 
                            left join Dlyndx b on a.erpOrderNo = b.Number", "");
            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            // The most recently updated cancellations come first.
            db.SortColumnNames = "a.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 取消订单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(Infrastructure.DataBase.IDataBase db, QueryPageParam query)
        {
            // A null query or a shop id of 0 or less is rejected before any query is built.
            if (query == null || query.shopId <= 0)
                throw new ArgumentNullException("query");

            db.AddSelect(@"RaldalinNewOrder a 
                            left join Dlyndx b on a.erpOrderNo = b.Number", "");
            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            // A keyword that is empty or only blanks adds no filter, and any other keyword is
            // matched against the order id.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int rowCount;
            int pageCount;
            // The page index, size and returned counts are carried into the PageResult along with
            // the rows.
            var list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>> { data = list, pageCount = pageCount, pageSize = query.pageSize, rowCount = rowCount };
        }
        /// <summary>
        /// 获取同步订单取消的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override System.Data.DataTable GetSyncOrderCancelAllList(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg)
        {
            // Finds orders not cancelled whose ERP bill still has draft 1. These are the bills
            // delErpOrder is able to remove.
            string sqlStr = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndx b on a.erpOrderNo = b.Number
                            where  a.isCancel = 0 and b.draft=1  and a.shopId = '" + cfg.shopID + "'";
            db.AddInWhere("b.Vchtype", VchType);
            return db.GetDataTable(sqlStr);
        }
        /// <summary>
        /// 根据商城订单撤销erp原单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            string sqlStr = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndx b on a.erpOrderNo = b.Number
                            where a.isCancel = 0  and b.draft=1  and b.Vchtype=@b_Vchtype and a.shopId = '" + cfg.shopID + "' and a.orderID=@a_orderID";
            db.AddInParam("a_orderID", order.orderID);
            db.AddInWhere("b_Vchtype", VchType);
            var row = db.GetDataRow(sqlStr);
            // No matching order with a draft-1 bill means there is nothing to delete, which counts
            // as success.
            if (row == null)
                return true;
            if (row["draft"].ToInt32IfNull(0) == 1)
            {

                // The lines are deleted before the header because the first statement finds its
                // vchcode through DlyNdx. If the header went first, the subquery would match
                // nothing and the lines would stay. Both statements again require draft 1 and the
                // order bill type.
                var sqlDel = @"delete from bakdly where vchcode in (select Vchcode from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype);
                        delete from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype";
                db.AddInParam("Vchcode", row["Vchcode"].ToString());
                db.AddInParam("billtype", VchType);
                db.ExecSQL(sqlDel);
            }
            // true is returned whether or not the delete statements succeeded.
            return true;
        }
        #endregion

        /// <summary>
        /// 获取已导入的订单集合，以商城商户ID为纬度
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(Infrastructure.DataBase.IDataBase db, int shopId, List<string> orderIds)
        {
            // Each order id is bound as its own numbered parameter and joined into the IN list.
            List<string> paramOrderIds = new List<string>();
            if (orderIds != null)
            {
                for (int i = 0; i < orderIds.Count; i++)
                {
                    paramOrderIds.Add(string.Format("@orderID_{0}", i));
                    db.AddInParam(string.Format("orderID_{0}", i), orderIds[i]);
                }
            }
            string orderIdsJoin = paramOrderIds.ToJoinString(',');
            // The condition a.erpOrderNo=b.Number drops relation rows whose ERP bill no longer
            // exists, so only orders with a bill present in dlyndx come back.
            string sqlStr = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN dlyndx b on a.erpOrderNo=b.Number
                            where (a.erpOrderNo=b.Number)  
                            and a.orderID in ({0}) and a.shopID='{1}';", orderIdsJoin, shopId);
            return db.GetDataTable(sqlStr).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 获取erp出库单状态不正常的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairList(Infrastructure.DataBase.IDataBase db, int shopId)
        {
            // The first branch lists shop orders waiting to ship that have no relation row with an
            // existing ERP bill. The second lists closed orders whose bill still has draft 1 and
            // is neither cancelled nor synced. Every placeholder is filled with the same shop id.
            string sqlStr = string.Format(@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={0}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join dlyndx b on a.erpOrderNo=b.Number and  a.shopId={1} 
             where a.shopId={2}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.Number
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={3}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join dlyndx b on a.erpOrderNo=b.Number and a.shopId={4}
             where a.shopId={5} and b.draft=1  and a.orderID=raldalin.orderID and  a.erpOrderNo=b.Number
             and a.isCancel=0 and a.issync=0
             )", shopId, shopId, shopId, shopId, shopId, shopId);
            return db.GetEntityList<RaldalinNewOrder>(sqlStr);
        }
        /// <summary>
        /// 获取erp出库单状态不正常订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(Infrastructure.DataBase.IDataBase db, int shopId)
        {
            // This is the same two-branch check as GetRepairList, run against DlyNdxOrder with
            // bill type "8". Here the first branch has no draft condition.
            string sqlStr = string.Format(@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={0}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join DlyNdxOrder b on a.erpOrderNo=b.Number and b.vchtype='{1}' and a.shopId={2}
             where a.shopId={3} and (a.erpOrderNo=b.Number) and a.orderID=raldalin.orderID 
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={4}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join DlyNdxOrder b on a.erpOrderNo=b.Number and b.vchtype='{5}' and a.shopId={6}
             where a.shopId={7} and b.draft=1 and a.erpOrderNo=b.Number and a.orderID=raldalin.orderID 
             and a.isCancel=0 and a.issync=0
             )", shopId, "8", shopId, shopId, shopId, "8", shopId, shopId);
            return db.GetEntityList<RaldalinNewOrder>(sqlStr);
        }

        /// <summary>
        ///  根据时间查询出库单统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(Infrastructure.DataBase.IDataBase db, DateTime start, DateTime end)
        {
            // Counts type-11 bills that have no relation row, grouped by month: style 23 gives
            // yyyy-mm-dd, and varchar(7) keeps the year and month. The start and end days are both
            // included.
            var sql = @"select CONVERT(varchar(7),[date], 23) as [date],count(vchcode) as [count] 
                            from dlyndx a
                            where vchtype = 11
                            and CONVERT(date, [date]) >= '" + start.ToString("yyyy-MM-dd") + @"' and CONVERT(date, [date]) <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.number )
                            group by CONVERT(varchar(7),[date], 23); ";

            // GROUP BY makes each month key unique, so ToDictionary receives no duplicate keys. A
            // count that does not parse becomes 0.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
    }
}
