/*
 * Imports platform orders and returned orders into the HH ERP database and maintains existing ERP
 * bills there: re-posting a bill under a new code, stopping an order bill, red-reversing a posted
 * bill and reading a product's cost total. Order import reads the shop's ERP settings and customer
 * mapping, then in one transaction writes the bill index, its lines in pages of 50, payments,
 * fees, freight, extra rows and the order relation, and commits before posting with toPass.
 * Re-posting runs BackToPass, which calls BackToReSave (copying through ReSaveDetail and
 * CheckPass), BackToPassDraftDly, BackToPassDly and BackToVerifyPass in that order. Most steps
 * call stored procedures by adding parameters to the shared IDataBase and then executing, so the
 * parameters added just before a call belong to that call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V128;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V129;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    /// <summary>
    /// Overrides the V129 order import for this ERP version and adds the re-post, stop and
    /// red-reversal steps. Inherited members such as VchType, returnedBilltype, ExistsBill,
    /// addOrderIndex, addOrderDetail, addFcBakdly and toPass are called here.
    /// </summary>
    public class Order : V129.Order
    {

        /// <summary>
        /// 获取当前店铺的数据库
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        protected virtual IDataBase getCurrentDB(RaldalinConfig cfg)
        {
            // When the config already carries a database, it is reused (cast to IDataBase);
            // otherwise one is obtained from DataBaseHelper using the shop id in string form.
            if (cfg.currentDB != null)
                return (IDataBase)cfg.currentDB;
            return DataBaseHelper.GetDB(cfg.shopID.ToString());
        }

        /// <summary>
        /// Imports one platform order as an ERP bill. It returns "1" on success, "0" on failure
        /// (with a log row) and "" when the bill already exists. Every write from the index row to
        /// the relation record happens inside one transaction, and any failing step rolls it back.
        /// Posting through toPass runs only after the commit, so a posting failure leaves the
        /// imported bill in place and still returns "1".
        /// </summary>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {

           
            RALDALINOrderLogDal raldalinOrderLogDal = new RALDALINOrderLogDal();
            var db = getCurrentDB(cfg);
            RaldalinConfigErp cfgerp;
            try
            {

                // Reads the ERP base settings for the shop. A null result means the base data is
                // not configured, and that case is handled before any transaction is opened.
                cfgerp = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (cfgerp == null)
                {
                    //提交事务前验证单号时，将带有前缀的订单号改成不带前缀的订单号，因为前缀是由前端程序自动添加的。
                    string s = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    //检查单据编号是否已导入
                    DataTable dt = ExistsBill(db, s, VchType);
                    // If a bill with this number is already in the ERP, the order counts as
                    // already imported and "" is returned without a log row. Only when no such
                    // bill exists is the missing configuration logged as a failure with status 2.
                    if ((null != dt) && (dt.Rows.Count != 0))
                    {
                        return "";  
                    }
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", db);
                    return "0";
                }

                // Looks up the ERP trading unit mapped to the order's buyer through the shop's
                // customer strategy from SyncFactory.
                var search = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                // With no match or an empty BtypeID, the configured default cfgerp.BTypeId stays,
                // and VipCardID falls back to 0. For example, when search is null, BTypeId is kept
                // and VipCardID becomes 0; when search has a BtypeID, that id replaces the
                // default.
                string btypeid = search == null || string.IsNullOrEmpty(search.BtypeID) ? cfgerp.BTypeId : search.BtypeID;

                cfgerp.BTypeId = btypeid;
                cfgerp.VipCardID = search == null ? 0 : search.VipCardID.ToInt32IfNull(0);
                //解析运费物流信息
                cfgerp = OrderImportUtil.GetOrderErpCfg(db, cfgerp, search, cfg, order);

                // The transaction starts only after all lookups, so the read-only setup above
                // never needs a rollback. From here on, every early return first calls
                // RollbackTransaction.
                db.BeginTransaction();
                //添加订单索引
                int vchcode = addOrderIndex(db, cfg, cfgerp, order, ErpOrderNo);
                // A return of -1 from addOrderIndex means the number already exists. The index
                // insert is rolled back, but the order-to-bill relation is still written after the
                // rollback (through the overload taking cfg), so the order is linked to the
                // existing bill, and "" is returned.
                if (vchcode == -1) //单据已存在
                {
                    db.RollbackTransaction();
                    new RaldalinOrderDal().addRelation(db, cfg, order, ErpOrderNo);
                    return "";
                }
                // Any other value below 1 (0 or another negative) is treated as an index insert
                // failure and logged with status 2.
                if (vchcode < 1)
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", db);
                    return "0";
                }

                //添加订单明细如果在添加订单明细、订单支付、订单费用、运费、替换单据出现意外，就回滚订单，主要解决重复导入订单的问题
                if ((null == order.orderItems) || 0 == order.orderItems.Count())
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "出库单明细不能为空", 2, "0", db);
                    return "0";
                }
                // flag holds the error text from the detail insert; an empty value means success.
                var flag = "";
                //提交多次
                if (order.orderItems.Count > 50)
                {
                    // Orders with more than 50 lines are written in pages of 50, and the offset of
                    // each page's first item, (i - 1) * 50, is passed as the last argument.
                    // Example with 120 lines: i=1 writes items 0-49 with offset 0, i=2 writes
                    // items 50-99 with offset 50, and i=3 writes items 100-119 with offset 100;
                    // then 150 < 120 is false and the loop ends.
                    var count = order.orderItems.Count;
                    var i = 1;
                    int pageSize = 50;
                    do
                    {
                        var tempList = order.orderItems.Skip((i - 1) * pageSize).Take(pageSize)?.ToList();
                        // Stops when Skip has run past the end of the item list.
                        if ((null == tempList) || !tempList.Any())
                        {
                            break;
                        }
                        flag = addOrderDetail(db, cfg, cfgerp, vchcode, tempList, order.createTime.ToDateTimeIfNull(DateTime.MinValue), (i - 1) * pageSize);
                        // The first page that returns error text stops the loop and leaves flag
                        // set, so the check below rolls back every page already written.
                        if (!string.IsNullOrWhiteSpace(flag))
                        {
                            break;
                        }
                        ++i;
                    }
                    while ((i - 1) * pageSize < count);
                }
                else
                {
                    // Orders with 50 lines or fewer go in a single call with offset 0. createTime
                    // is converted with DateTime.MinValue as the fallback argument, as in the
                    // paged calls.
                    flag = addOrderDetail(db, cfg, cfgerp, vchcode, order.orderItems, order.createTime.ToDateTimeIfNull(DateTime.MinValue), 0);
                }

                if (!string.IsNullOrEmpty(flag))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, flag, 2, "0", db);
                    return "0";
                }

                // The payment, fee, freight-line and Fc-row steps follow the same contract: an
                // empty string means success, and any text is the error that is logged as the
                // failure reason after the rollback.
                string result = addOrderPayInfo(db, cfg, cfgerp, vchcode, order);
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, result, 2, "0", db);
                    return "0";
                }

                result = addOrderFee(db, cfg, cfgerp, vchcode, order);
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, result, 2, "0", db);
                    return "0";
                }

                #region 更加生成的单据

                flag = addOrderDetailDlyFee(db, cfg, cfgerp, vchcode, order, order.createTime.ToDateTimeIfNull(DateTime.MinValue));
                if (!string.IsNullOrEmpty(flag))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, flag, 2, "0", db);
                    return "0";
                }

                // Uses the order bill type VchType; the returned-order path passes
                // returnedBilltype to the same method.
                flag = addFcBakdly(db, cfg, cfgerp, vchcode, VchType);
                if (!string.IsNullOrEmpty(flag))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, flag, 2, "0", db);
                    return "0";
                }
                

                #endregion

                // The relation between the platform order and ErpOrderNo is written inside the
                // transaction, so if it fails the whole bill is rolled back rather than left
                // unlinked.
                if (!new RaldalinOrderDal().addRelation(db, cfg.shopID, order, ErpOrderNo))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", db);
                    return "0";
                }
            

                // The success log is written before CommitTransaction and carries ErpOrderNo,
                // where the failure logs carry "0".
                raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                db.CommitTransaction();

                //导入之后，打开该单据，看“过账”图标是否为红色，如果为红色，则过账，并调库存
                try
                {
                    // Posting happens after the commit and outside the transaction. Its exceptions
                    // are caught here, so a posting problem is reported as a status-1 log and
                    // never turns the import into a failure.
                    toPass(db, cfg, ErpOrderNo, vchcode, order);
                }
                catch (Exception ex)
                {
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功,但过账失败：" + ex.Message, 1, ErpOrderNo, db);
                }
                return "1";
            }
            catch (Exception ex)
            {
                // Any unexpected exception rolls back and is logged with status 3. Unlike the
                // other failure logs, this call does not pass db.
                db.RollbackTransaction();
                raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
                return "0";
            }
            finally
            {
                // DestroyTransaction runs on every path, including after the commit and after the
                // early "" and "0" returns.
                db.DestroyTransaction();
            }

        }

        /// <summary>
        /// Imports one returned order. It mirrors addErpOrder but returns "0" (not "") when the
        /// bill already exists and does not post afterwards. It logs with its own status codes: 1
        /// success, 2 missing config, 3 duplicate, 4 index failure or no items, 5 detail or
        /// extra-row failure, 6 record write failure, 7 exception.
        /// </summary>
        public override string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // The database comes straight from DataBaseHelper by shop id, so a database attached
            // to raldalinConfig.currentDB is not used on this path.
            var db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {


                var cfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (cfg == null)
                {
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }

                // The buyer lookup goes through CustomerMemberRouter with the returned order's
                // userID instead of the shop strategy used for orders. The BTypeId and VipCardID
                // fallbacks match addErpOrder.
                var search = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, raldalinConfig, returnedOrder.userID);
                string btypeid = search == null || string.IsNullOrEmpty(search.BtypeID) ? cfg.BTypeId : search.BtypeID;
                cfg.BTypeId = btypeid;
                cfg.VipCardID = search == null ? 0 : search.VipCardID.ToInt32IfNull(0);
                cfg = OrderImportUtil.GetOrderErpCfg(db, cfg, search, raldalinConfig, returnedOrder);

                db.BeginTransaction();
                //添加订单索引
                var vchcode = addReturnedOrderIndex(db, raldalinConfig, cfg, returnedOrder);
                if (vchcode == -1) //单据已存在
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3, "");
                    return "0";
                }
                if (vchcode < 1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4, "");
                    return "0";
                }
                if ((null == returnedOrder.returnedItems) || 0 == returnedOrder.returnedItems.Count())
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单明细不能为空", 4, "");
                    return "0";
                }
                var flag = "";
                //提交多次
                if (returnedOrder.returnedItems.Count > 50)
                {
                    // Uses the same 50-line paging as orders, but addReturnedOrderDetail takes no
                    // offset argument, so each call receives only its page of items.
                    var count = returnedOrder.returnedItems.Count;
                    var i = 1;
                    int pageSize = 50;
                    do
                    {
                        var tempList = returnedOrder.returnedItems.Skip((i - 1) * pageSize).Take(pageSize)?.ToList();
                        if ((null == tempList) || !tempList.Any())
                        {
                            break;
                        }
                        flag = addReturnedOrderDetail(db, raldalinConfig, cfg, vchcode, tempList, returnedOrder.createTime.ToDateTimeIfNull(DateTime.MinValue));
                        if (!string.IsNullOrWhiteSpace(flag))
                        {
                            break;
                        }
                        ++i;
                    }
                    while ((i - 1) * pageSize < count);
                }
                else
                {
                    flag = addReturnedOrderDetail(db, raldalinConfig, cfg, vchcode, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull(DateTime.MinValue));
                }
                if (!string.IsNullOrEmpty(flag))
                {
                    db.RollbackTransaction();
                    // The detail error text is appended to the fixed failure text, so the log
                    // shows both.
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误,"+flag, 5, "");
                    return "0";
                }

                #region 更加生成的单据

                // Extra rows for returns are written under returnedBilltype.
                flag = addFcBakdly(db, raldalinConfig, cfg, vchcode, returnedBilltype);
                if (!string.IsNullOrEmpty(flag))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + flag, 5, "");
                    return "0";
                }


                #endregion

                // The returned-order record is saved inside the same transaction with an empty ERP
                // number, so a failure here also undoes the bill.
                if (!new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, ""))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "");
                    return "0";
                }
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1, "");
                db.CommitTransaction();
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, 7, "");
                return "0";
            }
            finally
            {
                db.DestroyTransaction();
            }
            // Reached only after a successful commit; every failure path returns "0" earlier.
            return "1";
        }

        /// <summary>
        /// Reads the ten Xw_Vsf custom columns for the given bill codes and types. Both lists go
        /// into IN clauses through ToJoinSqlString, so a row is returned for any pairing of a
        /// listed code with a listed type.
        /// </summary>
        public override DataTable GetErpOrderCustomFields(IDataBase db, List<string> erpVchcode, List<string> erpVchType)
        {
            string strSql = StringExtension.Format("select Vchcode,vchtype,Xw_Vsf1,Xw_Vsf2,Xw_Vsf3,Xw_Vsf4,Xw_Vsf5,Xw_Vsf6,Xw_Vsf7,Xw_Vsf8,Xw_Vsf9,Xw_Vsf10 from Xw_ndxVsf where Vchcode in ({0}) and vchtype in ({1})", erpVchcode.ToJoinSqlString(), erpVchType.ToJoinSqlString());
            return db.GetDataTable(strSql);
        }

        #region 逆向推单到预过账

        /// <summary>
        /// 逆向推单到预过账
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="vchtype"></param>
        /// <param name="notVerifyCode"></param>
        public virtual void BackToPass(IDataBase db, string billCode, int vchtype, List<string> notVerifyCode = null)
        {
            // Re-posts an existing bill. It saves a copy under a new vchcode, turns the copy into
            // a draft and then a posted bill, and deletes the old bill. It then moves the old
            // bill's attachments and gathering rows to the new code. Each failed step throws
            // WMSException. This method opens no transaction of its own; BackToReSave commits its
            // copy before the draft and posting steps run.
            if (string.IsNullOrEmpty(billCode))
            {
                throw new WMSException(-1, "单据编号错误");
            }
            DataTable dt = ExistsBill(db, billCode, vchtype.ToString());
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new WMSException(-1, "未找到单据");
            }
            DataRow dr = dt.Rows[0];
            // Only the first matching bill is used. Its Vchcode (0 if it cannot be parsed) becomes
            // oldCode, and the row dr supplies the btype, ktype, etype and atype ids for the draft
            // and posting calls.
            int oldCode = dr["Vchcode"].ToString().ToInt32IfNull(0);
            string message = "";
            DataRow[] returnRow;
            // returnRow comes back holding the copied lines with zero quantity and usedtype 2, 3
            // or 9, minus the one atypeid excluded in BackToReSave. These lines feed the gathering
            // step below.
            int newCode = BackToReSave(db, oldCode, vchtype, out message, out returnRow, notVerifyCode);
            if (newCode <= 0) throw new WMSException(-1, "重新保存单据失败:" + message);
            if (BackToPassDraftDly(db, oldCode, newCode, dr) <= 0) throw new WMSException(-1, "预过账失败");
            //142,17,21 的totle是根据ktypeid2来取的，所以传ktypeid2
            if (vchtype == 142 || vchtype == 17 || vchtype == 21)
            {
                // dr is changed in place, so for these types the posting step and the later
                // SaveToGatheringDly calls see the ktypeId2 value in the ktypeId column.
                dr["ktypeId"] = dr["ktypeId2"].ToString();
            }
            if (!BackToPassDly(db, oldCode, newCode, dr)) throw new WMSException(-1, "过账失败");
            if (!BackToVerifyPass(db, oldCode, newCode, vchtype)) throw new WMSException(-1, "验证过账失败");
            // Attachments in Xw_Accessory that point at the old code and this vchtype are
            // re-pointed to the new code after the old bill has been deleted.
            db.ExecSQL(string.Format("update Xw_Accessory set MoudleNo={0} where MoudleNo={1} and MoudleType ={2}", newCode, oldCode, vchtype));
            if (vchtype == 11 || vchtype == 34)
            {
                // For types 11 and 34, gathering rows are written only when returnRow has lines.
                if (returnRow != null && returnRow.Count() > 0)
                {
                    SaveToGatheringDly(db, newCode, vchtype, dr, returnRow);
                }
            }
            if (vchtype == 142)
            {
                // For 142, the total column of returnRow is summed. Example: two rows with totals
                // 10.5 and 4 give 14.5, and no rows give 0.
                decimal totol = returnRow != null && returnRow.Count() > 0 ? returnRow.Sum(x => x.Field<decimal>("total")).ToDecimalIfNull(0) : 0;
                SaveToGatheringDly(db, newCode, vchtype, dr, totol);
            }
            if (vchtype == 126)
            {
                // For 126, gathering is always written with a total of 0.
                SaveToGatheringDly(db, newCode, vchtype, dr, 0);
            }


        }

        public virtual int BackToReSave(IDataBase db, int vchCode, int vchtype, out string message, out DataRow[] returnRow, List<string> notVerifyCode = null)
        {
            // Copies a bill under a new vchcode and returns that code, or 0 on failure. message is
            // set only by the zero-price check and by CheckPass. Header, lines, custom fields and
            // detail extras are all read before the transaction. The index, lines, serial numbers,
            // detail extras and custom fields are then written and checked in one transaction,
            // which is committed only when every step succeeds.
            message = "";
            returnRow = null;
            //子单据来源的单子用存储过程
            DataTable dt = db.GetDataTable("exec p_hh_loaddlyndx " + vchCode + "," + vchtype);
            //取表头
            if (dt == null) return 0;
            //取单据详细的数据
            DataTable dtd = db.GetDataTable("select * from BakDly where Vchcode=" + vchCode + " and Vchtype=" + vchtype + ";");
            if (dtd == null) return 0;
            //取多属性数据
            DataTable dtv = db.GetDataTable(" select top 1 * from Xw_ndxVsf where vchType=" + vchtype + " and Vchcode=" + vchCode + ";");
            //取订单详情明细
            DataTable dtDetail = db.GetDataTable(" select * from Xw_DetailDsf where vchType=" + vchtype + " and Vchcode=" + vchCode + ";");
            // When the SysCon row with order 127 has stats 0 and the type is neither 14 nor 9, the
            // copy is rejected before anything is written if any line has price 0 and a positive
            // quantity. Where a PStutas column exists, only lines with PStutas=0 count.
            if (db.GetInt32("select [stats] from SysCon where [order] = 127;") == 0 && vchtype != 14 && vchtype != 9)
            {
                string sqlDlyOut = "";
                if (dtd.Columns.Contains("PStutas"))
                {
                    sqlDlyOut = " and PStutas=0";
                }
                DataRow[] outdts = dtd.Select("price=0 and Qty>0" + sqlDlyOut);
                if (outdts != null && outdts.Length > 0)
                {
                    message = "不允许零单价出入库";
                    return 0;
                }
            }

            try
            {
                Dictionary<int, GoodsSerialNoQuery> dicSerialNo = new Dictionary<int, GoodsSerialNoQuery>();
                Dictionary<int, DataRow> dicMarsDetailIds = new Dictionary<int, DataRow>();
                DataTable dtSnBakDly = db.GetDataTable("select * from Sn_bakdly where vchcode=" + vchCode);
                // The distinct product ids of the goods lines are loaded into a table parameter,
                // so their ptype rows can be read in one query. ReSaveDetail later takes
                // PjobManCode from those rows.
                DataRow[] dtRows = dtd.Select(" atypeid='0000100001'");//货品的atypeid
                List<string> prodIds = new List<string>();
                foreach (DataRow dtrow in dtRows)
                {
                    if (!prodIds.Contains(dtrow["ptypeid"].ToString()))
                        prodIds.Add(dtrow["ptypeid"].ToString());
                }
                RaldalinTableParamHelper.addRaldalinParamTable(db, prodIds, "ecId", "RaldalinTableParam_ptypeId");
                DataTable productDataTable = db.GetDataTable("select * from ptype where ptypeid in (select ecId from @RaldalinTableParam_ptypeId)");
                // The transaction starts only after all reads.
                db.BeginTransaction();
                int newCode = ReSaveIndex(db, dt);
                if (newCode <= 0)
                {
                    db.RollbackTransaction();
                    return 0;
                }
                // The serial and detail-extra maps are keyed by the position i of each line in
                // dtd. ReSaveDetail matches that position to the row at the same position returned
                // by Z_InsertBakdly, so both must keep the same line order. Example: if line index
                // 2 has serial numbers, its entry gets its BillDetialId from the third returned
                // row.
                if ((dtSnBakDly != null && dtSnBakDly.Rows.Count > 0) || (dtDetail != null && dtDetail.Rows.Count > 0))
                {
                    DataRow[] drs = null;
                    WMS wms = new WMS();
                    for (int i = 0; i < dtd.Rows.Count; i++)
                    {
                        if (dtSnBakDly != null && dtSnBakDly.Rows.Count > 0)
                        {
                            // Serial rows are matched by the old vchcode and the line's dlyorder.
                            // The snNo values of all matching rows go into one query object, built
                            // with the new code and the header date.
                            drs = dtSnBakDly.Select(string.Format("vchcode='{0}' and dlyorder={1}", vchCode, dtd.Rows[i]["dlyorder"]));
                            if (drs != null && drs.Count() > 0)
                            {
                                var snNos = drs.Select(r => r["snNo"].ToString()).ToList();
                                // BTypeId is taken only when Sn_bakdly has that column; otherwise
                                // it is empty.
                                var getPn = dtSnBakDly.Columns.Contains("BTypeId") ? drs[0]["BTypeId"].ToString() : "";
                                GoodsSerialNoQuery snModel = wms.SetSnBakdly(drs[0]["PtypeID"].ToString(), drs[0]["KTypeId"].ToString(), getPn, newCode, vchtype, 0, dt.Rows[0]["Date"].ToString(), snNos);
                                dicSerialNo.Add(i, snModel);
                            }
                        }
                        if (dtDetail != null && dtDetail.Rows.Count > 0)
                        {
                            drs = dtDetail.Select(string.Format("vchcode='{0}' and vchType={1} and dlyorder={2}", vchCode, vchtype, dtd.Rows[i]["dlyorder"]));
                            if (drs != null && drs.Count() > 0)
                            {
                                // Only the first matching Xw_DetailDsf row for each line is kept.
                                dicMarsDetailIds.Add(i, drs.First());
                            }
                        }
                    }
                }
                // A negative return from the insert procedure rolls back; zero or above continues.
                if (ReSaveDetail(db, dt, dtd, newCode, vchtype, dicSerialNo, productDataTable, dicMarsDetailIds) < 0)
                {
                    db.RollbackTransaction();
                    return 0;
                }

                if (dtv != null && dtv.Rows.Count > 0)
                {
                    // The single custom-field row is re-keyed to the new code before it is
                    // inserted.
                    dtv.Rows[0]["Vchcode"] = newCode;
                    new WMS().AddNdxVsf(db, dtv);
                }
                // Business checks run against the old and new codes inside the uncommitted
                // transaction, and any failure message rolls back the whole copy.
                string msg = CheckPass(db, vchCode, newCode, vchtype, notVerifyCode);
                if (!string.IsNullOrEmpty(msg))
                {
                    message = msg;
                    db.RollbackTransaction();
                    return 0;
                }
                db.CommitTransaction();
                // Computed from the old lines after the commit: lines with zero quantity and
                // usedtype 2, 3 or 9, excluding that one atypeid.
                returnRow = dtd.Select("qty=0 and (usedtype=2 or usedtype=3 or usedtype=9) and atypeid<>'000040000390000'");
                return newCode;
            }
            catch (Exception)
            {
                // Any exception rolls back, and the method returns 0 with message left empty.
                db.RollbackTransaction();
            }
            return 0;
        }
        /// <summary>
        /// 插入详情
        /// </summary>
        /// <param name="dtIndex"></param>
        /// <param name="dtDetail"></param>
        /// <param name="newVchcode"></param>
        /// <returns></returns>
        public virtual int ReSaveDetail(IDataBase db, DataTable dtIndex, DataTable dtDetail, int newVchcode, int vchtype, Dictionary<int, GoodsSerialNoQuery> serialsDic, DataTable productDataTable, Dictionary<int, DataRow> marsDetialIds)
        {
            // S separates values. Each column string below grows by S plus one value per detail
            // row, so every string has one segment per row in the same order, with a leading
            // separator. Example with two rows of Qty 3 and 5: Qty becomes S+"3"+S+"5", and
            // szRowId becomes S+"1"+S+"2".
            string S = "ǒǜ";

            string szRowId = "";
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
            string ProTaxRate = "";
            string ProTaxAmount = "";
            string ProInTaxPrice = "";
            string ProInTaxTotal = "";

            // Only etypeid is taken from the header row (the first row of dtIndex), and it is
            // repeated for every line.
            DataRow dr = dtIndex.Rows[0];
            int rownum = 1;
            // A DBNull cell appends an empty segment because its string form is empty. A column
            // missing from dtDetail makes the DataRow indexer throw, so every name read here must
            // exist in the BakDly result.
            foreach (DataRow row in dtDetail.Rows)
            {
                szRowId = szRowId + S + rownum;
                ColRowNo = ColRowNo + S + rownum;
                atypeid = atypeid + S + row["atypeid"];
                btypeid = btypeid + S + row["btypeid"];
                etypeid = etypeid + S + dr["etypeid"];
                ktypeid = ktypeid + S + row["ktypeid"];
                ktypeid2 = ktypeid2 + S + row["ktypeid2"];
                kwtypeid = kwtypeid + S + row["kwtypeid"];
                PtypeId = PtypeId + S + row["PtypeId"];
                Qty = Qty + S + row["Qty"];
                discount = discount + S + row["discount"];
                DiscountPrice = DiscountPrice + S + row["DiscountPrice"];
                CostTotal = CostTotal + S + row["CostTotal"];
                CostPrice = CostPrice + S + row["CostPrice"];
                Blockno = Blockno + S + row["Blockno"];
                goodsorderID = goodsorderID + S + row["goodsorderID"];
                Price = Price + S + row["Price"];
                total = total + S + row["total"];
                Prodate = Prodate + S + row["Prodate"];
                TaxPrice = TaxPrice + S + row["TaxPrice"];
                TaxTotal = TaxTotal + S + row["TaxTotal"];
                Comment = Comment + S + row["Comment"];
                date = date + S + row["date"];
                usedtype = usedtype + S + row["usedtype"];
                period = period + S + row["period"];
                Tax_total = Tax_total + S + row["Tax_total"];
                tax = tax + S + row["tax"];
                discounttotal = discounttotal + S + row["discounttotal"];
                dAssQty = dAssQty + S + row["AssQty"];
                dAssPrice = dAssPrice + S + row["AssPrice"];
                dAssDiscountPrice = dAssDiscountPrice + S + row["AssDiscountPrice"];
                dAssTaxPrice = dAssTaxPrice + S + row["AssTaxPrice"];
                dUnitRate = dUnitRate + S + row["UnitRate"];
                nCostMode = nCostMode + S + row["CostMode"];
                unit = unit + S + row["unit"];
                nOrderCode = nOrderCode + S + row["OrderCode"];
                nOrderDlyCode = nOrderDlyCode + S + row["OrderDlyCode"];
                nOrderVchtype = nOrderVchtype + S + row["OrderVchtype"];
                dInvoceTotal = dInvoceTotal + S + row["InvoceTotal"];
                // The project id, hand-input flag and pg, Sn and Kw codes are constants for every
                // line.
                szProjectid = szProjectid + S + "00001";
                RetailPrice = RetailPrice + S + row["RetailPrice"];
                nHandInputZero = nHandInputZero + S + "0";
                nPstatus = nPstatus + S + row["Pstutas"];
                nVipCardID = nVipCardID + S + row["VipCardID"];
                nPromoVchCode = nPromoVchCode + S + row["PromoVchCode"];
                dFeeTotal = dFeeTotal + S + row["FeeTotal"];
                dstuffTotal = dstuffTotal + S + row["stuffTotal"];
                dMenTotal = dMenTotal + S + row["MenTotal"];
                dProdureTotal = dProdureTotal + S + row["ProdureTotal"];
                dInPrice = dInPrice + S + row["InPrice"];
                dInTotal = dInTotal + S + row["InTotal"];
                SideQty = SideQty + S + row["SideQty"];
                pgManCode = pgManCode + S + 0;
                SnManCode = SnManCode + S + 0;
                KwManCode = KwManCode + S + "0";

                // PjobManCode comes from the product row with the same ptypeid, or 0 when none is
                // found. That happens, for example, for lines outside the goods filter used to
                // build productDataTable.
                var product = productDataTable != null
                  ? productDataTable.Select("ptypeid = '" + row["PtypeId"].ToString() + "'").FirstOrDefault()
                  : null;
                if (product == null)
                    PjobManCode = PjobManCode + S + 0;
                else
                    PjobManCode = PjobManCode + S + product["PjobManCode"]?.ToString();//汇海使用

                pgholqty = pgholqty + S + row["pgholqty"];
                dpgholInqty = dpgholInqty + S + row["pgholInqty"];
                ndlyorder = ndlyorder + S + row["dlyorder"];
                // These columns still get a separator for each line but no value, which keeps
                // their segment count equal to the other columns.
                OrderuniqueID = OrderuniqueID + S;
                UsefulEndDate = UsefulEndDate + S + row["UsefulEndDate"];
                GoodsBatchID = GoodsBatchID + S + row["GoodsBatchID"];
                upNumber = upNumber + S + row["upNumber"];
                szUbarcode = szUbarcode + S + row["Ubarcode"];
                AcceptQty = AcceptQty + S + row["AcceptQty"];
                AcceptPgHolQty = AcceptPgHolQty + S + row["AcceptPgHolQty"];
                AcceptPhHolInQty = AcceptPhHolInQty + S + row["AcceptpgholInqty"];
                AcceptSideQty = AcceptSideQty + S + row["AcceptSideQty"];
                uniqueID = uniqueID + S;
                AssAcceptQty = AssAcceptQty + S + row["AssAcceptQty"];
                sltypeid = sltypeid + S;
                sltypeid2 = sltypeid2 + S;
                prodPrice = prodPrice + S;
                otherTotal = otherTotal + S;
                backqty = backqty + S + row["backqty"];
                fctypeid = fctypeid + S + row["fctypeid"];
                fcrate = fcrate + S + row["fcrate"];
                fctotal = fctotal + S + row["fctotal"];
                ProTaxRate = ProTaxRate + S + row["ProTaxRate"];
                ProTaxAmount = ProTaxAmount + S + row["ProTaxAmount"];
                ProInTaxPrice = ProInTaxPrice + S + row["ProInTaxPrice"];
                ProInTaxTotal = ProInTaxTotal + S + row["ProInTaxTotal"];
                rownum++;
            }

            // Each parameter is added once and consumed by the Z_InsertBakdly call below, together
            // with the new vchcode and vchtype as plain values.
            db.AddInParam("szRowId", szRowId);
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
            db.AddReturnParam();
            // The procedure returns a table and an integer return value. The first column of each
            // returned row is taken as the new line id, and rows are matched to lines by position.
            DataTable dsBakdly = db.GetDataTableByProc("Z_InsertBakdly");
            int result = db.GetReturnValue<int>();
            // A non-negative return also writes the Fc rows for the new bill, through the overload
            // taking db, the new code and the type as a string.
            if (result >= 0)
            {
                addFcBakdly(db, newVchcode, vchtype.ToString());
            }
            // Serial numbers and detail extras are written only when rows came back, because their
            // line ids come from those rows. A key beyond the returned row count would make
            // Rows[key] throw.
            if (dsBakdly != null && dsBakdly.Rows.Count > 0)
            {
                if (serialsDic != null && serialsDic.Count > 0)
                {
                    List<GoodsSerialNoQuery> list = new List<GoodsSerialNoQuery>();
                    foreach (var pair in serialsDic)
                    {
                        // Each serial entry is stamped with the new bill code and with the line id
                        // from the returned row at the same position.
                        serialsDic[pair.Key].BillId = newVchcode.ToString();
                        serialsDic[pair.Key].BillDetialId = dsBakdly.Rows[pair.Key][0].ToString();
                        list.Add(serialsDic[pair.Key]);
                    }
                    new WMS().AddSnBakdly(db, list);
                }
                if (marsDetialIds != null && marsDetialIds.Count > 0)
                {
                    List<DataRow> list = new List<DataRow>();
                    foreach (var pair in marsDetialIds)
                    {
                        // DlyOrder of the copied detail-extra row is replaced by the new line id
                        // before the rows are inserted.
                        marsDetialIds[pair.Key]["DlyOrder"] = dsBakdly.Rows[pair.Key][0].ToString();
                        list.Add(marsDetialIds[pair.Key]);
                    }
                    new WMS().AddDetailDsf(db, list);
                }
            }


            // The procedure's return value is passed back; BackToReSave treats anything below 0 as
            // a failure.
            return result;
        }

        public virtual string CheckPass(IDataBase db, int Vchcode, int newCode, int vchType, List<string> notVerifyCode)
        {
            // Builds the set of check codes to run, each paired with the message returned when
            // that check fails. This default set applies to any vchType not listed in the switch;
            // a listed type replaces the set entirely.
            var dic = new Dictionary<int, string>();
            dic.Add(503, "折后售价低于最近折后进价");
            dic.Add(504, "折后售价低于最低售价");
            dic.Add(522, "折后售价低于库存成本，不能过账");
            dic.Add(505, "折后售价低于库存成本，不能过账");
            dic.Add(506, "折后售价低于最低售价，不能过账");
            dic.Add(508, "校验库存下限");
            dic.Add(509, "检查负库存");
            dic.Add(510, "检查虚拟负库存");
            dic.Add(511, "检查虚拟负库存，不能过账");
            dic.Add(515, "折扣小于职员最低折扣");
            dic.Add(516, "被调单据未审核完成");
            dic.Add(518, "不允许超额执行订单");
            dic.Add(0, "不允许超额执行订单");
            switch (vchType)
            {
                case 126://报溢单
                    dic = new Dictionary<int, string>();
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 139://报损单
                    dic = new Dictionary<int, string>();
                    dic.Add(509, "检查负库存");
                    dic.Add(510, "检查虚拟负库存");
                    dic.Add(511, "检查虚拟负库存，不能过账");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 6://调拨单
                    dic = new Dictionary<int, string>();
                    dic.Add(509, "检查负库存");
                    dic.Add(518, "不允许超额执行订单");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 34://采购入库
                    dic = new Dictionary<int, string>();
                    dic.Add(507, "校验库存上限");
                    dic.Add(513, "进价异常");
                    dic.Add(515, "折扣小于职员最低折扣");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(518, "不允许超额执行订单");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 11:
                    dic = new Dictionary<int, string>();
                    dic.Add(503, "折后售价低于最近折后进价");
                    dic.Add(504, "折后售价低于最低售价");
                    dic.Add(522, "折后售价低于库存成本，不能过账");
                    dic.Add(505, "折后售价低于库存成本，不能过账");
                    dic.Add(506, "折后售价低于最低售价，不能过账");
                    dic.Add(508, "校验库存下限");
                    dic.Add(509, "检查负库存");
                    dic.Add(512, "成本出现异常");
                    dic.Add(515, "折扣小于职员最低折扣");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(524, "校验货位下限");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 45:
                    dic = new Dictionary<int, string>();
                    dic.Add(515, "折扣小于职员最低折扣");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 142:
                    dic = new Dictionary<int, string>();
                    dic.Add(509, "检查负库存");
                    dic.Add(515, "折扣小于职员最低折扣");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 9:
                case 16:
                case 17:
                case 21:
                    dic = new Dictionary<int, string>();
                    dic.Add(509, "检查负库存");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 14:
                case 153:
                    dic = new Dictionary<int, string>();
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 152:
                    dic = new Dictionary<int, string>();
                    dic.Add(509, "检查负库存");
                    dic.Add(510, "检查虚拟负库存");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 154:
                    dic = new Dictionary<int, string>();
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(526, "检查物料负库存");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 102:
                    dic = new Dictionary<int, string>();
                    dic.Add(507, "校验库存上限");
                    dic.Add(515, "折扣小于职员最低折扣");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(523, "校验库存上限");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 103:
                    dic = new Dictionary<int, string>();
                    dic.Add(508, "校验库存下限");
                    dic.Add(509, "检查负库存");
                    dic.Add(515, "折扣小于职员最低折扣");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(524, "校验货位下限");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 71:
                case 88:
                    dic = new Dictionary<int, string>();
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(0, "不允许超额执行订单");
                    break;
                case 72:
                case 87:
                    dic = new Dictionary<int, string>();
                    dic.Add(509, "检查负库存");
                    dic.Add(516, "被调单据未审核完成");
                    dic.Add(0, "不允许超额执行订单");
                    break;
            }
            //排除不需要校验的参数
            if (notVerifyCode != null && notVerifyCode.Count > 0)
            {
                // Codes listed in notVerifyCode are removed by their integer value, and a code not
                // in the set is ignored by Remove. Example: vchType 126 with notVerifyCode ["516"]
                // leaves only code 0.
                foreach (var item in notVerifyCode)
                {
                    dic.Remove(item.ToInt32IfNull(0));
                }
            }
            // Each code runs p_hh_CheckMutuBakDly once with the old and new codes. The first
            // non-zero return stops the loop and returns the prefixed message; an empty string
            // means every check passed.
            foreach (var p in dic)
            {
                db.AddInParam("modiDly", 0);
                db.AddInParam("CheckMode", p.Key);
                db.AddInParam("OldVCHCODE", Vchcode);
                db.AddInParam("VCHCODE", newCode);
                db.AddInParam("VCHTYPE", vchType);
                db.AddReturnParam();
                db.ExecProc("p_hh_CheckMutuBakDly");
                int returnValue = db.GetReturnValue<int>();
                if (returnValue != 0)
                {
                    return "订单自动过账失败！原因：" + p.Value;
                }
            }
            return "";
        }

        //生成预过账
        public virtual int BackToPassDraftDly(IDataBase db, int Vchcode, int newCode, DataRow dr)
        {
            // Calls Z_createDraftDly with nAdraft 3 to make a draft from the copy newCode, passing
            // dr's btype, ktype, etype and atype ids, with ptype left empty. The result comes only
            // from the newvchcode out parameter: a value above 0 is returned, and anything else
            // gives 0, which BackToPass reports as a draft failure.
            db.AddInParam("modiDly", 0);
            db.AddInParam("nAdraft", 3);
            db.AddInParam("oldVchcode", Vchcode);
            db.AddInOutParam("newvchcode", DbType.Int32, 11, newCode);
            db.AddInOutParam("szBTypeID", DbType.String, 1000, dr["btypeId"].ToString());
            db.AddInOutParam("szKTypeID", DbType.String, 1000, dr["ktypeId"].ToString());
            db.AddInOutParam("szETypeID", DbType.String, 1000, dr["etypeId"].ToString());
            db.AddInOutParam("szPtypeid", DbType.String, 1000, "");
            db.AddInOutParam("szAtypeid", DbType.String, 1000, dr["atypeid"].ToString());
            db.AddInOutParam("RetMsg", DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("Z_createDraftDly");
            int newVchcode = db.GetOutParamValue<int>("newvchcode");
            int result = db.GetReturnValue<int>();
            // Parameters are cleared so the next procedure call starts with none.
            db.ClearParam();
            if (newVchcode <= 0) return 0;
            return newVchcode;
        }

        //验证单据
        public virtual bool BackToVerifyPass(IDataBase db, int Vchcode, int newCode, int vchType)
        {
            // The new bill must exist in dlyndx with draft=2 and the same vchType. If it does not,
            // false is returned and the old bill is kept.
            string sql = string.Format(
                @"select * 
                            from dlyndx a
                            where vchcode={0} and draft=2 and vchType={1}",
                newCode, vchType);
            if (db.GetDataRow(sql) == null)
            {
                return false;
            }
            // The old bill is deleted with z_deleteDlyndxEx when a procedure of that name exists
            // in sysobjects, and with z_deleteDlyndx otherwise. Both receive only the old vchcode,
            // and their outcome is not checked, so this method returns true once the new bill has
            // been found.
            var procDlnNdx = db.GetString("select name from sysobjects where type='P' and name='z_deleteDlyndxEx'");
            db.ClearParam();
            db.AddInParam("vchcode", Vchcode);
            if (procDlnNdx.IsNullOrEmpty())
            {
                db.ExecProc("z_deleteDlyndx");
            }
            else
            {
                db.ExecProc("z_deleteDlyndxEx");
            }
            return true;
        }

        //生成过账
        public virtual bool BackToPassDly(IDataBase db, int Vchcode, int newvchcode, DataRow dr)
        {
            // Posts the copy through Z_CreateDly with the new and old codes. The ktype seed comes
            // from dr, which BackToPass may have switched to ktypeId2.
            db.AddInParam("nVchcode", newvchcode);
            db.AddInParam("noldVchcode", Vchcode);
            db.AddInOutParam("szPTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szBTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szATypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szKTypeIDo", DbType.String, 1000, dr["ktypeId"].ToString());
            db.AddInOutParam("szKWTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("nUnito", DbType.Int32, 11, 0);
            db.AddInParam("nSwitch", 0);//是否为手工选择序列号过账
            db.AddInParam("nHightAuditStatus", 0);//终止升级转高级审核时使用
            db.AddInOutParam("szSlTypeIDo", DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("Z_CreateDly");
            string szPTypeIDo = db.GetOutParamValue<string>("szPTypeIDo");
            string szBTypeIDo = db.GetOutParamValue<string>("szBTypeIDo");
            string szATypeIDo = db.GetOutParamValue<string>("szATypeIDo");
            string szKTypeIDo = db.GetOutParamValue<string>("szKTypeIDo");//返回的是以逗号分割的仓库ID字符
            string szKWTypeIDo = db.GetOutParamValue<string>("szKWTypeIDo");
            int nUnito = db.GetOutParamValue<int>("nUnito");
            string szSlTypeIDo = db.GetOutParamValue<string>("szSlTypeIDo");//返回的是以逗号分割的职员ID字符
            int result = db.GetReturnValue<int>();
            // A negative return throws WMSException -2, with a specific message for the codes -5,
            // -301, -302, -303 and -139 and a generic text otherwise. Any value of 0 or above
            // returns true, so this method never returns false.
            if (result < 0)
            {
                var errMsg = "过账失败";
                switch (result)
                {
                    case -5:
                        errMsg = "没有成本价";
                        break;
                    case -301:
                        errMsg = "序列号数量与数量不等";
                        break;
                    case -302:
                        errMsg = "序列号已存在";
                        break;
                    case -303:
                        errMsg = "有不存的序列号";
                        break;
                    case -139:
                        errMsg = "开启了审核";
                        break;
                }
                throw new WMSException(-2, errMsg);
            }
            return true;
        }

        #endregion

        public override void StopBillOrder(IDataBase db, int shopId, IWMS wms, RaldalinUpOrderBase raldalinUpOrder, StopBillParam param, int inOrOut, EnumUpOrderType billType)
        {
            // Finds an order bill in DlyNdxorder and stops it. billNoType "ERP" matches the ERP
            // number directly; "EC" first maps the platform orderID to erpOrderNo through
            // RaldalinNewOrder for this shop.
            var query = new ParamCallBack();
            query.ERPBillNo = param.billNo;
            int vchcode;
            string vchType = HHOrderIndexHelper.GetErpVchType(billType);
            try
            {
                DataTable dt = new DataTable();
                var sql = "";
                switch (param.billNoType)
                {
                    case "ERP":
                        sql = "select top 1 * from DlyNdxorder where  Number=@Number and vchtype=@Vchtype";
                        break;
                    case "EC":
                        sql = $"select top 1 * from DlyNdxorder where Number=(SELECT top 1 erpOrderNo FROM RaldalinNewOrder where orderID=@Number and shopId={shopId}) and vchtype=@Vchtype";
                        break;
                }
                db.AddInParam("Number", param.billNo);
                db.AddInParam("Vchtype", vchType);

                dt = db.GetDataTable(sql);
                if (dt == null || dt.Rows.Count == 0)
                    throw new WMSException(-2, "未找到" + param.billNo + "订单，请在全程通或ERP中确认单据信息。");
                vchcode = dt.Rows[0]["vchCode"].ToInt32IfNull(0);
                if (vchcode < 1)
                    throw new WMSException(-2, "未找到单据。");

                // A bill whose UserOver or OrderOver is non-zero is already stopped or completed
                // and is rejected with code -5.
                if (dt.Rows[0]["UserOver"].ToInt32IfNull(0) != 0 || dt.Rows[0]["OrderOver"].ToInt32IfNull(0) != 0)
                    throw new WMSException(-5, "单据已被终止或完成，请在ERP中确认单据信息。");
                StopErpDlnNdxOrder(db, vchcode, vchType, dt.Rows[0]["Comment"].ToString(), param);
            }
            catch (WMSException ex)
            {
                // WMSException is rethrown as a new instance with the same code and message; other
                // exception types pass up unchanged.
                throw new WMSException(ex.ErrorCode, ex.Message);
            }

        }

        protected virtual bool StopErpDlnNdxOrder(IDataBase db, int vchCode, string vchType, string comment, StopBillParam param)
        {
            try
            {
                // Runs in its own transaction: the stop procedure first, then the comment update.
                // Any exception rolls back and is rethrown as WMSException -2 with the original
                // message.
                db.BeginTransaction();
                db.ClearParam();
                db.AddInParam("VchCode", vchCode);
                // UserOver receives the vchType string, the same value passed as Vchtype.
                db.AddInParam("UserOver", vchType);
                db.AddInParam("Vchtype", vchType);
                var result = db.ExecProc("P_HH_UserFinishOrderForm");
                // A false result from ExecProc aborts before the comment is changed.
                if (!result)
                    throw new Exception("终止单据错误");

                // strRedBackRemark and the caller's remark are placed in front of the existing
                // comment, and the text is passed with a limit of 255 to SubOrderCommentLength.
                comment = OrderImportUtil.SubOrderCommentLength(strRedBackRemark + param.remark + comment, 255);
                db.AddInParam("Comment", comment);
                db.ExecSQL($"Update DlyNdxorder set Comment=@Comment Where vchcode={vchCode}  and vchType={vchType}");

                db.CommitTransaction();
                return result;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }
        }


        public override void RedBill(IDataBase db, int shopId, IWMS wms, RaldalinConfig cfg, RaldalinUpOrderBase raldalinUpOrder, StopBillParam param, int inOrOut, EnumUpOrderType billType)
        {
            // Red-reverses a posted bill found in Dlyndx (not DlyNdxorder), located by ERP number
            // or by the mapped platform order number as in StopBillOrder. It records ConfirmRed or
            // ConfirmReFailed on raldalinUpOrder.
            int vchcode;
            string vchType = HHOrderIndexHelper.GetErpVchType(billType);
            try
            {
                DataTable dt = new DataTable();
                var sql = "";
                switch (param.billNoType)
                {
                    case "ERP":
                        sql = "select  * from Dlyndx where  Number=@Number  and vchtype=@Vchtype";
                        break;
                    case "EC":
                        sql = $"select * from Dlyndx where Number=(SELECT top 1 erpOrderNo FROM RaldalinNewOrder where orderID=@Number and shopId={shopId}) and vchtype=@Vchtype";
                        break;
                }
                db.AddInParam("Number", param.billNo);
                db.AddInParam("Vchtype", vchType);

                dt = db.GetDataTable(sql);
                if (dt == null || dt.Rows.Count == 0)
                    throw new WMSException(-2, "未找到" + param.billNo + "单据，请在全程通或ERP中确认单据信息。");
                vchcode = dt.Rows[0]["vchCode"].ToInt32IfNull(0);
                string etypeid = dt.Rows[0]["etypeid"].ToString();
                if (vchcode < 1)
                    throw new WMSException(-2, "未找到单据。");
                // Every matching row is checked. Any row with RedWord 'T', or with the marker text
                // in Comment, means the bill was already reversed, and code -5 is thrown before a
                // transaction is opened.
                if (dt.Select("RedWord='T'").Any() || dt.Select("Comment like '%第三方红冲 %'").Any())
                    throw new WMSException(-5, param.billNo + "单据已红冲，请在ERP中确认单据信息。");
                db.BeginTransaction();
                // Only a bill whose first row is not red and has draft=2 is reversed by the
                // procedure. Any other state just gets the remark prepended to its comment, still
                // inside the transaction, and still ends as ConfirmRed.
                if ((dt.Rows[0]["RedWord"].ToString() == "F") && (dt.Rows[0]["draft"].ToInt32IfNull(0) == 2))
                {
                    RedErpDlnNdx(db, vchcode, etypeid, param);
                }
                else
                {
                    var comment = OrderImportUtil.SubOrderCommentLength(strRedBackRemark + param.remark + dt.Rows[0]["Comment"].ToString(), 255);
                    db.AddInParam("Comment", comment);
                    db.ExecSQL($"Update Dlyndx set Comment=@Comment Where vchcode={vchcode} and vchtype={vchType}");
                }
                db.CommitTransaction();
                // The status is set only after the commit.
                SetRaldalinUpOrderSync(raldalinUpOrder, param, EnumUpOrderStatus.ConfirmRed);
            }
            catch (WMSException ex)
            {
                // Both catch blocks roll back and mark ConfirmReFailed first. WMSException keeps
                // its code in the rethrown copy, while other exceptions are rethrown with throw;
                // so the original stack is kept.
                db.RollbackTransaction();
                SetRaldalinUpOrderSync(raldalinUpOrder, param, EnumUpOrderStatus.ConfirmReFailed);

                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            catch (Exception)
            {
                db.RollbackTransaction();
                SetRaldalinUpOrderSync(raldalinUpOrder, param, EnumUpOrderStatus.ConfirmReFailed);
                throw;
            }
        }

        protected virtual void RedErpDlnNdx(IDataBase db, int vchCode, string etypeid, StopBillParam param)
        {
            //调用红冲
            db.ClearParam();
            db.AddInParam("nVchcode", vchCode);//单据内码
            db.AddInParam("szRedReason", strRedBackRemark + param.remark);//红冲原因
            // The bill's etypeid read in RedBill is passed as the operator.
            db.AddInParam("OperatorID", etypeid);
            //返回数据
            db.AddInOutParam("szptypeido", DbType.String, 50, "");//返回的是以逗号分割的商品ID字符
            db.AddInOutParam("szbtypeido", DbType.String, 50, "");//返回的是以逗号分割的往来ID字符
            db.AddInOutParam("szatypeido", DbType.String, 50, "");//返回的是以逗号分割的费用ID字符
            db.AddInOutParam("szktypeido", DbType.String, 50, "");//返回的是以逗号分割的仓库ID字符
            db.AddInOutParam("szkwtypeido", DbType.String, 50, "");//返回的是以逗号分割的货位ID字符
            db.AddInOutParam("szSltypeido", DbType.String, 50, "");//返回的是以逗号分割的职员ID字符
            // The out values are left unread here, and only the ExecProc result decides. false
            // throws WMSException -2, so RedBill rolls back.
            if (!db.ExecProc("Z_CreateRed"))
                throw new WMSException(-2, "红冲失败");
        }

        public virtual decimal GetPtypeCostPrice(IDataBase db, string ptypeId, decimal qty, string ktypeId, int costModel, int nUcode = 0)
        {
            // Asks Z_GetOnePCostTotal for the cost total of qty units of one product in one
            // warehouse under costModel, with no job number, production date, goods order or
            // batch. Returns the dCostTotal out value, or 0 when the procedure's return value is
            // negative.
            db.AddInParam("szPtypeid", ptypeId);
            db.AddInParam("szKtypeid", ktypeId);
            db.AddInParam("nUcode", nUcode);
            db.AddInParam("dQty", qty);
            db.AddInParam("Jobnumber", string.Empty);
            db.AddInParam("prodate", string.Empty);
            db.AddInParam("costmode", costModel);
            db.AddInParam("goodsorderID", 0);
            db.AddInParam("szGoodsBatchID", string.Empty);
            db.AddOutParam("dCostTotal", DbType.Double, 22);
            db.AddReturnParam();//返回执行成功与否
            db.ExecProc("Z_GetOnePCostTotal");
            decimal dCostTotal = db.GetOutParamValue<decimal>("dCostTotal");
            int result = db.GetReturnValue<int>();
            if (result < 0)
            {
                return 0;
            }
            return dCostTotal;
        }

        public int saleDraft = 1;
    }
}
