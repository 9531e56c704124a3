/*
 * Moves shop sales orders and return orders into the HH ERP's voucher tables, and answers the
 * sync, callback, cancel, repair and report queries that follow. ImportOrder sends each order
 * through addErpOrder. In one transaction, addErpOrder writes the Dlyndx header (addOrderIndex),
 * the bakdly goods, discount and freight lines, the FcBakdly copy and the relation record, then
 * reports "1", "" (already there) or "0". Returns follow the same pattern through
 * addErpReturnedOrder. toPass posts an imported bill: it re-saves it (ReSave, ReSaveIndex,
 * ReSaveDetail, CheckPass), then runs PassDraftDly, PassDly and VerifyPass, and finally
 * SaveToGatheringDly when ABillImportUtil.ValidateIsDownPayByBiz accepts the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Sale;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.CustomEx;
using System.Web;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>销售订单 相关业务
    /// to myself
    /// 代码中不要设置order的业务员，请换成函数去设置
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>
        /// 销售订单HH 11
        /// </summary>
        public const string VchType = "11";
        /// <summary>
        /// 退货单HH 45
        /// </summary>
        public const string returnedBilltype = "45";
        /// <summary>
        /// 未审核
        /// </summary>
        public const string draft = "3";

        /// <summary>
        /// base
        /// 获取商品销售单位，如果没有对应销售单位，则返回基本单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public virtual DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            // Reads the xw_PtypeUnit rows of one product. These are the columns GetPtypeUnit
            // copies into unit (Unit1), unitId (Ordid) and Rate (URate), and the IsBase flag it
            // filters on for the base-unit fallback.
            db.AddInParam("ptypeid", ptypeid);
            DataTable dtMunit = db.GetDataTable(@"SELECT Unit1,URate,Ordid,IsBase
                FROM xw_PtypeUnit where PTypeId=@ptypeid");

            // An empty result comes back as null rather than as an empty table, so callers must
            // test for null before reading Rows.
            if (null == dtMunit || dtMunit.Rows.Count == 0)
            {
                return null;
            }
            return dtMunit;
        }

        /// <summary>
        /// base
        /// 获得商品对应的规格值
        /// load ptype unit
        /// 一般情况下如果依赖多规格ID，则无须考虑重复规格问题比如纸箱 规则是多个小盒的
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtMunit">销售指定的单位值</param>
        /// <param name="ptypeid">erp里的ptypeid 唯一值</param>
        /// <param name="detailItemInfo">订单里的商品明细，里面需要用到最大量纲-最大量纲比例</param>
        /// <returns></returns>
        public virtual PtypeUnitAdpterResult GetPtypeUnit(IDataBase db, RaldalinConfig cfg, DataTable dtMunit, string ptypeid, OrderDetailResult detailItemInfo)
        {
            // When OrderImportUtil.isMatchUnit asks for unit matching, the choice goes to the
            // four-argument overload below, which tries the order line's largest unit first.
            // Otherwise the line is booked in base terms.
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return this.GetPtypeUnit(db, dtMunit, ptypeid, detailItemInfo);
            }
            // Without unit matching, only the base-unit row (IsBase='1') is read, and only for its
            // RetailPrice and BarCode. unit stays "", unitId "0" and Rate 1, and qty is the line's
            // own quantity.
            DataRow[] rows = dtMunit.Select(@" IsBase='1' ");

            decimal retailPrice = 0;
            string BarCode = "";

            // With no base row, the retail price stays 0 and the barcode stays empty; the line
            // does not fail.
            if (null != rows && rows.Length != 0)
            {
                retailPrice = rows[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                BarCode = rows[0]["BarCode"].ToString();
            }
            return new PtypeUnitAdpterResult()
            {
                unit = "",
                unitId = "0",
                Rate = 1,
                qty = detailItemInfo.qty.ToDecimalIfNull(0),
                ext1 = retailPrice,
                ext2 = BarCode
            };
        }

        public virtual PtypeUnitAdpterResult GetPtypeUnit(IDataBase db, DataTable dtMunit, string ptypeid, OrderDetailResult detailItemInfo)
        {
            // Picks the unit for one order line in three steps, each returning the first matching
            // row: name and ratio both equal to the line's maxUnit and maxUnitRate, then ratio
            // alone, then the base unit. Example: rows (piece, 1, base) and (box, 12) with maxUnit
            // "box" and maxUnitRate "12" give the box row's Ordid and Rate 12. With maxUnit "case"
            // and maxUnitRate "12", the ratio step still finds the box row. With maxUnitRate "6",
            // the base row is used.
            DataTable dtu = dtMunit;
            // The default when nothing matches: no unit name, unit id "0", ratio 1 and the shop
            // quantity. It is also the result for a null or empty unit table, and it leaves ext2
            // unset.
            PtypeUnitAdpterResult curMUnitObj = new PtypeUnitAdpterResult()
            {
                unit = "",
                unitId = "0",
                Rate = 1,
                qty = detailItemInfo.qty.ToDecimalIfNull(0),
                ext1 = 0,
            };
            if (null == dtu || dtu.Rows.Count == 0)
            {
                return curMUnitObj;
            }
            string maxUnit = detailItemInfo.maxUnit;//最大单位
            string maxUnitRate = detailItemInfo.maxUnitRate;//最大单位转换比例
            // First try: a row whose name and ratio both equal the line's largest unit. This tells
            // units apart even when two of them share a ratio.
            DataRow[] ptu = dtu.Select(" Unit1='" + maxUnit + "' and   URate='" + maxUnitRate + "' ");



            if (null != ptu && ptu.Length != 0)
            {
                curMUnitObj.unit = ptu[0]["Unit1"].ToString();
                curMUnitObj.unitId = ptu[0]["Ordid"].ToString();
                curMUnitObj.Rate = ptu[0]["URate"].ToString().ToDecimalIfNull(0);
                curMUnitObj.ext1 = ptu[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                curMUnitObj.ext2 = ptu[0]["BarCode"].ToString();
                return curMUnitObj;
            }
            // Second try: ratio alone. This covers a shop unit name that differs from the ERP name
            // of a unit with the same ratio.
            ptu = dtu.Select(" URate='" + maxUnitRate + "' ");

            if (null != ptu && ptu.Length != 0)
            {
                curMUnitObj.unit = ptu[0]["Unit1"].ToString();
                curMUnitObj.unitId = ptu[0]["Ordid"].ToString();
                curMUnitObj.Rate = ptu[0]["URate"].ToString().ToDecimalIfNull(0);
                curMUnitObj.ext1 = ptu[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                curMUnitObj.ext2 = ptu[0]["BarCode"].ToString();
                return curMUnitObj;
            }
            // Last try: the base unit. A product with a base row therefore always gets a real unit
            // id and its retail price and barcode.
            ptu = dtu.Select(@" IsBase='1' ");
            if (null != ptu && ptu.Length != 0)
            {
                curMUnitObj.unit = ptu[0]["Unit1"].ToString();
                curMUnitObj.unitId = ptu[0]["Ordid"].ToString();
                curMUnitObj.Rate = ptu[0]["URate"].ToString().ToDecimalIfNull(0);
                curMUnitObj.ext1 = ptu[0]["RetailPrice"].ToString().ToDecimalIfNull(0);
                curMUnitObj.ext2 = ptu[0]["BarCode"].ToString();
                return curMUnitObj;
            }
            // No base row either: the default with unitId "0" and Rate 1 is returned.
            return curMUnitObj;
        }


        #region 接口实现
        /// <summary>
        /// point
        /// 导入销售订单
        /// 目的：将一个订单导入到erp
        /// 
        /// orderId 是订单唯一号
        /// </summary>
        /// <param name="JobbatchId">日志id</param>
        /// <param name="orders">订单列表</param>
        /// <returns> 成功返回1 不成功返回其他</returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult importResult = new ImportOrderResult();
            importResult.successCount = 0;
            importResult.failCount = 0;
            // Counters start at zero. A null or empty list returns them without opening a
            // database.
            if (orders == null || orders.Count == 0)
            {
                return importResult;
            }
            for (int i = 0, length = orders.Count; i < length; i++)
            {
                // Each order gets its own cfg.Clone() result. The same object is used for that
                // order's import and for its callEvent afterwards.
                RaldalinConfig subConfig = (RaldalinConfig)cfg.Clone();
                MutexHelperAction action = new MutexHelperAction(addErpOrder);
                // addErpOrder runs through MutexHelper.GetMutexExec with the shop order id as the
                // key and the cloned config, batch id and order as its arguments. The string that
                // comes back is classified by the switch below.
                string res = MutexHelper.GetMutexExec(orders[i].orderID, action, subConfig, JobbatchId, orders[i]);
                // "1" is a new ERP bill. "" means a bill with that number was already there.
                // Anything else, "0" included, counts as a failure.
                switch (res)
                {
                    case "1":
                        {
                            importResult.successCount++;
                            break;
                        }
                    case "":
                        {
                            importResult.existCount++;
                            break;
                        }
                    default:
                        {
                            importResult.failCount++;
                            break;
                        }
                }
                //若成功或者订单已存在
                bool isSkip = res == "1" || res == "";
                // callEvent runs for every order, failed ones included. isSkip tells it whether
                // the order is now in the ERP, from this run or an earlier one.
                callEvent(subConfig, orders[i], isSkip);
            }
            return importResult;
        }

        /// <summary>
        /// base
        /// </summary>
        /// <param name="comment"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            // A virtual wrapper so a subclass can change how comments are cut.
            // addReturnedOrderIndex calls it through this, while addOrderIndex and addOrderDetail
            // call OrderImportUtil directly.
            return OrderImportUtil.SubOrderCommentLength(comment, length);
        }

        /// <summary>
        /// 模版
        /// 导入单个销售订单
        /// </summary>
        /// <returns>1 导入成功 2 导入失败 3 系统异常</returns>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // An empty ErpOrderNo makes addOrderIndex derive the bill number from
            // OrderImportUtil.getErpNumber. addRelation and the success log receive the empty
            // string as well.
            return addErpOrder(cfg, JobbatchId, order, "");
        }

        /// <summary>
        /// 模版
        /// 导入单个销售订单
        /// </summary>
        /// <returns>1 导入成功 "" 订单已存在 0 导入失败</returns>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order,string ErpOrderNo)
        {
            // Returns "1" after the commit, "" when the bill number already exists, and "0" on
            // failure. Every "0" path writes a log row: level 2 for business errors, 3 for
            // exceptions. Success writes level 1.
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                //获取erp信息             
                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // Without ERP base settings no bill is written. An order imported earlier still
                // reports "", so it is not counted as a failure. This check always uses the
                // derived number, not ErpOrderNo, and runs before any transaction is opened.
                if (erpCfg == null)
                {
                    string erpOrder = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    DataTable dtExist = this.ExistsBill(db, erpOrder, VchType);
                    if (null != dtExist && dtExist.Rows.Count != 0)
                    {
                        return "";
                    }
                    logDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }


                //获取商家对应的客户信息
                BtypeInfo info = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                // The customer mapped to the shop user wins. With no mapping, or an empty BtypeID,
                // the configured default customer is used. erpCfg is changed in place, so every
                // later step reads these ids from it.
                string btypeid = (info == null || string.IsNullOrEmpty(info.BtypeID)) ? erpCfg.BTypeId : info.BtypeID;
                erpCfg.BTypeId = btypeid;
                // The employee id is resolved before the transaction starts. addOrderIndex writes
                // it into both etypeid and inputno, and every detail line carries it in etypeid.
                erpCfg.ETypeId = OrderImportUtil.GetEtypeID(db, erpCfg, info, cfg, order);
                // From here every write happens inside this transaction. Each failure below rolls
                // back before logging, so no header without its lines is left behind.
                db.BeginTransaction();
                int indexId = addOrderIndex(db, cfg, erpCfg, order, ErpOrderNo);

                // -1 means addOrderIndex found an existing sales bill with this number. It is
                // reported as "" with no log row, unlike every other failure.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // 0 comes from an insert whose identity select returned nothing usable.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2);
                    return "0";
                }

                // Goods lines go in first. An error string names the product that failed or has no
                // mapping, and the whole order is abandoned.
                string err = addOrderDetail(db, cfg, erpCfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(err))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, err, 2);
                    return "0";
                }

                // addOrderFee returns null on success and "" when it skips, so IsNullOrEmpty
                // treats both as success.
                err = addOrderFee(db, cfg, erpCfg, indexId, order);
                if (!string.IsNullOrEmpty(err))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, err, 2);
                    return "0";
                }
                // The freight line is added only when dlyFeePrec is configured and the fee is
                // positive. This is the same switch under which addOrderIndex added freight to
                // Total.
                err = this.addOrderDetailDlyFee(db, cfg, erpCfg, indexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(err))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, err, 2);
                    return "0";
                }

                // Must come after every bakdly insert. It copies this vchcode's goods-type rows
                // (atypeid '0000100001', which the freight line also uses) into FcBakdly, so lines
                // added after it would be missing there.
                err = this.addFcBakdly(db, cfg, erpCfg, indexId, VchType);
                if (!string.IsNullOrEmpty(err))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, err, 2);
                    return "0";
                }

                //增加快销诚信通单据关联表
                bool addRs = new RALDALIN.RaldalinOrderDal().addRelation(db, cfg, order, ErpOrderNo);
                if (!addRs)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2);
                    return "0";
                }
                // The success log is handed db and written before the commit.
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                // Any exception rolls back, logs its message at level 3 and falls through to the
                // "0" below.
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + e.Message, 3);
            }
            finally
            {
                // Runs on every path, including the early returns inside try.
                db.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// base
        /// 根据编码判断是否存在指定类型单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode">erp对应单据编码</param>
        /// <param name="billType">erp对应单据类型</param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Bills with draft 3, the state ReSaveIndex writes its copies in, are ignored. A
            // number held only by such a copy does not count as existing for addOrderIndex,
            // addReturnedOrderIndex or the no-config check in addErpOrder.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select * from Dlyndx where number=@billcode and VchType=@BillType and draft<>3");
        }

        /// <summary>
        /// base
        /// 根据单据id判断是否存在指定类型单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billId">erp对应单据id</param>
        /// <param name="billType">erp对应单据类型</param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, int billId, string billType)
        {
            // Unlike the number lookup, this one does not filter on draft. It returns the columns
            // that toPass, PassDraftDly, PassDly and SaveToGatheringDly read from its first row.
            db.AddInParam("Vchcode", billId);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select  Vchcode,VchType,number,btypeid,ktypeid,etypeid,Total,fctypeid from Dlyndx where Vchcode=@Vchcode and VchType=@BillType");
        }
        /// <summary>
        /// point
        /// add dlyndx 增加订单头信息erp.Dlyndx
        /// </summary>
        /// <param name="cfg">config</param>
        /// <param name="erpcfg">erp基础信息</param>
        /// <param name="index">订单</param>
        /// <returns>生成单据的id</returns>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo="")
        {
            // An explicit ErpOrderNo, as ImportWaveOrder passes, is the bill number as given.
            // Otherwise the number is derived from the shop order id and shop id.
            string erpOrder = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpOrder = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // -1 signals an existing sales bill with that number. The caller keeps it apart from
            // 0, which it treats as a failed insert.
            DataTable dtexist = this.ExistsBill(db, erpOrder, VchType);
            if (null != dtexist && dtexist.Rows.Count > 0)
            {
                return -1;
            }
            string sql = @"INSERT INTO [Dlyndx] 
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
            // Appending select @@IDENTITY makes ExecSQLReturnObj return the new Vchcode. A null
            // result becomes 0 through ToInt32IfNull.
            sql += @"select @@IDENTITY;";
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpOrder);
            db.AddInParam("VchType", VchType);
            string comment = "366ec:";

            // Summary gets the text built by OrderImportUtil.GetCommentStr with a limit of 255.
            // Comment gets the buyer memo through SubOrderCommentLength with the same limit.
            comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpOrder);
            db.AddInParam("VchType", VchType);
            db.AddInParam("Summary", comment);
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", "0");
            db.AddInParam("accounte", "");
            db.AddInParam("inputno", erpcfg.ETypeId);
            // draft 1 is the state that delErpOrder, VerifyPass and GetSyncOrderCancelAllList
            // select when they remove or list open bills. GetUnSyncList only picks orders whose
            // bill has reached draft 2.
            db.AddInParam("draft", 1);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            // GatheringDate is the import day, not the order's creation day.
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // Total is the goods amount, plus freight only when dlyFeePrec is set, the same switch
            // addOrderDetailDlyFee uses. Example: itemsFee "100" and dlyFee "8" give 108 with
            // dlyFeePrec set and 100 without it. Only whether dlyFeePrec is empty matters, not its
            // value.
            decimal Total= index.itemsFee.ToDecimalIfNull(0);
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                Total += index.dlyFee.ToDecimalIfNull(0);
            }
            db.AddInParam("Total", Total);
            db.AddInParam("YearPeriod", 1);
            int newindexId = db.ExecSQLReturnObj(sql).ToInt32IfNull(0);

            return newindexId;
        }
        /// <summary>
        /// base
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                // Shared by addOrderDetail and addOrderDetailDlyFee, which both have to add every
                // @ parameter named here. redword is the literal 'F' in the text. A subclass that
                // overrides this must keep both callers' parameters in step with its column list.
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
	                                                                         pgholInqty,RetailPrice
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
	                                                                         @dpgholInqty,@RetailPrice
                                                                        )";
            }
        }

        /// <summary>
        ///point
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            // Writes one bakdly line per shop line and stops at the first problem, returning a
            // message with the product name. "" means all lines were written. An empty list skips
            // the loop and returns "".
            RaldalinDal qctdal = new RaldalinDal();
            DataTable dtUnits = null;
            string ptypeid = "";
            string sql = this.detailSql;
            // Storage relations for all lines are fetched once and passed to GetKType for each
            // line.
            List<RaldalinStorageRelations> relations = OrderImportUtil.GetKTypeList(db, cfg, details);

            #region 查询erp商品和商品单位
            // One lookup covers all SKUs. query.ptype maps EcShopSkuID to ptypeid and barCode, and
            // query.ptypeUnits holds the unit rows that are narrowed per product below.
            PtypeQuery query = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            #endregion

            for (int j = 0, jlength = details.Count; j < jlength; j++)
            {
                DataTable dt = query.ptype.FilterDataTable("EcShopSkuID='" + details[j].skuId + "'");
                ptypeid = null == dt || dt.Rows.Count == 0 ? "" : dt.Rows[0]["ptypeid"].ToString();
                // A missing mapping, or a ptypeid of "-1" or "-2", rejects the line. That rejects
                // the whole order, because addErpOrder rolls back on any returned message.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[j].skuName + "】未设置商品对应关系";
                }
                // Only this product's unit rows are passed on, so GetPtypeUnit's fallbacks can
                // never pick another product's unit.
                dtUnits = query.ptypeUnits.FilterDataTable("ptypeid='" + ptypeid + "'");

                PtypeUnitAdpterResult curMUnitObj = GetPtypeUnit(db, cfg, dtUnits, ptypeid, details[j]);
                // The retail price comes from the chosen unit row (ext1). It is 0 when no unit row
                // matched.
                decimal RetailPrice = Convert.ToDecimal(curMUnitObj.ext1);
                db.AddInParam("vchcode", indexId);
                // Goods lines use atypeid '0000100001'. addFcBakdly and ReSaveDetail's product
                // lookup select rows by this same value.
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                //部分客户需要
               string  KTypeId = OrderImportUtil.GetKType(cfg, erpcfg, relations, details[j].StorageId);
                db.AddInParam("ktypeid", KTypeId);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", ptypeid);

                // Reads row 0 of dt, which the ptypeid check above guarantees exists.
                string barCode = dt.Rows[0]["barCode"].ToString();

                #region 计算erp数
                db.AddInParam("UBarCode", barCode);
                db.AddInParam("Qty", details[j].qty);
                db.AddInParam("discount", 1);
                db.AddInParam("DiscountPrice", details[j].price);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", details[j].price);
                db.AddInParam("total", details[j].total);
                db.AddInParam("Prodate", "");
                // Tax is not split out: TaxPrice is the shop price, Tax_total the shop line total,
                // TaxTotal 0 and tax 0. Example: price "12.5" and total "25" give TaxPrice 12.5,
                // Tax_total 25 and tax "0.00".
                decimal myTax = 0;
                decimal TaxTotal = 0;
                string tax = "0";
                myTax = details[j].price.ToDecimal(0);
                TaxTotal = details[j].total.ToDecimal(0);
                db.AddInParam("TaxPrice", myTax);
                db.AddInParam("TaxTotal", 0);
                db.AddInParam("Tax_total", TaxTotal);
                db.AddInParam("tax", (decimal.Parse(tax) / 100).ToString("0.00"));

                string comment = "";

                // The line's discount description becomes the bakdly comment, limited to 255.
                // Without one, the comment is empty.
                if (!string.IsNullOrEmpty(details[j].discountDesc))
                {
                    comment = details[j].discountDesc;
                }
                comment = OrderImportUtil.SubOrderCommentLength(comment, 255);
                db.AddInParam("Comment", comment);
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", "0");
                db.AddInParam("discounttotal", details[j].total);
                // The Ass fields hold the line in the chosen unit. When the unit's ratio is not 1,
                // the shop's maxPrice fills all three Ass prices. With ratio 1, including the
                // default unit "0", the plain price fills them. Example: Rate 12 and maxPrice
                // "120" give AssPrice 120; Rate 1 and price "10" give 10.
                db.AddInParam("dAssQty", curMUnitObj.maxQty);
                if (curMUnitObj.Rate != 1)
                {
                    db.AddInParam("dAssPrice", details[j].maxPrice);
                    db.AddInParam("dAssDiscountPrice", details[j].maxPrice);
                    db.AddInParam("dAssTaxPrice", details[j].maxPrice);
                }
                else
                {
                    db.AddInParam("dAssPrice", myTax);
                    db.AddInParam("dAssDiscountPrice", myTax);
                    db.AddInParam("dAssTaxPrice", myTax);
                }
                db.AddInParam("dUnitRate", curMUnitObj.Rate);
                db.AddInParam("vchtype", VchType);
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", curMUnitObj.unitId);
                // Pstutas is 1 when productType is "1" or the price is zero, otherwise 0. Example:
                // price "0" with productType "0" still gives 1. The callback queries read
                // Pstutas=1 back as IsGift.
                db.AddInParam("nPstatus", (details[j].productType == "1" || details[j].price.ToDecimal(0) == 0) ? 1 : 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                db.AddInParam("RetailPrice", RetailPrice);
                #endregion

                // The first failed insert ends the loop. Lines already written are removed by the
                // caller's rollback.
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败【" + details[j].skuName + "】";
                }
            }
            return "";
        }


        /// <summary>订单运费 本商品明细的一个商品而言的，
        /// 事实上 在hh的情况下，多一个订单明细 sql不兼容所以写在这里
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // The fee defaults to 0 through ToDecimalIfNull, and any fee of 0 or less writes
            // nothing.
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);

            // No line is written unless extCfg exists, dlyFeePrec is set and the fee is positive.
            // Returning "" counts as success in addErpOrder.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);

            //部分客户需要
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            // The freight line is booked against the configured freight product
            // erpcfg.DlyFeePTypeId, with quantity 1 and unit 0 at ratio 1. Example: dlyFee 8 gives
            // 8 for price, total, discounttotal, Tax_total and all three Ass prices.
            db.AddInParam("PtypeId", erpcfg.DlyFeePTypeId);

            string barCode = "";

            db.AddInParam("UBarCode", barCode);
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsno", 0);

            db.AddInParam("Price", dlyFee);
            db.AddInParam("total", dlyFee);
            db.AddInParam("Prodate", "");

            decimal myTax = 0;
            decimal TaxTotal = 0;

            string tax = "0";

            myTax = dlyFee;


            TaxTotal = dlyFee;

            db.AddInParam("TaxPrice", myTax);
            db.AddInParam("TaxTotal", 0);
            db.AddInParam("Tax_total", TaxTotal);
            db.AddInParam("tax", (decimal.Parse(tax) / 100).ToString("0.00"));
            string comment = "";
            db.AddInParam("Comment", comment);
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", "0");
            db.AddInParam("discounttotal", dlyFee);
            db.AddInParam("dAssQty", 1);

            db.AddInParam("dAssPrice", dlyFee);
            db.AddInParam("dAssDiscountPrice", dlyFee);
            db.AddInParam("dAssTaxPrice", myTax);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            // The fee is above zero by this point, so Pstutas is written as 0.
            db.AddInParam("nPstatus", dlyFee == 0 ? 1 : 0);

            db.AddInParam("nYearPeriod", 1);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);
            db.AddInParam("RetailPrice", 0);
            if (!db.ExecSQL(this.detailSql))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }

        /// <summary>
        /// base
        /// 订单费用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // Orders whose shop ExtInfo sets IsLineOrder get no discount line. The flag is read as
            // a boolean that defaults to false.
            RaldalinExtConfig isLineOrder = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.IsLineOrder.ToString());
            if (isLineOrder != null && isLineOrder.KeyValue.ToBoolean(false))
            {
                return "";
            }

            // A discount line is written only when the promotion and coupon amounts together are
            // positive. Example: pmtFee "5" and couponFaceValue "10" give one bakdly row with
            // total 15 and usedtype 2.
            if (order.pmtFee.ToDecimal(0) + order.couponFaceValue.ToDecimal(0) > 0)
            {
                db.AddInParam("vchcode", indexId);
                // atypeid '000040000390000' keeps this row apart from the goods lines. toPass
                // leaves rows with this atypeid out of the amount it books as received.
                db.AddInParam("atypeid", "000040000390000");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("total", order.pmtFee.ToDecimal(0) + order.couponFaceValue.ToDecimal(0));
                db.AddInParam("date", order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 2);
                db.AddInParam("vchtype", VchType);
                db.AddInParam("dUnitRate", 1);
                db.AddInParam("discount", 0);
                db.AddInParam("unit", 0);
                // Only the columns of an amount row are inserted. Goods columns such as PtypeId,
                // Qty and price are left out of the statement.
                string sqlFee = @"INSERT INTO  [bakdly] 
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
                bool f6 = db.ExecSQL(sqlFee);
                if (!f6)
                {
                    return "导入订单优惠金额出错!";
                }
            }
            // null means success, as does the "" from the IsLineOrder branch.
            return null;
        }

        /// <summary>
        /// base
        /// 增加支付信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // Nothing is written unless ABillImportUtil.ValidateIsDownPayByBiz accepts the order.
            // Otherwise one usedtype 2 row for finalFee is added.
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
            {
                return null;
            }
            // Called with the order's payName before erpcfg.AtypeId is read into this row's
            // atypeid.
            HHABillHelper.InitAtypeIdByEcName(db, cfg, erpcfg, order.payName);
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("total", order.finalFee);
            db.AddInParam("date", order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 2);
            db.AddInParam("vchtype", VchType);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("discount", 0);
            db.AddInParam("unit", 0);
            string sqlFee = @"INSERT INTO  [bakdly] 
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
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,
                    @ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit)";
            bool f6 = db.ExecSQL(sqlFee);
            if (!f6)
            {
                return "导入订单优惠金额出错!";
            }
            return null;
        }

        /// <summary>
        ///base
        /// 增加外币信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        public virtual string addFcBakdly(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string vchType)
        {
            // The FcBakdly copy is skipped, returning "", unless syscon holds the row named in
            // this query with stats 1.
            string sql = "select* from syscon where NAME = '启用外币核算' and[stats] = 1";
            if (db.GetDataRow(sql) == null)
            {
                return "";
            };
            // Copies this bill's goods-type rows (atypeid '0000100001') of the given vchType from
            // BakDly into FcBakdly, keeping vchcode. The addOrderFee discount row has its own
            // atypeid and is not copied. Sales call this with VchType, returns with
            // returnedBilltype.
            sql = string.Format(@"
                    insert into FcBakdly (
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder,asstaxprice
                    )
                    select 
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder,asstaxprice
                    from BakDly where Vchcode={0} and Vchtype='{1}' and atypeid='0000100001'", indexId, vchType);
            if (!db.ExecSQL(sql))
            {
                return "插入外币失败";
            }
            return "";
        }

        /// <summary>
        ///base
        /// 增加外币信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="newVchcode"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        public virtual string addFcBakdly(IDataBase db, int newVchcode, string vchType)
        {
            // Checks the same syscon switch as the five-argument overload.
            string sql = "select* from syscon where NAME = '启用外币核算' and[stats] = 1";
            if (db.GetDataRow(sql) == null)
            {
                return "";
            };
            // ReSaveDetail calls this after Z_InsertBakdly. It copies the re-saved bill's own
            // goods rows, so newVchcode fills both the vchcode written and the vchcode selected.
            sql = string.Format(@"
                    insert into FcBakdly (
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder,asstaxprice
                    )
                    select 
                    {0},atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder,asstaxprice
                    from BakDly  where Vchcode={1} and Vchtype='{2}' and atypeid='0000100001'", newVchcode, newVchcode, vchType);
            if (!db.ExecSQL(sql))
            {
                return "插入外币失败";
            }
            return "";
        }

        /// <summary>
        /// point
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            // Retries one logged order: fetches it again from the shop API by the logged order id
            // and runs the normal single-order import with batch id 0.
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            RALDALINOrderLog logData = logDal.GetModel(db, logId, cfg.shopID);
            if (null == logData)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI raldalinServiceApi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["orderID"] = logData.OrderId;
            // The shop API is asked for this one order. A null reply, or an empty order list,
            // means it no longer exists on the shop side.
            var result = raldalinServiceApi.OrderGetAll(param); ;

            if (null == result || result.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            // Calls addErpOrder directly, not through MutexHelper as ImportOrder does.
            string sRes = addErpOrder(cfg, 0, result.result.orders[0]);
            // Both a new bill ("1") and an existing one ("") close the log entry.
            if (sRes != "1" && sRes != "")
            {
                return "导入失败";
            }
            // The log entry is set to state 1, and "0" is returned as this method's success value.
            // This is the opposite of what "0" means from addErpOrder.
            logDal.UpdateState(db, logId, 1, logData.OrderId, cfg.shopID.ToString());
            return "0";
        }
        #endregion
        #region 多仓库订单处理

        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            ImportOrderResult importResult = new ImportOrderResult();

            //获取订单记录数(一个订单可以导入多次)
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // One shop order can become several ERP bills here. The value RaldalinOrderDal.Count
            // returns for this order becomes a suffix. Example: order "A100" with a count of 2 is
            // looked up and inserted as getErpNumber("A100_2", shopID). Each call looks for a new
            // number as long as the count grows with every import.
            int orderCount = new RaldalinOrderDal().Count(db, cfg.shopID, order.orderID);

            string erpOrder = OrderImportUtil.getErpNumber(order.orderID + "_" + orderCount, cfg.shopID);
            // The explicit number goes to addOrderIndex as the bill number, and to addRelation and
            // the success log.
            string res = addErpOrder(cfg, 0, order, erpOrder);

            // Exactly one of the three counters ends at 1.
            switch (res)
            {
                case "1":
                    {
                        importResult.successCount++;
                        break;
                    }
                case "":
                    {
                        importResult.existCount++;
                        break;
                    }
                default:
                    {
                        importResult.failCount++;
                        break;
                    }
            }
            return importResult;
        }
        #endregion





        #region order call log

        public override OrderCallBackParam GetErpOrderInfoAndEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // First result set: lines of the sales bill numbered erpOrder with draft 2, VchType 11
            // and redword 'F', read from dlysale. Each line carries product codes, the unit ratio
            // (1 when no unit row joins) and IsGift from Pstutas. The WHERE test
            // p.prec=q.ErpProductID drops ERP lines that have no product relation for this shop.
            string sql = @"
select 
a.PtypeId,
a.Qty,
a.assqty,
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
isnull(unit.urate,1) as urate,
isnull(unit.unit1,'''') as uname
from dlysale a
left join ptype p on  a.PtypeId=p.ptypeid
		left join xw_PtypeUnit unit on a.ptypeid = unit.ptypeid and a.unit = unit.ordid 
left join RaldalinProductRelations q on p.prec=q.ErpProductID and q.shopID=@shopID
where  p.prec=q.ErpProductID  and 
a.vchcode in(
select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11 and redword='F'
);";
            // Second result set: the stored shop order items, sorted by itemID then goodsType.
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and shopID=@shopID order BY itemID asc,goodsType asc;";

            // Both statements in the batch use @shopID. The ERP number and the shop order id tie
            // the two result sets to one order.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            // Both tables come back as read. Unlike the two methods below, no helper is applied.
            DataSet ds = db.GetDataSet(sql);
            var result = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };

            return result;
        }

        /// <summary>
        /// 订单回调获取商品数，商城回写用
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Only shop items with erpQty below qty are read, and the ERP lines are limited to
            // those SKUs, so items already fully written back drop out. Example: an item with qty
            // 3 and erpQty 3 is left out; with erpQty 1 it stays. OrderCallBackUtil.GetOrderItems
            // then builds the returned table from both sets.
            string sql = @"select 
a.PtypeId,
a.Qty,
b.prec as Pid,
q.EcShopSkuID,
case 
when a.Pstutas=1 then 1 
else 0
end AS IsGift,
q.OwnerID,
0 as itemID
from dlysale a
left join ptype b on  a.PtypeId=b.ptypeid
left join RaldalinProductRelations q on b.prec=q.ErpProductID  and q.shopID=@shopID
where  b.prec=q.ErpProductID  and 
a.vchcode in(
select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11 and redword='F'
)
and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(sql);
            var result = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            //设置itemId值和itemName

            return OrderCallBackUtil.GetOrderItems(result);
        }

        /// <summary>
        /// 订单回调获取商品数，商城回写用
        /// 
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public override DataTable GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // In this variant the ERP lines are not narrowed by product relation or SKU. The shop
            // items carry ErpProductID through an inner join on shop, owner and SKU, so items
            // without a relation are dropped. Both sets go to
            // OrderCallBackUtil.GetOrderItemsMulti.
            string sql = @"select
	a.PtypeId,
	a.Qty,
	b.prec as Pid,
	case 
        when a.Pstutas=1 then 1 
        else 0
    end AS IsGift,
	0 as itemID
from dlysale a
left join ptype b on  a.PtypeId=b.ptypeid
where a.vchcode in(
	select vchcode from dlyndx where number=@erpBillcode and draft=2 and VchType=11 and redword='F'
);";
            sql += @" select 
    a.*,
    b.ErpProductID 
from RaldalinNewOrderItems a
inner join RaldalinProductRelations b on a.shopID=b.shopID and a.goodsOwnerID=b.OwnerID and a.goodsID=b.EcShopSkuID
where orderID=@orderId and erpQty<qty and a.shopID=@shopID 
order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(sql);
            var result = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            return OrderCallBackUtil.GetOrderItemsMulti(result);
        }


        #endregion order call log


        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {

            // The shop config decides which extra columns getFiled adds. Without ExtInfo entries,
            // the select list stays fixed.
            RaldalinConfig cfg = new RALDALIN.RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            string fileds = string.Empty;
            if (cfg != null && cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                fileds = getFiled(cfg.ExtInfo);
            }

            string nowTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Picks up to 500 orders, highest id first, that are unsynced, whose ERP sales bill
            // has reached draft 2, have failed fewer than 6 times and are due (NextSyncTime not
            // later than now). The b.draft test in WHERE also drops orders with no matching bill.
            // The shop id and the current time are written into the text.
            string sql = string.Format(@" select top 500 orderID,erpOrderNo,issync,b.ktypeid as storageID,a.AssignId,a.parentOrderId{0}
                            from  RaldalinNewOrder a 
                            left join dlyndx b on a.erpOrderNo=b.Number and b.VchType={1}
                            LEFT JOIN Xw_ndxVsf x ON b.Vchcode=x.Vchcode AND b.VchType=x.vchtype
                            where a.issync=0 and b.draft=2 
                                   -- and a.isCancel=0 
                                   and a.shopId='{2}' 
                                   and a.faileCount<6 and a.NextSyncTime<='{3}' 
                             order by a.id desc", fileds, VchType, shopId, nowTime);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 获取相应的字段
        /// </summary>
        /// <param name="extConfig"></param>
        /// <returns></returns>
        private string getFiled(List<RaldalinExtConfig> extConfig)
        {
            string sql = "";
            // Each configured ExtInfo value is spliced in as a select-list expression under a
            // fixed alias, so it has to be valid SQL against the joined tables. Example:
            // HHDlyCorpName set to colA with HHDlyCorpNumber empty gives ",colA as ErpdlyCorpcode
            // ". Nothing configured gives "".
            string key = extConfig.Find(x => x.KeyWord == EnumIdentification.HHDlyCorpName.ToString())?.KeyValue;
            if (!string.IsNullOrEmpty(key))
            {
                sql = sql + "," + key + " as ErpdlyCorpcode ";
            }
            key = extConfig.Find(x => x.KeyWord == EnumIdentification.HHDlyCorpNumber.ToString())?.KeyValue;
            if (!string.IsNullOrEmpty(key))
            {
                sql = sql + "," + key + " as ErpWaybillcode ";
            }
            return sql;
        }

        #region 退货单操作
        /// <summary>
        /// point
        /// 导入退货订单总的服务
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="returnedOrders"></param>
        /// <returns></returns>
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            // Returns a message for a null or empty list and "1" otherwise, whatever each return's
            // outcome. Per-return results go into the job batch counts and the return logs.
            if (returnedOrders == null || returnedOrders.Count == 0)
            {
                return "退货单列表为空信息为空";
            }
            int sucessNum = 0;
            for (int i = 0, length = returnedOrders.Count; i < length; i++)
            {
                // Only "1" counts as a success. An existing return number comes back as "0" and
                // counts as a failure, unlike sales.
                if (addErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[i]) == "1")
                {
                    sucessNum++;
                }
            }
            // The database is fetched after the loop for the single batch update. Failures are the
            // list size minus successes.
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            new RaldalinReturnedOrderDal().UpdateJobBatch(db, JobbatchId, sucessNum, returnedOrders.Count - sucessNum, raldalinConfig.shopID);
            return "1";
        }

        /// <summary>
        /// point
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="returnedOrder"></param>
        /// <returns></returns>
        public virtual string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // Same step order as addErpOrder but with its own log codes: 2 no ERP config, 3 return
            // number exists, 4 header insert failed, 5 detail or FcBakdly step failed, 6
            // AddReturned failed, 7 exception, 1 success. Here the transaction is opened before
            // the ERP config is read.
            IDataBase db;
            int shopID = raldalinConfig.shopID;
            db = DataBaseHelper.GetDB(shopID.ToString());
            try
            {
                db.BeginTransaction();
                //获取erp信息             
                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (erpCfg == null)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }

                //获取商家对应的客户信息
                shopID = raldalinConfig.shopID;
                BtypeInfo info = SyncFactory.GetConfig(shopID.ToString()).GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
                // The mapped customer replaces the default, as for sales. The employee id stays as
                // configured, because no GetEtypeID step runs for returns.
                string btypeid = (info == null || string.IsNullOrEmpty(info.BtypeID)) ? erpCfg.BTypeId : info.BtypeID;
                erpCfg.BTypeId = btypeid;
                int indexId = addReturnedOrderIndex(db, raldalinConfig, erpCfg, returnedOrder);

                // An existing return number is logged with code 3 and reported as "0", not "".
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3);
                    return "0";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4);
                    return "0";
                }

                string err = addReturnedOrderDetail(db, raldalinConfig, erpCfg, indexId, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(err))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + err, 5);
                    return "0";
                }
                // Runs after the details so the copy finds them. returnedBilltype limits the copy
                // to this return's rows.
                err = addFcBakdly(db, raldalinConfig, erpCfg, indexId, returnedBilltype);
                if (!string.IsNullOrEmpty(err))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + err, 5);
                    return "0";
                }

                // The shop-side return record is written through the same db before the commit, so
                // its failure undoes the ERP bill.
                bool addRs = new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, "");
                if (!addRs)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6);
                    return "0";
                }
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + e.Message, 7);
            }
            finally
            {
                db.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// point
        /// 退货单头表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // Return numbers come from getTH_ErpNumber. They are checked only against bills of
            // type "45", and ExistsBill ignores draft-3 copies.
            string erpOrder = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            DataTable billInfo = this.ExistsBill(db, erpOrder, returnedBilltype);
            if (null != billInfo && billInfo.Rows.Count > 0)
            {
                return -1;
            }
            string sql = @"INSERT INTO [DlyNdx] ([Date],[Number],[VchType],[summary],[Comment],[btypeid],[etypeid],[ktypeid],
	                                                             [ifcheck],[checke],[period],[accounte],[inputno],[draft],[DefDiscount],[redword],
	                                                             [GatheringDate],[Total],[YearPeriod])
                                           VALUES(
		                                               @BillDate,@BillCode,@BillType,@Explain,@Comment,@BtypeId,@EtypeId,@Ktypeid,
		                                               @ifcheck,@Checke,@Period,@accounte,@inputno,@draft,@DefDiscount,@RedWord,
		                                               @checkTime,@totalmoney,@nYearPeriod
                                                 );";
            sql += @"select @@IDENTITY;";

            db.AddInParam("BillCode", erpOrder);
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", returnedBilltype);
            // Explain, the summary column, gets the return description through
            // SubOrderCommentLength with a limit of 250. Comment gets SaleReturnUtil.GetCommentStr
            // with a limit of 255.
            db.AddInParam("Explain", this.SubOrderCommentLength(index.description, 250));
            string comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Comment", comment);
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            // Checke "00001" and ifcheck "f" are fixed here, while the sales header leaves both
            // empty.
            db.AddInParam("Checke", "00001");
            db.AddInParam("Period", "0");
            db.AddInParam("RedWord", "F");
            db.AddInParam("draft", "1");
            // The header total is the sum of returnedTotal over all items. Items whose value
            // converts to null add nothing. Example: items of 30 and 20.5 give 50.5.
            decimal totalmoney = index.returnedItems.Select(q => q).ToList().Sum(e => e.returnedTotal.ToDecimal()) ?? 0;
            db.AddInParam("totalmoney", totalmoney);
            db.AddInParam("accounte", "");
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("checkTime", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("nYearPeriod", 1);
            // select @@IDENTITY returns the new Vchcode. A null result becomes 0, which the caller
            // logs with code 4.
            int newindexId = db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
            return newindexId;


        }

        /// <summary>base
        /// point
        /// 退货单明细表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public virtual string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            // atypeid '0000100001' and usedtype '1' are literals in the text, so these lines are
            // the rows addFcBakdly copies for type "45".
            string sql = @"INSERT INTO bakdly ([date],[vchcode],[atypeid],[btypeid],[ptypeid],[ktypeid],[qty],[price],[total],[comment],
	                                               [TaxPrice],[TaxTotal],[Tax],[VchType],[usedtype],[tax_total],[discounttotal],[AssQty],[AssPrice],
	                                               [AssDiscountPrice],[AssTaxPrice],[UnitRate],[unit],[PStutas])
                                    VALUES
	                                      (
	                                       @DATE,@billNumberID,'0000100001',@btypeid,@ptypeid,@KTypeID,@qty,@SalePrice,@total,@comment,
	                                       @TaxPrice,@TaxTotal,@Tax,@VchType,'1',@tax_total,@discounttotal,@AssQty,@AssPrice,
	                                       @AssDiscountPrice,@AssTaxPrice,@UnitRate,@unit,@PStutas)";


            List<string> skuIds = details.Select(x => x.skuId).ToList();
            // One product lookup covers all SKUs of the return. For each line,
            // HHSaleBackDetailHelper is built from cfg, erpcfg, the line and this lookup, and it
            // supplies every value bound below.
            PtypeQuery query = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, new QueryPtypeParam {shopID=cfg.shopID,skuIds=skuIds });

            for (int j = 0, jlength = details.Count; j < jlength; j++)
            {
                HHSaleBackDetailHelper helper = new HHSaleBackDetailHelper(cfg, erpcfg, details[j], query);

                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", helper.ptypeId);
                // The line date is the import day, not the return's creation date.
                db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                db.AddInParam("qty", helper.qty);
                db.AddInParam("SalePrice", helper.Price);
                db.AddInParam("total", helper.Money);
                db.AddInParam("Comment", helper.comment);
                db.AddInParam("TaxPrice", helper.TaxedPrice);
                db.AddInParam("TaxTotal", 0);
                db.AddInParam("tax_total", helper.TaxMoney);
                db.AddInParam("Tax", 0);
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("VchType", returnedBilltype);
                db.AddInParam("discounttotal", helper.disMoney);
                db.AddInParam("AssQty", helper.MQty);
                db.AddInParam("AssPrice", helper.MPrice);
                db.AddInParam("AssDiscountPrice", helper.MdisPrice);
                db.AddInParam("AssTaxPrice", helper.MTaxedPrice);
                db.AddInParam("UnitRate", helper.unitRate);
                db.AddInParam("PStutas", helper.nPstatus);
                db.AddInParam("unit", helper.unitId);
                // The first failed insert returns a message naming the product, and
                // addErpReturnedOrder rolls back on it.
                if (!db.ExecSQL(sql))
                {
                    return "导入退货单明细失败【" + details[j].skuName + "】";
                }
            }
            return "";
        }
        /// <summary>
        /// point
        /// 商城数据
        /// 贴牌有问题 要限定商城
        ///     
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                        // Lists this shop's unsynced returns whose ERP bill reached draft 2.
                        // returnStorageID maps the bill's warehouse, through Stock.krec and
                        // RaldalinStorageRelations, to the shop storage id. It is '0' when no
                        // mapping exists.
                        string sql = string.Format(@"select a.ID,returnedOrderID,erpReturnedOrderID,issync,
                            isnull((select cast(ecshopStorageID as varchar(200)) from RaldalinStorageRelations where shopId='{0}' and ErpStorageID=
                            (select krec from Stock where ktypeid=b.ktypeid)),'0') as returnStorageID      
                            from  RaldalinNewReturnedOrder a 
                            left join DlyNdx b on a.erpReturnedOrderID=b.Number
                            where a.issync=0 and b.draft=2 and a.shopId='{0}' ", cfg.shopID);
            return db.GetEntityList<RaldalinReturnedOrder>(sql);
        }

        #endregion


        #region 订单作废



        /// <summary>
        /// 获取退回列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Starting values only; GetResultToTable overwrites both through its out parameters.
            rowCount = 1;
            pageCount = 1;
            // Lists orders marked cancelled for this shop, with the linked ERP bill's draft as
            // Erpdraft, most recently updated first. The left join keeps orders that never reached
            // the ERP, whose Erpdraft is null.
            db.AddSelect(@"RaldalinNewOrder a 
                            left join Dlyndx b on a.erpOrderNo = b.Number", "");

            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "a.updateTime desc";

            DataTable data = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return data.ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 获取退回列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            // A null query, or a shopId of 0 or less, throws ArgumentNullException before anything
            // is added to db.
            if (null == query || query.shopId <= 0)
            {
                throw new ArgumentNullException("query");
            }
            db.AddSelect(@"RaldalinNewOrder a 
                            left join Dlyndx b on a.erpOrderNo = b.Number", "");

            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            // A blank keyword adds no order id filter.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int rowCount;
            int pageCount;
            List<RaldalinNewOrder> data = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = data,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
            };
        }




        /// <summary>
        /// base
        /// 作废订单
        /// 获取erp已经存在的订单,以及订单状态
        /// 作废所有和erp已经对应的订单信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Lists orders not cancelled on the shop side whose ERP bill is still draft 1, with
            // the bill's vchcode.
            string sql = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndx b on a.erpOrderNo = b.Number
                            where  a.isCancel = 0 and b.draft=1  and a.shopId = '" + cfg.shopID.ToString() + "'";
            db.AddInWhere("b.Vchtype", VchType);
            return db.GetDataTable(sql);
        }


        /// <summary>
        /// 删除Erp订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {

            try
            {
                // Removes one order's ERP sales bill, in a transaction, only while the bill is
                // still draft 1. Returns true when there was nothing to remove, false on a failed
                // delete or an exception.
                db.BeginTransaction();
                string cmdText = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndx b on a.erpOrderNo = b.Number
                            where a.isCancel = 0  and b.draft=1  and b.Vchtype=@b_Vchtype and a.shopId = '" + cfg.shopID.ToString() + "' and a.orderID=@a_orderID";
                db.AddInParam("a_orderID", order.orderID);
                db.AddInWhere("b_Vchtype", VchType);
                DataRow dr = db.GetDataRow(cmdText);
                if (null == dr)
                {
                    //未找到单据当作成功
                    db.RollbackTransaction();
                    // No open bill counts as success, so calling this twice for one order returns
                    // true both times.
                    return true;
                }
                if (dr["draft"].ToInt32IfNull(0) != 1)
                {
                    db.RollbackTransaction();
                    return false;
                }
                if (dr["draft"].ToInt32IfNull(0) == 1)
                {
                    // Detail rows are deleted before the header. Both statements repeat the
                    // draft=1 and type tests, so a bill posted since the lookup is left alone.
                    cmdText = @"delete from bakdly where vchcode in (select Vchcode from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype);
                        delete from DlyNdx where Vchcode=@Vchcode and draft=1 and VchType=@billtype";
                    db.AddInParam("Vchcode", dr["Vchcode"].ToString());
                    db.AddInParam("billtype", VchType);
                    if (!db.ExecSQL(cmdText))
                    {
                        db.RollbackTransaction();
                        return false;
                    }
                }
                db.CommitTransaction();
            }
            catch (Exception)
            {
                db.RollbackTransaction();
                return false;
            }
            return true;
        }

        /// <summary>
        /// base
        /// 检查订单匹配
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // Returns the given shop orders whose erpOrderNo matches a Dlyndx number. The WHERE
            // equality makes the left join behave as an inner join, so orders without an ERP bill
            // are left out. ToJoinSqlString builds the IN list from the ids.
            string orderJoinStr = orderIds.ToJoinSqlString();
            string cmdText = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN dlyndx b on a.erpOrderNo=b.Number
                            where (a.erpOrderNo=b.Number)  
                            and a.orderID in ({0}) and a.shopID='{1}';", orderJoinStr, shopId);
            return db.GetDataTable(cmdText).ToEntitiyList<RaldalinNewOrder>();

        }

        /// <summary>
        /// base
        /// 检查订单匹配
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="returnedOrderIds"></param>
        /// <returns></returns>
        public override List<RaldalinReturnedOrder> GetExistsReturnedOrder(IDataBase db, int shopId, List<string> returnedOrderIds)
        {
            string orderJoinStr = returnedOrderIds.ToJoinSqlString();
            // Same test for returns, matching erpReturnedOrderID against Dlyndx numbers.
            string cmdText = string.Format(@"select a.returnedOrderID,a.orderID,a.erpReturnedOrderID 
                            from RaldalinNewReturnedOrder a 
                            LEFT JOIN dlyndx b on a.erpReturnedOrderID=b.Number
                            where (a.erpReturnedOrderID=b.Number)  
                            and a.returnedOrderID in ({0}) and a.shopID='{1}';", orderJoinStr, shopId);
            return db.GetDataTable(cmdText).ToEntitiyList<RaldalinReturnedOrder>();

        }



        #endregion 订单作废



        #region 订单修复
        /// <summary>
        /// 获取订单修复表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The import order state from OrderImportUtil goes to the stored procedure with the
            // shop id. The two repair lists differ only in the procedure they name.
            string orderState = OrderImportUtil.GetImportOrderState(db, shopId);

            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            return db.GetDataTableByProc(EnumProc.Raldalin_GetExOrderRepairList.ToString()).ToEntitiyList<RaldalinNewOrder>();
        }


        /// <summary>
        /// 获取订单修复表
        /// 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {

            string orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            return db.GetDataTableByProc(EnumProc.Raldalin_GetOrderRepairList.ToString()).ToEntitiyList<RaldalinNewOrder>();
        }
        #endregion


        #region 订单自动过账
        /// <summary>
        /// 订单直接过账
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billId"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public virtual void toPass(IDataBase db, RaldalinConfig cfg, string billCode, int billId, OrderIndexResult order)
        {
            //获取商城是否订单自动过账，改为函数，具体依靠实施进行修改
            if (!isPassBill(cfg))
            {
                // With auto-posting off for this shop, nothing happens and no error is raised.
                return;
            }
            //检验
            if (string.IsNullOrEmpty(billCode) && billId <= 0)
            {
                // Either a bill code or a positive bill id is required. The id wins when both are
                // given.
                throw new Exception("参数错误");
            }
            // Posting sequence: ReSave writes a checked copy, PassDraftDly and PassDly turn it
            // into the posted bill, VerifyPass deletes the original draft-1 bill once the copy is
            // draft 2, and SaveToGatheringDly books the received amount. ReSave or PassDraftDly
            // failing throws; a failed PassDly returns quietly.
            DataTable dtExists = null;
            if (billId > 0)
            {
                dtExists = ExistsBill(db, billId, VchType);
            }
            else
            {
                dtExists = ExistsBill(db, billCode, VchType);
            }
            if (null == dtExists || dtExists.Rows.Count == 0)
            {
                throw new Exception("未找到单据");
            }
            DataRow dtRow = dtExists.Rows[0];
            int vchCode = dtRow["Vchcode"].ToString().ToInt32IfNull(0);

             // The received amount is summed from the original bill before it is re-saved and
             // removed. It covers rows of usedtype 3, plus usedtype 2 outside the listed vchtypes,
             // joined to atype, and leaves out the addOrderFee discount row by its atypeid.
             decimal total = db.GetDecimal(string.Format(@" select sum(d.total)  total
	from bakdly d,dbo.atype a 
	WHERE d.atypeid = a.atypeid AND d.vchcode = {0} and ((d.usedtype = '2' and d.vchtype not in (16,142,143,146,191,154)) or d.usedtype = '3') 
	and d.atypeid <> '000040000390000'", vchCode));
             // ReSave commits its own transaction and returns the new Vchcode. When a check fails,
             // it has already recorded the message on the shop order before returning 0.
             int newCheckVchCode = this.ReSave(db, vchCode, cfg);
             if (newCheckVchCode <= 0)
             {
                 throw new Exception("重新保存单据失败");
             }
             // The old code, the re-saved code and the header row's btypeId, ktypeId and etypeId
             // are handed to Z_createDraftDly.
             if (this.PassDraftDly(db, vchCode, newCheckVchCode, dtRow, cfg) <= 0)
             {
                 throw new Exception("过账失败");
             }
             // A negative return from Z_CreateDly ends the posting without an exception.
             // VerifyPass and the receipt are then skipped, and the original draft-1 bill stays.
             if (!this.PassDly(db, vchCode, newCheckVchCode, dtRow))
             {
                 return;
             }


             // Its result is not checked here; the receipt below depends only on the down-pay
             // test.
             this.VerifyPass(db, vchCode, newCheckVchCode, cfg);
             // The receipt is written only when ValidateIsDownPayByBiz accepts the order. It uses
             // the amount summed above and the header row's btypeId and fctypeid.
             if (ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
             {
                 this.SaveToGatheringDly(db, newCheckVchCode, dtRow, total, cfg);
             }
        }

        /// <summary>
        /// base
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Vchcode"></param>
        /// <param name="newCode"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        public virtual int PassDraftDly(IDataBase db, int Vchcode, int newCode, DataRow dr, RaldalinConfig cfg)
        {
            // Calls Z_createDraftDly with the old code and newCode as the in/out newvchcode,
            // asking for draft 3, and returns the code the procedure writes back. ClearParam runs
            // before the check, so these parameters do not reach the next statement.
            db.AddInParam("modiDly", 0);
            db.AddInParam("nAdraft", 3);    //新单据未审核状态
            db.AddInParam("oldVchcode", Vchcode);   //老单据ID
            db.AddInOutParam("newvchcode", DbType.Int32, 11, newCode);      //新单据ID   
            db.AddInOutParam("szBTypeID", DbType.String, 1000, dr["btypeId"].ToString());
            db.AddInOutParam("szKTypeID", DbType.String, 1000, dr["ktypeId"].ToString());
            db.AddInOutParam("szETypeID", DbType.String, 1000, dr["etypeId"].ToString());
            db.AddInOutParam("szPtypeid", DbType.String, 1000, "");
            db.AddInOutParam("szAtypeid", DbType.String, 1000, "");
            db.AddInOutParam("RetMsg", DbType.String, 1000, "");
            db.AddReturnParam();
            bool rs = db.ExecProc("Z_createDraftDly");
            int code = db.GetOutParamValue<int>("newvchcode");
            int state = db.GetReturnValue<int>();
            db.ClearParam();
            // A code of 0 or less marks the order's sync message for manual posting with state -1
            // and returns 0, which toPass turns into an exception. The order is looked up through
            // the passed-in newCode.
            if (code <= 0)
            {
                string sql = string.Format(@"select a.draft,a.Number,b.orderID,b.erpOrderNo 
                            from dlyndx a
                            left join RaldalinNewOrder b on a.Number = b.erpOrderNo 
                            where a.vchcode={0}", newCode);
                dr = db.GetDataRow(sql);
                RaldalinOrderDal dal = new RaldalinOrderDal();
                dal.UpdateSyncMessage(db, "订单自动过账失败！请手动过账", dr["orderID"].ToString(), dr["number"].ToString(), cfg.shopID,-1);

                return 0;
            }
            return code;
        }

        /// <summary>
        /// base
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Vchcode"></param>
        /// <param name="newvchcode"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        public virtual bool PassDly(IDataBase db, int Vchcode, int newvchcode, DataRow dr)
        {
            // Z_CreateDly receives the re-saved code as nVchcode and the original as noldVchcode.
            // The out parameters are read back, but only the return value decides the result:
            // false when it is negative.
            db.AddInParam("nVchcode", newvchcode);
            db.AddInParam("noldVchcode", Vchcode);
            db.AddInOutParam("szPTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szBTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szATypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szKTypeIDo", DbType.String, 1000, dr["ktypeId"].ToString());
            db.AddInOutParam("szKWTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("nUnito", DbType.Int32, 11, 0);
            db.AddInParam("nSwitch", 0);
            db.AddInParam("nHightAuditStatus", 0);
            db.AddInOutParam("szSlTypeIDo", DbType.String, 1000, "");
            db.AddReturnParam();
            bool f4 = db.ExecProc("Z_CreateDly");
            string szPTypeIDo = db.GetOutParamValue<string>("szPTypeIDo");
            string szBTypeIDo = db.GetOutParamValue<string>("szBTypeIDo");
            string szATypeIDo = db.GetOutParamValue<string>("szATypeIDo");
            string szKTypeIDo = db.GetOutParamValue<string>("szKTypeIDo");
            string szKWTypeIDo = db.GetOutParamValue<string>("szKWTypeIDo");
            int nUnito = db.GetOutParamValue<int>("nUnito");
            string szSlTypeIDo = db.GetOutParamValue<string>("szSlTypeIDo");
            if (db.GetReturnValue<int>() < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// base
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Vchcode"></param>
        /// <param name="newCode"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        public virtual string CheckPass(IDataBase db, int Vchcode, int newCode, int vchType)
        {
            // Maps each check mode passed to p_hh_CheckMutuBakDly to the message returned when
            // that check fails. This default set applies to any vchType the switch does not list.
            Dictionary<int, string> checkItem = new Dictionary<int, string>();
            //不通用的默认
            checkItem[503] = "折后售价低于最近折后进价";
            checkItem[504] = "折后售价低于最低售价";
            checkItem[522] = "折后售价低于库存成本，不能过账";
            checkItem[505] = "折后售价低于库存成本，不能过账";
            checkItem[506] = "折后售价低于最低售价，不能过账";
            checkItem[508] = "校验库存下限";
            checkItem[509] = "检查负库存";
            checkItem[510] = "检查虚拟负库存";
            checkItem[511] = "检查虚拟负库存，不能过账";
            checkItem[515] = "折扣小于职员最低折扣";
            checkItem[516] = "被调单据未审核完成";
            checkItem[518] = "不允许超额执行订单";
            checkItem[0] = "不允许超额执行订单";

            // Listed vchTypes replace the default set with their own, and key 0 is in every set.
            // For 11, the sales type this class writes, the checks are 508, 509, 515, 516, 524 and
            // 0.
            switch (vchType)
            {
                case 126:
                    {
                        //门店调拨
                        checkItem = new Dictionary<int, string>();
                        checkItem[516] = "被调单据未审核完成";
                        checkItem[0] = "不允许超额执行订单";
                        break;
                    }
                case 139:
                    {
                        //配送单
                        checkItem = new Dictionary<int, string>();
                        checkItem[509] = "检查负库存";
                        checkItem[510] = "检查虚拟负库存";
                        checkItem[511] = "检查虚拟负库存，不能过账";
                        checkItem[516] = "被调单据未审核完成";
                        checkItem[0] = "不允许超额执行订单";
                        break;
                    }
                case 6:
                    {
                        //配货单
                        checkItem = new Dictionary<int, string>();
                        checkItem[509] = "检查负库存";
                        checkItem[518] = "不允许超额执行订单";
                        checkItem[516] = "被调单据未审核完成";
                        checkItem[0] = "不允许超额执行订单";
                        break;
                    }
                case 34:
                    {
                        checkItem = new Dictionary<int, string>();
                        //进货单
                        checkItem[507] = "校验库存上限";
                        checkItem[513] = "进价异常";
                        checkItem[515] = "折扣小于职员最低折扣";
                        checkItem[516] = "被调单据未审核完成";
                        checkItem[518] = "不允许超额执行订单";
                        checkItem[0] = "不允许超额执行订单";
                        break;
                    }
                case 11:
                    {
                        checkItem = new Dictionary<int, string>();
                        //销售单
                        checkItem[508] = "校验库存下限";
                        checkItem[509] = "检查负库存";
                        checkItem[515] = "折扣小于职员最低折扣";
                        checkItem[516] = "被调单据未审核完成";
                        checkItem[524] = "校验货位下限";
                        checkItem[0] = "不允许超额执行订单";
                        break;
                    }
                case 45:
                    {   //退货
                        checkItem = new Dictionary<int, string>();
                        checkItem[515] = "折扣小于职员最低折扣";
                        checkItem[516] = "被调单据未审核完成";
                        checkItem[0] = "不允许超额执行订单";
                        break;
                    }
                case 16:
                case 17:
                case 21: //采购，盘点
                    {
                        checkItem = new Dictionary<int, string>();
                        checkItem[509] = "检查负库存";
                        checkItem[516] = "被调单据未审核完成";
                        checkItem[0] = "不允许超额执行订单";
                        break;
                    }
            }

            //增加设置
            this.NotVerifyCode(db, checkItem);

            // Each check runs the procedure with the old and new codes. The first nonzero return
            // stops the loop and yields that check's message prefixed with the posting-failed
            // text; "" means every check passed. Example: for type 11 with SysCon order 14 STATS
            // above 0, check 509 is removed and five checks run.
            foreach (var code in checkItem)
            {
                //检验
                db.AddInParam("modiDly", 0);
                db.AddInParam("CheckMode", code.Key);
                db.AddInParam("OldVCHCODE", Vchcode);
                db.AddInParam("VCHCODE", newCode);
                db.AddInParam("VCHTYPE", vchType);
                db.AddReturnParam();
                db.ExecProc("p_hh_CheckMutuBakDly");
                if (db.GetReturnValue<int>() != 0)
                {
                    return "订单自动过账失败！原因：" + code.Value;
                }
            }
            return "";
        }

        /// <summary>
        /// 不允许负库存时去掉负库存校验
        /// </summary>
        /// <param name="db"></param>
        /// <param name="checkItem"></param>
        private void NotVerifyCode(IDataBase db, Dictionary<int, string> checkItem)
        {

            // A null or empty set returns before the SysCon query runs.
            if (null == checkItem || checkItem.Count == 0)
            {
                return;
            }
            // Reads STATS of the SysCon row with [Order]=14. Any value above 0 removes check 509
            // from the caller's dictionary, which is changed in place.
            int TheCheckTypeNoMinusInventory = db.GetInt32(@"select [STATS] from SysCon where [Order]=14");

            if (TheCheckTypeNoMinusInventory > 0)
            {
                checkItem.Remove(509);
            }
        }

        /// <summary>
        /// base
        /// </summary>
        /// <param name="db"></param>
        /// <param name="newCode"></param>
        /// <param name="dr"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual bool SaveToGatheringDly(IDataBase db, int newCode, DataRow dr, decimal total, RaldalinConfig cfg)
        {
            // Books one receipt for the posted bill. newCode serves as both the bill and the
            // gathering voucher, and the amount goes in as total.ToString(). szfctypeid comes from
            // the header row's fctypeid, where the other two overloads pass "00001".
            db.AddInParam("nvchcode", newCode);
            db.AddInParam("nGatheringVchCode", newCode);
            db.AddInParam("nType", 1); //现金方式
            db.AddInParam("lsfee", 0); //是否销售方式
            db.AddInParam("lsretail", 0);//是否是零售方式
            db.AddInParam("dtotal", total.ToString()); //实收额
            db.AddInParam("dfctotal", total.ToString());//外币实收额
            db.AddInParam("nfcrate", 1);//外币汇率
            db.AddInParam("dpendtotal", 0);//欠款额
            db.AddInParam("szbtypeid", dr["btypeId"].ToString());//往来单位编码
            db.AddInParam("szfctypeid", dr["fctypeid"].ToString());//外币编码
            return db.ExecProc("Lcb_SaveToGatheringDly");
        }

        /// <summary>
        /// base
        /// </summary>
        /// <param name="db"></param>
        /// <param name="newCode"></param>
        /// <param name="vchtype"></param>
        /// <param name="dr"></param>
        /// <param name="dataRow"></param>
        /// <returns></returns>
        public virtual bool SaveToGatheringDly(IDataBase db, int newCode, int vchtype, DataRow dr, DataRow[] dataRow)
        {
            // Builds up to two receipts from detail rows: usedtype 2 and 3 totals sum into one
            // amount, and usedtype 9 totals into a second amount that is always negative. vchtype
            // 34 switches to nType 2 and flips the first amount's sign. Example: rows of 50
            // (usedtype 2), 20 (usedtype 3) and 5 (usedtype 9) give 70 and -5; with vchtype 34 the
            // first becomes -70.
            int type = 1;
            if (vchtype == 34)
            {
                type = 2;
            }
            decimal total = 0;
            decimal minustoal = 0;
            foreach (DataRow drTemp in dataRow)
            {
                if (drTemp["usedtype"].ToStringIfNull("") == "2" || drTemp["usedtype"].ToStringIfNull("") == "3")
                {
                    total += drTemp["total"].ToDecimalIfNull(0);
                }
                if (drTemp["usedtype"].ToStringIfNull("") == "9")
                {
                    minustoal += -System.Math.Abs(drTemp["total"].ToDecimalIfNull(0));
                }
            }
            if (type == 2)
            {
                total = -total;
            }
            // A zero amount skips its procedure call. The method returns true whether either call
            // ran or not.
            if (total != 0)
            {
                db.AddInParam("nvchcode", newCode);
                db.AddInParam("nGatheringVchCode", newCode);
                db.AddInParam("nType", type); //现金方式
                db.AddInParam("lsfee", 0); //是否销售方式
                db.AddInParam("lsretail", 0);//是否是零售方式
                db.AddInParam("dtotal", total); //实收额
                db.AddInParam("dfctotal", total);//外币实收额
                db.AddInParam("nfcrate", 1);//外币汇率
                db.AddInParam("dpendtotal", 0);//欠款额
                db.AddInParam("szbtypeid", dr["btypeId"].ToString());//往来单位编码
                db.AddInParam("szfctypeid", "00001");//外币编码
                db.ExecProc("Lcb_SaveToGatheringDly");
            }
            if (minustoal != 0)
            {
                // The second call uses nType 2 and lsfee 1 whatever the vchtype.
                db.AddInParam("nvchcode", newCode);
                db.AddInParam("nGatheringVchCode", newCode);
                db.AddInParam("nType", 2); //现金方式
                db.AddInParam("lsfee", 1); //是否销售方式
                db.AddInParam("lsretail", 0);//是否是零售方式
                db.AddInParam("dtotal", minustoal); //实收额
                db.AddInParam("dfctotal", minustoal);//外币实收额
                db.AddInParam("nfcrate", 1);//外币汇率
                db.AddInParam("dpendtotal", 0);//欠款额
                db.AddInParam("szbtypeid", dr["btypeId"].ToString());//往来单位编码
                db.AddInParam("szfctypeid", "00001");//外币编码
                db.ExecProc("Lcb_SaveToGatheringDly");
            }
            return true;
        }

        /// <summary>
        /// 回款记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="newCode"></param>
        /// <param name="vchType"></param>
        /// <param name="dr"></param>
        /// <param name="dtotal"></param>
        /// <returns></returns>
        public virtual bool SaveToGatheringDly(IDataBase db, int newCode, int vchType, DataRow dr, decimal dtotal=0 )
        {

            // Books a single receipt of dtotal with szfctypeid "00001". Left at its default,
            // dtotal books a zero amount.
            db.AddInParam("nvchcode", newCode);
            db.AddInParam("nGatheringVchCode", newCode);
            db.AddInParam("nType", 1); //现金方式
            db.AddInParam("lsfee", 0); //是否销售方式
            db.AddInParam("lsretail", 0);//是否是零售方式
            db.AddInParam("dtotal", dtotal); //实收额
            db.AddInParam("dfctotal", dtotal);//外币实收额
            db.AddInParam("nfcrate", 1);//外币汇率
            db.AddInParam("dpendtotal", 0);//欠款额
            db.AddInParam("szbtypeid", dr["btypeId"].ToString());//往来单位编码
            db.AddInParam("szfctypeid", "00001");//外币编码
            return db.ExecProc("Lcb_SaveToGatheringDly");
        }

        /// <summary>
        /// base
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Vchcode"></param>
        /// <param name="newCode"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual bool VerifyPass(IDataBase db, int Vchcode, int newCode, RaldalinConfig cfg)
        {
            // Confirms the re-saved bill reached draft 2 before anything touches the original, so
            // a failed post keeps the draft-1 bill.
            string sql = string.Format(@"select a.draft,a.Number,b.orderID,b.erpOrderNo 
                            from dlyndx a
                            left join RaldalinNewOrder b on a.Number = b.erpOrderNo 
                            where a.vchcode={0} and a.draft=2", newCode);
            DataRow dr = db.GetDataRow(sql);
            if (dr == null)
            {
                // Not posted: the bill is read again without the draft filter only to find its
                // shop order. That order gets the manual-posting message with state -1, and false
                // is returned. False is also returned when the bill does not exist at all.
                sql = string.Format(@"select a.draft,a.Number,b.orderID,b.erpOrderNo 
                            from dlyndx a
                            left join RaldalinNewOrder b on a.Number = b.erpOrderNo 
                            where a.vchcode={0}", newCode);
                dr = db.GetDataRow(sql);
                if (dr == null)
                {
                    return false;
                }
                //更新Erp返回的消息
                RaldalinOrderDal dal = new RaldalinOrderDal();
                dal.UpdateSyncMessage(db, "订单自动过账失败！请手动过账", dr["orderID"].ToString(), dr["number"].ToString(), cfg.shopID,-1);
                return false;
            }

            // Posted: the original bill's bakdly rows and then its Dlyndx header are deleted, but
            // only while it is still draft 1 and of type 11. The result is ExecSQL's success flag.
            sql = string.Format(@"
                 if exists(select * from DlyNdx where Vchcode={0} and draft=1)
                begin
                    delete from bakdly where vchcode in (select Vchcode from DlyNdx where Vchcode={1} and draft=1 and VchType=11);
                    delete from DlyNdx where Vchcode={2} and draft=1 and VchType=11;
                end
                ", Vchcode, Vchcode, Vchcode);
            return db.ExecSQL(sql);
        }


        /// <summary>
        /// base
        /// 重新保存单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchCode"></param>
        /// <returns></returns>
        public virtual int ReSave(IDataBase db, int vchCode, RaldalinConfig cfg)
        {
            // Loads the header through p_hh_loaddlyndx and the original's type-11 detail rows. A
            // null from either load returns 0 before any transaction starts.
            DataTable dtIndex = db.GetDataTable(string.Format("exec p_hh_loaddlyndx {0},{1}", vchCode, VchType));
            if (dtIndex == null)
            {
                return 0;
            }

            DataTable dtDetail = db.GetDataTable(string.Format("select * from BakDly where Vchcode={0} and Vchtype=11", vchCode));
            if (dtDetail == null)
            {
                return 0;
            }
            try
            {
                // The new header, its detail rows and the checks share one transaction, so a
                // failed check leaves no half-written copy.
                db.BeginTransaction();
                int newVchcode = ReSaveIndex(db, dtIndex);
                if (newVchcode <= 0)
                {
                    db.RollbackTransaction();
                    return 0;
                }
                // ReSaveDetail returns the procedure's code, and only a negative code counts as a
                // failure.
                if (this.ReSaveDetail(db, dtIndex, dtDetail, newVchcode, VchType.ToInt32IfNull(0)) < 0)
                {
                    db.RollbackTransaction();
                    return 0;
                }

                //检验异常
                string sqlCheckRes = this.CheckPass(db, vchCode, newVchcode, VchType.ToInt32IfNull(0));
                if (!string.IsNullOrEmpty(sqlCheckRes))
                {
                    // The rollback comes first, so the message written to the shop order below is
                    // not undone with the copy. The order is found through the original vchCode.
                    db.RollbackTransaction();
                    string sql = string.Format(@"select a.draft,a.Number,b.orderID,b.erpOrderNo 
                            from dlyndx a
                            left join RaldalinNewOrder b on a.Number = b.erpOrderNo 
                            where a.vchcode={0}", vchCode);
                    DataRow drTemp = db.GetDataRow(sql);
                    RaldalinOrderDal dal = new RaldalinOrderDal();
                    dal.UpdateSyncMessage(db, sqlCheckRes, drTemp["orderID"].ToString(), drTemp["number"].ToString(), cfg.shopID,-1);

                    return 0;
                }
                // Commit happens only after every check passed. The new code is what toPass hands
                // to PassDraftDly and the later steps.
                db.CommitTransaction();
                return newVchcode;
            }
            catch (Exception ex)
            {
                // Any exception is passed to writeLog and rolled back, and ReSave returns 0.
                writeLog("重新保存单据失败", ex);
                db.RollbackTransaction();
            }
            return 0;
        }

        /// <summary>
        /// base
        /// 重新保存index
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtIndex"></param>
        /// <returns></returns>
        public virtual int ReSaveIndex(IDataBase db, DataTable dtIndex)
        {
            // Reads row 0 of the loaded header, so an empty table throws and ReSave's catch turns
            // that into 0. Most fields are copied as loaded. draft 3, redword "F" and fctypeid
            // "00001" are fixed, and gatherbtypeid repeats btypeid.
            DataRow dr = dtIndex.Rows[0];

            db.AddInParam("Date", dr["date"]);
            db.AddInParam("Number", dr["Number"]);
            db.AddInParam("VchType", dr["VchType"]);
            db.AddInParam("Summary", dr["Summary"]);
            db.AddInParam("Comment", dr["Comment"]);
            db.AddInParam("btypeid", dr["btypeid"]);
            db.AddInParam("gatherbtypeid", dr["btypeid"]);
            // A null or empty zctypeid is passed as "".
            string zctypeid = "";
            if (!string.IsNullOrEmpty(dr["zctypeid"].ToString()))
            {
                zctypeid = dr["zctypeid"].ToString();
            }
            db.AddInParam("zctypeid", zctypeid);
            db.AddInParam("etypeid", dr["etypeid"]);
            db.AddInParam("ktypeid", dr["ktypeid"]);
            db.AddInParam("ktypeid2", dr["ktypeid2"]);

            db.AddInParam("Atypeid", dr["Atypeid"]);
            db.AddInParam("ifcheck", dr["ifcheck"]);
            db.AddInParam("checke", dr["checke"]);
            db.AddInParam("Period", dr["Period"]);
            string accounte = "";
            db.AddInParam("accounte", accounte);
            db.AddInParam("inputno", dr["inputno"]);
            db.AddInParam("inputno1", "");
            db.AddInParam("szPostNo", "00000");
            db.AddInParam("draft", 3);
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", 0);
            db.AddInParam("nBillType", 0);
            // When the loaded header has no GatheringDate column, the import day is used instead.
            if (dtIndex.Columns.Contains("GatheringDate"))
            {
                db.AddInParam("szGatheringDate", dr["GatheringDate"]);
            }
            else
            {
                db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            }
            // The procedure's szProjectid is filled from the header's DeptID.
            db.AddInParam("szProjectid", dr["DeptID"]);
            db.AddInParam("PRTypeid", dr["PRTypeid"]);
            db.AddInParam("VchtypeState", 2);
            db.AddInParam("VIPCardID", dr["VIPCardID"]);
            db.AddInParam("VIPDisCount", dr["VIPDisCount"]);
            db.AddInParam("DefDiscount", dr["DefDiscount"]);
            db.AddInParam("nTotal", dr["Total"]);
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("nlsRetail", 0);
            db.AddInParam("nlsfull", dr["lsfull"]);
            db.AddInParam("nFromOrderCode", 0);
            db.AddInParam("FeeType", dr["FeeType"]);
            db.AddInParam("nFeeTotal", dr["FeeTotal"]);
            db.AddInParam("FeeBtypeid", dr["FeeBtypeid"]);
            db.AddInParam("SaveCardID", 0);
            // Every re-save gets a fresh Guid.
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", 0);
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("isFcAuto", 0);
            db.AddInParam("wtypeid", "");
            db.AddInParam("wgtypeid", "");
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("bomptypeid", "");

            // The iseo group is passed only when the loaded header has an iseo column. Each value
            // gets its own default through IWMS.GetRowValue.
            if (dr.Table.Columns.Contains("iseo"))
            {
                db.AddInParam("iseo", IWMS.GetRowValue(dr, "iseo", 0));
                db.AddInParam("ordertype", IWMS.GetRowValue(dr, "ordertype", 1));
                db.AddInParam("orderclass", IWMS.GetRowValue(dr, "orderclass", 1));
                db.AddInParam("eoorderno", IWMS.GetRowValue(dr, "eoorderno", ""));
                db.AddInParam("eocreatedatetime", IWMS.GetRowValue(dr, "eocreatedatetime", null));
            }
            db.AddReturnParam();
            // Z_Insertdlyndx's return value is taken as the new Vchcode. A null or non-numeric
            // return becomes 0, which ReSave treats as failure.
            db.ExecProc("Z_Insertdlyndx");
            return db.GetReturnValue<string>().ToInt32IfNull(0);
        }

        /// <summary>
        /// base
        /// 重新保存明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtIndex"></param>
        /// <param name="dtDetail"></param>
        /// <param name="newVchcode"></param>
        /// <returns></returns>
        public virtual int ReSaveDetail(IDataBase db, DataTable dtIndex, DataTable dtDetail, int newVchcode, int vchtype)
        {
            // Each per-row value is appended as splitStr followed by the value, which gives one
            // delimited string per column for a single Z_InsertBakdly call. Example: two rows with
            // Qty 2 and 5 give Qty = splitStr+"2"+splitStr+"5" and RowId =
            // splitStr+"1"+splitStr+"2".
            string splitStr = "ǒǜ";

            DataRow indexDr = dtIndex.Rows[0];
            string RowId = "";
            string ColRowNo = "";
            string atypeid = "";
            string btypeid = "";
            string etypeid = "";
            string ktypeid = "";
            string ktypeid2 = "";
            string kwtypeid = "";
            string PtypeId = "";
            string Qty = "";
            string discount = "";
            string DiscountPrice = "";
            string CostTotal = "";
            string CostPrice = "";
            string Blockno = "";
            string goodsorderID = "";
            string Price = "";
            string total = "";
            string Prodate = "";
            string TaxPrice = "";
            string TaxTotal = "";
            string Comment = "";
            string date = "";
            string usedtype = "";
            string period = "";
            string Tax_total = "";
            string tax = "";
            string discounttotal = "";
            string dAssQty = "";
            string dAssPrice = "";
            string dAssDiscountPrice = "";
            string dAssTaxPrice = "";
            string dUnitRate = "";
            string nCostMode = "";
            string unit = "";
            string nOrderCode = "";
            string nOrderDlyCode = "";
            string nOrderVchtype = "";
            string dInvoceTotal = "";
            string szProjectid = "";
            string RetailPrice = "";
            string nHandInputZero = "";
            string nPstatus = "";
            string nVipCardID = "";
            string nPromoVchCode = "";
            string dFeeTotal = "";
            string dstuffTotal = "";
            string dMenTotal = "";
            string dProdureTotal = "";
            string dInPrice = "";
            string dInTotal = "";
            string SideQty = "";
            string pgManCode = "";
            string SnManCode = "";
            string KwManCode = "";
            string PjobManCode = "";
            string pgholqty = "";
            string dpgholInqty = "";
            string ndlyorder = "";
            string OrderuniqueID = "";
            string UsefulEndDate = "";
            string upNumber = "";
            string GoodsBatchID = "";
            string szUbarcode = "";

            string AcceptQty = "";
            string AcceptPgHolQty = "";
            string AcceptPhHolInQty = "";
            string AcceptSideQty = "";

            string uniqueID = "";
            string AssAcceptQty = "";
            string sltypeid = "";
            string sltypeid2 = "";
            string prodPrice = "";
            string otherTotal = "";
            string backqty = "";

            string fctypeid = "";
            string fcrate = "";
            string fctotal = "";

            //商品ai
            string ProTaxRate = "";//商品适用税率
            string ProTaxAmount = "";//商品安排额
            string ProInTaxPrice = "";//商品含税单价X3
            string ProInTaxTotal = "";//商品含税金额X3

            // Only goods rows contribute product ids. Repeated ids are skipped, so each ptypeid
            // appears once in the IN list.
            DataRow[] dataRow = dtDetail.Select(@" atypeid='0000100001'");
            List<string> pIds = new List<string>();

            foreach (var r in dataRow)
            {
                if (!pIds.Contains(r["ptypeid"].ToString()))
                {
                    pIds.Add(r["ptypeid"].ToString());
                }
            }
            // Loaded once for all goods rows; the loop below looks up PjobManCode in it for each
            // detail row.
            DataTable dtPtype = db.GetDataTable(@"select * from ptype where ptypeid in (" + pIds.ToJoinSqlString() + ")");
            int rowIndex = 1;

            // All detail rows are sent, including the discount row and any other non-goods rows,
            // not only the goods rows used for the product lookup. RowId and ColRowNo number them
            // from 1 in table order.
            for (int i = 0; i < dtDetail.Rows.Count; i++)
            {
                DataRow dtRow = dtDetail.Rows[i];
                RowId += splitStr + rowIndex.ToString();
                ColRowNo += splitStr + rowIndex.ToString();
                atypeid += splitStr + dtRow["atypeid"].ToString();
                btypeid += splitStr + dtRow["btypeid"].ToString();
                // etypeid is taken from the header for every row, so the copy's lines all carry
                // the header's employee.
                etypeid += splitStr + indexDr["etypeid"].ToString();
                ktypeid += splitStr + dtRow["ktypeid"].ToString(); ;
                ktypeid2 += splitStr + dtRow["ktypeid2"].ToString();
                kwtypeid += splitStr + dtRow["kwtypeid"].ToString();
                PtypeId += splitStr + dtRow["PtypeId"].ToString();
                Qty += splitStr + dtRow["Qty"].ToString();
                discount += splitStr + dtRow["discount"].ToString();
                DiscountPrice += splitStr + dtRow["DiscountPrice"].ToString();
                CostTotal += splitStr + dtRow["CostTotal"].ToString();
                CostPrice += splitStr + dtRow["CostPrice"].ToString();
                Blockno += splitStr + dtRow["Blockno"].ToString();
                goodsorderID += splitStr + dtRow["goodsorderID"].ToString();
                Price += splitStr + dtRow["Price"].ToString();
                total += splitStr + dtRow["total"].ToString();
                Prodate += splitStr + dtRow["Prodate"].ToString();
                TaxPrice += splitStr + dtRow["TaxPrice"].ToString();
                TaxTotal += splitStr + dtRow["TaxTotal"].ToString();
                Comment += splitStr + dtRow["Comment"].ToString();
                date += splitStr + dtRow["date"].ToString();
                usedtype += splitStr + dtRow["usedtype"].ToString();
                period += splitStr + dtRow["period"].ToString();
                Tax_total += splitStr + dtRow["tax_total"].ToString();
                tax += splitStr + dtRow["tax"].ToString();
                discounttotal += splitStr + dtRow["discounttotal"].ToString();
                dAssQty += splitStr + dtRow["AssQty"].ToString();
                dAssPrice += splitStr + dtRow["AssPrice"].ToString();
                dAssDiscountPrice += splitStr + dtRow["AssDiscountPrice"].ToString();
                dAssTaxPrice += splitStr + dtRow["AssTaxPrice"].ToString();
                dUnitRate += splitStr + dtRow["UnitRate"].ToString();
                nCostMode += splitStr + dtRow["CostMode"].ToString();
                unit += splitStr + dtRow["unit"].ToString();
                nOrderCode += splitStr + dtRow["OrderCode"].ToString();
                nOrderVchtype += splitStr + dtRow["OrderVchtype"].ToString();
                nOrderDlyCode += splitStr + dtRow["OrderDlyCode"].ToString();
                dInvoceTotal += splitStr + dtRow["InvoceTotal"].ToString();
                // Values the copy does not take from the row get fixed segments: szProjectid
                // "00001", nHandInputZero "0", and 0 for pgManCode, SnManCode and KwManCode.
                szProjectid += splitStr + "00001";
                RetailPrice += splitStr + dtRow["RetailPrice"].ToString();
                nHandInputZero += splitStr + "0";
                nPstatus += splitStr + dtRow["Pstutas"].ToString();
                nVipCardID += splitStr + dtRow["VipCardID"].ToString();
                nPromoVchCode += splitStr + dtRow["PromoVchCode"].ToString();
                dFeeTotal += splitStr + dtRow["FeeTotal"].ToString();
                dstuffTotal += splitStr + dtRow["stuffTotal"].ToString();
                dMenTotal += splitStr + dtRow["MenTotal"].ToString();
                dProdureTotal += splitStr + dtRow["ProdureTotal"].ToString();
                dInPrice += splitStr + dtRow["InPrice"].ToString();
                dInTotal += splitStr + dtRow["InTotal"].ToString();
                SideQty += splitStr + dtRow["SideQty"].ToString();

                pgManCode += splitStr + 0;
                SnManCode += splitStr + 0;
                KwManCode += splitStr + 0;
                //修改 install竟然没有拷贝此字段
                DataRow ptypeDataRow = dtPtype != null ? dtPtype.Select("ptypeid = '" + dtRow["PtypeId"].ToString() + "'").FirstOrDefault() : null;
                // Rows whose product is not in dtPtype, which includes every non-goods row, get 0.
                if (ptypeDataRow == null)
                {
                    PjobManCode += splitStr + 0;
                }
                else
                {
                    PjobManCode += splitStr + ptypeDataRow["PjobManCode"]?.ToString();
                }

                pgholqty += splitStr + dtRow["pgholqty"].ToString();
                dpgholInqty += splitStr + dtRow["pgholInqty"].ToString();
                ndlyorder += splitStr + dtRow["dlyorder"].ToString();
                // Empty values still get a separator, so every string has one segment per detail
                // row, matching the other columns.
                OrderuniqueID += splitStr;
                UsefulEndDate += splitStr + dtRow["UsefulEndDate"].ToString();
                GoodsBatchID += splitStr + dtRow["GoodsBatchID"].ToString();
                upNumber += splitStr + dtRow["upNumber"].ToString();
                szUbarcode += splitStr + dtRow["Ubarcode"].ToString();

                #region 仓储
                AcceptQty += splitStr + dtRow["AcceptQty"].ToString();
                AcceptPgHolQty += splitStr + dtRow["AcceptPgHolQty"].ToString();
                AcceptPhHolInQty += splitStr + dtRow["AcceptpgholInqty"].ToString();
                AcceptSideQty += splitStr + dtRow["AcceptSideQty"].ToString();

                uniqueID += splitStr;
                AssAcceptQty += splitStr + dtRow["AssAcceptQty"].ToString();
                sltypeid+= splitStr;
                sltypeid2 += splitStr;
                prodPrice += splitStr;
                otherTotal += splitStr;
                backqty += splitStr + dtRow["backqty"].ToString();

                // The copy keeps each row's currency id, rate and currency total as loaded.
                fctypeid += splitStr + dtRow["fctypeid"].ToString();
                fcrate += splitStr + dtRow["fcrate"].ToString();
                fctotal += splitStr + dtRow["fctotal"].ToString();

                //商品ai
                ProTaxRate += splitStr + dtRow["ProTaxRate"].ToString();//商品适用税率
                ProTaxAmount += splitStr + dtRow["ProTaxAmount"].ToString();//商品安排额
                ProInTaxPrice += splitStr + dtRow["ProInTaxPrice"].ToString();//商品含税单价X3
                ProInTaxTotal += splitStr + dtRow["ProInTaxTotal"].ToString();//商品含税金额X3

                #endregion

                rowIndex++;
            }
            // Every delimited string is bound here, after the loop, so all rows reach the
            // procedure in one call under the new vchcode.
            db.AddInParam("szRowId", RowId);
            db.AddInParam("vchcode", newVchcode);
            db.AddInParam("ColRowNo", ColRowNo);
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", btypeid);
            db.AddInParam("etypeid", etypeid);
            db.AddInParam("ktypeid", ktypeid);
            db.AddInParam("ktypeid2", ktypeid2);
            db.AddInParam("kwtypeid", kwtypeid);
            db.AddInParam("PtypeId", PtypeId);
            db.AddInParam("Qty", Qty);
            db.AddInParam("discount", discount);
            db.AddInParam("DiscountPrice", DiscountPrice);
            db.AddInParam("CostTotal", CostTotal);
            db.AddInParam("CostPrice", CostPrice);
            db.AddInParam("Blockno", Blockno);
            db.AddInParam("goodsorderID", goodsorderID);
            db.AddInParam("Price", Price);
            db.AddInParam("total", total);
            db.AddInParam("Prodate", Prodate);
            db.AddInParam("TaxPrice", TaxPrice);
            db.AddInParam("TaxTotal", TaxTotal);
            db.AddInParam("Comment", Comment);
            db.AddInParam("date", date);
            db.AddInParam("usedtype", usedtype);
            db.AddInParam("period", period);
            db.AddInParam("Tax_total", Tax_total);
            db.AddInParam("tax", tax);
            db.AddInParam("discounttotal", discounttotal);
            db.AddInParam("dAssQty", dAssQty);
            db.AddInParam("dAssPrice", dAssPrice);
            db.AddInParam("dAssDiscountPrice", dAssDiscountPrice);
            db.AddInParam("dAssTaxPrice", dAssTaxPrice);
            db.AddInParam("dUnitRate", dUnitRate);
            db.AddInParam("vchtype", vchtype);
            db.AddInParam("nCostMode", nCostMode);
            db.AddInParam("unit", unit);
            db.AddInParam("nOrderCode", nOrderCode);
            db.AddInParam("nOrderDlyCode", nOrderDlyCode);
            db.AddInParam("nOrderVchtype", nOrderVchtype);
            db.AddInParam("dInvoceTotal", dInvoceTotal);
            db.AddInParam("szProjectid", szProjectid);
            db.AddInParam("RetailPrice", RetailPrice);
            db.AddInParam("nHandInputZero", nHandInputZero);
            db.AddInParam("nPstatus", nPstatus);
            db.AddInParam("nVipCardID", nVipCardID);
            db.AddInParam("nPromoVchCode", nPromoVchCode);
            db.AddInParam("dFeeTotal", dFeeTotal);
            db.AddInParam("dstuffTotal", dstuffTotal);
            db.AddInParam("dMenTotal", dMenTotal);
            db.AddInParam("dProdureTotal", dProdureTotal);
            db.AddInParam("dInPrice", dInPrice);
            db.AddInParam("dInTotal", dInTotal);
            db.AddInParam("SideQty", SideQty);
            db.AddInParam("pgManCode", pgManCode);
            db.AddInParam("SnManCode", SnManCode);
            db.AddInParam("KwManCode", KwManCode);
            db.AddInParam("PjobManCode", PjobManCode);
            db.AddInParam("pgholqty", pgholqty);
            db.AddInParam("dpgholInqty", dpgholInqty);
            db.AddInParam("ndlyorder", ndlyorder);
            db.AddInParam("OrderuniqueID", OrderuniqueID);
            db.AddInParam("UsefulEndDate", UsefulEndDate);
            db.AddInParam("upNumber", upNumber);
            db.AddInParam("GoodsBatchID", GoodsBatchID);
            db.AddInParam("szUbarcode", szUbarcode);
            #region 仓储 关联状态信息
            db.AddInParam("AcceptQty", AcceptQty);
            db.AddInParam("AcceptPgHolQty", AcceptPgHolQty);
            db.AddInParam("AcceptPhHolInQty", AcceptPhHolInQty);
            db.AddInParam("AcceptSideQty", AcceptSideQty);

            db.AddInParam("uniqueID", uniqueID);
            db.AddInParam("AssAcceptQty", AssAcceptQty);
            db.AddInParam("sltypeid", sltypeid);
            db.AddInParam("sltypeid2", sltypeid2);
            db.AddInParam("prodPrice", prodPrice);
            db.AddInParam("otherTotal", otherTotal);
            db.AddInParam("backqty", backqty);

            db.AddInParam("fctypeid", fctypeid);
            db.AddInParam("fcrate", fcrate);
            db.AddInParam("fctotal", fctotal);
            
            db.AddInParam("ProTaxRate", ProTaxRate);
            db.AddInParam("ProTaxAmount", ProTaxAmount);
            db.AddInParam("ProInTaxPrice", ProInTaxPrice);
            db.AddInParam("ProInTaxTotal", ProInTaxTotal);
            #endregion


            db.AddReturnParam();
            // Z_InsertBakdly's return code is the result. A code of 0 or more also starts the
            // FcBakdly copy for the new bill, using the class VchType rather than the vchtype
            // argument.
            DataTable dt = db.GetDataTableByProc("Z_InsertBakdly");
            int code = db.GetReturnValue<int>();
            if (code >= 0)
            {
                this.addFcBakdly(db, newVchcode, VchType);
            }
            return code;
        }


        /// <summary>
        /// 判断是否启用外币
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual bool IsOpenFc(IDataBase db)
        {
            // True when the syscon row with [order]=125 has STATS 1. This row test differs from
            // the name-based one in addFcBakdly.
            if (db.GetDataRow("select * from syscon where [order]=125 and [STATS]=1") != null)
            {
                return true;
            }
            return false;
        }
        #endregion
        /// <summary>
        /// 按月统计未关联商城的销售订单数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Months are keyed by the first seven characters of the yyyy-mm-dd date. Bills whose
            // number appears in RaldalinNewOrder are excluded.
            string sql = @"select CONVERT(varchar(7),[date], 23) as [date],count(vchcode) as [count] 
                            from dlyndx a
                            where vchtype = 11
                            and CONVERT(date, [date]) >= '" + start.ToString("yyyy-MM-dd") + "' and CONVERT(date, [date]) <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.number )
                            group by CONVERT(varchar(7),[date], 23); ";
            // Each key is a yyyy-MM month string and each value that month's bill count; months
            // without bills have no key. Both bounds compare dates only, so the time of day on
            // start and end is ignored.
            return db.GetDataTable(sql).ToDictionary<string, int>(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }

        /// <summary>
        /// 试图修改订单支付状态信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetUnSyncOrderPaystate(IDataBase db, QueryOrderParam param)
        {
            // Paging happens in the procedure. Table 0 holds the page of orders, and the first
            // cell of table 1 holds the total row count, from which pageHelper derives the page
            // count.
            db.AddInParam("orderNo", param.OrderId);
            db.AddInParam("page", param.PageIndex);
            db.AddInParam("pageSize", param.PageSize);
            db.AddInParam("shopId", param.ShopId);
            DataSet ds = db.GetDataSetByProc(EnumProc.RALDALIN_OrderPayStateList.ToString());
            DataTable data = ds.Tables[0];
            int rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = data.ToEntitiyList<RaldalinNewOrder>(),
                pageCount = pageHelper.getPageCount(rowCount, param.PageSize),
                pageSize = param.PageSize,
                rowCount = rowCount
            };
        }

        public override OrderGetProductSalesHistoryPageResult GetProductSalesHistory(IDataBase db, RaldalinConfig cfg,
            OrderGetProductSalesHistoryParam param)
        {
           // The shop customer must map to an ERP customer. Otherwise CustomReportException is
           // thrown before the procedure runs.
           var  customer = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, cfg, param.ecCusId);
            if (customer==null){
                throw new CustomReportException("提供的客户信息有误，或者没有对应关系");
            }
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("ecSkuId", param.ecSkuId);
            db.AddInParam("erpBtypeId", customer.BtypeID);   
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("orderCode", param.orderCode);
            var ds = db.GetDataSetByProc(EnumProc.Raldalin_Order_GetProductSalesHistory.ToString());
            // A null or empty DataSet gives null rather than an empty page.
            if (ds==null|| ds.Tables==null|| ds.Tables.Count==0)
            {
                return null;
            }
            var result = new OrderGetProductSalesHistoryPageResult();
            result.list = ds.Tables[0].ToEntitiyList<OrderGetProductSalesHistoryResult>();
            // Table 1 is read without a count check, so the procedure has to return it along with
            // table 0. Its first cell is the total row count.
            result.total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            // The price summary in table 2 is optional. Without it, unit stays unset and the three
            // prices keep their defaults.
            if (ds.Tables.Count > 2 && ds.Tables[2] != null && ds.Tables[2].Rows != null && ds.Tables[2].Rows.Count > 0)
            {
                result.unit = ds.Tables[2].Rows[0]["unit"].ToString();
                result.averagePrice = ds.Tables[2].Rows[0]["averagePrice"].ToDecimalIfNull(0);
                result.maxPrice = ds.Tables[2].Rows[0]["maxPrice"].ToDecimalIfNull(0);
                result.minPrice = ds.Tables[2].Rows[0]["minPrice"].ToDecimalIfNull(0);
            }
            return result;

        }

        /// <summary>
        /// The ERP's default tax rate (sysdata SysDefTax, a percentage such as 13), 0 when unset.
        /// </summary>
        public virtual decimal GetOrderTax(IDataBase db)
        {
            // Rows with a blank SubValue are skipped, and when no row is left, ISNULL gives 0.
            string sql = "select ISNULL((select top 1 SubValue from sysdata where SubName='SysDefTax' and SubValue!=''),0)";
            return db.GetDecimal(sql);
        }
    }
}
