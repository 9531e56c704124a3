/*
 * Builds the detail rows written back into an ERP bill when a warehouse callback detail is added
 * as a new line, with one method per bill kind: sales out, sales return, purchase in, purchase
 * return and other in/out. Each method clones the schema of the table that holds rowNew and finds
 * two unit rows for the product in unitTable: the GetUnit result and the RateType=1 row. It then
 * fills a fresh row with keys copied from rowNew, quantities from detail, and zero or empty values
 * for price and link columns. The sales-out, purchase-return and other in/out methods add one row
 * per entry in goodsBatches and take the batch number and dates from that entry. The sales-return
 * and purchase-in methods add a single row built from detail. Several methods write back into
 * detail, so the caller sees changed quantity, unit or batch fields after the call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V991;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// v9.93
    /// </summary>
    public partial class WMS : V992.WMS
    {
  

        /// <summary>
        /// 1、销售出库单
        /// </summary>
        /// <returns></returns>
        public DataTable GetNewTBType_Sale(IDataBase db, DataTable unitTable, ParamCallBackDetail detail, RaldalinProductRelations raldalinProduct, DataRow rowNew, List<GoodsBatchQuery> goodsBatches)
        {
            string strToHeadComment = "";
            // Clone copies the column schema of rowNew's table without its rows, so the result
            // holds only the rows added here. Every column name used below must exist in that
            // schema. DataTable column lookup falls back to a case-insensitive match, so "cargoid"
            // still finds a CargoId column.
            DataTable tb_type = rowNew.Table.Clone();
            // GetUnit runs once, with detail as it stands on entry and before any batch rewrites
            // it, so every row built in the loop shares the same MUnitId and MUnitRate.
            var row = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail> { detail });
            // The RateType=1 unit row feeds NUnitId, UnitRate and the NQty conversion. When the
            // product has no such row, FirstOrDefault gives null and those columns are skipped
            // below.
            var unit = unitTable.Select($"ptypeid = '{raldalinProduct.ERPType}' and RateType=1").FirstOrDefault();
            // One output row per batch; an empty goodsBatches list returns an empty table that
            // still carries the cloned schema.
            foreach (var item in goodsBatches)
            {
                DataRow rowNew1 = tb_type.NewRow();

                rowNew1["STypeID"] = rowNew["STypeID"];
                rowNew1["BillNumberId"] = rowNew["BillNumberId"];
                rowNew1["ETypeID"] = rowNew["ETypeID"];

                // Only with batch management on is the batch quantity compared; otherwise every
                // batch row takes detail.qty as it is.
                if (raldalinProduct.IsJobNumber == 1)
                {
                    //当启用批次管理的时候，单据对应的批次明细的数量必须与单据行数量保持一致。（先采购，后销售或者采购回退， 都会存在这个问题）
                    //回写的时候，如果批次数量与传入数量不相等， 取批次数量、 转 转换数量， 基本单位。
                    if (!item.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        // This rewrite runs before Qty, Comment, NQty and MQty are filled, so all
                        // of them use the batch quantity. For example, detail qty 10 with batches
                        // of 6 and 4 gives rows of 6 and 4, because the second batch is compared
                        // with the rewritten 6. detail stays changed for later iterations and for
                        // the caller, and assQty is then expressed in the base unit with unitRate
                        // 1.
                        detail.qty = item.qty.ToString();
                        detail.assQty = item.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }
                }

                // PtypeId is copied from the template row, while both unit lookups above use
                // raldalinProduct.ERPType.
                rowNew1["PtypeId"] = rowNew["PtypeId"];
                rowNew1["Qty"] = detail.qty;
                rowNew1["SalePrice"] = "0";
                rowNew1["Discount"] = 0;
                rowNew1["DiscountPrice"] = "0";
                rowNew1["Jobnumber"] = "";
                rowNew1["Total"] = 0;
                rowNew1["TaxPrice"] = 0;
                rowNew1["TaxTotal"] = 0;
                // The comment records the auxiliary quantity followed by its unit text and is
                // passed to SubOrderCommentLength with a limit of 255.
                rowNew1["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit + " " + strToHeadComment, 255);
                rowNew1["OrderID"] = "-1";
                rowNew1["intisUnitTow"] = "0";
                // Each row takes the batch number, production date and end date of its own batch
                // entry rather than the values on detail.
                rowNew1["GoodsNumber"] = item.JobNumber;
                rowNew1["ProduceDate"] = item.OutFactoryDate;
                rowNew1["ValidDate"] = item.UsefulEndDate;
                rowNew1["GoodsBTypeID"] = "";
                rowNew1["GoodsCostPrice"] = "0";
                rowNew1["HandZeroCost"] = "0";
                rowNew1["Tax"] = 0;
                rowNew1["SaleTotal"] = 0;
                rowNew1["KTypeID"] = rowNew["KTypeID"];
                rowNew1["TaxMoney"] = 0;
                rowNew1["NSalePrice"] = 0;
                rowNew1["NSaleTotal"] = 0;
                rowNew1["NDiscountPrice"] = 0;
                rowNew1["NTotal"] = 0;
                rowNew1["NTaxPrice"] = 0;
                rowNew1["NTaxTotal"] = 0;
                rowNew1["NTaxMoney"] = 0;
                rowNew1["CargoId"] = rowNew["cargoid"];
                rowNew1["UnitId"] = raldalinProduct.unitId;
                rowNew1["NQty"] = 0;
                if (unit != null)
                {
                    rowNew1["NUnitId"] = unit["UnitsId"];
                    // NQty converts the base quantity into the RateType=1 unit: qty 24 with
                    // UnitRate 12 gives 2. A rate that is not above zero leaves NQty at 0, so no
                    // division by zero occurs.
                    rowNew1["NQty"] = unit["UnitRate"].ToDecimalIfNull() > 0
                        ? detail.qty.ToDecimalIfNull() / unit["UnitRate"].ToDecimalIfNull()
                        : 0;
                    rowNew1["UnitRate"] = unit["UnitRate"].ToDecimalIfNull();
                }
                rowNew1["NUnitMsg"] = "";
                // MUnitId and MUnitRate come from the GetUnit row, while MQty takes detail.assQty,
                // which after a batch rewrite holds the base-unit quantity.
                rowNew1["MUnitId"] = row["UnitsId"];
                rowNew1["MQty"] = detail.assQty;
                rowNew1["MUnitRate"] = row["UnitRate"];
                rowNew1["MUnitMsg"] = "";
                rowNew1["MSalePrice"] = "0";
                rowNew1["MDiscountPrice"] = "0";
                rowNew1["MTaxPrice"] = "0";
                rowNew1["CurMSalePrice"] = "0";
                rowNew1["CurMDiscountPrice"] = "0";
                rowNew1["CurMTaxPrice"] = "0";
                rowNew1["ItemId"] = 0;
                rowNew1["IsCombined"] = "0";
                rowNew1["entryCode"] = "";
                rowNew1["PriceSource"] = "";
                rowNew1["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
                rowNew1["BeforePromoID"] = "0";
                rowNew1["ReferPrice"] = "0";
                rowNew1["PriceStyle"] = "0";
                rowNew1["PromoType"] = "0";
                rowNew1["OMBillID"] = "0";
                rowNew1["LendBillID"] = "0";
                rowNew1["LendBillNumberID"] = "0";
                rowNew1["ID"] = "0";
                rowNew1["ShowOrder"] = "0";
                rowNew1["DiyID"] = "0";
                rowNew1["combinationptypeid"] = "";
                rowNew1["pindexid"] = "";
                rowNew1["IsPromotion"] = "0";
                // Serial numbers are fetched per batch through GetSerial, with the store id from
                // rowNew, only when IsEnableSerial is "1"; otherwise the column is empty.
                rowNew1["Serial"] = raldalinProduct.IsEnableSerial == "1" ? GetSerial(db, 1, detail.serialNo, item, rowNew["STypeId"].ToString()) : "";

                // NewRow only creates a detached row with the table's schema; Rows.Add is what
                // makes it part of the returned table.
                tb_type.Rows.Add(rowNew1);
            }

            return tb_type;
        }

        /// <summary>
        /// 2、销售退货单
        ///     v9.93
        /// </summary>
        /// <returns></returns>
        public DataTable GetNewTBType_SaleBack(IDataBase db, DataTable unitTable, ParamCallBackDetail detail, RaldalinProductRelations raldalinProduct, DataRow rowNew, List<GoodsBatchQuery> goodsBatches)
        {
            // Sales-return rows use the same schema clone, but exactly one row is built from
            // detail, whatever goodsBatches holds.
            DataTable tb_type = rowNew.Table.Clone();
            var row = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail> { detail });
            var unit = unitTable.Select($"ptypeid = '{raldalinProduct.ERPType}' and RateType=1").FirstOrDefault();
            DataRow rowNew1 = tb_type.NewRow();

            rowNew1["BillNumberId"] = rowNew["BillNumberId"];
            // Unlike the batch methods, PtypeId here comes from raldalinProduct.ERPType rather
            // than from rowNew.
            rowNew1["PtypeId"] = raldalinProduct.ERPType;
            rowNew1["Qty"] = detail.qty;
            rowNew1["SalePrice"] = 0; //无税单价
            rowNew1["Discount"] = 0; //折扣率
            rowNew1["DiscountPrice"] = 0; //折扣额
            rowNew1["JobNo"] = "";
            rowNew1["Total"] = 0; //无税金额
            rowNew1["TaxPrice"] = 0; //含税单价
            rowNew1["TaxTotal"] = 0; //含税金额
            rowNew1["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit, 255);
            rowNew1["intisUnit2"] = "0";
            // GetSerial receives the detail quantity as its count when IsEnableSerial is "1", and
            // 0 otherwise, together with detail.serialNo.
            rowNew1["Serial"] = GetSerial(raldalinProduct.IsEnableSerial == "1" ? detail.qty.ToDecimalIfNull() : 0, detail.serialNo);
            rowNew1["OldID"] = "";
            rowNew1["InputCostPrice"] = 0; //成本价
            if (raldalinProduct.IsJobNumber == 0)
            {
                // Clearing these fields on detail itself empties GoodsNumber, ProduceDate and
                // ValidDate below and leaves detail changed for the caller. Only IsJobNumber 0
                // clears them; any other value keeps the incoming batch values.
                detail.batchNumber = "";
                detail.manufactureDate = "";
                detail.validityDate = "";
            }
            rowNew1["GoodsNumber"] = detail.batchNumber;
            rowNew1["ProduceDate"] = detail.manufactureDate;
            rowNew1["ValidDate"] = detail.validityDate;
            rowNew1["GoodsBTypeID"] = "";
            rowNew1["GoodsCostPrice"] = 0; //电商成本价
            rowNew1["HandZeroCost"] = 0; //电商成本
            rowNew1["Tax"] = 0;
            rowNew1["SaleTotal"] = 0;
            rowNew1["KTypeID"] = rowNew["KTypeID"];
            rowNew1["FromBillNumberID"] = 0;
            rowNew1["FromBillID"] = 0;
            rowNew1["TaxMoney"] = 0;
            rowNew1["NSalePrice"] = 0;
            rowNew1["NSaleTotal"] = 0;
            rowNew1["NDiscountPrice"] = 0;
            rowNew1["NTotal"] = 0;
            rowNew1["NTaxPrice"] = 0;
            rowNew1["NTaxTotal"] = 0;
            rowNew1["NTaxMoney"] = 0;
            rowNew1["CargoId"] = rowNew["CargoID"];
            rowNew1["UnitId"] = raldalinProduct.unitId;
            rowNew1["NQty"] = 0; //辅助数量
            if (unit != null)
            {
                rowNew1["NUnitId"] = unit["UnitsId"];
                // Same conversion as in the sales-out rows; a RateType=1 rate of 6 turns qty 12
                // into NQty 2.
                rowNew1["NQty"] = unit["UnitRate"].ToDecimalIfNull() > 0
                    ? detail.qty.ToDecimalIfNull() / unit["UnitRate"].ToDecimalIfNull()
                    : 0; //辅助数量
                rowNew1["UnitRate"] = unit["UnitRate"].ToDecimalIfNull();
            }
            rowNew1["NUnitMsg"] = "";
            // The M columns pair the GetUnit row's unit and rate with the auxiliary quantity
            // carried on detail.
            rowNew1["MUnitId"] = row["UnitsId"];
            rowNew1["MQty"] = detail.assQty;
            rowNew1["MUnitRate"] = row["UnitRate"];
            rowNew1["MUnitMsg"] = "";
            rowNew1["MSalePrice"] = 0;
            rowNew1["MDiscountPrice"] = 0;
            rowNew1["MTaxPrice"] = 0;
            rowNew1["CurMSalePrice"] = 0;
            rowNew1["CurMDiscountPrice"] = 0;
            rowNew1["CurMTaxPrice"] = 0;
            rowNew1["ItemId"] = 0;
            rowNew1["IsCombined"] = 0;
            rowNew1["CompleteQTY"] = 0;
            rowNew1["InvoiceQty"] = 0; //发票数量
            rowNew1["InvoiceMoney"] = 0; //发票金额
            rowNew1["NInvoiceMoney"] = 0; //折本价税合计
            rowNew1["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
            rowNew1["ReferPrice"] = 0;
            rowNew1["PriceStyle"] = 0;
            rowNew1["PromoType"] = 0;
            rowNew1["OMBillID"] = 0;
            rowNew1["CompleteTotal"] = 0; //完成订单金额
            rowNew1["NCompleteTotal"] = 0; //折本完成订单金额
            rowNew1["ID"] = 0;
            rowNew1["ShowOrder"] = 0;
            rowNew1["PriceSource"] = "";
            rowNew1["CouponCode"] = "";
            // Only this one row is added, so the returned table always holds a single row.
            tb_type.Rows.Add(rowNew1);


            return tb_type;
        }

        /// <summary>
        /// 3、采购入库单
        ///     v9.93
        /// </summary>
        /// <returns></returns>
        public DataTable GetNewTbType_Buy(IDataBase db, DataTable unitTable, ParamCallBackDetail detail, RaldalinProductRelations raldalinProduct, DataRow rowNew, List<GoodsBatchQuery> goodsBatches)
        {
            // Purchase-in rows follow the sales-return pattern: one row from detail, PtypeId from
            // ERPType, and batch fields taken from detail.
            DataTable tb_type = rowNew.Table.Clone();
            var row = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail> { detail });
            var unit = unitTable.Select($"ptypeid = '{raldalinProduct.ERPType}' and RateType=1").FirstOrDefault();
            DataRow rowNew1 = tb_type.NewRow();

            rowNew1["BillNumberId"] = rowNew["BillNumberId"];
            rowNew1["PtypeId"] = raldalinProduct.ERPType;
            rowNew1["Qty"] = detail.qty;
            rowNew1["SalePrice"] = 0;
            rowNew1["Discount"] = 0;
            rowNew1["DiscountPrice"] = 0;
            rowNew1["Jobno"] = "";
            rowNew1["Total"] = 0;
            rowNew1["TaxPrice"] = 0;
            rowNew1["TaxTotal"] = 0;
            rowNew1["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit, 255);
            rowNew1["OrderID"] = -1;
            rowNew1["intIsUnit2"] = 0;
            // Serial count is the detail quantity only when serial tracking is "1", as in the
            // sales-return row.
            rowNew1["Serial"] = GetSerial(raldalinProduct.IsEnableSerial == "1" ? detail.qty.ToDecimalIfNull() : 0, detail.serialNo);

            if (raldalinProduct.IsJobNumber == 0)
            {
                // Same clearing as for sales returns; detail remains changed after the call when
                // the product has no batch management.
                detail.batchNumber = "";
                detail.manufactureDate = "";
                detail.validityDate = "";
            }
            rowNew1["GoodsNumber"] = detail.batchNumber;
            rowNew1["ProduceDate"] = detail.manufactureDate;
            rowNew1["ValidDate"] = detail.validityDate;
            rowNew1["GoodsBTypeID"] = "";
            rowNew1["Tax"] = 0;
            rowNew1["SaleTotal"] = 0;
            rowNew1["KTypeID"] = rowNew["KTypeID"];
            // Some columns receive the string "0" and others the number 0. DataRow converts an
            // assigned value to the column's type, so both store zero in a numeric column.
            rowNew1["FromBillNumberID"] = "0";
            rowNew1["FromBillID"] = "0";
            rowNew1["TaxMoney"] = 0;
            rowNew1["NSalePrice"] = 0;
            rowNew1["NSaleTotal"] = 0;
            rowNew1["NDiscountPrice"] = 0;
            rowNew1["NTotal"] = 0;
            rowNew1["NTaxPrice"] = 0;
            rowNew1["NTaxTotal"] = 0;
            rowNew1["NTaxMoney"] = 0;
            rowNew1["CargoId"] = rowNew["CargoId"];
            rowNew1["UnitId"] = raldalinProduct.unitId;
            rowNew1["NQty"] = 0;
            if (unit != null)
            {
                rowNew1["NUnitId"] = unit["UnitsId"];
                // NQty is the base quantity divided by the RateType=1 rate, or 0 when that rate is
                // not above zero.
                rowNew1["NQty"] = unit["UnitRate"].ToDecimalIfNull() > 0
                    ? detail.qty.ToDecimalIfNull() / unit["UnitRate"].ToDecimalIfNull()
                    : 0;
                rowNew1["UnitRate"] = unit["UnitRate"].ToDecimalIfNull();
            }
            rowNew1["NUnitMsg"] = "";
            // MUnitId and MUnitRate come from the GetUnit row found before the row was filled.
            rowNew1["MUnitId"] = row["UnitsId"];
            rowNew1["MQty"] = detail.assQty;
            rowNew1["MUnitRate"] = row["UnitRate"];
            rowNew1["MUnitMsg"] = "";
            rowNew1["MSalePrice"] = 0;
            rowNew1["MDiscountPrice"] = 0;
            rowNew1["MTaxPrice"] = 0;
            rowNew1["CurMSalePrice"] = 0;
            rowNew1["CurMDiscountPrice"] = 0;
            rowNew1["CurMTaxPrice"] = 0;
            rowNew1["ItemId"] = 0;
            rowNew1["IsCombined"] = 0;
            rowNew1["CompleteQty"] = "0";
            rowNew1["entryCode"] = "";
            rowNew1["InvoiceQty"] = "0";
            rowNew1["InvoiceMoney"] = "0";
            rowNew1["NInvoiceMoney"] = "0";
            rowNew1["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
            rowNew1["CompleteTotal"] = "0";
            rowNew1["NCompleteTotal"] = "0";
            rowNew1["LendBillID"] = "0";
            rowNew1["LendBillNumberID"] = "0";
            rowNew1["ID"] = 0;
            rowNew1["ShowOrder"] = 0;
            rowNew1["AskBillID"] = 0;
            rowNew1["AskBillNumberID"] = 0;
            rowNew1["PriceSource"] = 0;
            // A single row is added and returned.
            tb_type.Rows.Add(rowNew1);

            return tb_type;
        }

        /// <summary>
        ///4、采购退货单
        ///     v9.93
        /// </summary>
        /// <returns></returns>
        public DataTable GetNewTbType_BuyBack(IDataBase db, DataTable unitTable, ParamCallBackDetail detail, RaldalinProductRelations raldalinProduct, DataRow rowNew, List<GoodsBatchQuery> goodsBatches)
        {
            string strToHeadComment = "";
            // Purchase-return rows are built like sales-out rows: one row per batch, with the same
            // quantity rewrite when batch management is on.
            DataTable tb_type = rowNew.Table.Clone();
            var row = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail> { detail });
            var unit = unitTable.Select($"ptypeid = '{raldalinProduct.ERPType}' and RateType=1").FirstOrDefault();
            foreach (var item in goodsBatches)
            {
                DataRow rowNew1 = tb_type.NewRow();

                rowNew1["STypeID"] = rowNew["STypeID"];
                rowNew1["ETypeID"] = rowNew["ETypeID"];
                // OldBillNumberID is fixed at 0 here, whereas the other in/out rows copy it from
                // the template row.
                rowNew1["OldBillNumberID"] = 0;
                if (raldalinProduct.IsJobNumber == 1)
                {
                    //当启用批次管理的时候，单据对应的批次明细的数量必须与单据行数量保持一致。（先采购，后销售或者采购回退， 都会存在这个问题）
                    //回写的时候，如果批次数量与传入数量不相等， 取批次数量、 转 转换数量， 基本单位。
                    if (!item.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        // As in the sales-out rows, the rewrite carries over from one batch to the
                        // next and stays visible to the caller. With detail qty 5 and one batch of
                        // 5, nothing changes, and MQty keeps the incoming assQty.
                        detail.qty = item.qty.ToString();
                        detail.assQty = item.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }
                }
                rowNew1["BillNumberId"] = rowNew["BillNumberId"];
                rowNew1["PtypeId"] = rowNew["PtypeId"];
                rowNew1["Qty"] = detail.qty;
                rowNew1["SalePrice"] = "0";
                rowNew1["Discount"] = 0;
                rowNew1["DiscountPrice"] = "0";
                rowNew1["Jobnumber"] = "";
                rowNew1["Total"] = 0;
                rowNew1["TaxPrice"] = 0;
                rowNew1["TaxTotal"] = 0;
                rowNew1["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit + " " + strToHeadComment, 255);
                rowNew1["OrderID"] = "-1";
                rowNew1["intisUnitTow"] = "0";
                // Batch number and dates come from the current batch entry.
                rowNew1["GoodsNumber"] = item.JobNumber;
                rowNew1["ProduceDate"] = item.OutFactoryDate;
                rowNew1["ValidDate"] = item.UsefulEndDate;
                rowNew1["GoodsBTypeID"] = "";
                rowNew1["GoodsCostPrice"] = "0";
                rowNew1["HandZeroCost"] = "0";
                rowNew1["Tax"] = 0;
                rowNew1["SaleTotal"] = 0;
                rowNew1["KTypeID"] = rowNew["KTypeID"];
                rowNew1["TaxMoney"] = 0;
                rowNew1["NSalePrice"] = 0;
                rowNew1["NSaleTotal"] = 0;
                rowNew1["NDiscountPrice"] = 0;
                rowNew1["NTotal"] = 0;
                rowNew1["NTaxPrice"] = 0;
                rowNew1["NTaxTotal"] = 0;
                rowNew1["NTaxMoney"] = 0;
                rowNew1["CargoId"] = rowNew["cargoid"];
                rowNew1["UnitId"] = raldalinProduct.unitId;
                rowNew1["NQty"] = 0;
                if (unit != null)
                {
                    rowNew1["NUnitId"] = unit["UnitsId"];
                    // NQty is the base quantity divided by the RateType=1 rate, or 0 when that
                    // rate is not above zero.
                    rowNew1["NQty"] = unit["UnitRate"].ToDecimalIfNull() > 0
                        ? detail.qty.ToDecimalIfNull() / unit["UnitRate"].ToDecimalIfNull()
                        : 0;
                    rowNew1["UnitRate"] = unit["UnitRate"].ToDecimalIfNull();
                }
                rowNew1["NUnitMsg"] = "";
                // MUnitId and MUnitRate come from the GetUnit row resolved before the loop, so
                // they stay the same across all batches.
                rowNew1["MUnitId"] = row["UnitsId"];
                rowNew1["MQty"] = detail.assQty;
                rowNew1["MUnitRate"] = row["UnitRate"];
                rowNew1["MUnitMsg"] = "";
                rowNew1["MSalePrice"] = "0";
                rowNew1["MDiscountPrice"] = "0";
                rowNew1["MTaxPrice"] = "0";
                rowNew1["CurMSalePrice"] = "0";
                rowNew1["CurMDiscountPrice"] = "0";
                rowNew1["CurMTaxPrice"] = "0";
                rowNew1["ItemId"] = 0;
                rowNew1["IsCombined"] = "0";
                rowNew1["entryCode"] = "";
                rowNew1["PriceSource"] = "";
                rowNew1["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
                rowNew1["BeforePromoID"] = "0";
                rowNew1["ReferPrice"] = "0";
                rowNew1["PriceStyle"] = "0";
                rowNew1["PromoType"] = "0";
                rowNew1["OMBillID"] = "0";
                rowNew1["LendBillID"] = "0";
                rowNew1["LendBillNumberID"] = "0";
                rowNew1["ID"] = "0";
                rowNew1["ShowOrder"] = "0";
                rowNew1["DiyID"] = "0";
                rowNew1["combinationptypeid"] = "";
                rowNew1["pindexid"] = "";
                rowNew1["IsPromotion"] = "0";
                // Per-batch serial lookup, only when IsEnableSerial is "1".
                rowNew1["Serial"] = raldalinProduct.IsEnableSerial == "1" ? GetSerial(db, 1, detail.serialNo, item, rowNew["STypeId"].ToString()) : "";

                tb_type.Rows.Add(rowNew1);
            }

            // An empty goodsBatches list gives a table with no rows.
            return tb_type;
        }

        /// <summary>
        /// 7、其他出库
        ///     v9.93
        /// </summary>
        /// <returns></returns>
        public DataTable GetNewTBType_OtherInOutBill(IDataBase db, DataTable unitTable, ParamCallBackDetail detail, RaldalinProductRelations raldalinProduct, DataRow rowNew, List<GoodsBatchQuery> goodsBatches)
        {
            string strToHeadComment = "";
            // Other in/out rows are also built one per batch. Their schema uses Price, Total and
            // MPrice in place of the sales and tax price columns.
            DataTable tb_type = rowNew.Table.Clone();
            var row = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail> { detail });
            var unit = unitTable.Select($"ptypeid = '{raldalinProduct.ERPType}' and RateType=1").FirstOrDefault();
            foreach (var item in goodsBatches)
            {
                DataRow rowNew1 = tb_type.NewRow();
                rowNew1["BillNumberId"] = rowNew["BillNumberId"];
                rowNew1["STypeID"] = rowNew["STypeID"];
                rowNew1["ETypeID"] = rowNew["ETypeID"];
                // OldBillNumberID is copied from the template row here, while the purchase-return
                // rows set it to 0.
                rowNew1["OldBillNumberID"] = rowNew["OldBillNumberID"];

                if (raldalinProduct.IsJobNumber == 1)
                {
                    //当启用批次管理的时候，单据对应的批次明细的数量必须与单据行数量保持一致。（先采购，后销售或者采购回退， 都会存在这个问题）
                    //回写的时候，如果批次数量与传入数量不相等， 取批次数量、 转 转换数量， 基本单位。
                    if (!item.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        // The batch quantity overrides detail before Qty, Comment, NQty and MQty
                        // read it, and the change carries into later batches and back to the
                        // caller.
                        detail.qty = item.qty.ToString();
                        detail.assQty = item.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }
                }
                rowNew1["PtypeId"] = rowNew["PtypeId"];
                rowNew1["KTypeId"] = rowNew["ktypeId"];
                // Qty here takes qty, the base quantity, which NQty below also divides.
                rowNew1["Qty"] = detail.qty;
                rowNew1["JobNumber"] = "";
                rowNew1["GoodsNo"] = 0;
                // OutFactoryDate is set to DateTime.MaxValue, while ProduceDate below carries the
                // batch's production date.
                rowNew1["OutFactoryDate"] = DateTime.MaxValue;
                rowNew1["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit + strToHeadComment, 255);
                rowNew1["IsUnit2"] = 0;
                // GetSerial is called per batch only when IsEnableSerial is "1"; otherwise Serial
                // is empty.
                rowNew1["Serial"] = raldalinProduct.IsEnableSerial == "1" ? GetSerial(db, 1, detail.serialNo, item, rowNew["STypeId"].ToString()) : "";
                rowNew1["InputCostPrice"] = 0;
                rowNew1["GoodsOrder"] = -1;
                // Batch number and dates come from the batch item, so each row carries its own
                // batch values.
                rowNew1["GoodsNumber"] = item.JobNumber;
                rowNew1["ProduceDate"] = item.OutFactoryDate;
                rowNew1["ValidDate"] = item.UsefulEndDate;
                rowNew1["GoodsBTypeID"] = "";
                rowNew1["GoodsCostPrice"] = 0;
                rowNew1["GoodsCostTotal"] = 0;
                rowNew1["HandZeroCost"] = 0;
                rowNew1["Price"] = 0;
                rowNew1["Total"] = 0;
                rowNew1["UnitId"] = raldalinProduct.unitId;
                rowNew1["NQty"] = 0;
                if (unit != null)
                {
                    rowNew1["NUnitId"] = unit["UnitsId"];
                    // With a RateType=1 rate of 10, qty 30 gives NQty 3; a rate not above zero
                    // leaves NQty at 0.
                    rowNew1["NQty"] = unit["UnitRate"].ToDecimalIfNull() > 0
                        ? detail.qty.ToDecimalIfNull() / unit["UnitRate"].ToDecimalIfNull()
                        : 0;
                    rowNew1["UnitRate"] = unit["UnitRate"].ToDecimalIfNull();
                }
                rowNew1["NUnitMsg"] = "";
                // The M unit columns come from the GetUnit row, while MQty is detail.assQty as
                // possibly rewritten for this batch.
                rowNew1["MUnitId"] = row["UnitsId"];
                rowNew1["MQty"] = detail.assQty;
                rowNew1["MUnitRate"] = row["UnitRate"];
                rowNew1["MUnitMsg"] = "";
                rowNew1["MPrice"] = 0;
                rowNew1["CargoId"] = rowNew["cargoid"];
                rowNew1["ItemId"] = 0;
                rowNew1["IsCombined"] = 0;
                rowNew1["ShowOrder"] = 0;
                rowNew1["contractid"] = 0;
                // Each batch row is attached here; the table returned holds one row per entry in
                // goodsBatches.
                tb_type.Rows.Add(rowNew1);
            }

            return tb_type;
        }
    }
}
