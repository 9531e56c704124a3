/*
 * Turns shop orders and return orders into draft ERP bills, and answers the list, cancel, stop and
 * red-word queries that run against the ERP bill tables. Sales go ImportOrder → addErpOrder, once
 * per order. addErpOrder resolves settings, builds the header, item lines and freight line with
 * addOrderIndex, addOrderDetail and addOrderDetailDlyFee, then saves through toS3API. Only after
 * the ERP accepts the bill does it write the relation row and log inside a transaction. Returns
 * follow the same pattern through addErpReturnedOrder, addReturnedOrderIndex,
 * addReturnedOrderDetail and ToS3APISaleBack. Every query gets its parameters from AddInParam
 * calls made just before it on the shared IDataBase, so a parameter must be added right before the
 * query that reads it.
 */
#region

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

#endregion

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// Methods marked override fill in members declared by IOrder. The rest are virtual or private
    /// steps that the import paths call in a fixed order, so a subclass can replace one step, such
    /// as unit matching or the SDK call, without touching the flow.
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>
        /// Bill type used by the sales duplicate check, written into every imported sale header,
        /// and used as a filter by the cancel, delete and monthly count queries. Changing it moves
        /// all of these together.
        /// </summary>
        public const int billtype = 11;
        /// <summary>
        /// Bill type, as a string, used only for the duplicate check on return bills.
        /// addReturnedOrderIndex writes the number 45 into the header directly, so the two values
        /// must stay equal.
        /// </summary>
        public const string returnedBilltype = "45";
        /// <summary>
        ///     赠品单据类型
        /// </summary>
        public const string GiveBillType = "139";

        /// <summary>
        /// Uses cfg.currentDB when one is set, so several calls can share one database object and
        /// its transaction. Otherwise it opens the database for the shop, keyed by shopID as a
        /// string. The cast throws if currentDB holds something that is not an IDataBase.
        /// </summary>
        protected virtual IDataBase getCurrentDB(RaldalinConfig cfg)
        {
            if (cfg.currentDB != null)
            {
                return (IDataBase) cfg.currentDB;
            }

            return DataBaseHelper.GetDB(cfg.shopID.ToString());
        }

        /// <summary>
        ///     返回账套期初年份值
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Reads the first SubValue of the 'period' entry in sysdata. No row gives "0", and any
            // exception is logged as an error and also gives "0", so a caller cannot tell an empty
            // setting from a failed read.
            try
            {
                string       sql  = "select top 1 SubValue from sysdata where SubName='period'";
                DataTable dt = db.GetDataTable(sql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return "0";
                }

                return dt.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }
        }

        /// <summary>
        ///     获取最新的货位编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        public virtual string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            // Returns the CargoID of the first Bas_CargoType row for the warehouse, or "1" when
            // the warehouse has none. addErpOrder calls it once for the header warehouse, and
            // addOrderDetail calls it again for each line's warehouse.
            db.AddInParam("ktypeid", ktypeid);
            string sql = "select top 1 CargoID from Bas_CargoType where KID=@ktypeid";
            DataTable catgoryTable = db.GetDataTable(sql);
            if (catgoryTable == null || catgoryTable.Rows.Count == 0)
            {
                return "1";
            }

            return catgoryTable.Rows[0]["CargoID"].ToString();
        }

        /// <summary>
        ///     获取商品基本单位ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            // The join keeps only the assist unit that equals the product's baseUnitId, so the
            // result holds at most the base-unit rows. Rate and baseUnitId are selected, but the
            // DataTable overload reads only UnitsId.
            string sql = @"select p1.UId as UnitsId,p1.UnitRate as Rate,p2.baseUnitId 
                            from Bas_PType_Unit_Assist p1
                            inner join  Bas_ptype p2 on p1.PID=p2.PID and p2.baseUnitId=p1.UId
                            WHERE p2.PID=@ptypeid";
            DataTable dt = db.GetDataTable(sql);
            return GetCurrentPtypeUnitID(dt);
        }

        /// <summary>
        /// Reads UnitsId from the first row and returns "0" for a null or empty table.
        /// addOrderDetail passes the product's filtered Ext1 rows here, so that table must have a
        /// UnitsId column too.
        /// </summary>
        public virtual string GetCurrentPtypeUnitID(DataTable dt)
        {
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }

            return dt.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        ///     获取商品启用的多单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public virtual DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            // Lists only enabled units (IsUse=1) with their name, rate and base flag under the
            // column names that GetPtypeUnit filters on. An empty result becomes null, so callers
            // test for null, not for zero rows.
            DataTable dt = db.GetDataTable(@"select  p1.UId as UnitsId,p1.UnitRate as Rate,Pu.FullName as unit,p1.IsBaseUnit as IsDefaultUnit,p1.IsUse
                        from Bas_PType_Unit_Assist p1
                        inner JOIN Bas_PType_Unit pu on p1.UId=pu.UId
                        where p1.IsUse=1 and p1.PID=@ptypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }

            return dt;
        }

        public virtual PtypeUnitAdpterResult GetPtypeUnit(IDataBase db, RaldalinConfig cfg, DataTable dtMUnit, string baseUnitId,
                                                          OrderDetailResult orderDetail)
        {
            // Configuration picks the strategy. When OrderImportUtil.isMatchUnit is true, the
            // order line's unit is matched by name and rate. Otherwise the product's default unit
            // is used and the line's unit is ignored.
            if (OrderImportUtil.isMatchUnit(cfg))
            {
                return GetPtypeUnit(db, dtMUnit, baseUnitId, orderDetail);
            }
            else
            {
                string     maxUnit = orderDetail.maxUnit;
                DataTable dtM   = dtMUnit;
                // Starting result: the base unit with rate 1 and the line quantity, where null
                // becomes 0. It is returned unchanged when the product has no unit rows or none is
                // flagged as default.
                var        r       = new PtypeUnitAdpterResult
                                     {
                                         unit = "",
                                         unitId = baseUnitId,
                                         Rate = 1,
                                         qty = orderDetail.qty.ToDecimalIfNull(0),
                                         baseUnitId = baseUnitId
                                     };
                if (dtM == null || dtM.Rows.Count == 0)
                {
                    return r;
                }
                {
                    // Takes the first row flagged IsDefaultUnit. For example, a default 'box' with
                    // rate 12 replaces the base unit and sets Rate to 12, while qty stays the
                    // order quantity and baseUnitId stays the base unit.
                    DataRow[] drs = dtM.Select(" IsDefaultUnit='1' ");
                    if (drs != null && drs.Length != 0)
                    {
                        r.unit   = drs[0]["unit"].ToString();
                        r.unitId = drs[0]["UnitsId"].ToString();
                        r.Rate   = drs[0]["Rate"].ToString().ToDecimalIfNull(0);
                        return r;
                    }
                }
                return r;
            }
        }


        /// <summary>
        ///     按订单明细的单位匹配商品单位，匹配不到时取默认单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtMUnit"></param>
        /// <param name="baseUnitId"></param>
        /// <param name="orderDetail"></param>
        /// <returns></returns>
        public virtual PtypeUnitAdpterResult GetPtypeUnit(IDataBase db, DataTable dtMUnit, string baseUnitId,
                                                          OrderDetailResult orderDetail)
        {
            string     maxUnit = orderDetail.maxUnit;
            DataTable dtM   = dtMUnit;
            // Same starting result as the other overload: base unit, rate 1, order quantity with
            // null as 0. A null or empty unit table returns it at once.
            var r = new PtypeUnitAdpterResult
                    {
                        unit = "",
                        unitId = baseUnitId,
                        Rate = 1,
                        qty = orderDetail.qty.ToDecimalIfNull(0),
                        baseUnitId = baseUnitId
                    };
            if (dtM == null || dtM.Rows.Count == 0)
            {
                return r;
            }


            {
                // A row is accepted only when its name equals the line's maxUnit and its rate
                // equals maxUnitRate, both read with 0 for empty values. Example: the line says
                // 'box' at rate 12. A 'box' row at rate 12 is used, but a 'box' row at rate 10 is
                // rejected and the default unit is tried next.
                DataRow[] drs = dtM.Select(" unit='" + maxUnit + "' ");
                if (drs != null && drs.Length != 0 &&
                    drs[0]["Rate"].ToString().ToDecimalIfNull(0) == orderDetail.maxUnitRate.ToDecimalIfNull(0))
                {
                    r.unit   = drs[0]["unit"].ToString();
                    r.unitId = drs[0]["UnitsId"].ToString();
                    r.Rate   = drs[0]["Rate"].ToString().ToDecimalIfNull(0);
                    return r;
                }
            }
            {
                // Used when the name or the rate does not match: the first unit flagged as
                // default. If there is none, the base unit with rate 1 is returned.
                DataRow[] drs = dtM.Select(" IsDefaultUnit='1' ");
                if (drs != null && drs.Length != 0)
                {
                    r.unit   = drs[0]["unit"].ToString();
                    r.unitId = drs[0]["UnitsId"].ToString();
                    r.Rate   = drs[0]["Rate"].ToString().ToDecimalIfNull(0);
                    return r;
                }
            }
            return r;
        }

        /// <summary>
        ///     判断当前票据是否已经存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string _billType)
        {
            // Finds Bill_SaleIndex rows with the trimmed code and the given bill type and returns
            // the table as is. Callers read any row as "already imported", for both sales (11) and
            // returns (45). A null billCode throws on Trim.
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", _billType);
            DataTable dt =
                db.GetDataTable("select billcode from Bill_SaleIndex where BillCode=@billcode " +
                                " and BillType=@BillType");
            return dt;
        }

        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype) {
            // Returns the AtypeId of the first BillAtype row for the bill type and branch, or an
            // empty string when no row exists.
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            DataTable dt =
                db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype" +
                                " and StypeId=@_stypeid ");
            if (dt == null || dt.Rows.Count == 0) {
                return "";
            }
            return dt.Rows[0]["AtypeId"].ToString();

        }

        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId,
                                                      List<OrderIndexResult> orders)
        {
            // The returned counters add up to the number of orders. existCount starts at 0 because
            // it is an int field that is not set here.
            var result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount    = 0;

            // A null or empty list returns zeroed counters and fires no events.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            for (int i = 0, k = orders.Count; i < k; i++)
            {
                // Orders are handled one at a time, in list order. Each import runs addErpOrder
                // through MutexHelper.GetMutexExec with the order ID as the key, and the string it
                // returns is sorted: "1" success, "" already present, anything else failure.
                var d1 = new MutexHelperAction(addErpOrder);
                string r = MutexHelper.GetMutexExec(orders[i].orderID, d1, cfg, JobbatchId, orders[i]);
                switch (r)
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
                // An order that already exists is reported to callEvent as a success. Example:
                // results "1", "" and "0" count 1 success, 1 existing and 1 failure, and fire
                // events true, true, false.
                bool isSuccess = r == "1" || r == "";
                callEvent(cfg, orders[i], isSuccess);
            }

            return result;
        }

        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // Batch overload: an empty ERP number makes addOrderIndex derive the bill code through
            // OrderImportUtil.getErpNumber.
            return addErpOrder(cfg, JobbatchId, order, "");
        }

        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // Returns "1" on success and "" when a bill with the same code and type already
            // exists. It returns "0" or an ERP message on failure. Settings are resolved first
            // because the header and lines read the final erpcfg values.
            var  raldalinOrderLog = new RALDALINOrderLogDal();
            IDataBase db = getCurrentDB(cfg);
            try
            {
                // Without ERP base settings nothing can be built, so the order is logged with
                // status 2 and "0" is returned. No transaction has started yet.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db,cfg);
                if (erpcfg == null)
                {
                    raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", db);
                    return "0";
                }
                // When the shop user maps to an ERP Btype, its IDs replace the configured
                // defaults. An EtypeID on that record is resolved into EtypeInfo, and
                // addOrderIndex prefers that over the default handler.
                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, cfg.shopID, order);
                if (btypeInfo != null && !string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    erpcfg.BTypeId  = btypeInfo.BtypeID;
                    erpcfg.BTypeId2 = btypeInfo.BtypeID2;
                }
                if (btypeInfo != null && !string.IsNullOrWhiteSpace(btypeInfo.EtypeID))
                {
                    btypeInfo.EtypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetEmployeeInfoByErec(db, btypeInfo.EtypeID);
                }
                // Settings are finalized before the cargo lookup because the cargo depends on the
                // final KTypeId. The header cargo is used by the freight line.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btypeInfo, cfg, order);
                ///获取货位
                erpcfg.CargoID = GetCurrentCargoID(db, erpcfg.KTypeId);
                // The caller's order object is changed in place: createTime becomes midnight of
                // its date. addOrderIndex and addOrderDetail then read the same normalized value.
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                string errorMsg = "";
                // A null header means the bill code is already in Bill_SaleIndex. Returning ""
                // makes callers count the order as existing, and no log entry is written.
                var fxOrder = addOrderIndex(db, cfg, erpcfg, order, ErpOrderNo);
                if (fxOrder == null)
                {
                    return "";
                }
                List<FxERPS3OrderDetail> details = addOrderDetail(db, cfg, erpcfg, order.orderItems
                                                                  , order.createTime.ToDateTimeIfNull(), out errorMsg);

                // Failure is decided by the error text, not by the list. addOrderDetail returns
                // null together with a message for a missing mapping or a zero unit rate.
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, errorMsg, 2, "0", db);
                    return "0";
                }

                // The freight line is added after the item lines, so the Details.Count that
                // toS3API reads includes it.
                FxERPS3OrderDetail dlyFeeDetail = addOrderDetailDlyFee(db, cfg, erpcfg, order
                                                                       , order.createTime.ToDateTimeIfNull());
                if (dlyFeeDetail != null)
                {
                    details.Add(dlyFeeDetail);
                }
                fxOrder.Details = details;

                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = toS3API(db, cfg, fxOrder);


                // A null Result means the SDK call did not produce a saved bill. The first SDK
                // error message is logged if there is one; otherwise a generic text is logged.
                if (result.Result == null)
                {
                    string error = "订单导入失败";
                    if (result.Errors != null && result.Errors.Count > 0)
                    {
                        error = result.Errors[0].ErrorMessage;
                    }
                    raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, error, 2, "0", db);
                    return "0";
                }
                // A BillNumberid below 1 means the ERP did not assign a bill number. The ERP
                // message itself is returned, and callers count any value other than "1" and "" as
                // a failure, so it counts as one unless the message is empty.
                if (result.Result.BillNumberid < 1)
                {
                    string error = result.Result.Message;
                    raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, error, 2, "0", db);
                    return error;
                }
                // The transaction starts only after the ERP save. A rollback here undoes only the
                // relation row and the log writes made after BeginTransaction.
                db.BeginTransaction();
                var raldalinOrderDal = new RaldalinOrderDal();
                // The relation ties the shop order to ErpOrderNo, which is empty on the batch
                // path. Cancel, repair and sync queries later join on this relation.
                bool sucRelation = raldalinOrderDal.addRelation(db, cfg.shopID, order, ErpOrderNo);
                if (!sucRelation)
                {
                    db.RollbackTransaction();
                    raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", db);
                    return "0";
                }
                raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                db.CommitTransaction();

                return "1";
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while building the lines or the freight
                // unit, is rolled back and logged with status 3 plus its message, and "0" is
                // returned. The finally block runs DestroyTransaction on every path.
                db.RollbackTransaction();
                raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0", db);
                return "0";
            }
            finally
            {
                db.DestroyTransaction();
            }
        }

        protected virtual FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> toS3API(IDataBase db, RaldalinConfig cfg,
                                                                                      FxERPS3OrderIndex fxS3Order)
        {
            // When the Sys_Userconfig switch is on, CheckIndex is set to the number of detail
            // lines including freight; for example, three items plus freight give 4. Otherwise it
            // keeps the 0 set by addOrderIndex. The SDK is then configured for the shop and
            // SaleBillSave is called.
            if (Alertsalepriceundergoodsstocks(db))
            {
                fxS3Order.CheckIndex = fxS3Order.Details.Count;
            }
            var fxS3SDK = new IxsaVanS3SDK(new IxsaVanS3Helper().GetFxSDKCfgInfo(db, cfg.shopID));
            return fxS3SDK.SaleBillSave(fxS3Order);
        }


        /// <summary>
        /// 订单信息头部
        /// </summary>
        /// <returns></returns>
        public virtual FxERPS3OrderIndex addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg
                                                       , OrderIndexResult index, string ErpOrderNo = "")
        {
            string billcode = ErpOrderNo;
            // An explicit ERP number, as passed by ImportWaveOrder, is used as is. Otherwise
            // OrderImportUtil.getErpNumber derives the code from the order ID and the shop ID.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                billcode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            var dtExists = ExistsBill(db, billcode, billtype.ToString());

            // Returning null is the "already imported" signal that addErpOrder turns into "".
            if (null != dtExists && dtExists.Rows.Count > 0)
            {
                return null;
            }
            // The comment text is built with a 255 limit by OrderImportUtil.GetCommentStr, while
            // Explain carries the bill code.
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);

            var fxorder = new FxERPS3OrderIndex
                          {
                              BillCode = billcode, SID = erpcfg.STypeId.ToInt32IfNull(), SFullName = "默认分支机构"
                          };
            // The handler resolved from the shop user is preferred over the configured ETypeId.
            // The department below follows the same rule with DtypeInfo and DTypeId.
            fxorder.EID       = erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId;
            fxorder.EFullName = "经手人";

            fxorder.BillNumberId    = -1;
            fxorder.BillType        = billtype;
            fxorder.KOutID          = erpcfg.KTypeId;
            fxorder.KOutFullName    = "出货仓库";
            // The DateTime.Now argument is the fallback when createTime is empty. Only the date
            // part is sent.
            fxorder.BillDate        = index.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd");
            fxorder.AID             = null;
            fxorder.Maker           = erpcfg.EtypeId2.ToInt32IfNull();
            fxorder.MakerName       = "线上用户";
            fxorder.DID             = erpcfg.DtypeInfo?.Drec ?? erpcfg.DTypeId;
            fxorder.DFullName       = "部门";
            // Bills are saved as drafts. delErpOrder and the cancel queries find deletable bills
            // through draft=1.
            fxorder.Draft           = true;
            fxorder.Comment         = comment;
            fxorder.Explain         = billcode;
            fxorder.CheckIndex      = 0;
            fxorder.BID             = erpcfg.BTypeId;
            fxorder.DealBID         = erpcfg.BTypeId2;
            fxorder.DealBName       = "结算单位:" + index.userName;
            fxorder.BFullName       = index.userName;
            fxorder.CID             = 1;
            fxorder.CFullName       = "人民币";
            fxorder.Tax             = 0;
            fxorder.Discount        = 1;
            fxorder.Rate            = 1;
            fxorder.TotalQty        = index.itemsQty;
            // Preference money is the promotion fee plus the coupon face value; for example,
            // pmtFee 5 and coupon 10 give 15. The items fee fills the total and discount fields
            // and their N copies, with tax 0, discount 1 and rate 1.
            fxorder.PreferenceMoney = index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0);
            fxorder.NPreferenceMoney = fxorder.PreferenceMoney;
            fxorder.TotalMoney       = index.itemsFee;

            fxorder.NTotalMoney     = index.itemsFee;
            fxorder.DiscountMoney   = index.itemsFee;
            fxorder.NDiscountMoney  = index.itemsFee;
            fxorder.TotalInMoney    = null;
            fxorder.NTotalInMoney   = null;

            fxorder.MultAType              = null;
            fxorder.ServiceDiscountMoney   = 0;
            fxorder.NServiceDiscountMoney  = 0;
            fxorder.PrePriceNum            = 1;
            fxorder.CostSale               = false;
            return fxorder;
        }



        public virtual List<FxERPS3OrderDetail> addOrderDetail(IDataBase db, RaldalinConfig cfg,RaldalinConfigErp erpcfg
            ,List<OrderDetailResult> details
            ,DateTime BillDate, out string errorMsg)
        {
            // Storage relations and the product mappings for all lines are loaded once before the
            // loop. Each line is then matched in memory by EcShopSkuID.
            List<RaldalinStorageRelations> klist = OrderImportUtil.GetKTypeList(db, cfg, details);

            PtypeQuery ptypeQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var ptypes = ptypeQuery.ptype.ToEntitiyList<PtypeInfo>();
            var stock = SyncFactory.GetStock(cfg.shopID.ToString());
            var orderDetails = new List<FxERPS3OrderDetail>();
            errorMsg = "";

            for (int i = 0, j = details.Count; i < j; i++)
            {
                // The first problem stops the whole order: null is returned with errorMsg set, and
                // lines built so far are dropped. A line whose SKU has a mapping with an empty
                // PtypeID gets a different message.
                var pti = ptypes.Find(x => x.EcShopSkuID == details[i].skuId);
                if (pti == null)
                {
                    errorMsg = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                if (string.IsNullOrEmpty(pti.PtypeID))
                {
                    errorMsg = "商品：【" + details[i].skuName + "】未在erp中查询到";
                    return null;
                }
                var orderDetail = new FxERPS3OrderDetail();

                //获取单位中对应的ERP信息，如果没有找到，取默认单位
                DataTable ptypeUnitTable = ptypeQuery.ptypeUnits.FilterDataTable("ptypeid='" + pti.PtypeID + "'");
                // Both tables are filtered from the batch query by PtypeID. The unit rows feed
                // GetPtypeUnit, and the Ext1 rows give the base unit id, or "0" when the product
                // has none.
                DataTable ptypeJsonTable = ptypeQuery.Ext1.FilterDataTable("ptypeid='" + pti.PtypeID + "'");
                string    bUnitId        = GetCurrentPtypeUnitID(ptypeJsonTable);

                // u holds the unit id, rate and base unit chosen according to configuration. Its
                // baseUnitId, not bUnitId, becomes the line's UID below.
                PtypeUnitAdpterResult u = GetPtypeUnit(db, cfg, ptypeUnitTable, bUnitId, details[i]);


                string unitId = "0";
                string maxQty = "1";

                decimal rate = 1;
                string baseUnitId = u.baseUnitId;//基本单位
                rate   = u.Rate;

                // A rate of 0, including an empty rate read with ToDecimalIfNull(0), stops the
                // order with an error that names the SKU.
                if (rate==0)
                {
                    errorMsg = "商品：【" + details[i].skuName + "】的单位换算关系为0";
                    return null;
                }
                unitId = u.unitId;
                // maxQty passes through a two-decimal string, for example 1.5 becomes "1.50", and
                // is parsed back into MQty below.
                maxQty = u.maxQty.ToString("0.00");

                //获取货位
                string ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, klist, details[i].StorageId);


                // The warehouse is resolved per line from the line's StorageId and the storage
                // relations, so lines can go to different warehouses. The cargo is then looked up
                // for that warehouse, not the header's.
                string currentCargoid = GetCurrentCargoID(db, ktypeid);
                // Batch lookup parameters for this product, warehouse and branch. The result gives
                // the batch number and dates set below.
                var op =  new QueryGoodsBatchParam();
                op.cfg = cfg;
                op.ptypeId = pti.PtypeID;
                op.ktypeId = ktypeid;
                op.stypeid = erpcfg.STypeId;

                // OrderTaxHelper computes every price, discount and tax figure for the line from
                // the order line, product, config and chosen unit. Each N-prefixed field below
                // repeats its plain counterpart.
                var taxr  = new OrderTaxHelper(details[i], pti,cfg, u);
                string tax = taxr.tax.ToString();



                // __RowIndex is the line's position in the order items, starting at 0. The freight
                // line relies on this numbering.
                orderDetail.__RowIndex = i;
                orderDetail.KID        = ktypeid;
                orderDetail.KFullName  = "仓库";
                orderDetail.EID        = erpcfg.ETypeId;
                orderDetail.EUserCode  = "001";
                orderDetail.EFullName  = "职员";
                orderDetail.UID        = u.baseUnitId;
                orderDetail.CargoID    = currentCargoid;
                orderDetail.CargoFullName = "默认货位";
                orderDetail.MUID    = unitId;
                orderDetail.MQty    = maxQty.ToDecimalIfNull();
                orderDetail.MUnitRate    = rate;
                orderDetail.BillNumberId = null;
                orderDetail.PID          = pti.PtypeID;
                orderDetail.UserCode     = details[i].skuNo;
                orderDetail.FullName     = details[i].skuName;
                orderDetail.CostingMethod = pti.ext1.ToInt32IfNullOrEmpty();
                orderDetail.Qty           = details[i].qty.ToDecimalIfNull();
                orderDetail.Discount       = taxr.disCount;
                orderDetail.GoodsCostPrice = -1;

                GoodsBatchQuery bi = stock.GetGoodsBatchInfo(db, op);
                orderDetail.GoodsNumber = bi.JobNumber;
                orderDetail.ValidDate   = bi.UsefulEndDate;//过期日期
                orderDetail.ProduceDate = bi.OutFactoryDate;//生产日期
                orderDetail.Price       = taxr.Price;//明细项折扣后单价
                orderDetail.NPrice      = taxr.Price;
                orderDetail.MPrice      = taxr.MPrice;//多单位价格，=单价*多单位换算率
                orderDetail.NMPrice     = taxr.MPrice;
                orderDetail.Total       = taxr.Money;//商品明细项小计=折扣后单价*数量
                orderDetail.NTotal      = taxr.Money;
                orderDetail.DiscountPrice    = taxr.disPrice;
                orderDetail.MDiscountPrice   = taxr.MdisPrice;//商品明细项折扣后多单位单价=折扣率*多单位换算率
                orderDetail.NDiscountPrice   = taxr.disPrice;
                orderDetail.NMDiscountPrice  = taxr.MdisPrice;
                orderDetail.DiscountTotal    = taxr.disMoney;//商品明细项折扣额
                orderDetail.NDiscountTotal   = taxr.disMoney;
                orderDetail.TaxPrice         = taxr.TaxedPrice;// 项含税单价，=折扣后单价；
                orderDetail.NTaxPrice        = taxr.TaxedPrice;
                orderDetail.MTaxPrice        = taxr.MTaxedPrice;//项多单位单价，=项单价*多单位换算率；
                orderDetail.NMTaxPrice       = taxr.MTaxedPrice;
                orderDetail.TaxMoney         = taxr.TaxMoney;//当前行税额
                orderDetail.NTaxMoney        = taxr.TaxMoney;
                orderDetail.TaxTotal         = taxr.TaxedMoney;//当前行价税合计
                orderDetail.NTaxTotal        = taxr.TaxedMoney;
                // Lines whose productType is "1" are sent as gift lines.
                orderDetail.IsGift           = details[i].productType == "1";
                orderDetail.IsService        = false;
                orderDetail.FloatQty         = -1;
                orderDetail.FloatUID         = -1;
                orderDetail.FloatQty         = 0;
                orderDetail.OrderBillID      = -1;
                orderDetail.GoodsCostPrice   = -1;
                orderDetail.ReferCostPrice   = 0;
                orderDetail.EntryCode        = "";
                orderDetail.PriceSource      = "线上销售";
                orderDetail.PriceStyle       = "0";
                orderDetail.PriceDetailID    = "0";
                orderDetails.Add(orderDetail);
            }
            return orderDetails;
        }

        public virtual FxERPS3OrderDetail addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg
                                                               , OrderIndexResult index, DateTime BillDate)
        {
            decimal dlyFee = index.dlyFee.ToDecimalIfNull();
            // No freight line is built when extCfg is missing, no freight product id is set, or
            // the fee is zero or negative. A null return leaves the detail list as it is.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return null;
            }
            string ptypeid = cfg.extCfg.dlyFeePrec;

            // 获取运费商品单位ID
            string bUnitId = GetCurrentPtypeUnitID(db, ptypeid);
            // The base unit and the enabled units of the freight product are both read. With no
            // enabled units, the base unit is used with quantity 1 and rate 1.
            DataTable ptypeUnitTable = GetCurrentPtypeMUnitID(db, ptypeid);
            string unitId = "0";
            string maxQty = "1";
            string rate = "1";

            if (ptypeUnitTable == null || ptypeUnitTable.Rows.Count == 0)
            {
                unitId  = bUnitId;
                maxQty  = "1";
                rate    = "1";
            }
            else
            {
                // With enabled units, the first returned row is used whatever its default flag,
                // and MQty is 1 divided by its rate at two decimals; for example, rate 12 gives
                // 0.0833 and "0.08". A rate of 0 makes the division throw, which addErpOrder
                // catches and logs as an exception.
                unitId  = ptypeUnitTable.Rows[0]["unitsid"].ToString();
                maxQty  = ("1".ToDecimal() / decimal.Parse(ptypeUnitTable.Rows[0]["Rate"].ToString())).ToString("0.00", "", 0);
                rate    = ptypeUnitTable.Rows[0]["Rate"].ToString();
            }

            var erpOrderDetail = new FxERPS3OrderDetail();
            // Row index is the item count plus one; for example, three items with indexes 0 to 2
            // put freight at 4.
            erpOrderDetail.__RowIndex   = index.orderItems.Count() + 1;
            // Freight is booked to the header warehouse and its cargo, not to a per-line
            // warehouse.
            erpOrderDetail.KID          = erpcfg.KTypeId;
            erpOrderDetail.KFullName    = "仓库";
            erpOrderDetail.EID          = erpcfg.ETypeId;
            erpOrderDetail.EUserCode    = "001";
            erpOrderDetail.EFullName            = "职员";
            erpOrderDetail.UID                  = bUnitId;
            erpOrderDetail.CargoID              = erpcfg.CargoID;
            erpOrderDetail.CargoFullName        = "默认货位";
            erpOrderDetail.MUID                 = unitId;
            erpOrderDetail.MQty                 = maxQty.ToDecimalIfNull();
            erpOrderDetail.MUnitRate            = rate.ToDecimalIfNull();
            erpOrderDetail.BillNumberId         = null;
            erpOrderDetail.PID                  = ptypeid;
            erpOrderDetail.UserCode             = "yfsp";
            erpOrderDetail.FullName             = "运费商品";
            erpOrderDetail.CostingMethod        = 0;
            // Quantity and discount are both 1, so every price, total and tax-inclusive field
            // equals the fee, and tax money is 0.
            erpOrderDetail.Qty                  = 1;
            erpOrderDetail.Discount             = 1;
            erpOrderDetail.GoodsCostPrice       = -1;
            erpOrderDetail.GoodsNumber          = "";
            erpOrderDetail.ValidDate            = "";
            erpOrderDetail.ProduceDate          = "";
            erpOrderDetail.Price                = dlyFee;
            erpOrderDetail.NPrice               = dlyFee;
            erpOrderDetail.MPrice               = dlyFee;
            erpOrderDetail.NMPrice              = dlyFee;
            erpOrderDetail.Total                = dlyFee;
            erpOrderDetail.NTotal               = dlyFee;
            erpOrderDetail.DiscountPrice        = dlyFee;
            erpOrderDetail.MDiscountPrice       = dlyFee;
            erpOrderDetail.NDiscountPrice       = dlyFee;
            erpOrderDetail.NMDiscountPrice      = dlyFee;
            erpOrderDetail.DiscountTotal        = dlyFee;
            erpOrderDetail.NDiscountTotal       = dlyFee;
            erpOrderDetail.TaxPrice             = dlyFee;
            erpOrderDetail.NTaxPrice            = dlyFee;
            erpOrderDetail.MTaxPrice            = dlyFee;
            erpOrderDetail.NMTaxPrice           = dlyFee;
            erpOrderDetail.TaxMoney             = 0;
            erpOrderDetail.NTaxMoney            = 0;
            erpOrderDetail.TaxTotal             = dlyFee;
            erpOrderDetail.NTaxTotal            = dlyFee;
            erpOrderDetail.IsGift               = false;
            erpOrderDetail.IsService            = false;
            erpOrderDetail.FloatQty             = -1;
            erpOrderDetail.FloatUID             = -1;
            erpOrderDetail.FloatQty             = 0;
            erpOrderDetail.OrderBillID          = -1;
            erpOrderDetail.GoodsCostPrice       = -1;
            erpOrderDetail.ReferCostPrice       = 0;
            erpOrderDetail.EntryCode            = "";
            erpOrderDetail.PriceSource          = "线上销售";
            erpOrderDetail.PriceStyle           = "0";
            erpOrderDetail.PriceDetailID        = "0";
            return erpOrderDetail;
        }

        public virtual string SubOrderCommentLength(string comment, int length)
        {
            // Length is measured in Encoding.Default bytes, not characters. Text within the limit
            // is returned unchanged. When text is cut, the first length bytes are decoded and one
            // more character is always removed, so "abcdef" with length 4 gives "abc".
            string strRevalue = Encoding.Default.GetByteCount(comment) > length
                                    ? Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length)
                                    : comment;
            //判断截取后，是否str的最后一个字符被截断了。假如已经被截断，则去除得到的strRevalue的最后一个字符
            return Encoding.Default.GetByteCount(comment) > length
                       ? strRevalue.Substring(0, strRevalue.Length - 1)
                       : strRevalue;
        }

        public override DataTable GetErpOrderCustomFields(IDataBase db, List<string> erpOrders)
        {   //获取空表，实际用以返回空表带列名
            // Every unioned select must produce the same number of columns as this one: a blank
            // BillCode plus all Bill_SaleIndex_UserDefine columns. Each UserDefineIndexTable
            // listed in Sys_BillName therefore has to match that layout.
            string       slqUnion = "select top 0 '' BillCode,* from Bill_SaleIndex_UserDefine ";
            // Sys_BillName maps a bill type to its index table and its user-defined index table.
            // Those table names are put straight into each select.
            DataTable billNamedt = db.GetDataTable("select * from Sys_BillName");
            int paramIndex = 0;
            foreach (string innerErpOrder in erpOrders)
            {
                // Each entry must be "billcode|billtype". Entries without exactly one separator,
                // and bill types missing from Sys_BillName, are skipped without error.
                string[] arrOrderAndType = innerErpOrder.Split('|');
                if (arrOrderAndType.Length == 2)
                {
                    DataRow[] drBillName = billNamedt.Select("BillType=" + arrOrderAndType[1]);
                    if (drBillName != null && drBillName.Length > 0)
                    {
                        // Parameters are numbered only for accepted entries; for example, "A|11",
                        // "bad" and "B|45" produce billCode0/billType0 and billCode1/billType1.
                        string codeParam = "billCode" + paramIndex;
                        string typeParam = "billType" + paramIndex;
                        db.AddInParam(codeParam, arrOrderAndType[0]);
                        db.AddInParam(typeParam, arrOrderAndType[1]);
                        slqUnion += $@" union all select a.BillCode,b.* from {drBillName[0]["IndexTable"]} a left join {drBillName[0]["UserDefineIndexTable"]} b on a.BillNumberId=b.BillNumberID and a.BillType = b.BillType where a.BillCode = @{codeParam} and a.billtype = @{typeParam} ";
                        paramIndex++;
                    }
                }
            }
            return db.GetDataTable(slqUnion);
        }

        /// <summary>
        /// 添加预订订单的赠品单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public string AddGiveBill(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            var  giftDetails = order.orderItems.Where(q => q.productType == "1").ToList();
            if (giftDetails!= null)
            {
                var count = giftDetails.Count;
            }
            return "";
        }

        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var  raldalinOrderLog = new RALDALINOrderLogDal();
            // Re-imports the order recorded in a log entry. Unlike addErpOrder, this method
            // returns "0" for success and a text message otherwise.
            RALDALINOrderLog log = raldalinOrderLog.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            var  client = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var dic = new Dictionary<string, string>();
            dic["orderID"]  = log.OrderId;
            dic["timeType"] = "2";//时间类型 0-按创建时间查询（默认） 1-按支付时间查询 2-按修改时间查询
            // The order is fetched again from the shop service by its ID, so the data being
            // imported is current, not what was stored in the log.
            CoreAPIResult<OrdersListResult> result = client.OrderGetAll(dic);
            if (result == null || result.code != 0 || result.result.orders.Count == 0)
            {
                // A failure event is sent only when the service answered with a non-zero code but
                // still returned orders. Otherwise the method only reports that the order is
                // missing.
                if (result != null && result.result != null && result.result.orders != null && result.result.orders.Count > 0)
                {
                    callEvent(cfg, result.result.orders[0], false);
                }
                return "商城订单已不存在";
            }
            // Batch id 0 is passed because this run belongs to no batch. "1" and "" (already in
            // ERP) both count as done.
            string orderImportResult = addErpOrder(cfg, 0, result.result.orders[0]);
            if (orderImportResult != "1" && orderImportResult != "")
            {
                callEvent(cfg, result.result.orders[0], false);
                return "导入失败：" + orderImportResult;
            }
            // The log entry is set to state 1 only after a successful or already-existing import,
            // and the success event follows it.
            raldalinOrderLog.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            callEvent(cfg, result.result.orders[0], true);
            return "0";
        }

        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {   //获取erp订单明细内容
            // One command returns two result sets. The first holds lines of the non-red, non-draft
            // type 11 bill with the given code whose mapped SKU is among the order's items still
            // short of quantity (erpQty < qty). The second holds those order items, sorted by item
            // and goods type. Both sets use the three parameters added below.
            string erpOrderStr = @"
                        select 
                        a.PID as PtypeId,a.Qty,b.Pid,q.EcShopSkuID,a.IsGift,q.OwnerID,0 as itemID
                        from Bill_SaleBill a
                        left join Bas_Ptype b on  a.PID=b.PID
                        left join RaldalinProductRelations q on b.Pid=q.ErpProductID  and q.shopID=@shopID
                        where  b.Pid=q.ErpProductID  and 
                        a.BillNumberId in(
                        select BillNumberId from Bill_SaleIndex where (BillCode=@erpBillcode)  and BillType=11 and redword=0 and draft=0
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";

            //获取全程通的订单明细内容
            erpOrderStr += @" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            DataSet ds = db.GetDataSet(erpOrderStr);
            // Tables[0] is handed over as the ERP rows and Tables[1] as the shop rows, so the
            // order of the two selects must stay as written.
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam()
            { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] });
        }

        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Selects orders with issync 0 or 2 that are not cancelled, with the ERP waybill and
            // the outbound warehouse; the shop warehouse mapping falls back to 0. The WHERE tests
            // columns of b, so orders without a matching non-draft, non-red type 11 bill drop out
            // despite the left join.
            string sql = $@" select a.orderID,a.erpOrderNo,a.issync,b.waybillcode as erpWaybillcode,b.KOutID as storageID,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.Kid and shopID=a.shopID),0) as EcShopStorageID
                            from  RaldalinNewOrder a 
                            left join Bill_SaleIndex b on ( a.erpOrderNo=b.billCode)
                            left join Bas_Stock  k  on k.KID=b.KOutID
                            where (a.issync=0 or a.issync=2) and a.isCancel=0 and b.BillType=11 and b.redword=0 and b.draft=0  and a.shopId='{shopId.ToString()}'";

            return db.GetEntityList<RaldalinNewOrder>(sql);
        }


        /// <summary>
        /// 添加拆单订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // The ERP number gets a suffix from the count of existing relation rows for the order;
            // for example, an order with two rows becomes "<orderID>_2" before getErpNumber. This
            // is what lets each split of the same order receive its own bill code.
            var       count   = new RaldalinOrderDal().Count(db, cfg.shopID, order.orderID);
            var       erpCode = OrderImportUtil.getErpNumber($"{order.orderID}_{count}", cfg.shopID);
            // addErpOrder normalizes createTime again; a value already set to midnight stays the
            // same.
            order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
            string result = addErpOrder(cfg, 0, order, erpCode);
            var     r     = new ImportOrderResult();
            // Exactly one counter becomes 1, using the same result codes as ImportOrder. No event
            // is fired on this path.
            switch (result)
            {
                case "1":
                    r.successCount++;
                    break;

                case "":
                    r.existCount++;
                    break;

                default:
                    r.failCount++;
                    break;
            }
            return r;
        }

        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            // An empty or null list returns a message and leaves the job batch untouched.
            if (returnedOrders == null || returnedOrders.Count == 0)
            {
                return "退货单列表为空信息为空";
            }
            var successCount = 0;
            // Each return is imported on its own, and a failure does not stop the rest. The batch
            // is then updated with the successes and the remainder as failures; for example, 5
            // returns with 3 successes record 3 and 2. The method returns "1" whenever the list is
            // non-empty.
            for (int i = 0, k = returnedOrders.Count; i < k; i++)
            {
                string addResult = addErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[i]);
                if (addResult == "1")
                {
                    successCount++;
                }
            }
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            new RaldalinReturnedOrderDal().UpdateJobBatch(db, JobbatchId, successCount, returnedOrders.Count - successCount, raldalinConfig.shopID);
            return "1";
        }

        /// <summary>
        /// 添加退货单
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="returnedOrder"></param>
        /// <returns></returns>
        private string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // Follows addErpOrder for return bills but returns only "1" or "0". The Btype lookup
            // goes through CustomerMemberRouter with the return's userID. Log status codes are 2
            // for missing settings, 5 for line errors, 6 for ERP or relation errors and 7 for
            // exceptions.
            var         raldalinRtOrderDal = new RaldalinReturnedOrderDal();
            IDataBase db    = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (erpcfg == null)
                {
                    raldalinRtOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }
                BtypeInfo btypeInfo = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, raldalinConfig, returnedOrder.userID);
                if (btypeInfo != null && !string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    erpcfg.BTypeId  = btypeInfo.BtypeID;
                    erpcfg.BTypeId2 = btypeInfo.BtypeID2;
                }
                if (btypeInfo != null && !string.IsNullOrWhiteSpace(btypeInfo.EtypeID))
                {
                    btypeInfo.EtypeInfo = SyncFactory.GetConfig(raldalinConfig.shopID.ToString())
                                                           .GetEmployeeInfoByErec(db, btypeInfo.EtypeID);
                }
                erpcfg   = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btypeInfo, raldalinConfig, returnedOrder);
                ///获取货位
                erpcfg.CargoID = GetCurrentCargoID(db, erpcfg.KTypeId);
                // createTime is rewritten to a plain date, and DateTime.Now is used when it cannot
                // be read. Both the header and the line BillDate use it.
                returnedOrder.createTime = returnedOrder.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                ///转化为SDK
                var fxIndex  = addReturnedOrderIndex(db, raldalinConfig, erpcfg, returnedOrder);
                // A null header means the return bill already exists. Unlike the sales path, this
                // returns "0" and writes no log entry, so the batch counts it as a failure.
                if (fxIndex == null)
                {
                    return "0";
                }
                string errorMsg = "";
                List<FxERPS3SaleBackDetailsItem> details = addReturnedOrderDetail(db, raldalinConfig, erpcfg, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull(), out errorMsg);
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    raldalinRtOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, errorMsg, 5);
                    return "0";
                }
                fxIndex.Details = details;
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = ToS3APISaleBack(db, raldalinConfig, fxIndex);

                if (result.Result == null)
                {
                    string error = "订单导入失败";
                    if (result.Errors != null && result.Errors.Count > 0)
                    {
                        error = result.Errors[0].ErrorMessage;
                    }
                    raldalinRtOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, error, 6);
                    return "0";
                }
                if (result.Result.BillNumberid < 1)
                {
                    string error = result.Result.Message;
                    raldalinRtOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, error, 6);
                    return "0";
                }

                //插入然后进行订单关系绑定
                db.BeginTransaction();
                //插入订单关系
                var returnaddResult = raldalinRtOrderDal.AddReturned(db, raldalinConfig.shopID, returnedOrder, "");
                // The relation insert and the success log share the transaction started after the
                // ERP save. If the insert fails, only these writes are rolled back.
                if (!returnaddResult)
                {
                    db.RollbackTransaction();
                    raldalinRtOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6);
                    return "0";
                }
                raldalinRtOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                // Exceptions are rolled back and logged with status 7. There is no finally block
                // on this path.
                db.RollbackTransaction();
                raldalinRtOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + e.Message, 7);
                return "0";
            }
        }
        #region 退货单方法重写
        /// <summary>
        /// 退货返回API对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="fxs3Index"></param>
        /// <returns></returns>
        protected virtual FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APISaleBack(IDataBase db, RaldalinConfig cfg
                                                                                               , FxERPS3SaleBackIndex fxs3Index)
        {
            // Configures the SDK for the shop and saves the return bill. The CheckIndex switch is
            // not read here; addReturnedOrderIndex sets CheckIndex to 1 itself.
            var fxS3SDK = new IxsaVanS3SDK(new IxsaVanS3Helper().GetFxSDKCfgInfo(db, cfg.shopID));
            return fxS3SDK.SaleBackBillSave(fxs3Index);
        }


        /// <summary>
        /// 退货单订单信息头部
        /// </summary>
        /// <returns></returns>
        protected virtual FxERPS3SaleBackIndex addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg
                                                                     , returnedOrderListResult index)
        {
            // Return codes come from getTH_ErpNumber and are checked under the return bill type,
            // so a sale and a return for the same order do not collide.
            string       fxCode = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            string         billType = returnedBilltype;
            var dtExists  = ExistsBill(db, fxCode, billType);
            if (null != dtExists && dtExists.Rows.Count > 0)
            {
                return null;
            }

            var backIndex = new FxERPS3SaleBackIndex
                            {
                                BillCode  = fxCode
                            };
            // Unlike the sale header, IDs are converted to integers here. The handler resolved
            // from the shop user is preferred over ETypeId, and the maker below is the same
            // handler.
            backIndex.EID         = (erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId).ToInt32IfNullOrEmpty();

            backIndex.BillNumberId = -1;
            backIndex.IsIni        = false;
            backIndex.BillType     = 45;
            backIndex.SID          = erpcfg.STypeId.ToInt32IfNullOrEmpty();
            backIndex.SFullName    = "默认分支机构";
            backIndex.KInID        = erpcfg.KTypeId.ToInt32IfNullOrEmpty();
            backIndex.BillDate     = index.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd");
            backIndex.EFullName    = "经手人";
            backIndex.KInFullName  = "仓库";
            backIndex.Maker        = backIndex.EID;
            backIndex.MakerName    = "超级用户";

            backIndex.DID        = (erpcfg.DtypeInfo?.Drec ?? erpcfg.DTypeId).ToInt32IfNullOrEmpty();
            backIndex.DFullName  = "部门";
            backIndex.Comment    = "";
            // The comment is built with a 255 limit, then cut to 250 Encoding.Default bytes into
            // Explain. Comment itself stays empty.
            string comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            backIndex.Explain    = SubOrderCommentLength(comment, 250);
            backIndex.CheckIndex = 1;
            backIndex.Draft      = true;
            backIndex.BID        = erpcfg.BTypeId.ToInt32IfNullOrEmpty();
            backIndex.BFullName  = index.userName;
            backIndex.DealBID    = backIndex.BID;
            backIndex.DealBName  = index.userName;
            backIndex.AID        = 0;
            backIndex.CID        = 1;
            backIndex.CFullName  = "人民币";
            // The total is the sum of returnedTotal for items whose returnedItemID is not "0"; for
            // example, items (7, 30) and (0, 10) give 30. A LINQ sum over nullable decimals skips
            // nulls and gives 0 for no items, so .Value does not throw. The same total fills the
            // money, discount and tax money fields.
            var  dTotalInMoney = index.returnedItems.Where(x => x.returnedItemID != "0")
                                       .Sum(x => x.returnedTotal.ToDecimal());
            backIndex.TotalInMoney    = 0;
            backIndex.NTotalInMoney   = 0;
            backIndex.IniCompleteTotal  = null;
            backIndex.IniNCompleteTotal = null;
            backIndex.TotalMoney        = dTotalInMoney.Value;
            backIndex.NTotalMoney       = dTotalInMoney.Value;
            backIndex.PreferenceMoney   = null;
            backIndex.NPreferenceMoney  = null;
            backIndex.Tax              = 0;
            backIndex.Discount         = 1;
            backIndex.Rate             = 1;
            backIndex.IfMulAccount     = false;
            backIndex.MultAType        = null;
            backIndex.VipId            = -1;
            backIndex.DiscountMoney    = dTotalInMoney.Value;
            backIndex.NDiscountMoney   = dTotalInMoney.Value;
            backIndex.ServiceDiscountMoney  = null;
            backIndex.NServiceDiscountMoney = null;
            backIndex.TaxMoney              = dTotalInMoney.Value;
            backIndex.NTaxMoney             = dTotalInMoney.Value;
            backIndex.CostSale              = false;
            backIndex.AlertDay              = 9999;
            backIndex.SkipCostPrice         = false;
            return backIndex;

        }

        /// <summary>
        /// 订单信息详情
        /// </summary>
        /// <returns></returns>
        protected virtual List<FxERPS3SaleBackDetailsItem> addReturnedOrderDetail(
            IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<returnedItemsResult> details
            ,DateTime BillDate, out string errorMsg)
        {
            errorMsg = "";
            List<FxERPS3SaleBackDetailsItem> items = new List<FxERPS3SaleBackDetailsItem>();
            for (var i = 0; i < details.Count; i++)
            {
                //ERP商品id
                string erpPtypeId = SyncFactory.GetProduct(cfg.shopID.ToString())
                                               .GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                // A line whose SKU and owner map to nothing, "-1" or "-2" stops the whole return
                // with an error naming the SKU.
                if (string.IsNullOrEmpty(erpPtypeId) || erpPtypeId == "-1" || erpPtypeId == "-2")
                {
                    errorMsg = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                // Every line uses the header warehouse and its cargo. Return items carry no
                // per-line warehouse here.
                string     cargoId           = erpcfg.CargoID;
                // The parameter is added in each iteration, right before the base-unit query that
                // reads it.
                db.AddInParam("ptypeid",erpPtypeId);

                string unitId = db.GetString(@" select top 1 UId from  Bas_PType_Unit_Assist where IsBaseUnit=1 and PID=@ptypeid");

                var item = new FxERPS3SaleBackDetailsItem();
                item.__RowIndex         = i;
                item.BillNumberID       = 0;
                item.BillDate           = BillDate.ToString("yyyy-MM-dd");
                item.PID                = erpPtypeId.ToInt32IfNullOrEmpty();
                item.CostingMethod      = 0;
                item.UserCode           = details[i].skuNo;
                item.FullName           = details[i].skuName;
                item.IsService          = false;
                item.Remarks            = "";
                item.ID                 = 0;
                item.CostPrice          = null;
                item.InputCostPrice     = null;
                item.IsInputCostPrice   = false;
                item.GoodsNumber        = "";
                item.ProduceDate        = "";
                item.ValidDate          = "";
                item.GoodsCostPrice     = -1;
                item.IniCompleteQTY     = null;
                item.IniCompleteTotal   = null;
                item.IniNCompleteTotal  = null;
                item.KID                = erpcfg.KTypeId.ToInt32IfNullOrEmpty();
                item.KFullName          = "仓库";
                // Lines are booked in the base unit: MUID equals UID, MQty equals Qty and the rate
                // is 1, so every M and N price field repeats the price.
                item.UID                = unitId.ToInt32IfNull();
                item.Qty                = details[i].returnedQty.ToDecimalIfNull();
                item.Price              = details[i].returnedPrice.ToDecimalIfNull();
                item.NPrice             = item.Price;
                item.Total              = details[i].returnedTotal.ToDecimalIfNull();
                item.NTotal             = item.Total;
                item.Discount           = 1;
                item.DiscountPrice      = item.Price;
                item.NDiscountPrice     = item.Price;
                item.DiscountTotal      = item.Total;
                item.NDiscountTotal     = item.Total;
                item.Tax                = 0;
                item.TaxPrice           = item.Price; //税后单价，=unitprice
                item.NTaxPrice          = item.Price;
                item.TaxTotal           = item.Total;
                item.NTaxTotal          = item.Total;
                item.TaxMoney           = 0;
                item.NTaxMoney          = 0;
                item.MUID               = item.UID;
                item.IsBaseUnitID       = true;
                item.MQty               = item.Qty;
                item.MUnitRate          = 1;
                item.MUnitMsg           = null;
                item.MPrice             = item.Price;
                item.NMPrice            = item.Price;
                item.MDiscountPrice     = item.Price;
                item.NMDiscountPrice    = item.Price;
                item.MTaxPrice          = item.Price;
                item.NMTaxPrice         = item.Price; //税后单价，=unitprice
                item.FloatUID           = -1;
                item.FloatUnitRate      = 0;
                item.FloatUnitMsg       = null;
                item.FloatUnit          = null;
                item.FloatQty           = 0;
                item.CargoID            = cargoId.ToInt32IfNull();
                item.CargofullName      = "默认货位";
                item.ItemID             = 0;
                // A returned price of 0 marks the line as a gift.
                item.IsGift             = details[i].returnedPrice.ToDecimal() == 0;
                item.ReferCostPrice     = 0;
                item.PriceSource        = "线上销售";
                item.PriceStyle         = "0";
                item.PriceDetailID      = "0";
                item.PromotionIDs       = null;
                item.IfPromotion        = false;
                item.Draft              = true;
                item.IsIni              = 0;
                item.Remarks1           = null;
                item.Remarks2           = null;
                item.CostPriceSource    = "";
                items.Add(item);
            }
            return items;
        }

        #endregion

        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var result = new List<RaldalinReturnedOrder>();
            // Selects returns with issync 0 whose ERP bill is no longer a draft, with the shop
            // warehouse mapped from the bill's inbound warehouse, or 0. The WHERE on b.Draft drops
            // returns with no matching bill.
            string sql =
                @"select a.ID,returnedOrderID,erpReturnedOrderID,a.issync,
                            isnull((select ecshopStorageID from RaldalinStorageRelations where shopId=@shopID and ErpStorageID=
                            (select kid from bas_Stock where kid=b.KInID)),0) as returnStorageID    
                            from  RaldalinNewReturnedOrder a 
                            left join Bill_saleIndex b on a.erpReturnedOrderID=b.BillCode
                            where a.issync=0 and  b.Draft=0  and a.shopId=@shopID";
            db.AddInParam("shopID", cfg.shopID.ToString());
            return db.GetDataTable(sql).ToEntitiyList<RaldalinReturnedOrder>();
        }

        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize,
                                                        int pageCurrent,
                                                        out int rowCount, out int pageCount)
        {
            // The out values are preset and then overwritten by GetResultToTable.
            rowCount  = 1;
            pageCount = 1;
            // The query is built through the db builder: cancelled orders of the shop, newest
            // update first, with the ERP draft flag returned as Erpdraft. pageCurrent selects the
            // page and pageSize sets its length.
            db.AddSelect(@"RaldalinNewOrder a 
                            left join Bill_saleIndex b on a.erpOrderNo = b.Billcode", "");
            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());
            db.PageSize        = pageSize;
            db.SortColumnNames = "a.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
        }

        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db,QueryPageParam query)
        {
            // A null query or a shopId of 0 or less throws ArgumentNullException before the
            // builder is touched.
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException(nameof(query));
            }

            db.AddSelect(@"RaldalinNewOrder a 
                            left join Bill_saleIndex b on a.erpOrderNo = b.Billcode", "");
            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            // A non-blank keyword adds a condition on orderID. Without one, all cancelled orders
            // of the shop are paged.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }

            db.PageSize        = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int rowCount, pageCount;
            List<RaldalinNewOrder> data = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>
                   {
                       data = data,
                       pageCount = pageCount,
                       pageSize = query.pageSize,
                       rowCount = rowCount
                   };
        }

        /// <summary>
        ///     取消 删除erp订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Finds the non-cancelled order whose ERP bill is still a draft. No row means there is
            // nothing left to delete, and that counts as success.
            string sql = $@"select a.orderID,a.erpOrderNo,a.issync,b.draft,b.billNumberID
                            from RaldalinNewOrder a
                            left join Bill_saleIndex b on a.erpOrderNo = b.Billcode
                            where a.isCancel =0  and b.draft=1 and a.shopId = '" +
                        cfg.shopID.ToString() + "' and a.orderID=@orderID";
            db.AddInParam("orderID", order.orderID);
            db.AddInWhere("b.billtype", billtype.ToString());
            DataRow dr = db.GetDataRow(sql);
            if (dr == null)
            {
                return true;
            }
            if (dr["draft"].ToBoolean(false))
            {
                // Detail rows are deleted first, then the index row. Both are limited to the same
                // bill number, draft=1 and this class's bill type, so a bill that has left draft
                // state is not touched.
                sql = @"delete from Bill_SaleBill where billNumberID in (select BillNumberId from Bill_saleIndex where billNumberID=@billNumberID and draft=1 and billtype=@billtype);
                        delete from Bill_saleIndex where billNumberID=@billNumberID and draft=1 and billtype=@billtype";
                db.AddInParam("billNumberID", dr["billNumberID"].ToString());
                db.AddInParam("billtype", billtype);
                bool delResult = db.ExecSQL(sql);
                // False is returned only when ExecSQL reports failure. Otherwise the order counts
                // as cleared.
                if (!delResult)
                {
                    return delResult;
                }
            }
            return true;
        }

        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Lists non-cancelled orders whose ERP bill is still a draft, with the BillNumberId
            // needed to delete that bill.
            string sql =
                $@"select a.orderID,a.erpOrderNo,a.issync,b.draft,b.BillNumberId
                            from RaldalinNewOrder a
                            left join Bill_saleIndex b on a.erpOrderNo = b.Billcode
                            where  a.isCancel = 0 and b.draft=1  and a.shopId = '{cfg.shopID}'";
            db.AddInWhere("b.BillType", billtype.ToString());
            return db.GetDataTable(sql);
        }

        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // ToJoinSqlString joins the order IDs into the IN list. The WHERE repeats the join
            // condition, so only orders whose erpOrderNo matches a Bill_SaleIndex code are
            // returned.
            string skus = orderIds.ToJoinSqlString();
            string sql  =string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN Bill_SaleIndex b on a.erpOrderNo=b.billcode 
                            where (a.erpOrderNo=b.billcode)  
                            and a.orderID in ({0}) and a.shopID='{1}';",skus,shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }

        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // Unions two repair cases for the shop. The first is orders waiting for shipment that
            // have no relation to an existing sale bill. The second is closed orders that still
            // have a draft, uncancelled, unsynced sale bill. All six placeholders receive shopId.
            string sql = string.Format(@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={0}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join Bill_SaleIndex b on a.erpOrderNo=b.BillCode and  a.shopId={1} 
             where a.shopId={2}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.BillCode
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={3}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join Bill_SaleIndex b on a.erpOrderNo=b.BillCode and a.shopId={4}
             where a.shopId={5} and b.draft=1  and a.orderID=raldalin.orderID and  a.erpOrderNo=b.BillCode
             and a.isCancel=0 and a.issync=0
             )", shopId,shopId,shopId,shopId,shopId,shopId);
             return  db.GetEntityList<RaldalinNewOrder>(sql);
        }

        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // Same two cases as GetRepairList, but checked against Bill_OrderIndex instead of
            // Bill_SaleIndex. The closed-order case here does not require the bill to be a draft.
            string sql = string.Format(@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={0}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join Bill_OrderIndex b on (a.erpOrderNo=b.BillCode) and a.shopId={1}
             where a.shopId={2} and (a.erpOrderNo=b.BillCode) and a.orderID=raldalin.orderID 
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={3}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join Bill_OrderIndex b on (a.erpOrderNo=b.BillCode) and a.shopId={4}
             where a.shopId={5} and (a.erpOrderNo=b.BillCode) and a.orderID=raldalin.orderID 
             and a.isCancel=0 and a.issync=0
             )",shopId, shopId, shopId, shopId, shopId, shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }


        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Counts bills of this bill type between the two dates, inclusive, grouped by month:
            // CONVERT style 23 cut to seven characters gives a 'yyyy-MM' key. Bills linked to an
            // imported order are excluded, so only bills not created from shop orders are counted.
            string sql = string.Format(@"select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] 
                            from Bill_SaleIndex a
                            where BillType={0} 
                            and BillDate >= '{1}' and BillDate <= '{2}'
                            and not exists (select 1 from RaldalinNewOrder where a.BillCode=erpOrderNo)
                            group by CONVERT(varchar(7),BillDate, 23);", billtype, start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"));
            // GROUP BY makes each month key unique, so ToDictionary cannot meet a duplicate key.
            return db.GetDataTable(sql).ToDictionary(
            k => k["date"].ToString(),
            v => v["count"].ToInt32IfNull());
        }

        public override void StopBillOrder(IDataBase db, int shopId, IWMS wms, RaldalinUpOrderBase raldalinUpOrder, StopBillParam param,
                                           int inOrOut, EnumUpOrderType billType)
        {
            int billNumberId;

            var errorResult = new ParamCallBack {ERPBillNo = param.billNo};
            // The ERP bill type is derived from the enum and sent as the billtype parameter of the
            // lookup.
            string erpBillType = IxsaVanS3Helper.GetErpBillType(billType);
            try
            {
                DataTable func = null;
                string sql = "";
                // An "ERP" number is looked up directly as a bill code. An "EC" number is first
                // mapped to its ERP bill code through RaldalinNewOrder.
                switch (param.billNoType)
                {
                    case "ERP":
                        sql = "select top 1 * from Bill_OrderIndex where  Billcode=@Number and billtype=@billType";
                        break;

                    case "EC":
                        sql = $"select top 1 * from Bill_OrderIndex where Billcode=(SELECT top 1 erpOrderNo FROM RaldalinNewOrder where orderID=@Number and shopId={shopId}) and billType=@billType";
                        break;
                }
                db.AddInParam("Number", param.billNo);
                db.AddInParam("billtype", erpBillType);
                func = db.GetDataTable(sql);
                // A missing bill, a bill number below 1, or a bill that is done or already stopped
                // throws WMSException with code -2 or -5 before the stored procedure runs.
                if (func == null || func.Rows.Count == 0)
                {
                    throw new WMSException(-2, "未找到" + param.billNo + "订单，请在全程通或ERP中确认单据信息。");
                }

                billNumberId = func.Rows[0]["billNumberId"].ToInt32IfNull();
                if (billNumberId < 1)
                {
                    throw new WMSException(-2, "未找到单据。");
                }

                if (func.Rows[0]["IsDone"].ToInt32IfNull() != 0 ||
                    func.Rows[0]["IsStop"].ToInt32IfNull() == 1)
                {
                    throw new WMSException(-5, "单据已被终止或完成，请在ERP中确认单据信息。");
                }

                // Gp_StopOrderBill receives the bill number, the bill type and the bill's own
                // Maker as operator, with the values written into the command text.
                db.ExecSQL(
                           $"exec Gp_StopOrderBill @BillNumberIDs=N'{billNumberId}',@BillType={erpBillType},@Reason=N'WMS回写中止单据',@OperatoreId='{func.Rows[0]["Maker"]}',@Ip=''"
                          );
            }
            catch (WMSException ex)
            {
                // Only WMSException is caught: the transaction is rolled back and the exception is
                // rethrown with the same code and message. Any other exception passes through
                // unchanged.
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
        }

        public override void RedBill(IDataBase db, int shopId, IWMS wms, RaldalinConfig cfg, RaldalinUpOrderBase raldalinUpOrder,
                                     StopBillParam param,
                                     int inOrOut, EnumUpOrderType billType)
        {
            int billNumberId;
            string erpBillType = IxsaVanS3Helper.GetErpBillType(billType);
            try
            {
                // GetErpBillInfo also outputs the ERP bill type, replacing the value derived from
                // the enum above. That output is what RedErpDlnNdx receives.
                DataSet ds        = wms.GetErpBillInfo(db, param.billNo, billType, out erpBillType);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    throw new WMSException(-2, "未找到单据。");
                }
                DataTable func     = ds.Tables[0];
                billNumberId = func.Rows[0]["BillNumberId"].ToInt32IfNull();
                int etypeid  = func.Rows[0]["EID"].ToInt32IfNull();
                if (func == null || func.Rows.Count == 0)
                {
                    throw new WMSException(-2, "未找到" + param.billNo + "单据，请在全程通或ERP中确认单据信息。");
                }

                // A bill is refused if any row is already red or its comment already carries the
                // third-party red marker.
                if (func.Select("RedWord<>0").Any() ||
                    func.Select("Comment like '%第三方红冲 %'").Any())
                {
                    throw new WMSException(-5, param.billNo + "单据已红冲，请在ERP中确认单据信息。");
                }

                db.BeginTransaction();
                // After that check RedWord is always 0, so the branch depends on draft alone. A
                // posted bill is reversed by Gp_RedWord, while a draft only gets strRedBackRemark,
                // the remark and its old comment written to Comment, cut to 255 bytes.
                if (func.Rows[0]["RedWord"].ToString() == "0" &&
                    !func.Rows[0]["draft"].ToBoolean(false))
                {
                    RedErpDlnNdx(db, billNumberId, etypeid, erpBillType.ToInt32IfNull(), param);
                }
                else //备注信息加一个[第三方红冲 ***]
                {
                    string orderComment = OrderImportUtil.SubOrderCommentLength(strRedBackRemark + param.remark
                                                       + func.Rows[0]["Comment"], 255);

                    db.AddInParam("Comment", orderComment);
                    db.ExecSQL($"Update {func.TableName} set Comment=@Comment Where BillNumberId={billNumberId}");
                }
                db.CommitTransaction();
                // The upload record is marked RedBill only after commit. A WMSException instead
                // rolls back, marks it RedBillFail and is rethrown.
                SetRaldalinUpOrderSync(raldalinUpOrder, param, EnumUpOrderStatus.RedBill);
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                SetRaldalinUpOrderSync(raldalinUpOrder, param, EnumUpOrderStatus.RedBillFail);
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
        }

        protected virtual void RedErpDlnNdx(IDataBase db, int billNumberId, int etypeid, int erpBillType,
                                            StopBillParam param)
        {
            // Parameters are cleared first so that values added earlier on the same db object do
            // not reach Gp_RedWord. strMsg is an input/output string of length 50.
            db.ClearParam();
            db.AddInParam("intBlueBillNumberID", billNumberId);
            db.AddInParam("strRedReason", strRedBackRemark + param.remark);
            db.AddInParam("intEID", etypeid);
            db.AddInParam("intBillType", erpBillType);
            db.AddInParam("isAllModify", 0);
            db.AddInOutParam("strMsg", DbType.String, 50, "");
            db.ExecProc("Gp_RedWord");
        }

        public virtual bool Alertsalepriceundergoodsstocks(IDataBase db) {
            // A null setting counts as 0, and only the value 1 returns true. A true result makes
            // toS3API set CheckIndex to the number of detail lines.
            var sql = @"select isnull([value],0) v from dbo.Sys_Userconfig where ConfigName='alertsalepriceundergoodsstocks' ";
            return db.GetInt32(sql) == 1;
        }

    }
}
