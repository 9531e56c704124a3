/*
 * Imports e-commerce sale orders and returned orders into an ERP database as draft bills, writing
 * a header row and then one row per line. AddErpOrder drives the sale import inside one
 * transaction: it resolves the shop's ERP settings and customer, then writes the header via
 * AddOrderIndex, goods lines via AddOrderDetail, a freight line, a payment-fee row and finally a
 * relation record. The import rolls back and logs at the first non-empty message or failed step.
 * Each write shares the db object's parameter collection, so every call adds its parameters,
 * executes, reads nRET and clears before the next call may add its own. AddReturnedOrderIndex and
 * AddReturnedOrderDetail write the header and lines of a returned order in the same way, using the
 * inherited ReturnedBilltype and a separate bill-number helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    /// <summary>
    /// Sale and return importer for this ERP version; overrides the ZYJS base importer's header,
    /// detail, freight and unit lookups and adds the payment-fee row.
    /// </summary>
    public class Order : ERP.Version.ZYJS.Base.Order
    {
        /// <summary>
        /// Returns "1" when the order is committed and "0" after any logged failure. Returns ""
        /// when the bill number already exists; nothing is logged for that case.
        /// </summary>
        public override string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            // The database handle is chosen per shop, and this one handle carries the transaction,
            // parameters and queries for every step of the import.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                // A null ERP configuration ends the import with a logged message before any
                // transaction or write takes place.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    logDal.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置");
                    return "0";
                }
                var customer = SyncFactory.GetCustomer(cfg.shopID.ToString());
                var erpctm = customer.GetErpBtypeByEcShopUserId(db, cfg, order);
                // The shop-level configuration is replaced by one refined for this order's ERP
                // customer, and every later step reads the refined values.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, erpctm, cfg, order);
                // Keeps only the calendar day of the creation time, with the time part set to
                // zero. The same string is passed as the header's bill date and parsed back as
                // BillDate for the detail writers.
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");

                // Every write from here to the commit runs in this transaction, so a failure at
                // any later step rolls back the header and all lines already inserted.
                db.BeginTransaction();

                int indexId = this.AddOrderIndex(db, cfg, erpcfg, order, ErpOrderNo);
                // AddOrderIndex returns -1 for an existing bill, which stops the import here
                // before any rollback or log, and 0 when the procedure's id cannot be parsed.
                if (indexId == -1) return "";
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败");
                    return "0";
                }
                // Detail writers return an empty string on success and a message on failure; the
                // message is logged as the reason for the rollback.
                string cemssage = AddOrderDetail(db, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(cemssage))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, cemssage);
                    return "0";
                }

                cemssage = AddOrderDetailDlyFee(db, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(cemssage))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, cemssage);
                    return "0";
                }

                //处理支付手续费
                cemssage = AddFreeFee(db, cfg, erpcfg, indexId, order);
                if (!string.IsNullOrEmpty(cemssage))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, cemssage);
                    return "0";
                }
                // A caller-supplied number is flagged as custom; otherwise the number is rebuilt
                // from orderID with the same helper and input that AddOrderIndex used for the
                // header's billnumber.
                bool isUserCustomErpNumber = false;
                if (!string.IsNullOrWhiteSpace(ErpOrderNo))
                {
                    isUserCustomErpNumber = true;
                }
                else
                {
                    ErpOrderNo = BillNumberHelper.GetErpNumber(order.orderID);
                }
                //订单导入QCT订单表关联
                if (
                    !new RaldalinOrderDal().addRelation(db, cfg, order, ErpOrderNo, isUserCustomErpNumber, 0, "-"))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败");
                    return "0";
                }
                else
                {
                    // The success log is passed db and written before the commit, while the
                    // transaction is still open.
                    logDal.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                    db.CommitTransaction();
                    return "1";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above rolls back, is logged with level 3 and the
                // exception message, and then falls through to return "0".
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3);

            }
            finally
            {
                // Runs on every exit path, including the early returns above, so the transaction
                // object is released even after a commit or rollback.
                db.DestroyTransaction();
            }
            return "0";
        }

        #region 创建零售单明细
        /// <summary>
        /// 创建零售单明细
        /// </summary>
        public override string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId,
            List<OrderDetailResult> details, DateTime BillDate)
        {

            // The same draft-detail procedure is used for goods lines, the freight line and
            // returned-order lines.
            string proceduresstr = "Ts_b_InsertBillDetailDraft";

            //明细的ktypeid需根据仓储代码读取仓储配置
            List<RaldalinStorageRelations> kTypeList = OrderImportUtil.GetKTypeList(db, cfg, details);


            // Product mappings for every SKU in the order come back in one call, as a ptype table
            // and a ptypeUnits table that the loop filters per line.
            var ptypeIdList = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            for (int i = 0, len = details.Count; i < len; i++)
            {
                DataTable dtptpe = ptypeIdList.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                var ptypeid = dtptpe == null || dtptpe.Rows.Count == 0 ? "" : dtptpe.Rows[0]["ptypeid"].ToString();

                var prec = dtptpe == null || dtptpe.Rows.Count == 0 ? "" : dtptpe.Rows[0]["prec"].ToString();

                // An empty id, "-1" or "-2" counts as an unmapped SKU. The first unmapped line
                // stops the loop, and the lines inserted before it stay until the caller rolls
                // back.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                else
                {
                    // Each line gets its own warehouse, resolved from its StorageId through the
                    // storage relations, and that warehouse is sent as ss_id.
                    string kType = OrderImportUtil.GetKType(cfg, erpcfg, kTypeList, details[i].StorageId);
                    // Only the unit rows of this product (matched on prec) reach the helper, which
                    // picks the line's unit, price and tax values from them.
                    DataTable dtPtypeUnits = ptypeIdList.ptypeUnits.FilterDataTable("prec='" + prec + "'");
                    // Computes quantity, prices, discount, tax and retail amounts for this line
                    // from the product row, the order line, the config and the units.
                    var model = new ZYSJOrderTaxHelper(dtptpe, details[i], cfg, dtPtypeUnits);
                    // The helper's cost price is overwritten with the stored cost for this product
                    // and warehouse before costprice is sent.
                    model.costPrice = getCostPrice(db, prec, kType);
                    // nRET is the procedure's output; a value below 1 after execution marks the
                    // line as failed.
                    db.AddOutParam("nRET", DbType.Int32, 10000);
                    db.AddInParam("nTableTAG", 1);
                    db.AddInParam("nID", 0);
                    db.AddInParam("bill_id", indexId);
                    db.AddInParam("a_id", 0);
                    db.AddInParam("p_id", prec);
                    db.AddInParam("batchno", "");
                    db.AddInParam("quantity", model.qty);
                    db.AddInParam("costprice", model.costPrice);
                    db.AddInParam("costtotal", model.costMoney);
                    db.AddInParam("price", model.MPrice);
                    db.AddInParam("total", model.Money);
                    db.AddInParam("discount", model.disCount);
                    db.AddInParam("discountprice", model.MdisPrice);
                    db.AddInParam("totalmoney", model.disMoney);
                    db.AddInParam("taxprice", model.MTaxedPrice);
                    db.AddInParam("taxtotal", model.TaxedMoney);
                    db.AddInParam("taxmoney", model.TaxMoney);
                    db.AddInParam("retailprice", model.RetailPrice);
                    db.AddInParam("retailtotal", model.RetailTotal);
                    db.AddInParam("makedate", "1899-12-30 00:00:00");
                    db.AddInParam("validdate", "1899-12-30 00:00:00");
                    db.AddInParam("qualitystatus", "合格");
                    db.AddInParam("price_id", "0");
                    db.AddInParam("ss_id", kType);
                    db.AddInParam("sd_id", 0);
                    db.AddInParam("order_id", 0);
                    db.AddInParam("location_id", 0);
                    db.AddInParam("b_id", 0);
                    db.AddInParam("commissionflag", 0);
                    db.AddInParam("comment", model.unitNote);
                    db.AddInParam("unitid", model.unitId);
                    db.AddInParam("taxrate", model.tax);
                    db.AddInParam("location_id2", 0);
                    db.AddInParam("iotag", 0);
                    db.AddInParam("invoiceno", "");
                    db.AddInParam("invoice", 0);
                    db.AddInParam("invoiceTotal", 0);
                    db.AddInParam("OrgBillID", 0);
                    db.AddInParam("ColorID", 0);
                    db.AddInParam("SizeID", 0);
                    db.AddInParam("Status", 0);
                    db.AddInParam("aoid", model.aoid);
                    db.AddInParam("businessType", 0);
                    db.AddInParam("jsPrice", 0);
                    db.AddInParam("ComeQty", 0);
                    db.AddInParam("RowTag", 0);
                    db.AddInParam("Memo1", "");
                    db.AddInParam("Memo2", "");
                    db.AddInParam("Memo3", "");
                    db.AddInParam("EditMode", 1);
                    db.AddInParam("BatchNoA", "");
                    db.AddInParam("BatchNoB", "");
                    db.AddInParam("BatchNoC", "");
                    db.AddInParam("Sub_Qty", 0);
                    // Every inserted line gets a fresh GUID, so no two rows share a BillGUID.
                    string BillGUID = Guid.NewGuid().ToString();
                    db.AddInParam("BillGUID", BillGUID);
                    db.AddInParam("SuiteFlag", 0);
                    db.AddInParam("SuiteLevel", 0);
                    db.AddInParam("SuiteParent", null);
                    db.AddInParam("Memo4", "");
                    db.AddInParam("Memo5", "");
                    db.AddInParam("Memo6", "");
                    db.AddInParam("Memo7", "");
                    db.AddInParam("Memo8", "");
                    db.AddInParam("Memo9", "");
                    db.AddInParam("Memo10", "");
                    db.AddReturnParam();
                    db.ExecScalarByProc(proceduresstr);
                    int nRET = db.GetOutParamValue<int>("nRET");
                    // Parameters are cleared after each execution so the next line, or the next
                    // writer, starts with an empty collection.
                    db.ClearParam();
                    // A failed line returns a message naming the SKU, and no further lines are
                    // written.
                    if (nRET < 1)
                    {
                        return "导入订单明细失败【" + details[i].skuName + "】";
                    }
                }

            }
            return "";
        }
        #endregion

        #region 运费
        /// <summary>
        /// Adds one freight line to the draft bill when the order carries a positive delivery fee
        /// and freight is configured.
        /// </summary>
        public override string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            //只有配置了，并且运费大于0金额才算运费进ERP表
            decimal dlycost = index.dlyFee.ToDecimalIfNull(0);
            // Nothing is written when extCfg is missing, its dlyFeePrec is empty, or the fee is
            // zero, negative or null (null converts to 0).
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlycost <= 0)
            {
                return "";
            }
            string proceduresstr = "Ts_b_InsertBillDetailDraft";
            // The freight product sent to the procedure comes from the ERP configuration's
            // DlyFeePTypeId, not from extCfg.
            string ptypeid = erpcfg.DlyFeePTypeId;
            // Uses the product's base unit; the lookup returns "0" when the product has no active
            // base-unit price row.
            string unitId = this.GetCurrentPtypeUnitId(db, cfg, ptypeid, "", 1);
            // Freight carries no tax, so every price and total field gets the same amount. For
            // example, a fee of 12.50 sends quantity 1, price, total, discountprice, totalmoney,
            // taxprice and taxtotal of 12.50 each, and taxmoney 0.
            decimal money = dlycost;
            decimal taxedmoney = money;
            // Cost is read for the freight product in the configured warehouse; because quantity
            // is 1, costtotal equals costprice.
            decimal costPrice = getCostPrice(db, ptypeid, erpcfg.KTypeId);
            db.AddOutParam("nRET", DbType.Int32, 10000);
            db.AddInParam("nTableTAG", 1);
            db.AddInParam("nID", 0);
            db.AddInParam("bill_id", indexId);
            db.AddInParam("a_id", 0);
            db.AddInParam("p_id", ptypeid);
            db.AddInParam("batchno", "");
            db.AddInParam("quantity", 1);
            db.AddInParam("costprice", costPrice);
            db.AddInParam("costtotal", costPrice);
            db.AddInParam("price", money);
            db.AddInParam("total", taxedmoney);
            db.AddInParam("discount", 1);
            db.AddInParam("discountprice", money);
            db.AddInParam("totalmoney", taxedmoney);
            db.AddInParam("taxprice", money);
            db.AddInParam("taxtotal", taxedmoney);
            db.AddInParam("taxmoney", 0);
            db.AddInParam("retailprice", 0);
            db.AddInParam("retailtotal", 0);
            db.AddInParam("makedate", "1899-12-30 00:00:00");
            db.AddInParam("validdate", "1899-12-30 00:00:00");
            db.AddInParam("qualitystatus", "合格");
            db.AddInParam("price_id", "0");
            db.AddInParam("ss_id", erpcfg.KTypeId);
            db.AddInParam("sd_id", 0);
            db.AddInParam("order_id", 0);
            db.AddInParam("location_id", 0);
            db.AddInParam("b_id", 0);
            db.AddInParam("commissionflag", 0);
            db.AddInParam("comment", "");
            db.AddInParam("unitid", unitId);
            db.AddInParam("taxrate", 0);
            db.AddInParam("location_id2", 0);
            db.AddInParam("iotag", 0);
            db.AddInParam("invoiceno", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("OrgBillID", 0);
            db.AddInParam("ColorID", 0);
            db.AddInParam("SizeID", 0);
            db.AddInParam("Status", 0);
            db.AddInParam("aoid", 0);
            db.AddInParam("businessType", 0);
            db.AddInParam("jsPrice", 0);
            db.AddInParam("ComeQty", 0);
            db.AddInParam("RowTag", 0);
            db.AddInParam("Memo1", "");
            db.AddInParam("Memo2", "");
            db.AddInParam("Memo3", "");
            // EditMode is 0 for the freight line, while goods and return lines send 1.
            db.AddInParam("EditMode", 0);
            db.AddInParam("BatchNoA", "");
            db.AddInParam("BatchNoB", "");
            db.AddInParam("BatchNoC", "");
            db.AddInParam("Sub_Qty", 0);
            string BillGUID = Guid.NewGuid().ToString();
            db.AddInParam("BillGUID", BillGUID);
            db.AddInParam("SuiteFlag", 0);
            db.AddInParam("SuiteLevel", 0);
            db.AddInParam("SuiteParent", null);
            db.AddInParam("Memo4", "");
            db.AddInParam("Memo5", "");
            db.AddInParam("Memo6", "");
            db.AddInParam("Memo7", "");
            db.AddInParam("Memo8", "");
            db.AddInParam("Memo9", "");
            db.AddInParam("Memo10", "");
            db.AddReturnParam();
            db.ExecScalarByProc(proceduresstr);
            int nRET = db.GetOutParamValue<int>("nRET");
            db.ClearParam();
            if (nRET < 1)
            {
                // A failed freight insert returns this message, and the caller then rolls back the
                // whole order.
                return "导入订单明细运费失败";
            }
            return "";
        }
        #endregion

        #region 处理支付手续费
        /// <summary>
        /// Writes one payment-fee row to the draft detail table with a direct INSERT rather than
        /// the detail procedure.
        /// </summary>
        public virtual string AddFreeFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index)
        {
            // The fee is computed by the same index helper that supplies the header amounts; a
            // zero or negative fee writes nothing.
            var model = new ZYJSOrderIndexHelper(cfg, erpcfg, index);
            decimal fee = model.fee;
            if (fee <= 0) return "";
            try
            {
                // Only bill_id and total vary: the product id is fixed, quantity is 0 and the
                // batch and date columns are empty or zero, so the row carries just the fee
                // amount.
                string stockSql = @"INSERT INTO salemanageBilldrf (bill_id,p_id,batchno,quantity,makedate,validdate,total)
                             VALUES(@bill_id,-193,'',0,0,0,@total)";
                db.AddInParam("bill_id", indexId);
                db.AddInParam("total", fee);
                db.ExecSQL(stockSql);
                db.ClearParam();
                return "";
            }
            catch (Exception ex)
            {
                // Exceptions are turned into the returned message so that AddErpOrder rolls back
                // and logs them like any other failure.
                return ex.Message;
            }
        }
        #endregion

        /// <summary>
        /// Returns the new bill id, -1 when a bill with the same number and Billtype already
        /// exists, or 0 when the procedure's output cannot be read as an integer.
        /// </summary>
        public override int AddOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index,
           string ErpOrderNo = "")
        {
            string erpOrderno = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpOrderno = BillNumberHelper.GetErpNumber(index.orderID);
            }
            // Existence is checked by bill number and Billtype, so re-importing the same order
            // returns -1 before anything is written.
            DataTable dt = this.ExistsBill(db, erpOrderno, Billtype);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1; //单据已经存在
            }

            string proceduresstr = "Ts_b_InsertBillIndexDraft";
            // Prefers the Brec of the resolved customer info; when BtypeInfo is null the
            // configured BTypeId is used instead.
            string btypeid = erpcfg.BtypeInfo?.Brec.ToString() ?? erpcfg.BTypeId;
            // The helper supplies the receivable amount, total quantity, settlement balance and
            // note for the header.
            var model = new ZYJSOrderIndexHelper(cfg, erpcfg, index);
            // The new id comes back as a string of up to 1000 characters and is parsed with
            // ToInt32IfNull(0), so a non-numeric value turns into 0.
            db.AddOutParam("nRET", DbType.String, 1000); //返回自增ID
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nTableTag", 1);
            db.AddInParam("billid", 0);
            db.AddInParam("billdate", index.createTime);
            db.AddInParam("billnumber", erpOrderno);
            db.AddInParam("billtype", Billtype);
            db.AddInParam("a_id", 0);
            db.AddInParam("c_id", btypeid); // 往来单位
            db.AddInParam("e_id", erpcfg.ETypeId); //经手人ID
            db.AddInParam("sout_id", erpcfg.KTypeId); //出库仓库
            db.AddInParam("sin_id", erpcfg.KTypeId); //入库仓库
            db.AddInParam("auditman", 0);
            // The entry clerk is EtypeId2 when it is set, and the handler ETypeId otherwise.
            db.AddInParam("inputman", (!string.IsNullOrEmpty(erpcfg.EtypeId2) ? erpcfg.EtypeId2 : erpcfg.ETypeId)); //录入人
            db.AddInParam("ysmoney", model.ysmoney);
            db.AddInParam("ssmoney", 0);
            db.AddInParam("quantity", model.quantity);
            db.AddInParam("taxrate", 0);
            // The period is taken from the current clock, not from the bill date. An order created
            // in one month but imported in the next gets the later month.
            string period = DateTime.Now.ToString("yyyyMM");
            db.AddInParam("period", period);
            db.AddInParam("billstates", 2);
            db.AddInParam("order_id", 0);
            db.AddInParam("department_id", erpcfg.DTypeId);
            db.AddInParam("posid", 0);
            db.AddInParam("region_id", 0);
            db.AddInParam("auditdate", "1899-12-30 00:00:00");
            db.AddInParam("skdate", "1899-12-30 00:00:00");
            db.AddInParam("jsye", model.jsye);
            db.AddInParam("jsflag", "0");
            db.AddInParam("note", model.note);
            db.AddInParam("summary", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceNO", "");
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("businesstype", 0);
            db.AddInParam("m_id", 0);
            // note1 repeats the bill number so that the header carries it in two fields.
            db.AddInParam("note1", erpOrderno);
            db.AddInParam("note2", "");
            db.AddInParam("note3", "");
            db.AddInParam("OldHisBill_ID", 0);
            db.AddInParam("Startdate", "1900-01-01 00:00:00");
            db.AddInParam("Enddate", "1900-01-01 00:00:00");
            db.AddInParam("BillKind", 0);
            db.AddInParam("IDXSubQty", 0);
            db.AddInParam("ComeIDXSub", 0);
            db.AddInParam("IDXBatchNoA", "0");
            db.AddInParam("IDXBatchNoB", "0");
            db.AddInParam("IDXBatchNoC", "0");
            db.AddInParam("SubClient_id", 0);
            db.AddReturnParam();
            db.ExecScalarByProc(proceduresstr);
            string indexId = db.GetOutParamValue<string>("nRET");
            db.ClearParam();
            return indexId.ToInt32IfNull(0);
        }

        /// <summary>
        /// Returns the unit id of the product's base-unit price row (unittype 1, unit not deleted),
        /// or "0" when no such row exists.
        /// </summary>
        public override string GetCurrentPtypeUnitId(IDataBase db, RaldalinConfig cfg, string ptypeid,
            string MaxUnitName, decimal rate)
        {
            string sql = @"SELECT 
	                            price.p_id as prec,
	                            price.retailprice,
	                            price.unittype,--1基础单位，2辅助单位2
	                            u.unit_id,
	                            u.name as unitName,
	                            (SELECT top 1 BarCode FROM barcode where UnitID=price.u_id and p_id=price.p_id) as barCode
                            FROM price
                            left join  unit u on u.unit_id=price.u_id
                            where u.deleted=0 and  price.unittype=1 and price.p_id=@prec;";
            db.AddInParam("prec", ptypeid);
            // Only unit_id of the first returned row is read, even when the query returns several
            // rows.
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            else
            {
                return dt.Rows[0]["unit_id"].ToString();
            }
        }

        #region 退货订单上传

        protected override int AddReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            //  单据编号，

            string erpOrderno = BillNumberHelper.GetTH_ErpNumber(index.returnedOrderID);
            DataTable dt = this.ExistsBill(db, erpOrderno, ReturnedBilltype);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;//单据已经存在
            }
            string proceduresstr = "Ts_b_InsertBillIndexDraft";
            //获取往来单位
            var custormconfig = SyncFactory.GetConfig(cfg.shopID.ToString());
            //往来单位
            BtypeInfo btypeInfo = custormconfig.GetBtypeInfoByBrec(db, erpcfg.BTypeId);
            // The comment is built with a 255 limit and trimmed to 255 again before it is sent as
            // the header note.
            string remarkStr = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            string remarkStrLenth = SubOrderCommentLength(remarkStr, 255);
            //退货单价和数量
            decimal money = 0;//金额
            decimal qty = 0;//数量
            // With no returned items, both the amount and the quantity stay 0 and the header is
            // still written.
            if (index.returnedItems != null && index.returnedItems.Count > 0)
            {
                var items = index.returnedItems;
                //金额是退货明细金额
                money = this.GetPtypeReturnMoney(db, cfg.shopID, items);
                // A null returned quantity counts as 0; for example, items with quantities 2, null
                // and 3 give a header quantity of 5.
                qty = items.Sum(s => s.returnedQty.ToDecimalIfNull(0));
            }
            db.AddOutParam("nRET", DbType.String, 1000); //返回自增ID
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nTableTag", 1);
            db.AddInParam("billid", 0);
            db.AddInParam("billdate", index.createTime);
            db.AddInParam("billnumber", erpOrderno);
            db.AddInParam("billtype", ReturnedBilltype);
            db.AddInParam("a_id", 0);
            // Unlike the sale header, the customer sent here is always the configured BTypeId, and
            // no period parameter is added.
            db.AddInParam("c_id", erpcfg.BTypeId); // 往来单位
            db.AddInParam("e_id", erpcfg.ETypeId); //经手人ID
            db.AddInParam("sout_id", erpcfg.KTypeId); //出库仓库
            db.AddInParam("sin_id", erpcfg.KTypeId); //入库仓库
            db.AddInParam("auditman", 0);
            db.AddInParam("inputman", erpcfg.ETypeId); //录入人
            db.AddInParam("ysmoney", money);
            db.AddInParam("ssmoney", 0);
            db.AddInParam("quantity", qty);
            db.AddInParam("taxrate", 0);
            db.AddInParam("billstates", 2);
            db.AddInParam("order_id", 0);
            db.AddInParam("department_id", erpcfg.DTypeId);
            db.AddInParam("posid", "");
            db.AddInParam("region_id", "");
            db.AddInParam("auditdate", "1899-12-30 00:00:00");
            db.AddInParam("skdate", "1899-12-30 00:00:00");
            // The settlement balance equals the returned amount, while the paid amount is 0.
            db.AddInParam("jsye", money);
            db.AddInParam("jsflag", "0");
            db.AddInParam("note", remarkStrLenth);
            db.AddInParam("summary", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceNO", "");
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("businesstype", 0);
            db.AddInParam("m_id", 0);
            db.AddInParam("note1", erpOrderno);
            db.AddInParam("note2", "");
            db.AddInParam("note3", "");
            db.AddInParam("OldHisBill_ID", 0);
            db.AddInParam("Startdate", "1900-01-01 00:00:00");
            db.AddInParam("Enddate", "1900-01-01 00:00:00");
            db.AddInParam("BillKind", 0);
            db.AddInParam("IDXSubQty", 0);
            db.AddInParam("ComeIDXSub", 0);
            db.AddInParam("IDXBatchNoA", "0");
            db.AddInParam("IDXBatchNoB", "0");
            db.AddInParam("IDXBatchNoC", "0");
            db.AddInParam("SubClient_id", 0);
            db.AddReturnParam();
            db.ExecScalarByProc(proceduresstr);
            string indexId = db.GetOutParamValue<string>("nRET");
            db.ClearParam();
            return indexId.ToInt32IfNull(0);
        }

        protected override string AddReturnedOrderDetail(IDataBase db, RaldalinConfig cfg,
            RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            string proceduresstr = "Ts_b_InsertBillDetailDraft";
            for (int i = 0, len = details.Count; i < len; i++)
            {
                //进过系统配置后可以保障skuid对应指定的商品
                string ptypeid = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                else
                {
                    //获取商品价格，主要是条码，价格等
                    DataTable priceTable = this.GetPtypePriceInfo(db, ptypeid);
                    // The base-unit id selects the matching price row below and is also sent as
                    // the line's unit.
                    string unitId = this.GetCurrentPtypeUnitId(db, cfg, ptypeid, "", 1);

                    db.AddOutParam("nRET", DbType.Int32, 10000);
                    db.AddInParam("nTableTAG", 1);
                    db.AddInParam("nID", 0);
                    db.AddInParam("bill_id", indexId);
                    db.AddInParam("a_id", 0);
                    db.AddInParam("p_id", ptypeid);
                    db.AddInParam("batchno", "");
                    // Cost and sale fields both take the returned price and total, with a discount
                    // of 1.
                    db.AddInParam("quantity", details[i].returnedQty);
                    db.AddInParam("costprice", details[i].returnedPrice.ToDecimal(0));
                    db.AddInParam("costtotal", details[i].returnedTotal.ToDecimal(0));
                    db.AddInParam("price", details[i].returnedPrice.ToDecimal(0));
                    db.AddInParam("total", details[i].returnedTotal.ToDecimal(0));
                    db.AddInParam("discount", 1);
                    // Defaults apply when no price row matches: the retail price falls back to the
                    // returned price and the tax rate to 0.
                    decimal retailprice = details[i].returnedPrice.ToDecimal(0);
                    decimal taxrate = 0;
                    if (priceTable != null)
                    {
                        // The price row for this unit supplies the retail price and a percentage
                        // tax rate, which is divided by 100.
                        var dr = priceTable.Select("u_id=" + unitId).FirstOrDefault();
                        if (dr != null)
                        {
                            retailprice = dr["retailprice"].ToDecimalIfNull(0);
                            taxrate = dr["TaxRate"].ToDecimalIfNull(0) / 100;
                        }
                    }

                    // Tax is added on top of the returned amounts. For example, price 50, total
                    // 100 and TaxRate 13 give a rate of 0.13, taxmoney 13.00, taxprice 56.5 (not
                    // rounded) and taxtotal 113.00.
                    decimal taxTotal = Math.Round(details[i].returnedTotal.ToDecimal(0) * taxrate, 2);
                    decimal taxPrice = (details[i].returnedPrice.ToDecimal(0) * taxrate) + details[i].returnedPrice.ToDecimal(0);
                    db.AddInParam("discountprice", details[i].returnedPrice.ToDecimal(0));
                    db.AddInParam("totalmoney", details[i].returnedTotal.ToDecimal(0));
                    db.AddInParam("taxprice", taxPrice);
                    db.AddInParam("taxtotal", details[i].returnedTotal.ToDecimal(0) + taxTotal);
                    db.AddInParam("taxmoney", taxTotal);
                    db.AddInParam("retailprice", retailprice);
                    // For example, a returned quantity of 2 with a retail price of 60 gives a
                    // retailtotal of 120; a null quantity gives 0.
                    db.AddInParam("retailtotal", details[i].returnedQty.ToDecimalIfNull(0) * retailprice);
                    db.AddInParam("makedate", "1899-12-30 00:00:00");
                    db.AddInParam("validdate", "1899-12-30 00:00:00");
                    db.AddInParam("qualitystatus", "合格");
                    db.AddInParam("price_id", "");
                    db.AddInParam("ss_id", erpcfg.KTypeId);
                    db.AddInParam("sd_id", 0);
                    db.AddInParam("order_id", 0);
                    db.AddInParam("location_id", 0);
                    db.AddInParam("b_id", 0);
                    db.AddInParam("commissionflag", 0);
                    db.AddInParam("comment", "");
                    db.AddInParam("unitid", unitId);
                    db.AddInParam("taxrate", taxrate);
                    db.AddInParam("location_id2", 0);
                    db.AddInParam("iotag", 0);
                    db.AddInParam("invoiceno", "");
                    db.AddInParam("invoice", 0);
                    db.AddInParam("invoiceTotal", 0);
                    db.AddInParam("OrgBillID", 0);
                    db.AddInParam("ColorID", 0);
                    db.AddInParam("SizeID", 0);
                    db.AddInParam("Status", 0);
                    // Traced through both branches, aoid becomes 6 when the returned price is zero
                    // or null, and stays 0 for any other price.
                    int aoid = 0;
                    if (details[i].returnedPrice.ToDecimalIfNull(0) == 0)
                    {
                        if (details[i].returnedPrice.ToDecimalIfNull(0) > 0)
                            aoid = 7;
                        else
                            aoid = 6;
                    }
                    db.AddInParam("aoid", aoid);
                    db.AddInParam("businessType", 0);
                    db.AddInParam("jsPrice", 0);
                    db.AddInParam("ComeQty", 0);
                    db.AddInParam("RowTag", 0);
                    db.AddInParam("Memo1", "");
                    db.AddInParam("Memo2", "");
                    db.AddInParam("Memo3", "");
                    db.AddInParam("EditMode", 1);
                    db.AddInParam("BatchNoA", "");
                    db.AddInParam("BatchNoB", "");
                    db.AddInParam("BatchNoC", "");
                    db.AddInParam("Sub_Qty", 0);
                    string BillGUID = Guid.NewGuid().ToString();
                    db.AddInParam("BillGUID", BillGUID);
                    db.AddInParam("SuiteFlag", 0);
                    db.AddInParam("SuiteLevel", 0);
                    db.AddInParam("SuiteParent", null);
                    db.AddInParam("Memo4", "");
                    db.AddInParam("Memo5", "");
                    db.AddInParam("Memo6", "");
                    db.AddInParam("Memo7", "");
                    db.AddInParam("Memo8", "");
                    db.AddInParam("Memo9", "");
                    db.AddInParam("Memo10", "");
                    db.AddReturnParam();
                    db.ExecScalarByProc(proceduresstr);
                    int nRET = db.GetOutParamValue<int>("nRET");
                    db.ClearParam();
                    // A failed line returns a message naming the SKU, and the remaining lines are
                    // not written.
                    if (nRET < 1)
                    {
                        return "导入退货单明细失败【" + details[i].skuName + "】";
                    }
                }

            }
            return "";
        }
        #endregion
    }
}
