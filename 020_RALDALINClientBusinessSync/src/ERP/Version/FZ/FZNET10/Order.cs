/*
 * Imports shop sales orders and return orders into an ERP database, and reads sales and return
 * bills back out as paged lists. For a sale, addErpOrder resolves the ERP settings and the
 * customer, then builds a header table and two detail tables in memory. It passes them to the
 * SaveAllBill procedure as table-valued parameters and then writes the freight row and the order
 * relation, all in one transaction. For a return, addErpReturnedOrder instead concatenates a T-SQL
 * batch from the IndexSql, detailSql and detailSql2 templates and GetSaveAllBillSql, with suffixed
 * parameters collected in an OrderSqlResult. Both import paths key every row on a bill code taken
 * from the current time, and roll back before logging a failure. The two list methods share the
 * GetQueryWhere filter builder and load each page's line items through GetSaleDeliveryOrderItems.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    /// <summary>
    /// Derives from FZNET97.Order and overrides its sales-order, freight, return-order and
    /// bill-list steps, adding virtual builders that subclasses can replace.
    /// </summary>
    public class Order : FZNET97.Order
    {
        #region 重写工作对象包含的方法

        /// <summary>
        /// 添加销售单→普通销售单
        /// </summary>
        /// <returns></returns>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // Returns "1" on success and an empty string when a bill with the same ERP number
            // already exists, which ImportWaveOrder counts as existing. On failure it returns "0"
            // or an error message; every failure except the duplicate case is also written to the
            // order log.
            RALDALINOrderLogDal raldalinOrderLogDal = new RALDALINOrderLogDal();
            // The same db object carries the transaction, the procedure parameters and the helper
            // queries, so every call below works through it.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Settings are read before the transaction starts, so the missing-settings path
                // below has nothing to roll back.
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                //订单配置为空 验证单据 重复不导入日志
                if (erpcfg == null)
                {
                    // Without settings, a bill that already carries this order's generated ERP
                    // number means the order was imported earlier. The empty result reports it as
                    // existing instead of logging an error.
                    var erpNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);

                    var existBill = this.ExistsBill(db, erpNumber, VchType);
                    if (existBill != null && existBill.Rows.Count > 0)
                    {
                        return "";
                    }

                    // Status 2 marks a failure entry, and "0" is the generic failure result.
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                //获取用户信息
                var userDal = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                // The ERP customer from the shop-user mapping wins when it has a BtypeID;
                // otherwise the configured default is used. It is written into erpcfg before
                // GetOrderErpCfg, so that call sees the chosen customer.
                var BTypeId = userDal == null || string.IsNullOrEmpty(userDal.BtypeID) ? erpcfg.BTypeId : userDal.BtypeID;
                erpcfg.BTypeId = BTypeId;
                // The result replaces erpcfg, so the defaults below apply to what GetOrderErpCfg
                // returns.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, userDal, cfg, order);
                // An empty branch id falls back to a fixed code.
                erpcfg.STypeId = string.IsNullOrEmpty(erpcfg.STypeId) ? "0000100001" : erpcfg.STypeId;
                // The member card id comes from the mapped customer and defaults to 0. It is 0
                // when there is no mapping.
                erpcfg.VipCardID = userDal != null ? userDal.VipCardID.ToInt32IfNull(0) : 0;
                DateTime dt = DateTime.Now;
                // The bill code is the local time formatted down to ten-thousandths of a second
                // and read as a long (0 if it cannot be read). The 18 digits fit in a long, and
                // this one code links the header, detail, freight and relation rows.
                var billIndexId = dt.ToString("yyyyMMddHHmmssffff").ToLong(0);
                // Every write from here until commit or rollback runs inside this transaction.
                db.BeginTransaction();
                //取主表sql

                var indexSql = GetaddOrderIndex(db, billIndexId, cfg, erpcfg, order, ErpOrderNo);

                // A null header means GetaddOrderIndex found the ERP number already in use. The
                // empty result reports the order as existing and logs nothing.
                if (indexSql == null)
                {
                    db.RollbackTransaction();
                    return "";
                }
                //获取从表sql
                var ErrorMsg = "";
                // The detail builder returns the bill-data table at index 0 and the size/color
                // table at index 1. It returns null with ErrorMsg set when a product is unmapped;
                // ErrorMsg is then logged and returned, so ImportWaveOrder counts it as a failure.
                var lstData = GetAddOrderDetail(db, cfg, erpcfg, billIndexId, order, order.createTime.ToDateTimeIfNull(), out ErrorMsg);
                if (lstData == null)
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, ErrorMsg, 2, "0");

                    return ErrorMsg;
                }
                // The money-bill table is passed as the helper creates it, with no rows added
                // here.
                DataTable dtCarrageBill = OrderFZHelper.Instance.GetTvpMoneyBillATable();
                var dtCarriageBill1 = addOrderDetailDlyFeeTable(db, cfg, erpcfg, billIndexId, order, order.createTime.ToDateTimeIfNull());
                // Each DataTable goes in as a structured (table-valued) parameter, so its columns
                // must match the SQL table type of the same name used in GetSaveAllBillSql.
                db.AddInParam("tvpBill", System.Data.SqlDbType.Structured, "tvpBill", indexSql);
                db.AddInParam("tvpBillData", System.Data.SqlDbType.Structured, "tvpBillData", lstData[0]);
                db.AddInParam("tvpBillDataDetail", System.Data.SqlDbType.Structured, "tvpBillDataDetail", lstData[1]);
                db.AddInParam("tvpMoneyBillA", System.Data.SqlDbType.Structured, "tvpMoneyBillA", dtCarrageBill);
                db.AddInParam("tvpCarriageBill", System.Data.SqlDbType.Structured, "tvpCarriageBill", dtCarriageBill1);
                // These are the same operator, table name and negative-stock flag values that the
                // return script in GetSaveAllBillSql passes.
                db.AddInParam("Operator", "00000");
                db.AddInParam("TbName", "SaleBill");
                db.AddInParam("CheckNegative", "1");
                //调存储过程
                db.AddReturnParam();
                var dataTable = db.GetDataTableByProc("SaveAllBill");
                var result = db.GetReturnValue<int>();
                // Row-level messages from the procedure are checked before the return code, and
                // any non-blank text becomes the logged and returned failure reason.
                var strErr = GetSaveAllBillErrorMsg(db, dataTable);
                if (!string.IsNullOrWhiteSpace(strErr))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, strErr, 2, "0");
                    return strErr;
                }
                // This is reached only when no message rows were found; a negative code is logged
                // with a fixed text.
                if (result < 0)
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "订单导入失败";
                }
                //导入运费
                var addOrderFeeStr = this.addOrderFee(db, cfg, erpcfg, billIndexId, order);
                // A freight failure logs its message but returns "0", which ImportWaveOrder still
                // counts as a failure.
                if (!string.IsNullOrEmpty(addOrderFeeStr))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, addOrderFeeStr, 2, "0");
                    return "0";
                }
           
                // The link between the shop order and the ERP number is stored inside the
                // transaction, so a failed insert undoes the imported bill.
                var raldalinOrderRelationsDal = new RaldalinOrderDal();
                if (!raldalinOrderRelationsDal.addRelation(db, cfg.shopID, order, ErpOrderNo))
                {
                    db.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // The success entry is written through db, so it belongs to the transaction and
                // commits with the bill. The failure entries above are written without db, after
                // the rollback.
                raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo,db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back and is logged with status 3, and the method then falls
                // through to the "0" result.
                db.RollbackTransaction();
                raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }

        /// <summary>
        /// Rows without a product id add their text directly. Rows with one keep only the first
        /// message per product, and those messages get the product's code and name from ptype as a
        /// prefix. Returns null when there are no rows, otherwise a string that may be empty.
        /// </summary>
        protected string GetSaveAllBillErrorMsg(IDataBase db, DataTable dt)
        {
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            // This is keyed by product id, so repeated errors for the same product appear once.
            var ptypeDic = new Dictionary<string, string>();
            foreach (DataRow row in dt.Rows)
            {
                if (row != null)
                {
                    // Rows with a blank ErrorMessage are skipped.
                    if (!string.IsNullOrWhiteSpace(row["ErrorMessage"]?.ToString()))
                    {
                        string msg = row["ErrorMessage"].ToString();
                        string ptypeId = row["Ptypeid"]?.ToString();

                        if (string.IsNullOrWhiteSpace(ptypeId))
                        {
                            sb.Append(msg);
                        }
                        else
                        {
                            if (!ptypeDic.ContainsKey(ptypeId))
                            {
                                ptypeDic.Add(ptypeId, msg);
                            }
                        }
                    }
                }
            }

            if (ptypeDic.Count > 0)
            {
                // The product ids are put into the IN list through ToJoinSqlString rather than
                // passed as parameters.
                string sql = "select TypeID as PtypeID,UserCode as PUserCode,FullName as PFullName from ptype where typeid in (" + ptypeDic.Keys.ToList().ToJoinSqlString() + ")";

                var ptypeList = db.GetDataTable(sql).ToEntitiyList<PtypeInfo>();

                // Only products found in ptype are appended. Example: rows (P1, "short"), (P1,
                // "again") and (no id, "general") give "general" first, then P1's code and name
                // followed by "short".
                ptypeList?.ForEach(i =>
                {
                    if (!ptypeDic.TryGetValue(i.PtypeID, out string msg))
                    {
                        return;
                    }

                    sb.Append("商品【(" + i.PUserCode + ")" + i.PFullName + "】" + msg);
                });
            }

            return sb.ToString();
        }


        /// <summary>
        /// 导入运费
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, long indexId, OrderIndexResult order)
        {
            // A fee that converts to 0 or less, or is missing, means no freight row. The empty
            // result tells addErpOrder there was nothing to fail.
            if (order.dlyFee.ToDecimalIfNull(0M) <= 0)
            {
                return "";
            }
            // The parameters are added to the shared db object before the insert that reads them.
            db.AddInParam("VchCode", indexId);
            db.AddInParam("Fee", order.dlyFee);

            // Payment mode 2, IsDSK 0 and the blank customer, tracking and account fields are
            // fixed; only the bill code and the fee vary.
            var sql = @" insert into [dbo].[CarriageBill] 
                            ([vchcode],[PayMode],[IsDSK],[CarriageTotal],[BtypeID],[TrackNumber],[Atypeid],[AtypeTotal] )
                             values(@vchcode, 2,0,@Fee,   '','','',0)";
            // Returns an empty string on success and a message on failure; addErpOrder only checks
            // whether the result is empty.
            if (db.ExecSQL(sql))
            {
                return "";
            }
            return "导入运费失败";
        }

        /// <summary>
        /// 添加销售单主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchcode"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual DataTable GetaddOrderIndex(IDataBase db, long vchcode, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {

            // Uses the caller's ERP number when one is given, otherwise the number generated from
            // the order id and shop. This keeps ImportWaveOrder's numbered suffix.
            var number = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
                number = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            //判断单号是否存在
            OrderSqlResult result = new OrderSqlResult();
            result.IsSuccess = false;
            // The number is checked again inside the caller's transaction. A bill with this number
            // and the sales voucher type makes the method return null, which addErpOrder treats as
            // already imported.
            var dt = ExistsBill(db, number, VchType);
            if (dt != null && dt.Rows.Count > 0)
            {
                return null;
            }
            // Fills exactly one header row in the tvpBill-shaped table supplied by the helper.
            var dt1 = OrderFZHelper.Instance.GetTvpBill();
            var dr = dt1.NewRow();
            dr["BillType"] = "0";
            dr["VchType"] = VchType;
            dr["VchCode"] = vchcode;
            // Draft is set to 1, the value GetSaleDeliveryList filters on when drafts are
            // requested.
            dr["Draft"] = 1;
            dr["Redold"] = "F";
            // The bill date is the order's creation date, or now when that is missing.
            dr["Date"] = index.createTime.ToDateTimeIfNull(System.DateTime.Now).ToString("yyyy-MM-dd");
            dr["Number"] = number;
            // Customer, branch, employee and warehouse come from erpcfg as adjusted by
            // addErpOrder.
            dr["BtypeId"] = erpcfg.BTypeId;
            dr["BranchId"] = erpcfg.STypeId;
            dr["BranchId2"] = "";
            dr["EtypeId"] = erpcfg.ETypeId;
            dr["KtypeId"] = erpcfg.KTypeId;
            dr["KtypeId2"] = "";
            dr["IfCheck"] = 0;
            dr["Checke"] = "";
            dr["Period"] = 0;
            dr["RedWord"] = "F";
            dr["Account"] = "";
            dr["InputNo"] = "00000";
            // Header quantity and total are the order's own totals, not sums of the detail rows
            // built later.
            dr["Qty"] = index.itemsQty;
            dr["Total"] = index.finalFee;
            dr["InvoiceTag"] = 0;
            dr["InvoiceTotal"] = 0;
            dr["DtypeId"] = erpcfg.DTypeId;
            dr["VipCardID"] = erpcfg.VipCardID;
            dr["VipDiscount"] = 100;
            dr["BarterType"] = 0;
            dr["InputNO1"] = "";
            dr["InputNO2"] = "";
            dr["InputNO3"] = "";
            dr["InputNO4"] = "";
            dr["InputNO5"] = "";
            dr["CheckAndAccept"] = 0;
            dr["IfTally"] = 0;
            dr["LimitTime"] = DateTime.Now.ToString("yyyy-MM-dd");
            dr["DlyVchcode"] = 0;
            dr["ZdDiscount"] = 0;
            dr["ZdDiscountprice"] = 0;
            // Preferential adds the promotion discount and the coupon face value, each defaulting
            // to 0; for example, 5 plus 3 gives 8.
            dr["Preferential"] = index.pmtFee.ToDecimalIfNull(0) + index.couponFaceValue.ToDecimalIfNull(0);
            dr["AcceptState"] = "";
            dr["AtypeId"] = "";
            dr["AtypeTotal"] = 0;
            dr["ExpandId"] = "";
            dr["BackMoney"] = 0;
            dr["IsExported"] = 0;
            dr["Flag"] = 0;
            dr["YSYFTotal"] = 0;
            dr["ForeignVchcode"] = 0;
            dr["AccountTime"] = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            dr["SiteId"] = 0;
            dr["RetailBackFlag"] = 0;
            dr["CurrUnDoIntegral"] = 0;
            dr["LastUnDoIntegral"] = 0;
            dr["VerifyFlow"] = 0;
            dr["LJYSYFTotal"] = 0;
            dr["ForeVIPBalance"] = 0;
            dr["OrderList"] = "";
            // The buyer memo is cut to 250 characters, and the comment text from OrderImportUtil
            // is limited to 255.
            dr["Summary"] = this.SubOrderCommentLength(index.buyerMemo, 250);
            dr["SkipFlag"] = 0;
            dr["Comment"] = OrderImportUtil.GetCommentStr(index, cfg, 255);
            dr["Xw_Vsf1"] = "";
            dr["Xw_Vsf2"] = "";
            dr["Xw_Vsf3"] = "";
            dr["Xw_Vsf4"] = "";
            dr["Xw_Vsf5"] = "";
            dr["Btypeid2"] = "";
            dr["BranchId3"] = "";
            dr["PHID"] = 0;
            dr["PrintNum"] = 0;
            dr["checkdate"] = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
            dr["TypeItem"] = 0;
            dr["SourceVchType"] = 0;
            dr["BillSource"] = "";
            dr["OgnVchCode"] = "0";
            dr["NtfList"] = "";
            dr["Transit"] = "";
            // A null delivery address is stored as "-"; name and phone are copied as they are.
            dr["Address"] = index.addAddr ?? "-";
            dr["LinkMan"] = index.addName;
            dr["LinkTel"] = index.addMobile;
            dr["CreateDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            dr["Ems"] = "";
            dr["EmsAddTel"] = "";
            dt1.Rows.Add(dr);
            return dt1;
        }

        /// <summary>
        /// 添加销售单从表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual List<DataTable> GetAddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, long indexId, OrderIndexResult order, DateTime BillDate, out string ErrorMsg)
        {
            // Lines with the same product, color, net price and gift flag share one bill-data row
            // whose amounts are summed. Every line still gets its own detail row, tied to its
            // bill-data row through PHRows.
            List<DataTable> lstData = new List<DataTable>();
            ErrorMsg = "";
            List<OrderDetailResult> details = order.orderItems;

            // The warehouse list for all lines is loaded once, and GetKType picks from it per
            // line.
            var lsKtypes = OrderImportUtil.GetKTypeList(db, cfg, details);
            // The accounting period is read once and written to every new bill-data row.
            string period = GetPeriod(db);
            var billDataTable = OrderFZHelper.Instance.GetTvpBillDataTable(db);
            var billDataDetailTable = OrderFZHelper.Instance.GetTvpBillDataDetailTable();
            // Maps each merge key to the index of its bill-data row. ptypeMarkIndex is the next
            // free index and equals the number of rows added so far.
            var dicPtypeMarkIds = new Dictionary<string, int>();
            int ptypeMarkIndex = 0;

            for (int i = 0, n = details.Count; i < n; i++)
            {
              // A line whose SKU has no product mapping aborts the whole order. Null is returned
              // with the SKU name in ErrorMsg, and the rows built so far are discarded.
              var ptypeDr = new Product().GetPtypeBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (ptypeDr == null)
                {
                    ErrorMsg = "商品：【" + details[i].skuName+ "】未设置商品对应关系";
                    return null;
                }
                string typeId = ptypeDr["typeId"].ToString();
                string colorid = ptypeDr["ErpColorId"].ToString();
                string sizeid = ptypeDr["ErpSizeId"].ToString();
                ptypeDr["cspz"].ToString();
                string retailprice = ptypeDr["RetailPrice"].ToString();
                // The net price subtracts the line's coupon face value, and the net total
                // subtracts its fee total. Example: price 12 with coupon 2 gives 10; total 24 with
                // fee total 4 gives 20.
                decimal _price = details[i].price.ToDecimalIfNull(0) - details[i].couponFaceValue.ToDecimalIfNull(0);
                decimal _total = details[i].total.ToDecimalIfNull(0) - details[i].feeTotal.ToDecimalIfNull(0);
                var _qty = details[i].qty.ToDecimalIfNull(0);

                // Tax and convert stay 0, so reprice and retotal equal the net price and the net
                // total.
                string tax = "0";
                decimal reprice = _price;
                decimal retotal = _total;
                decimal convert = 0;
                //赠品或0元购
                int productIsGift = details[i].productType == "1" || _price == 0.00M ? 1 : 0;

                // Size is not in the key, so different sizes of one product and color at the same
                // price merge into one row, and each size survives only in its detail row.
                // Example: two lines of product P, color C, price 10, with qty 2 and 3 and totals
                // 20 and 30, give one row with Qty 5 and total 50, plus two detail rows that both
                // have PHRows "1".
                string dic_key = $"{typeId}_{colorid}_{reprice}_{productIsGift}";


                if (dicPtypeMarkIds.ContainsKey(dic_key))
                {
                    // Only Qty and the money columns are accumulated; the warehouse, price and
                    // other fields keep the first line's values. Each value is read back as a
                    // string and reparsed, defaulting to 0. The detail row added next points at
                    // this row through RowDicIndex + 1.
                    int RowDicIndex = dicPtypeMarkIds[dic_key];
                    //更新主表只需要更新数量和总价
                    billDataTable.Rows[RowDicIndex]["Qty"] = billDataTable.Rows[RowDicIndex]["Qty"].ToString().ToDecimalIfNull(0) + _qty;
                    billDataTable.Rows[RowDicIndex]["total"] = billDataTable.Rows[RowDicIndex]["total"].ToString().ToDecimalIfNull(0) + _total;
                    billDataTable.Rows[RowDicIndex]["discounttotal"] = billDataTable.Rows[RowDicIndex]["discounttotal"].ToString().ToDecimalIfNull(0) + _total;
                    billDataTable.Rows[RowDicIndex]["BargainTotal"] = billDataTable.Rows[RowDicIndex]["BargainTotal"].ToString().ToDecimalIfNull(0) + retotal;
                    billDataTable.Rows[RowDicIndex]["SaleMoney"] = billDataTable.Rows[RowDicIndex]["SaleMoney"].ToString().ToDecimalIfNull(0) + _total;
                    billDataTable.Rows[RowDicIndex]["Tax_total"] = billDataTable.Rows[RowDicIndex]["Tax_total"].ToString().ToDecimalIfNull(0) + retotal;

                    //添加从表
                    GetaddOrderDetail2(RowDicIndex, indexId, details[i], sizeid, colorid, retotal, reprice, convert, billDataDetailTable);
                }
                else
                {
                    //重新开始主表
                    #region 赋值
                    var dr1 = billDataTable.NewRow();
                    dr1["BillType"] = 0;
                    dr1["vchcode"] = indexId;
                    dr1["vchtype"] = VchType;
                    dr1["Draft"] = 1;
                    dr1["dlyorder"] = 0;
                    dr1["RedOld"] = "F";
                    dr1["RedWord"] = "F";
                    dr1["AtypeId"] = "";
                    dr1["BtypeId"] = erpcfg.BTypeId;
                    dr1["BranchId"] = erpcfg.STypeId;
                    dr1["etypeid"] = erpcfg.ETypeId;
                    // The warehouse is chosen from the line's StorageId, so merged lines share the
                    // warehouse of the first line.
                    var ktypeId = OrderImportUtil.GetKType(cfg, erpcfg, lsKtypes, details[i].StorageId);
                    dr1["ktypeid"] = ktypeId;
                    dr1["PtypeId"] = typeId;
                    dr1["Qty"] = _qty;
                    dr1["discount"] = 100;
                    dr1["DiscountPrice"] = reprice;
                    dr1["CostPrice"] = "0";
                    dr1["CostTotal"] = "0";
                    dr1["Retailprice"] = retailprice;
                    dr1["Price"] = reprice;
                    dr1["total"] = retotal;
                    dr1["TaxPrice"] = reprice;
                    dr1["TaxTotal"] = "0";
                    dr1["Date"] = BillDate.ToString("yyyy-MM-dd");
                    dr1["Usedtype"] = 1;
                    dr1["Period"] = period;
                    dr1["Tax_total"] = retotal;
                    dr1["tax"] = tax;
                    dr1["discounttotal"] = retotal;
                    dr1["CostMode"] = 0;
                    dr1["unit"] = 0;
                    dr1["WLDZGroup"] = 0;
                    dr1["PDetail"] = 0;
                    dr1["Dtypeid"] = erpcfg.DTypeId;
                    dr1["InvoiceTag"] = 0;
                    dr1["InvoiceTotal"] = 0;
                    dr1["ZdDiscount"] = 0;
                    dr1["ZdDiscountPrice"] = 0;
                    dr1["Colorid"] = colorid;
                    dr1["BargainTotal"] = retotal;
                    dr1["VipCardID"] = erpcfg.VipCardID;
                    dr1["VipDiscount"] = 100;
                    dr1["IfSupply"] = 0;
                    dr1["Convert"] = convert;
                    dr1["JoinCostPrice"] = 0;
                    dr1["JoinCostTotal"] = 0;
                    dr1["MarketDiscount"] = 0;
                    dr1["MarketDiscount1"] = 0;
                    dr1["SaleMoney"] = _total;
                    dr1["PackCode"] = "";
                    dr1["PackRate"] = 0;
                    dr1["PackQty"] = 0;
                    dr1["ForeignDlyOrder"] = 0;
                    dr1["Comment"] = "";
                    dr1["SiteId"] = 0;
                    dr1["RowOrder"] = 0;
                    dr1["SaleMode"] = 0;
                    dr1["CustValue1"] = "";
                    dr1["CustValue2"] = "";
                    dr1["CustValue3"] = "";
                    dr1["CustValue4"] = "";
                    dr1["CustValue5"] = "";
                    dr1["CustValue6"] = "";
                    dr1["OpId"] = 1;
                    // PHRows numbers bill-data rows from 1, and detail rows carry the same number
                    // to find their row.
                    dr1["PHRows"] = (ptypeMarkIndex + 1).ToString();
                    dr1["UnitRate"] = 1;
                    dr1["SingleUnit"] = 0;
                    dr1["Tax_price"] = reprice;
                    dr1["OrdDlyOrder"] = 0;
                    dr1["NtfDlyOrder"] = 0;
                    dr1["OrdVchcode"] = 0;
                    dr1["NtfVchcode"] = 0;
                    dr1["DUQTY"] = 0;
                    dr1["JCQTY"] = 0;
                    dr1["Ptypestate"] = productIsGift;

                    // iniprice is filled only when the helper reports that column in the bill-data
                    // table type, so the same code fits databases with and without it.
                    if (OrderFZHelper.Instance.TvpBillDataColoumContains(db, "iniprice"))
                        dr1["iniprice"] = 0;

                    #endregion

                    billDataTable.Rows.Add(dr1);

                    //增加从表
                    GetaddOrderDetail2(ptypeMarkIndex, indexId, details[i], sizeid, colorid, retotal, reprice, convert, billDataDetailTable);
                    // The new row's index is recorded under its key and the counter advances; the
                    // detail row added just before already used that index.
                    dicPtypeMarkIds[dic_key] = ptypeMarkIndex;
                    ptypeMarkIndex++;
                }
            }

            // The order matters: addErpOrder passes element 0 as tvpBillData and element 1 as
            // tvpBillDataDetail.
            lstData.Add(billDataTable);
            lstData.Add(billDataDetailTable);

            return lstData;
        }

        /// <summary>
        /// 添加销售单从表
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="billIndexId"></param>
        /// <param name="details"></param>
        /// <param name="sizeid"></param>
        /// <param name="colorid"></param>
        /// <param name="tax_total"></param>
        /// <param name="_price"></param>
        /// <returns></returns>
        public virtual void GetaddOrderDetail2(int rowIndex, long billIndexId, OrderDetailResult details, string sizeid, string colorid, decimal tax_total, decimal _price, decimal convert, DataTable dt)
        {

            // Adds one size/color row for a single order line; rowIndex is the zero-based index of
            // its bill-data row and is stored one-based in PHRows. Qty, Total and DiscountTotal
            // take the line's raw values, while Tax_Total and bargaintotal take the net total
            // passed in.
            var dr = dt.NewRow();
            dr["DlyOrder"] = 0;
            dr["Draft"] = 1;
            dr["SizeId"] = sizeid;
            dr["ColorID"] = colorid;
            dr["Qty"] = details.qty;
            dr["Total"] = details.total;
            dr["TaxTotal"] = 0;
            dr["Tax_Total"] = tax_total;
            dr["bargaintotal"] = tax_total;
            dr["Convert"] = convert;
            dr["DiscountTotal"] = details.total;
            dr["CostTotal"] = 0;
            dr["SaleMoney"] = 0;
            dr["JoinCostTotal"] = 0;
            dr["UsedType"] = 1;
            dr["PHRows"] = (rowIndex + 1).ToString();
            dr["VchCode"] = billIndexId;
            dr["OrdDlyorder"] = 0;
            dr["NtfDlyOrder"] = 0;

            dr["GoodsNumber"] = "";
            dr["ProduceDate"] = "";
            dr["ValidDate"] = "";
            dr["NumberOrder"] = 0;

            dr["VchType"] = VchType;

            dr["DUQTY"] = 0;
            dr["JCQTY"] = 0;
            dt.Rows.Add(dr);
        }

        public virtual DataTable addOrderDetailDlyFeeTable(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, long indexId, OrderIndexResult index, DateTime BillDate)
        {

            // Starts from an empty table shaped like tvpCarriageBill; when the fee converts to 0
            // or less, that table is returned unchanged.
            DataTable dt = OrderFZHelper.Instance.GetTvpCarriageBillTable();
            if ((index.dlyFee.ToDecimalIfNull(0.0M)) <= 0.0M)
            {
                return dt;
            }

            // For a positive fee the values mirror the insert in addOrderFee: pay mode 2, IsDSK 0,
            // and blank customer, tracking and account fields.
            var dr = dt.NewRow();
            dr["VchCode"] = indexId;
            dr["PayMode"] = 2;
            dr["IsDSK"] = 0;
            dr["CarriageTotal"] = index.dlyFee;
            dr["BtypeID"] = "";
            dr["TrackNumber"] = "";
            dr["Atypeid"] = "";
            dr["AtypeTotal"] = 0;
            return dt;
        }

      
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            // The count that RaldalinOrderDal returns for this shop and order becomes a suffix of
            // the ERP number, so each re-import gets a new number. Example: a count of 2 generates
            // the number from "orderID_2".
            var result = new ImportOrderResult();
            //获取订单数量
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var orderDal = new RaldalinOrderDal();
            var count = orderDal.Count(db, cfg.shopID, order.orderID);
            //设置erp单号
            var erpNumber = OrderImportUtil.getErpNumber($"{ order.orderID}_{count}", cfg.shopID);
            // JobbatchId 0 is passed for the log entries.
            var importRes = this.addErpOrder(cfg, 0, order, erpNumber);
            result = new ImportOrderResult();
            // Each result lands in exactly one counter: "1" is success, empty means already
            // existing, and anything else ("0" or an error message) is failure.
            switch (importRes)
            {
                case "1": result.successCount += 1; break;
                case "": result.existCount += 1; break;
                default: result.failCount += 1; break;
            }

            return result;
        }

        public virtual string GetSaveAllBillSql()
        {
            // This is the tail of the return batch. @p1 to @p3 are declared and filled earlier in
            // the same batch, while @p4 to @p6 are declared here and passed empty. The operator,
            // table name and CheckNegative values match those addErpOrder sets.
            return @"
            declare @p4 dbo.tvpMoneyBillA;
            declare @p5 dbo.tvpPtypeUniqueCode;
            declare @p6 dbo.tvpCarriageBill;
            exec SaveAllBill @tvpBill=@p1,@tvpBillData=@p2,@tvpBillDataDetail=@p3,@tvpMoneyBillA=@p4,@tvpPtypeUniqueCode=@p5,@tvpCarriageBill=@p6,@Operator=N'00000',@TbName=N'SaleBill',@CheckNegative=1;";
        }

        public virtual string IndexSql
        {
            get
            {
                // Placeholder names must match the keys added in GetAddReturnedOrderIndexSql
                // exactly, including the spellings Check, BarerType and CheckAndAccpet. The insert
                // has no column list, so the values must follow the tvpBill column order.
                return @"declare @p1 dbo.tvpBill;
                insert into @p1 values(@BillType, @VchType, @VchCode, @Draft, @Redold, @Date, @Number, @BtypeId, @BranchId, @BranchId2,
                 @EtypeId, @KtypeId, @KtypeId2, @IfCheck, @Check, @Period, @RedWord, @Account, @InputNo, @Qty, @Total, @InvoiceTag, @InvoiceTotal,
                @DtypeId, @VipCardID, @VipDiscount, @BarerType, @InputNO1, @InputNO2, @InputNO3, @InputNO4, @InputNO5, @CheckAndAccpet, @IfTally,
                @LimitTime, @DlyVchcode, @ZdDiscount, @ZdDiscountprice, @Preferential, @AcceptState, @AtypeId, @AtypeTotal, @ExpandId, @BackMoney,
                @IsExported, @Flag, @YSYFTotal, @ForeignVchcode, @AccountTime, @SiteId, @RetailBackFlag, @CurrUnDoIntegral, @LastUnDoIntegral, @VerifyFlow,
                @LJYSYFTotal, @ForeVIPBalance, @OrderList, @Summary, @SkipFlag, @Comment, @Xw_Vsf1, @Xw_Vsf2, @Xw_Vsf3, @Xw_Vsf4, @Xw_Vsf5, @Btypeid2, @BranchId3,
                @PHID, @PrintNum, @checkdate, @TypeItem, @SourceVchType, @BillSource, @OgnVchCode, @NtfList, @Transit, @Address, @LinkMan, @LinkTel, @CreateDate, @Ems, @EmsAddTel)";
            }
        }

        public override string detailSql
        {
            get
            {
                // This is the template for one @p2 row. {0} is the per-line suffix (for example
                // "_0" turns @Qty{0} into @Qty_0), and {1} is either empty or ",@iniprice_0" when
                // the table type has that column. GetaddReturnedOrderDetailSql declares @p2 before
                // these inserts.
                return @"
                         insert into @p2 values(@BillType{0},@vchcode{0},@vchtype{0},@Draft{0},@dlyorder{0},@RedOld{0},@RedWord{0},@AtypeId{0},
                           @BtypeId{0},@BranchId{0},@etypeid{0},@ktypeid{0},@PtypeId{0},@Qty{0},@discount{0},@DiscountPrice{0},@CostPrice{0},@CostTotal{0},
                           @Retailprice{0},@Price{0},@total{0},@TaxPrice{0},@TaxTotal{0},@Date{0},@Usedtype{0},@Period{0},@Tax_total{0},@tax{0},@discounttotal{0},
                           @CostMode{0},@unit{0},@WLDZGroup{0},@PDetail{0},@Dtypeid{0},@InvoiceTag{0},@InvoiceTotal{0},@ZdDiscount{0},@ZdDiscountPrice{0},@Colorid{0},
                           @BargainTotal{0},@VipCardID{0},@VipDiscount{0},@IfSupply{0},@Convert{0},@JoinCostPrice{0},@JoinCostTotal{0},@MarketDiscount{0},@MarketDiscount1{0},
                           @SaleMoney{0},@PackCode{0},@PackRate{0},@PackQty{0},@ForeignDlyOrder{0},@Comment{0},@SiteId{0},@RowOrder{0},@SaleMode{0},
                           @CustValue1{0},@CustValue2{0},@CustValue3{0},@CustValue4{0},@CustValue5{0},@CustValue6{0},@OpId{0},@PHRows{0},@UnitRate{0},@SingleUnit{0},@Tax_price{0},
                           @OrdDlyOrder{0},@NtfDlyOrder{0},@OrdVchcode{0},@NtfVchcode{0},@DUQTY{0},@JCQTY{0},@Ptypestate{0}{1});";
            }
        }

        public virtual string detailSql2
        {
            get
            {
                // This is the template for one @p3 row with a single suffix placeholder;
                // GetaddReturnedOrderDetailSql2 passes "_g_" plus the line index, giving names
                // such as @qty_g_0.
                return @"
                         insert into @p3 values(@DlyOrder{0},@Draft{0},@SizeId{0},@ColorID{0},@qty{0},@Total{0},@TaxTotal{0},@Tax_Total{0},
                               @bargaintotal{0},@Convert{0},@DiscountTotal{0},@CostTotal{0},@SaleMoney{0},@JoinCostTotal{0},@UsedType{0},@PHRows{0},
                               @VchCode{0},@OrdDlyorder{0},@NtfDlyOrder{0},@GoodsNumber{0},@ProduceDate{0},@ValidDate{0},@NumberOrder{0},@VchType{0},@DUQTY{0},@JCQTY{0});";


            }
        }

        #endregion

        #region 添加金蝶退货单

        /// <summary>
        /// 添加金蝶退货单
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="returnedOrder"></param>
        /// <returns></returns>
        public override string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // Returns "1" once the return bill and its record are saved, and "0" on every failure,
            // including an existing bill with the same number. Each outcome is logged with its own
            // status: 1 success, 2 no settings, 3 duplicate, 4 batch failure, 5 detail failure, 6
            // record failure, 7 exception.
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                // Unlike addErpOrder, the transaction starts before the settings are read, so even
                // the missing-settings path rolls back.
                db.BeginTransaction();
                #region
                var erpcfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig); ;
                //订单配置为空
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "");

                    return "0";
                }
                //获取用户信息

                var userDal = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
                // The customer is resolved from the return's userID through the config object, and
                // a mapped BtypeID wins over the configured default.
                var BTypeId = userDal == null || string.IsNullOrEmpty(userDal.BtypeID) ? erpcfg.BTypeId : userDal.BtypeID;
                erpcfg.BTypeId = BTypeId;
                DateTime dt = DateTime.Now;
                // Same time-based bill code as the sales path; it ties the header and detail
                // parameters together.
                var billIndexId = dt.ToString("yyyyMMddHHmmssffff").ToLong(0);
                //取主表sql
                var indexsqlResult = GetAddReturnedOrderIndexSql(db, billIndexId, raldalinConfig, erpcfg, returnedOrder);
                // A msg of "-1" is how GetAddReturnedOrderIndexSql reports that the return number
                // already exists.
                if (indexsqlResult.msg == "-1")
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3, "");
                    return "0";
                }
                //获取从表sql
                OrderSqlResult dtlSQl = this.GetaddReturnedOrderDetailSql(db, raldalinConfig, erpcfg, billIndexId, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull());
                if (!dtlSQl.IsSuccess)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + dtlSQl.msg, 5, "");

                    return "0";
                }
                // The detail parameters are merged into the header result and the detail SQL is
                // appended. One batch then declares @p1, @p2 and @p3 and runs SaveAllBill, and
                // InitDBParam receives db before ExecSQL runs the combined text.
                indexsqlResult.AddInParams(dtlSQl.GetParams);
                indexsqlResult.Sql += dtlSQl.Sql;
                indexsqlResult.InitDBParam(db);
                if (!db.ExecSQL(indexsqlResult.Sql))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败", 4, "");
                    return "0";
                }
                // The return record is stored inside the transaction with an empty ERP number, so
                // a failure here rolls back the bill as well.
                if (!new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, ""))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "");

                    return "0";
                }
                // The success entry is logged before commit, without passing db.
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1, "");


                db.CommitTransaction();
                return "1";
                #endregion

            }
            catch (Exception ex)
            {
                // Any exception rolls back, is logged with status 7, and the method falls through
                // to "0".
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, 7, "");
            }
            return "0";
        }

        /// <summary>
        /// 添加退货
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchcode"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual OrderSqlResult GetAddReturnedOrderIndexSql(IDataBase db, long vchcode, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {

            // Header values for IndexSql are collected as parameters rather than in a DataTable. A
            // duplicate number returns IsSuccess false with msg "-1" and no SQL.
            OrderSqlResult result = new OrderSqlResult();
            //判断单号是否已传输
            string number = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            // The return number comes from getTH_ErpNumber and is checked against the return
            // voucher type.
            var dt = ExistsBill(db, number, returnedBilltype);
            if (dt != null && dt.Rows.Count > 0)
            {
                result.IsSuccess = false;
                result.msg = "-1";
                return result;
            }
            var sql = IndexSql;

            result.AddInParam("BillType", "0");
            result.AddInParam("VchType", returnedBilltype);
            result.AddInParam("VchCode", vchcode);
            result.AddInParam("Draft", "1");
            result.AddInParam("Redold", "F");

            result.AddInParam("Date", index.createTime.ToDateTimeIfNull(System.DateTime.Now).ToString("yyyy-MM-dd"));
            result.AddInParam("Number", number);
            result.AddInParam("BtypeId", erpcfg.BTypeId);
            // The branch is forced to a fixed code and written back into erpcfg, so the detail
            // builder sees the same value.
            erpcfg.STypeId = "0000100001";
            result.AddInParam("BranchId", erpcfg.STypeId);
            result.AddInParam("BranchId2", "");
            result.AddInParam("EtypeId", erpcfg.ETypeId);
            result.AddInParam("KtypeId", erpcfg.KTypeId);
            result.AddInParam("KtypeId2", "");
            result.AddInParam("IfCheck", 0);
            result.AddInParam("Check", "");
            result.AddInParam("Period", 0);
            result.AddInParam("RedWord", "F");
            result.AddInParam("Account", "");
            result.AddInParam("InputNo", "00000");
            //erp导入数量现贷记录数总数
            decimal _qty = 0;
            foreach (var item in index.returnedItems)
            {
                _qty += item.returnedQty.ToDecimalIfNull(0);
            }
            result.AddInParam("Qty", _qty);
            result.AddInParam("Total", index.returnedFee);
            result.AddInParam("InvoiceTag", 0);
            result.AddInParam("InvoiceTotal", 0);
            result.AddInParam("DtypeId", erpcfg.DTypeId);
            result.AddInParam("VipCardID", erpcfg.VipCardID);
            result.AddInParam("VipDiscount", 100);
            result.AddInParam("BarerType", 0);
            result.AddInParam("InputNO1", "");
            result.AddInParam("InputNO2", "");
            result.AddInParam("InputNO3", "");
            result.AddInParam("InputNO4", "");
            result.AddInParam("InputNO5", "");
            result.AddInParam("CheckAndAccpet", 0);
            result.AddInParam("IfTally", 0);
            result.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));
            result.AddInParam("DlyVchcode", 0);
            result.AddInParam("ZdDiscount", 0);
            result.AddInParam("ZdDiscountprice", 0);
            // Preferential is 0 for returns, so GetReturnedList shows TotalMoney equal to Total
            // for these bills.
            result.AddInParam("Preferential", 0);
            result.AddInParam("AcceptState", "");
            result.AddInParam("AtypeId", "");
            result.AddInParam("AtypeTotal", 0);
            result.AddInParam("ExpandId", "");
            result.AddInParam("BackMoney", 0);
            result.AddInParam("IsExported", 0);
            result.AddInParam("Flag", 0);
            result.AddInParam("YSYFTotal", 0);
            result.AddInParam("ForeignVchcode", 0);
            result.AddInParam("AccountTime", DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
            result.AddInParam("SiteId", 0);
            result.AddInParam("RetailBackFlag", 0);
            result.AddInParam("CurrUnDoIntegral", 0);
            result.AddInParam("LastUnDoIntegral", 0);
            result.AddInParam("VerifyFlow", 0);
            result.AddInParam("LJYSYFTotal", 0);
            result.AddInParam("ForeVIPBalance", 0);
            result.AddInParam("OrderList", "");

            // The summary is the return comment text, limited to 255 by SaleReturnUtil and then
            // cut to 250. Comment, address and contact fields stay empty.
            var SubCommentStr = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            result.AddInParam("Summary", this.SubOrderCommentLength(SubCommentStr, 250));
            result.AddInParam("SkipFlag", 0);
            result.AddInParam("Comment", "");
            result.AddInParam("Xw_Vsf1", "");
            result.AddInParam("Xw_Vsf2", "");
            result.AddInParam("Xw_Vsf3", "");
            result.AddInParam("Xw_Vsf4", "");
            result.AddInParam("Xw_Vsf5", "");
            result.AddInParam("Btypeid2", "");
            result.AddInParam("BranchId3", "");
            result.AddInParam("PHID", 0);
            result.AddInParam("PrintNum", 0);
            result.AddInParam("checkdate", DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
            result.AddInParam("TypeItem", 0);
            result.AddInParam("SourceVchType", 0);
            result.AddInParam("BillSource", "");
            result.AddInParam("OgnVchCode", "0");
            result.AddInParam("NtfList", "");
            result.AddInParam("Transit", "");
            result.AddInParam("Address", "");
            result.AddInParam("LinkMan", "");
            result.AddInParam("LinkTel", "");
            result.AddInParam("CreateDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            result.AddInParam("Ems", "");
            result.AddInParam("EmsAddTel", "");
            result.IsSuccess = true;
            result.Sql = sql; ;
            return result;
        }

        /// <summary>
        /// 添加退货单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public virtual OrderSqlResult GetaddReturnedOrderDetailSql(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, long indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            // Unlike the sales path, each return line becomes its own @p2 row and its own @p3 row,
            // with no merging, both numbered by the line index. The suffixes "_i" for @p2 and
            // "_g_i" for @p3 keep the parameter names from clashing.
            var period = GetPeriod(db);
            OrderSqlResult result = new OrderSqlResult();
            StringBuilder sql = new StringBuilder();
            // Each table's declaration is written first, so all of that table's inserts follow it
            // in the batch.
            sql.AppendLine($"declare @p2 dbo.tvpBillData;");
            StringBuilder iniSql = new StringBuilder();
            iniSql.AppendLine($"declare @p3 dbo.tvpBillDataDetail;");


            for (int i = 0, n = details.Count; i < n; i++)
            {

                    // An unmapped SKU stops the build with IsSuccess false and the SKU name in
                    // msg; addErpReturnedOrder logs this with status 5.
                    var ptypeDr = new Product().GetPtypeBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (ptypeDr == null)
                {
                    result.msg = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    result.IsSuccess = false;
                    return result;
                }
                string typeId = ptypeDr["typeId"].ToString();
                string colorid = ptypeDr["ErpColorId"].ToString();
                string sizeid = ptypeDr["ErpSizeId"].ToString();
                string retailprice = ptypeDr["RetailPrice"].ToString();

                string itemid = string.Format("_{0}", i);
                result.AddInParam("BillType" + itemid, 0);
                result.AddInParam("vchcode" + itemid, indexId);
                result.AddInParam("vchtype" + itemid, returnedBilltype);
                result.AddInParam("Draft" + itemid, 1);
                result.AddInParam("dlyorder" + itemid, 0);
                result.AddInParam("RedOld" + itemid, "F");
                result.AddInParam("RedWord" + itemid, "F");
                // Account and branch use a fixed code on every return line.
                result.AddInParam("AtypeId" + itemid, "0000100001");
                result.AddInParam("BtypeId" + itemid, erpcfg.BTypeId);
                erpcfg.STypeId = "0000100001";
                result.AddInParam("BranchId" + itemid, erpcfg.STypeId);
                result.AddInParam("etypeid" + itemid, erpcfg.ETypeId);
                result.AddInParam("ktypeid" + itemid, erpcfg.KTypeId);
                result.AddInParam("PtypeId" + itemid, typeId);
                result.AddInParam("Qty" + itemid, details[i].returnedQty.ToDecimalIfNull(0));
                result.AddInParam("discount" + itemid, 100);
                result.AddInParam("DiscountPrice" + itemid, details[i].returnedPrice);
                result.AddInParam("CostPrice" + itemid, "0");
                result.AddInParam("CostTotal" + itemid, "0");
                result.AddInParam("Retailprice" + itemid, retailprice);
                result.AddInParam("Price" + itemid, details[i].returnedPrice);
                result.AddInParam("total" + itemid, details[i].returnedTotal);



                #region 计算税率和含税单价
                // With tax fixed at "0" the first branch is the one taken, so reprice is simply
                // the returned price.
                decimal reprice = 0;
                var tax = "0";
                if (tax.IsNullOrEmpty() || tax == "0" || tax == "0.00")
                {
                    reprice = details[i].returnedPrice.ToDecimalIfNull();
                    var _tax_total = details[i].returnedTotal.ToDecimalIfNull();
                }
                else
                {
                    reprice = details[i].returnedPrice.ToDecimalIfNull() + (details[i].returnedPrice.ToDecimalIfNull() * (decimal.Parse(tax) / 100));
                    var _tax_total = details[i].returnedTotal.ToDecimalIfNull() + (details[i].returnedTotal.ToDecimalIfNull() * (decimal.Parse(tax) / 100));
                }
                // convert is 0, so retotal_nr equals returnedTotal and taxprice equals reprice.
                // For price 15, qty 2 and total 30 this gives TaxPrice 15 and Tax_total 30; the
                // division by quantity runs only for a positive convert.
                decimal convert = 0;
                decimal retotal_nr = details[i].returnedTotal.ToDecimalIfNull() - convert;
                decimal taxprice = convert > 0 ? retotal_nr / details[i].returnedQty.ToDecimalIfNull() : reprice;


                result.AddInParam("TaxPrice" + itemid, taxprice);
                result.AddInParam("TaxTotal" + itemid, "0");
                result.AddInParam("Date" + itemid, BillDate.ToString("yyyy-MM-dd"));
                result.AddInParam("Usedtype" + itemid, 1);
                result.AddInParam("Period" + itemid, period);
                result.AddInParam("Tax_total" + itemid, retotal_nr);
                result.AddInParam("tax" + itemid, tax);
                result.AddInParam("discounttotal" + itemid, details[i].returnedTotal.ToDecimal());
                result.AddInParam("CostMode" + itemid, 0);
                result.AddInParam("unit" + itemid, 0);
                result.AddInParam("WLDZGroup" + itemid, 0);
                result.AddInParam("PDetail" + itemid, 0);
                result.AddInParam("Dtypeid" + itemid, erpcfg.DTypeId);
                result.AddInParam("InvoiceTag" + itemid, 0);
                result.AddInParam("InvoiceTotal" + itemid, 0);
                result.AddInParam("ZdDiscount" + itemid, 0);
                result.AddInParam("ZdDiscountPrice" + itemid, 0);
                result.AddInParam("Colorid" + itemid, colorid);
                result.AddInParam("BargainTotal" + itemid, retotal_nr);
                result.AddInParam("VipCardID" + itemid, erpcfg.VipCardID);
                result.AddInParam("VipDiscount" + itemid, 100);
                result.AddInParam("IfSupply" + itemid, 0);
                result.AddInParam("Convert" + itemid, convert);
                result.AddInParam("JoinCostPrice" + itemid, 0);
                result.AddInParam("JoinCostTotal" + itemid, 0);
                result.AddInParam("MarketDiscount" + itemid, 0);
                result.AddInParam("MarketDiscount1" + itemid, 0);
                result.AddInParam("SaleMoney" + itemid, details[i].returnedTotal);
                result.AddInParam("PackCode" + itemid, "");
                result.AddInParam("PackRate" + itemid, 0);
                result.AddInParam("PackQty" + itemid, 0);
                result.AddInParam("ForeignDlyOrder" + itemid, 0);
                result.AddInParam("Comment" + itemid, "");
                result.AddInParam("SiteId" + itemid, 0);
                result.AddInParam("RowOrder" + itemid, 0);
                result.AddInParam("SaleMode" + itemid, 0);
                result.AddInParam("CustValue1" + itemid, "");
                result.AddInParam("CustValue2" + itemid, "");
                result.AddInParam("CustValue3" + itemid, "");
                result.AddInParam("CustValue4" + itemid, "");
                result.AddInParam("CustValue5" + itemid, "");
                result.AddInParam("CustValue6" + itemid, "");
                result.AddInParam("OpId" + itemid, 7);
                result.AddInParam("PHRows" + itemid, (i + 1).ToString());
                result.AddInParam("UnitRate" + itemid, 1);
                result.AddInParam("SingleUnit" + itemid, 0);
                result.AddInParam("Tax_price" + itemid, taxprice);
                result.AddInParam("OrdDlyOrder" + itemid, 0);
                result.AddInParam("NtfDlyOrder" + itemid, 0);
                result.AddInParam("OrdVchcode" + itemid, 0);
                result.AddInParam("NtfVchcode" + itemid, 0);
                result.AddInParam("DUQTY" + itemid, 0);
                result.AddInParam("JCQTY" + itemid, 0);
                // A zero returned price marks the line as free through Ptypestate; unlike the
                // sales path, productType is not checked.
                int productIsFree = details[i].returnedPrice.ToDecimal() == 0 ? 1 : 0;//0元购
                result.AddInParam("Ptypestate" + itemid, productIsFree);
                string sqlitem = "";
                // Without the iniprice column {1} stays empty. With it, the parameter is added and
                // its placeholder is appended to the value list.
                sqlitem = string.Format(detailSql, itemid, "");
                if (OrderFZHelper.Instance.TvpBillDataColoumContains(db, "iniprice"))
                {
                    result.AddInParam("iniprice" + itemid, 0);
                    sqlitem = string.Format(detailSql, itemid,",@iniprice" + itemid);
                }
                sql.AppendLine(sqlitem);

                // This line's @p3 insert text goes into iniSql, and its parameters into the same
                // result; the total is passed as text.
                iniSql.AppendLine(this.GetaddReturnedOrderDetailSql2(db, result, i, indexId, details[i], sizeid, colorid, (details[i].returnedTotal).ToString(), details[i].returnedPrice));


                #endregion
            }
            // The final text is the @p2 block, then the @p3 block, then the SaveAllBill script;
            // addErpReturnedOrder places the @p1 block from IndexSql in front.
            result.Sql = sql.ToString();
            result.Sql += iniSql.ToString();
            result.Sql += GetSaveAllBillSql();
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// 添加退货单从表
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="billIndexId"></param>
        /// <param name="details"></param>
        /// <param name="sizeid"></param>
        /// <param name="colorid"></param>
        /// <param name="_total"></param>
        /// <param name="_price"></param>
        /// <returns></returns>
        public virtual string GetaddReturnedOrderDetailSql2(IDataBase db, OrderSqlResult result, int rowIndex, long billIndexId, returnedItemsResult details, string sizeid, string colorid, string _total, string _price)
        {
            // The "_g_" prefix keeps these names apart from the @p2 parameters of the same line,
            // which share names such as Qty, Draft and Convert. PHRows repeats rowIndex + 1 to tie
            // this row to its @p2 row.
            string itemid = string.Format("_g_{0}", rowIndex);
            result.AddInParam("DlyOrder" + itemid, 0);
            result.AddInParam("Draft" + itemid, 1);
            result.AddInParam("SizeId" + itemid, sizeid);
            result.AddInParam("ColorID" + itemid, colorid);
            result.AddInParam("Qty" + itemid, details.returnedQty);
            result.AddInParam("Total" + itemid, details.returnedTotal);
            result.AddInParam("TaxTotal" + itemid, 0);
            // Tax_Total and bargaintotal take the total string passed in, which is returnedTotal
            // as text.
            result.AddInParam("Tax_Total" + itemid, _total);
            result.AddInParam("bargaintotal" + itemid, _total);
            result.AddInParam("Convert" + itemid, 0);
            result.AddInParam("DiscountTotal" + itemid, details.returnedTotal);
            result.AddInParam("CostTotal" + itemid, 0);
            result.AddInParam("SaleMoney" + itemid, 0);
            result.AddInParam("JoinCostTotal" + itemid, 0);
            result.AddInParam("UsedType" + itemid, 1);
            result.AddInParam("PHRows" + itemid, (rowIndex + 1).ToString());
            result.AddInParam("VchCode" + itemid, billIndexId);
            result.AddInParam("OrdDlyorder" + itemid, 0);
            result.AddInParam("NtfDlyOrder" + itemid, 0);
            result.AddInParam("GoodsNumber" + itemid, "");
            result.AddInParam("ProduceDate" + itemid, "");
            result.AddInParam("ValidDate" + itemid, "");
            result.AddInParam("NumberOrder" + itemid, 0);
            result.AddInParam("VchType" + itemid, returnedBilltype);
            result.AddInParam("DUQTY" + itemid, 0);
            result.AddInParam("JCQTY" + itemid, 0);

            string sql = "";
            sql = string.Format(detailSql2, itemid);
            return sql;
        }

        /// <summary>
        /// 获取添加销售单→发货单订单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<OrderPageResult>> GetSaleDeliveryList(IDataBase db, QueryOrderParam param)
        {

            // The WHERE fragment adds its own parameters to db, so it is built on the same db
            // object before the paged query runs.
            string query = GetQueryWhere(db, param);

            // Lists sales bills of voucher type 11. RedWord is 1 when RedOld is T and RedWord F, 2
            // when both are T, else 0. ItemsQty is the absolute sum of line quantities, ItemsMoney
            // adds Preferential back to Total, and ErpOrderCode is the number of the type 8 bill
            // referenced by OrderList, or empty.
            string sql = @"SELECT bi.Vchcode AS OrderId,bi.Date AS OrderDate,bi.Number AS OrderCode,b.Rec AS CustomerId,b.UserCode AS CustomerNo,b.FullName AS CustomerName,
                                        e.Rec AS EmployeeId,e.usercode AS EmployeeNo,e.fullname AS EmployeeName,s.rec AS WarehouseId,s.usercode AS WarehouseNo,s.fullname AS WarehouseName,
                                        bi.summary AS Comment,'' AS Waybillcode,'' AS DlyCorpCode,'' AS DlyCorpName,'' AS DlyFee,
                                        case 
                                            when bi.RedOld='T' and bi.RedWord='F' then 1
                                            when bi.RedOld='T' and bi.RedWord='T' then 2
                                            else 0
                                        end as RedWord,   
                                        (select ABS(SUM(qty)) from SaleBillData where vchcode=bi.vchcode) AS ItemsQty,
                                        (bi.Total+bi.Preferential) AS ItemsMoney,
                                        bi.Preferential as pmtFee,
                                        bi.Total as TotalMoney,
                                        '' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr,isnull(do.Number,'') as ErpOrderCode  
                                     FROM dlyndx bi 
                                     LEFT JOIN btype b ON b.typeId=bi.btypeid
                                     LEFT JOIN employee e ON e.typeid=bi.etypeid
                                     LEFT JOIN Stock s ON s.typeId=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.rec and qer.ShopId=@ShopId
                                     left join DlyndxOrder do on do.Vchcode=bi.OrderList and do.VchType=8
                                     WHERE bi.VchType='11' " + query + @"
                                ";
            // Unless drafts are requested, only bills with draft=2 are listed; with drafts, only
            // bills with draft=1.
            if (!param.IsDraft)
            {
                sql += " and bi.draft=2 ";
            }
            else
            {
                sql += " and bi.draft=1";
            }
            // One ShopId value serves both relation joins, so the customer and employee relation
            // filters only match rows of this shop.
            db.AddInParam("ShopId", param.ShopId);
            db.PageSize = param.PageSize;
            // The select is wrapped as a derived table so paging can sort it by OrderDate, newest
            // first.
            db.AddSelect("(" + sql + ") y ", "y.OrderDate desc");
            int count;
            int pageCount;


            // count and pageCount come back from the paged query and go straight into the result.
            var list = db.GetResultToList<OrderPageResult>(param.PageIndex, out count, out pageCount);
            if (list != null && list.Count > 0)
            {
                // Items for the whole page are loaded in one query and then split by OrderId. An
                // empty page skips this step, leaving no items to assign.
                var ids = list.Select((s) => s.OrderId).ToList<string>();
                var itemsList = GetSaleDeliveryOrderItems(db, ids);
                foreach (var item in list)
                {
                    item.OrderItems = itemsList.FindAll((f) => f.OrderId == item.OrderId);
                }
                
            }
            return new PageResult<List<OrderPageResult>>()
            {
                data = list,
                rowCount = count,
                pageCount = pageCount,
                pageSize = param.PageSize
            };
        }

        /// <summary>
        ///销售单→发货单临时方法获取商品数据，另写
        /// </summary>
        public virtual List<OrderItems> GetSaleDeliveryOrderItems(IDataBase db, List<string> ids)
        {
            // Returns an empty list for no ids or a null query result, and never returns null.
            var list = new List<OrderItems>();
            if (ids == null || ids.Count < 1)
            { return list; }

            // Ids are put into the IN list through ToJoinSqlString.
            string sids = ids.ToJoinSqlString();

            // Quantities and money totals pass through ABS, so negative stored values show as
            // positive; the unit-conversion columns come back empty.
            string sql = $@"SELECT 
	                            s.Vchcode AS OrderId,
	                            s.DlyOrder AS ItemId,
	                            p.rec AS ProductId,
	                            p.usercode AS ProductNo,
	                            p.fullname AS ProductName,
                                s.costprice AS CostPrice,
	                            ABS(s.costtotal) AS CostTotal,
	                            s.TaxPrice AS TaxPrice,
	                            s.TaxTotal AS TaxTotal,
	                            s.discount AS Discount,
	                            s.DiscountPrice AS DiscountPrice,
                                ABS(s.discounttotal) AS DiscountTotal,
	                            p.Unit1 AS Unit,
	                            s.price AS Price,
	                            ABS(s.Qty) AS Qty,
	                            '' AS MUnit,
	                            ''  AS MPrice,
	                            '' AS MQty
                            FROM SaleBillData s
                            LEFT JOIN ptype p ON p.typeid=s.PtypeId
                            WHERE s.Vchcode in({sids})";

            var dataList = db.GetEntityList<OrderItems>(sql);

            if (dataList == null)
            {
                return list;
            }

            return dataList;
        }

        private string GetQueryWhere(IDataBase db, QueryOrderParam param)
        {
            // Returns AND clauses that follow the voucher-type condition. Each value is added as a
            // parameter on db, except the dates, which are written into the text.
            StringBuilder sb = new StringBuilder();

            //客户条件
            if (!string.IsNullOrEmpty(param.ErpCustomerId))
            {
                // An ERP customer id takes precedence; the customer code is used only when no id
                // is given.
                db.AddInParam("Bid", param.ErpCustomerId);
                sb.Append(" and b.Rec=@Bid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpCustomerNo))
            {
                db.AddInParam("UserCode", param.ErpCustomerNo);
                sb.Append(" and b.UserCode=@UserCode ");
            }
            // The shop-customer filter goes through the relation join and can be combined with
            // either customer condition above.
            if (!string.IsNullOrEmpty(param.EcCustomerId))
            {
                db.AddInParam("EcShopStoreID", param.EcCustomerId);
                sb.Append(" and qr.EcShopStoreID=@EcShopStoreID ");
            }

            //员工条件
            if (!string.IsNullOrEmpty(param.ErpEmployeeId))
            {
                // Employees follow the same rule: id before code, and the shop-employee filter can
                // be added on top.
                db.AddInParam("Eid", param.ErpEmployeeId);
                sb.Append("and e.Rec=@Eid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpEmployeeNo))
            {
                db.AddInParam("EUserCode", param.ErpEmployeeNo);
                sb.Append("and e.UserCode=@EUserCode ");
            }

            if (!string.IsNullOrEmpty(param.EcEmployeeId))
            {
                db.AddInParam("EcShopEmployeeID", param.EcEmployeeId);
                sb.Append("and qer.EcShopEmployeeID=@EcShopEmployeeID ");
            }

            //订单时间
            if (param.StartDate != null)
            {
                // Both date bounds are inclusive and compared as yyyy-MM-dd text.
                sb.Append(" and bi.Date>='" + ((DateTime)param.StartDate).ToString("yyyy-MM-dd") + "'");
            }
            if (param.EndDate != null)
            {
                sb.Append(" and bi.Date<='" + ((DateTime)param.EndDate).ToString("yyyy-MM-dd") + "'");
            }

            //订单单号
            if (!string.IsNullOrEmpty(param.ErpBillNo))
            {
                db.AddInParam("ErpBillNo", param.ErpBillNo);
                // Search type 1 matches the bill number exactly; any other value matches it as a
                // substring.
                if (param.ErpBillNoSearchType == 1)
                {
                    sb.Append(" and bi.Number =@ErpBillNo ");
                }
                else
                {
                    sb.Append(" and bi.Number like '%'+@ErpBillNo+'%' ");
                }
            }

            //是否红冲单
            if (param.RedWord > 0)
            {
                // RedWord filters use the same flag pairs as the RedWord column in
                // GetSaleDeliveryList; values other than 1 or 2 add no condition.
                if (param.RedWord == 1)
                {
                    sb.Append(" and bi.RedOld='T' and bi.RedWord='F'");
                }
                else if (param.RedWord == 2)
                {
                    sb.Append(" and bi.RedOld='T' and bi.RedWord='T'");
                }
            }
            return sb.ToString();
        }

        public override PageResult<List<OrderPageResult>> GetReturnedList(IDataBase db, QueryOrderParam param)
        {
            // Same filter and paging flow as GetSaleDeliveryList, but for voucher type 45. Here
            // ItemsMoney is Total, TotalMoney subtracts Preferential, and there is no RedWord or
            // ErpOrderCode column.
            string query = GetQueryWhere(db, param);

            string sql = @"SELECT bi.Vchcode AS OrderId,bi.Date AS OrderDate,bi.Number AS OrderCode,b.Rec AS CustomerId,b.UserCode AS CustomerNo,b.FullName AS CustomerName,
                                        e.Rec AS EmployeeId,e.usercode AS EmployeeNo,e.fullname AS EmployeeName,s.rec AS WarehouseId,s.usercode AS WarehouseNo,s.fullname AS WarehouseName,
                                        bi.summary AS Comment,'' AS Waybillcode,'' AS DlyCorpCode,'' AS DlyCorpName,'' AS DlyFee,
                                        (select ABS(SUM(qty)) from SaleBillData where vchcode=bi.vchcode) AS ItemsQty,
                                        bi.Total AS ItemsMoney,
                                        bi.Preferential as pmtFee,
                                        bi.Total-bi.Preferential as TotalMoney,
                                        '' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr 
                                     FROM dlyndx bi 
                                     LEFT JOIN btype b ON b.typeId=bi.btypeid
                                     LEFT JOIN employee e ON e.typeid=bi.etypeid
                                     LEFT JOIN Stock s ON s.typeId=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.rec and qer.ShopId=@ShopId
                                     WHERE bi.VchType='45' " + query + @"
                                ";
            // Draft filtering matches GetSaleDeliveryList: draft=1 when drafts are requested,
            // otherwise draft=2.
            if (!param.IsDraft)
            {
                sql += " and bi.draft=2 ";
            }
            else
            {
                sql += " and bi.draft=1";
            }
            db.AddInParam("ShopId", param.ShopId);
            db.PageSize = param.PageSize;
            db.AddSelect("(" + sql + ") y ", "y.OrderDate desc");
            int count;
            int pageCount;


            var list = db.GetResultToList<OrderPageResult>(param.PageIndex, out count, out pageCount);
            if (list != null && list.Count > 0)
            {
                var ids = list.Select((s) => s.OrderId).ToList<string>();
                // Items come from GetSaleDeliveryOrderItems, which reads SaleBillData for these
                // bill codes.
                var itemsList = GetSaleDeliveryOrderItems(db, ids);
                foreach (var item in list)
                {
                    item.OrderItems = itemsList.FindAll((f) => f.OrderId == item.OrderId);
                }
                
            }
            return new PageResult<List<OrderPageResult>>()
            {
                data = list,
                rowCount = count,
                pageCount = pageCount,
                pageSize = param.PageSize
            };
        }
        #endregion
    }
}
