/*
 * Rewrites the detail lines of a buy-back (return) bill in the ERP database from a warehouse
 * reply. UpdateBuyBackBillDetail matches each reply line to the ERP detail rows it was given. It
 * computes amounts through IxsaVanOrderTaxHelper and splits batch-managed goods by batch. Reply
 * lines with no ERP match go to AddNewBuyBackDetail, which appends zero-priced rows to the same
 * table. The finished table replaces the bill's stored lines through GP_InsertBuyBackBillDT, and
 * the BillIndex header then gets the new quantity and money totals.
 */
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using ExtensionMothod = RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.AlneRix;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.JalveVan;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWMS
    {

        /// <summary>
        ///  修改退货入库单子单据数据;
        /// </summary>
        /// <param name="dtDetail">要修改的单据数据（从ERP查询出来的）</param>
        /// <param name="param">回传的参数（回单的数据）</param>
        public string UpdateBuyBackBillDetail(IDataBase db, ParamCallBack param, string billType, int shopId, DataTable dtDetail, out bool isCheckBatch)
        {
            // Starts true; a reply line added as a new row, or a batch whose productIsUpdate is
            // set, turns it false, and nothing in this method sets it back to true.
            isCheckBatch = true;
            var paramDetail = param.detail;
            // An empty or null reply list ends the call before the database is touched; failures
            // are reported as returned text, and an empty string means success.
            if (paramDetail == null || paramDetail.Count == 0)
            {
                return "回写单据明细为空";
            }

            try
            {
                //获取要操作的所有商品编码;
                List<string> ptypeids = new List<string>();
                // Collects the product ids of the ERP detail rows so unit data is fetched per
                // product rather than per row.
                foreach (DataRow row in dtDetail.Rows)
                {
                    if (!ptypeids.Contains<object>(row["ptypeid"]))
                    {
                        ptypeids.Add(row["ptypeid"].ToString());
                    }
                }

                //获取所有商品的单位信息
                DataTable dtUnit = new DataTable();
                // Units are fetched in pages of 30 ids: page n skips (n-1)*30 ids, so 65 ids give
                // pages of 30, 30 and 5, and the empty fourth page ends the loop.
                int pageIndex = 1;
                int pageSize = 30;//每次查询30个;
                DataTable dtUnitTmp = new DataTable();
                while (true)
                {
                    var pageList = ptypeids.Skip((pageIndex - 1) * pageSize).Take(pageSize)?.ToList();
                    if (pageList == null || !pageList.Any()) break;
                    dtUnitTmp = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, pageList.ToJoinSqlString());
                    // Empty or null page results are skipped; the rest are merged into one unit
                    // table.
                    if (dtUnitTmp != null && dtUnitTmp.Rows.Count > 0)
                    {
                        dtUnit.Merge(dtUnitTmp);
                    }
                    pageIndex++;
                }
                // Without unit rows no amount can be converted, so the call stops; an empty ERP
                // detail table also ends here, since it yields no product ids.
                if(dtUnit == null || dtUnit.Rows.Count == 0)
                {
                    return "未找到商品的单位信息";
                }

                // Declaring a variable of the TbType_BuyBack table type and selecting from it
                // returns an empty DataTable with that type's columns, so the rows built below fit
                // the structured parameter passed to the insert procedure.
                string sql = "declare @p1 dbo.TbType_BuyBack; select * from @p1";
                var tableNew = db.GetDataTable(sql);
                // Quantity gathers every line built; money gathers only lines priced by the tax
                // helper, since added lines carry zero money.
                decimal totalQty = 0;
                decimal taxTotalMoney = 0;
                string comment = "";
                // When the config extension info enables it, dates for non-batch goods come from
                // the reply instead of the ERP row.
                bool isUserBillDate = IsSetDate(param.RaldalinConfig.ExtInfo);
                foreach (var detail in paramDetail)
                {
                    // The remark is taken per reply line and becomes the comment of each row built
                    // from it.
                    comment = detail.remark;
                    // Single quotes are doubled because these values are placed inside
                    // DataTable.Select string literals.
                    string skuNoFilter = detail.skuNo?.Replace("'", "''");
                    string assUnitFilter = detail.assUnit?.Replace("'", "''");
                    // Matching falls back in three steps: ERP detail id plus SKU code, then SKU
                    // code plus sale unit name, then SKU code alone.
                    DataRow[] dtDetailRows = dtDetail.Select($"Id={detail.erpdetailId.ToInt32IfNull(0)} and PUserCode='{skuNoFilter}'");
                    if (dtDetailRows == null || dtDetailRows.Count() <= 0)
                    {
                        dtDetailRows = dtDetail.Select("PUserCode='" + skuNoFilter + "' and SaleUnitName='" +
                                                       assUnitFilter + "'");
                    }

                    if (dtDetailRows == null || dtDetailRows.Count() <= 0)
                    {
                        dtDetailRows = dtDetail.Select("PUserCode='" + skuNoFilter + "'");
                    }

                    // No ERP row carries this SKU, so the line is added as new. BTypeID is not a
                    // table-type column; it is added only because AddNewBuyBackDetail reads
                    // btypeid from the template row, and it is removed again before the table goes
                    // to the procedure.
                    if (dtDetailRows == null || dtDetailRows.Count() <= 0)
                    {
                        //新增一行，商品回传的时候新增的
                        if (!tableNew.Columns.Contains("BTypeID"))
                            tableNew.Columns.Add("BTypeID");
                        // rowNew is only a template holding bill-level values copied from the
                        // first ERP row; it is never added itself, because AddNewBuyBackDetail
                        // appends its own rows.
                        DataRow rowNew = tableNew.NewRow();
                        rowNew["BillNumberId"] = dtDetail.Rows[0]["BillNumberId"];
                        rowNew["STypeId"] = dtDetail.Rows[0]["STypeId"];
                        rowNew["MakeDate"] = dtDetail.Rows[0]["BillDate"];
                        rowNew["BTypeID"] = dtDetail.Rows[0]["btypeid"];
                        rowNew["OldBillNumberID"] = "0";
                        // The quantity is read before the call because AddNewBuyBackDetail may
                        // overwrite detail.qty with a batch quantity.
                        decimal addedQty = detail.qty.ToDecimalIfNull();
                        AddNewBuyBackDetail(db, shopId, detail, rowNew);
                        isCheckBatch = false;
                        // Only quantity is added; the new rows have zero prices, so taxTotalMoney
                        // is unchanged.
                        totalQty = totalQty + addedQty;
                    }
                    else if (dtDetailRows.Length > 0)
                    {
                        // Only the first matching ERP row is used. ERP rows that no reply line
                        // matches are never copied into the new table, so they are gone once the
                        // bill's lines are replaced.
                        var row = dtDetailRows[0];
                        // The unit row comes from the merged unit table. The tax helper then turns
                        // the reply quantity and unit into base, N and M unit amounts, so money
                        // follows the reply rather than the ERP row's stored amounts.
                        DataRow unitRow = GetUnit(dtDetailRows[0]["ptypeid"].ToString(), dtUnit, new List<ParamCallBackDetail>() { detail });
                        //单位金额的换算转换，订单不得用ERP的金额;
                        var orderTax = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, row, unitRow);
                        // Batch-managed products get their split from GetGoodsBatchInfoList; other
                        // products get one pseudo-batch with no batch number, the reply quantity
                        // and the ERP row's batch cost price.
                        List<GoodsBatchQuery> goodsBatchList = new List<GoodsBatchQuery>();
                        if (row["IfUseGoodsNum"].ToBoolean(false))
                        {
                            goodsBatchList = GetGoodsBatchInfoList(db, shopId, row, "", billType.ToInt32IfNull(0), detail);
                        }
                        else
                        {
                            goodsBatchList.Add(new GoodsBatchQuery()
                            {
                                JobNumber = "",
                                OutFactoryDate = isUserBillDate ? detail.manufactureDate : row["ProduceDate"].ToString(),
                                UsefulEndDate = isUserBillDate ? detail.validityDate : row["ValidDate"].ToString(),
                                ptypeId = row["PtypeId"].ToString(),
                                ktypeId = row["ktypeId"].ToString(),
                                qty = detail.qty.ToDecimalIfNull(),
                                price = dtDetailRows[0]["GoodsCostPrice"].ToDecimalIfNull()//批次成本价  
                            });
                        }

                        //单据明细生成
                        foreach (var goodsBatch in goodsBatchList)
                        {
                            if (row["IfUseGoodsNum"].ToBoolean(false))
                            {
                                // When a batch quantity differs from the reply's, the reply line
                                // is rewritten to that quantity in the base unit with rate 1 and
                                // amounts are recomputed. Because detail changes in place, the
                                // next batch is compared with the previous batch's quantity: reply
                                // 10 split 6 and 4 recomputes both rows, and the caller's detail
                                // object keeps the last value.
                                if (!goodsBatch.qty.Equals(detail.qty.ToDecimalIfNull()))
                                {
                                    detail.qty = goodsBatch.qty.ToString();
                                    detail.assQty = goodsBatch.qty.ToString();
                                    detail.assUnit = detail.unit;
                                    detail.unitRate = "1";
                                    unitRow = GetUnit(dtDetailRows[0]["ptypeid"].ToString(), dtUnit, new List<ParamCallBackDetail>() { detail });
                                    orderTax = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, row, unitRow);
                                }
                                // Once cleared, the flag stays false for the rest of the call.
                                if (isCheckBatch)
                                {
                                    isCheckBatch = !goodsBatch.productIsUpdate;
                                }
                            }
                            // Each batch becomes one row: links, cost, invoice and completion
                            // fields are copied from the matched ERP row, while quantities, prices
                            // and taxes come from orderTax.
                            DataRow rowNew = tableNew.NewRow();
                            rowNew["BillNumberId"] = row["BillNumberId"];
                            rowNew["PtypeId"] = row["PtypeId"];
                            rowNew["Qty"] = orderTax.qty;
                            rowNew["SalePrice"] = orderTax.Price;//销售单价
                            rowNew["Discount"] = orderTax.disCount;//折扣%
                            rowNew["DiscountPrice"] = orderTax.disPrice;//折扣单价
                            rowNew["JobNo"] = row["jobnumber"];
                            rowNew["Total"] = orderTax.disMoney;//折扣金额

                            rowNew["MakeDate"] = row["BillDate"];
                            rowNew["TaxPrice"] = orderTax.TaxedPrice; //含税单价
                            rowNew["TaxTotal"] = orderTax.TaxedMoney; //含税金额
                            rowNew["Comment"] = OrderImportUtil.SubOrderCommentLength(comment, 255);
                            rowNew["intIsUnit2"] = "0";//是否用批发辅助单位数量计算
                            // Serial-tracked goods get a serial string from GetSerial built from
                            // the reply serial number and this batch.
                            if (row["IfSerial"].ToBoolean(false))
                            {
                                rowNew["Serial"] = GetSerial(db, 1, detail.serialNo, goodsBatch, row["STypeID"].ToString());
                                if (isCheckBatch)
                                {
                                    isCheckBatch = !goodsBatch.productIsUpdate;
                                }
                            }
                            else
                            {
                                rowNew["Serial"] = "";
                            }
                            rowNew["OldID"] = row["OldID"];
                            rowNew["OldBillNumberID"] = row["OldBillNumberID"];
                            rowNew["InputCostPrice"] = row["InputCostPrice"];
                            rowNew["GoodsNumber"] = goodsBatch.JobNumber;
                            rowNew["ProduceDate"] = goodsBatch.OutFactoryDate;
                            rowNew["ValidDate"] = goodsBatch.UsefulEndDate;
                            rowNew["GoodsCostPrice"] = goodsBatch.price;
                            rowNew["GoodsBTypeID"] = row["GoodsBTypeID"];
                            rowNew["HandZeroCost"] = row["HandZeroCost"];
                            rowNew["Tax"] = orderTax.tax; //税额
                            rowNew["SaleTotal"] = orderTax.SaleTotal;
                            // Warehouse and cargo location come from the ERP config, not from the
                            // matched ERP row.
                            rowNew["KTypeID"] = param.raldalinConfigErp.KTypeId;
                            rowNew["STypeID"] = row["STypeID"];
                            rowNew["TaxMoney"] = orderTax.TaxMoney;
                            rowNew["NSalePrice"] = orderTax.NSalePrice;
                            rowNew["NSaleTotal"] = orderTax.NSaleTotal;
                            rowNew["NDiscountPrice"] = orderTax.NDiscountPrice;
                            rowNew["NTotal"] = orderTax.NTotal;
                            rowNew["NTaxPrice"] = orderTax.NTaxPrice;
                            rowNew["NTaxTotal"] = orderTax.NTaxTotal;
                            rowNew["NTaxMoney"] = orderTax.NTaxMoney;
                            rowNew["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                            rowNew["UnitId"] = orderTax.baseUnitId;
                            rowNew["NUnitId"] = orderTax.nUnitID;
                            rowNew["NQty"] = orderTax.nQty;
                            rowNew["UnitRate"] = orderTax.unitRate;
                            rowNew["NUnitMsg"] = row["NUnitMsg"];
                            rowNew["MUnitId"] = orderTax.MUnitID;
                            rowNew["MQty"] = orderTax.MQty;
                            rowNew["MUnitRate"] = orderTax.MUnitRate;
                            rowNew["MUnitMsg"] = row["MUnitMsg"];
                            rowNew["MSalePrice"] = orderTax.MPrice;
                            rowNew["MDiscountPrice"] = orderTax.MdisPrice;
                            rowNew["MTaxPrice"] = orderTax.MTaxedPrice;
                            rowNew["CurMSalePrice"] = orderTax.CurMSalePrice;
                            rowNew["CurMDiscountPrice"] = orderTax.CurMDiscountPrice;
                            rowNew["CurMTaxPrice"] = orderTax.CurMTaxPrice;
                            rowNew["ItemId"] = row["ItemId"];
                            rowNew["IsCombined"] = row["IsCombined"];
                            rowNew["CompleteQty"] = row["CompleteQTY"];
                            rowNew["InvoiceQty"] = row["InvoiceQty"];
                            rowNew["InvoiceMoney"] = row["InvoiceMoney"];
                            rowNew["NInvoiceMoney"] = row["NInvoiceMoney"];
                            rowNew["IsGift"] = row["IsGift"];
                            rowNew["PriceStyle"] = row["PriceStyle"];
                            rowNew["CompleteTotal"] = row["CompleteTotal"];
                            rowNew["NCompleteTotal"] = row["NCompleteTotal"];
                            // ID is reset to 0, and ShowOrder stays 0 until SetTabelShowOrder
                            // renumbers the finished table.
                            rowNew["ID"] = 0;
                            rowNew["ShowOrder"] = 0;
                            rowNew["PriceSource"] = row["PriceSource"];
                            tableNew.Rows.Add(rowNew);

                            // Totals add each batch row's own quantity and taxed money.
                            totalQty = totalQty + orderTax.qty;
                            taxTotalMoney = taxTotalMoney + orderTax.TaxedMoney;
                        }
                    }
                }


                // An empty table means no reply line produced a row; the exception is caught below
                // and returned as an error message.
                if (tableNew == null || tableNew.Rows.Count == 0)
                    throw new WMSException(-2, "组装明细错误");
                SetTabelShowOrder(tableNew, "ShowOrder");
                // BTypeID must go before the table is passed as TbType_BuyBack, the type whose
                // columns the table was created from.
                if (tableNew.Columns.Contains("BTypeID"))
                    tableNew.Columns.Remove("BTypeID");
                // Order matters: DelDraftQTY runs for this bill number and type and the bill's
                // existing lines are deleted before the rebuilt set is inserted, so the result
                // replaces the lines rather than merging with them.
                int billNumberID = (dtDetail.Rows[0]["BillNumberId"]).ToInt32IfNull();
                int intBillType = billType.ToInt32IfNull();
                DelDraftQTY(db, billNumberID, intBillType);
                db.ExecSQL($"delete BuyBackBill where BillNumberID = {dtDetail.Rows[0]["BillNumberId"]};");
                // The table is sent as the structured parameter tb of type TbType_BuyBack.
                db.AddInParam("tb", SqlDbType.Structured, "TbType_BuyBack", tableNew);
                db.ExecProc("GP_InsertBuyBackBillDT");
                // The header gets the new totals, with money rounded to two places in both money
                // columns. When IsBillDate is false, the bill date is also set from
                // param.billDate, with DateTime.Now passed to ToDateStr as its fallback.
                var isBillDate = IsBillDate(param.RaldalinConfig.ExtInfo);
                // The header row is found by bill type and ERP bill code, with quotes in the code
                // doubled for the SQL literal.
                db.ExecSQL($"update BillIndex set LastUpdateTime='{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}'," +
                           $"totalqty = {totalQty}," +
                           $"totalmoney = {taxTotalMoney.ToKeepDecimalPlaces(2)}," +
                           $"NTotalMoney= {taxTotalMoney.ToKeepDecimalPlaces(2)}" +
                           $"{(isBillDate ? "" : ",BillDate='" + param.billDate.ToDateStr(DateTime.Now)?.Replace("'", "''") + "'")}" +
                           $" where billtype = {intBillType} and Billcode = '{param.ERPBillNo?.Replace("'", "''")}';");//更新单据主表的数量
                return "";
            }
            catch (Exception ex)
            {
                // Any exception, including the WMSException above, becomes a prefixed error
                // message; isCheckBatch keeps the value it had reached.
                return "修改单据明细出错：" + ex.Message;
            }
        }

        /// <summary>
        /// Appends rows to rowNew's table for a reply line that matches no ERP row. Product, unit
        /// and warehouse data come from GetBillNewDetailParam by SKU, storage number and auxiliary
        /// unit, and all money fields are zero. The template must already have a btypeid column,
        /// which the caller adds.
        /// </summary>
        public virtual void AddNewBuyBackDetail(IDataBase db, int shopId, ParamCallBackDetail detail, DataRow rowNew)
        {
            Dictionary<String, String> pdRow = GetBillNewDetailParam(db, shopId, detail.skuNo, detail.storageNo, detail.assUnit);

            List<GoodsBatchQuery> goodsBatchList = new List<GoodsBatchQuery>();


            // For batch-managed goods, a scratch row is created on the same table but never added
            // to it. It carries product, warehouse, cargo and btypeid into GetGoodsBatchInfoList
            // with bill type 6.
            if (pdRow["IfUseGoodsNum"].ToBoolean(false))
            {

                DataRow dt = rowNew.Table.NewRow();
                dt["PtypeId"] = pdRow["ptypeid"];
                dt["ktypeid"] = pdRow["ktypeId"];
                dt["cargoid"] = pdRow["cargoid"];
                dt["btypeid"] = rowNew["btypeid"];


                goodsBatchList = GetGoodsBatchInfoList(db, shopId, dt, "", "6".ToInt32IfNull(0), detail);


            }
            else
            {
                // Other goods get a single pseudo-batch holding the reply quantity and empty
                // dates.
                goodsBatchList.Add(new GoodsBatchQuery()
                {
                    JobNumber = "",
                    OutFactoryDate = "",
                    UsefulEndDate = "",
                    ptypeId = pdRow["ptypeid"].ToString(),
                    ktypeId = pdRow["ktypeId"].ToString(),
                    qty = detail.qty.ToDecimalIfNull()
                });
            }
            string comment = "";
            // Each batch yields one row carrying the template's bill-level values.
            foreach (var dr1 in goodsBatchList)
            {
                comment = detail.remark;
                DataRow row = rowNew.Table.NewRow();
                row["STypeID"] = rowNew["STypeID"];
                row["BillNumberId"] = rowNew["BillNumberId"];
                row["OldBillNumberID"] = rowNew["OldBillNumberID"];

                if (pdRow["IfUseGoodsNum"].ToBoolean(false))
                {
                    // A batch quantity that differs from the reply's rewrites the reply line to
                    // the base unit with rate 1. It also sets pdRow's M unit to the default unit
                    // with rate 1, and both changes carry over to later batches.
                    if (!dr1.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        detail.qty = dr1.qty.ToString();
                        detail.assQty = dr1.qty.ToString();
                        detail.assUnit = detail.unit;//辅单位
                        detail.unitRate = "1";
                        pdRow["unitid"] = pdRow["defaultUnit"];
                        pdRow["unitrate"] = "1";
                    }
                }

                row["PtypeId"] = pdRow["ptypeid"];
                row["Qty"] = detail.qty;
                row["SalePrice"] = 0;
                row["Discount"] = 0;
                row["DiscountPrice"] = 0;
                row["JobNo"] = "";
                row["Total"] = 0;
                row["TaxPrice"] = 0;
                row["TaxTotal"] = 0;
                // The comment records the added auxiliary quantity and unit ahead of the remark;
                // assQty 3 with unit box gives " 回写新增：3box " plus the remark, cut to 255
                // characters.
                row["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit + " " + comment, 255);
                row["intIsUnit2"] = "0";//是否用批发辅助单位数量计算
                row["Serial"] = pdRow["IfSerial"].ToBoolean(false)
                    ? GetSerial(db, 1, detail.serialNo, dr1, rowNew["STypeId"].ToString())
                    : "";
                row["OldID"] = "";
                row["InputCostPrice"] = 0;
                // Batch-tracked goods take batch number and dates from the looked-up batch;
                // other goods take them from the reply.
                row["GoodsNumber"] = pdRow["IfUseGoodsNum"].ToBoolean(false) ? dr1.JobNumber : detail.batchNumber;
                row["ProduceDate"] = pdRow["IfUseGoodsNum"].ToBoolean(false) ? dr1.OutFactoryDate : detail.manufactureDate;
                row["ValidDate"] = pdRow["IfUseGoodsNum"].ToBoolean(false) ? dr1.UsefulEndDate : detail.validityDate;
                row["GoodsBTypeID"] = 0;
                row["GoodsCostPrice"] = 0;
                row["HandZeroCost"] = 0;
                row["Tax"] = 0; //税额
                row["SaleTotal"] = 0;//小计金额
                row["KTypeID"] = pdRow["ktypeId"];
                row["TaxMoney"] = 0;
                row["NSalePrice"] = 0;
                row["NSaleTotal"] = 0;
                row["NDiscountPrice"] = 0;
                row["NTotal"] = 0;
                row["NTaxPrice"] = 0;
                row["NTaxTotal"] = 0;
                row["NTaxMoney"] = 0;
                row["CargoId"] = pdRow["cargoid"];
                // UnitId holds the product's default unit, the N columns its N unit and rate, and
                // the M columns the reply's auxiliary unit and quantity.
                row["UnitId"] = pdRow["defaultUnit"];
                row["NUnitId"] = pdRow["nUnitid"];
                // NQty divides the base quantity by the N unit rate: qty 24 with nUnitrate 12
                // gives 2, and a rate of zero or less gives 0 instead of dividing.
                row["NQty"] = pdRow["nUnitrate"].ToDecimalIfNull() > 0
                    ? detail.qty.ToDecimalIfNull() / pdRow["nUnitrate"].ToDecimalIfNull()
                    : 0;
                row["UnitRate"] = pdRow["nUnitrate"];
                row["NUnitMsg"] = "";
                row["MUnitId"] = pdRow["unitid"];
                row["MQty"] = detail.assQty;
                row["MUnitRate"] = pdRow["unitrate"];
                row["MUnitMsg"] = "";
                row["MSalePrice"] = 0;
                row["MDiscountPrice"] = 0;
                row["MTaxPrice"] = 0;
                row["CurMSalePrice"] = 0;
                row["CurMDiscountPrice"] = 0;
                row["CurMTaxPrice"] = 0;
                row["ItemId"] = 0;
                row["IsCombined"] = 0;
                row["CompleteQty"] = 0;
                row["InvoiceQty"] = 0;
                row["InvoiceMoney"] = 0;
                row["NInvoiceMoney"] = 0;
                // Gift status is derived from the reply line's goodsStatus.
                row["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
                row["PriceStyle"] = 0;
                row["CompleteTotal"] = 0;
                row["NCompleteTotal"] = 0;
                row["ID"] = 0;
                row["ShowOrder"] = 0;
                row["PriceSource"] = "";
                // Rows go straight into the caller's table, where ShowOrder is renumbered later.
                rowNew.Table.Rows.Add(row);
            }
        }
    }
}
