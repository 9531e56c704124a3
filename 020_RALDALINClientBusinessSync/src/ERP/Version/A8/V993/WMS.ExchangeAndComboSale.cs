/*
 * Rewrites the detail lines of draft ERP bills from a warehouse callback, for one direction of a
 * goods exchange bill and for a combination-product sale bill. UpdateSaleGoodsExchangeDetail
 * matches each callback detail to an existing bill row and expands it into one or more batch
 * entries. It prices each entry through IxsaVanOrderTaxHelper, loads the rows into a table-valued
 * parameter, replaces the stored rows for that direction and then recomputes the bill header
 * totals. CombinationProductSaleCallBack checks that the bill is still a draft, gets two tables
 * from UpdateCombinationProductSaleBillDetail and replaces the stored rows inside one transaction.
 * It may then post the bill, depending on IsBackToPass and the batch check flag.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    using global::RALDALIN.Client.Business.Sync;
    using global::RALDALIN.Client.Business.Sync.CustomEx;
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Infrastructure.Log;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIParam;
    using global::RALDALIN.Client.Model.QueryResult;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Web;

    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V992.WMS
    {
        /// <summary>
        /// Reports failure through the returned message instead of throwing: exceptions inside the
        /// main try, including WMSException, become a message string, and an empty string means
        /// success. Failures in the header update after that try still propagate. isCheckBatch
        /// comes back false when any batch or serial lookup set productIsUpdate on an entry.
        /// </summary>
        public virtual string UpdateSaleGoodsExchangeDetail(IDataBase db, int shopID, ParamCallBack param, string inorout, DataTable dtDetail, DataTable unitTable, out bool isCheckBatch)
        {
            // Starts true and is only ever ANDed with later results, so a single flagged entry
            // clears it for the whole bill.
            isCheckBatch = true;
            List<ParamCallBackDetail> detail = param.detail;
            // A null or empty detail list returns a message before any database call.
            if ((detail == null) || (detail.Count == 0))
            {
                return "回写单据明细为空";
            }
            try
            {
                // Declaring a variable of the table type and selecting from it returns an empty
                // DataTable with exactly the type's columns; rows are added to it and it is later
                // sent as the structured parameter.
                string str = "declare @p1 dbo.TBType_SaleGoodsExchange; select * from @p1";
                DataTable dataTable = db.GetDataTable(str);
                // Caches the resolved warehouse. It starts empty, so the first entry always
                // triggers a GetErpConfig lookup, and later entries reuse it while KtypeId and
                // CargoId stay the same.
                KtypeInfo info = new KtypeInfo();
                // ShowOrder counter shared across all details and their batch entries, so
                // numbering runs 1, 2, 3... over the whole output.
                int num = 1;
                string remark = "";
                // When set, non-batch goods take production and validity dates from the callback;
                // otherwise they take them from the matched bill row.
                bool flag = this.IsSetDate(param.RaldalinConfig.ExtInfo);
                foreach (ParamCallBackDetail detail2 in detail)
                {
                    // Matching falls back step by step: detail id plus SKU code, then SKU plus
                    // unit name, then SKU alone, and the first matching row is used. A null or
                    // non-numeric erpdetailId becomes Id=0 in the first filter.
                    DataRow[] rowArray = dtDetail.Select(String.Format("Id={0} and PUserCode='{1}'",detail2.erpdetailId.ToInt32IfNull(0),detail2.skuNo));
                    if (((rowArray == null) || (rowArray.Count<DataRow>() <= 0)))
                    {
                        rowArray = dtDetail.Select("PUserCode='" + detail2.skuNo + "' and SaleUnitName='" + detail2.assUnit + "'");
                    }
                    if (((rowArray == null) || (rowArray.Count<DataRow>() <= 0)))
                    {
                        rowArray = dtDetail.Select("PUserCode='" + detail2.skuNo + "'");
                    }
                    if (((rowArray == null) || (rowArray.Count<DataRow>() <= 0)))
                    {
                        // An unmatched SKU aborts the whole call; stored rows are untouched
                        // because deletion only happens after the loop.
                        return ("明细中找不到商品编号:" + detail2.skuNo);
                    }
                    if (rowArray.Length == 0)
                    {
                        continue;
                    }
                    DataRow drNew = rowArray[0];
                    List<GoodsBatchQuery> list = new List<GoodsBatchQuery>();
                    // For batch-managed goods, an outgoing direction asks GetGoodsBatchInfoList,
                    // which can return several batch entries. Any other direction builds one entry
                    // from the callback's batch number and dates.
                    if (drNew["IfUseGoodsNum"].ToBoolean(false))
                    {
                        if (string.Equals(inorout, "o", StringComparison.OrdinalIgnoreCase))
                        {
                            list = this.GetGoodsBatchInfoList(db, shopID, drNew,"",SaleBilltype.ToInt32IfNull(0), detail2);
                        }
                        else
                        {
                            list.Add(new GoodsBatchQuery { 
                                JobNumber = detail2.batchNumber,
                                OutFactoryDate = detail2.manufactureDate,
                                UsefulEndDate = detail2.validityDate,
                                ptypeId = drNew["PtypeId"].ToString(),
                                ktypeId = drNew["ktypeId"].ToString(),
                                qty = detail2.qty.ToDecimalIfNull(0M),
                                price = rowArray[0]["GoodsCostPrice"].ToDecimalIfNull(0M)
                            });
                        }
                    }
                    else
                    {
                        // Non-batch goods always yield exactly one entry with an empty batch
                        // number.
                        list.Add(new GoodsBatchQuery { 
                            JobNumber = "",
                            OutFactoryDate = flag ? detail2.manufactureDate : drNew["ProduceDate"].ToString(),
                            UsefulEndDate = flag ? detail2.validityDate : drNew["ValidDate"].ToString(),
                            ptypeId = drNew["PtypeId"].ToString(),
                            ktypeId = drNew["ktypeId"].ToString(),
                            qty = detail2.qty.ToDecimalIfNull(0M),
                            price = rowArray[0]["GoodsCostPrice"].ToDecimalIfNull(0M)
                        });
                    }
                    foreach (GoodsBatchQuery query5 in list)
                    {
                        // The remark is reassigned for every entry but holds the same detail's
                        // remark each time.
                        remark = detail2.remark;
                        if (drNew["IfUseGoodsNum"].ToBoolean(false) && string.Equals(inorout, "o", StringComparison.OrdinalIgnoreCase))
                        {
                            // When the batch quantity differs from the callback quantity, the
                            // detail is switched to base units (rate 1) so the tax helper works
                            // from the batch quantity. This mutates the shared detail object: for
                            // batches of 6 and 4 against a callback qty of 10, the first entry
                            // sets qty to 6, then the second compares 4 with 6 and sets qty to 4.
                            if (!query5.qty.Equals(detail2.qty.ToDecimalIfNull(0M)))
                            {
                                detail2.qty = query5.qty.ToString();
                                detail2.assQty = query5.qty.ToString();
                                detail2.assUnit = detail2.unit;
                                detail2.unitRate = "1";
                            }
                            isCheckBatch = isCheckBatch && !query5.productIsUpdate;
                        }
                        // Unit and tax figures are computed per entry, after the quantity
                        // adjustment above, so each row is priced on its own batch quantity.
                        DataRow drUnit = this.GetUnit(rowArray[0]["ptypeid"].ToString(), unitTable, new List<ParamCallBackDetail> { detail2 });
                        IxsaVanOrderTaxHelper helper = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(detail2, drNew, drUnit);
                        // A detail without its own storage number inherits the bill-level one; the
                        // value is written back onto the detail.
                        detail2.storageNo = detail2.storageNo.IsNullOrEmpty() ? param.storageNo : detail2.storageNo;
                        // The warehouse is re-resolved only when KtypeId or CargoId differs from
                        // the cached one. A missing config throws, and the catch below turns that
                        // into a returned message.
                        if ((info.KtypeID != drNew["KtypeId"].ToString()) || (info.CargoId != drNew["CargoId"].ToString()))
                        {
                            ParamConfig paramConfig = new ParamConfig();
                            paramConfig.shopId = shopID;
                            paramConfig.storageNo = detail2.storageNo;
                            paramConfig.erpBillKtypeId = drNew["KtypeId"].ToString();
                            RaldalinConfigErp erpConfig = this.GetErpConfig(db, paramConfig, param.RaldalinConfig);
                            if (((erpConfig == null) || erpConfig.KTypeId.IsNullOrEmpty()))
                            {
                                throw new WMSException(-2, "未找到编号为[" + detail2.storageNo + "]的仓库信息");
                            }
                            info = erpConfig.KtypeInfo;
                        }
                        DataRow row2 = dataTable.NewRow();
                        row2["BillNumberID"] = drNew["BillNumberID"];
                        row2["InOrOut"] = drNew["InOrOut"];
                        row2["PtypeID"] = drNew["PtypeID"];
                        row2["Qty"] = helper.qty;
                        row2["SalePrice"] = helper.Price;
                        row2["Discount"] = helper.disCount;
                        row2["DiscountPrice"] = helper.disPrice;
                        row2["Jobnumber"] = drNew["jobnumber"];
                        row2["Total"] = helper.disMoney;
                        // OutFactoryDate gets today's date, while the batch production date goes
                        // into ProduceDate further down.
                        row2["OutFactoryDate"] = DateTime.Now.ToString("yyyy-MM-dd");
                        row2["TaxPrice"] = helper.TaxedPrice;
                        row2["TaxTotal"] = helper.TaxedMoney;
                        // The remark is cut to at most 0xff (255) characters by
                        // SubOrderCommentLength.
                        row2["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 0xff);
                        row2["intisUnitTow"] = drNew["IsUnit2"];
                        if (rowArray[0]["IfSerial"].ToBoolean(false))
                        {
                            // GetSerial receives 1 for the outgoing direction and 0 otherwise,
                            // plus this entry's batch data; a flagged product also clears
                            // isCheckBatch here.
                            row2["Serial"] = this.GetSerial(db, string.Equals(inorout, "o", StringComparison.OrdinalIgnoreCase) ? 1 : 0, detail2.serialNo, query5, drNew["STypeID"].ToString());
                            isCheckBatch = isCheckBatch && !query5.productIsUpdate;
                        }
                        else
                        {
                            row2["Serial"] = "";
                        }
                        row2["InputCostPrice"] = drNew["InputCostPrice"];
                        row2["GoodsNumber"] = query5.JobNumber;
                        row2["ProduceDate"] = query5.OutFactoryDate;
                        row2["ValidDate"] = query5.UsefulEndDate;
                        row2["GoodsBTypeID"] = drNew["GoodsBTypeID"];
                        // Batch cost comes from the query when inorout is "o" in either case.
                        // Other directions get the bill row's GoodsCostPrice instead.
                        row2["GoodsCostPrice"] = string.Equals(inorout, "o", StringComparison.OrdinalIgnoreCase) ? query5.price : drNew["GoodsCostPrice"];
                        row2["HandZeroCost"] = drNew["HandZeroCost"];
                        row2["Tax"] = helper.tax;
                        row2["SaleTotal"] = helper.SaleTotal;
                        row2["KTypeID"] = info.KtypeID;
                        row2["TaxMoney"] = helper.TaxMoney;
                        row2["NSalePrice"] = helper.NSalePrice;
                        row2["NSaleTotal"] = helper.NSaleTotal;
                        row2["NDiscountPrice"] = helper.NDiscountPrice;
                        row2["NTotal"] = helper.NTotal;
                        row2["NTaxPrice"] = helper.NTaxPrice;
                        row2["NTaxTotal"] = helper.NTaxTotal;
                        row2["NTaxMoney"] = helper.NTaxMoney;
                        row2["CargoId"] = info.CargoId;
                        row2["UnitId"] = helper.baseUnitId;
                        row2["NUnitId"] = helper.nUnitID;
                        row2["NQty"] = helper.nQty;
                        row2["UnitRate"] = helper.unitRate;
                        row2["NUnitMsg"] = drNew["NUnitMsg"];
                        row2["MUnitId"] = helper.MUnitID;
                        row2["MQty"] = helper.MQty;
                        row2["MUnitRate"] = helper.MUnitRate;
                        row2["MUnitMsg"] = drNew["MUnitMsg"];
                        row2["MSalePrice"] = helper.MPrice;
                        row2["MDiscountPrice"] = helper.MdisPrice;
                        row2["MTaxPrice"] = helper.MTaxedPrice;
                        row2["CurMSalePrice"] = helper.CurMSalePrice;
                        row2["CurMDiscountPrice"] = helper.CurMDiscountPrice;
                        row2["CurMTaxPrice"] = helper.CurMTaxPrice;
                        row2["ItemId"] = drNew["ItemId"];
                        row2["IsCombined"] = drNew["IsCombined"];
                        row2["CompleteQty"] = drNew["CompleteQty"];
                        row2["InvoiceQty"] = drNew["InvoiceQty"];
                        row2["InvoiceMoney"] = drNew["InvoiceMoney"];
                        row2["NInvoiceMoney"] = drNew["NInvoiceMoney"];
                        // The gift flag is derived from the callback goods status, not copied from
                        // the bill row.
                        row2["IsGift"] = IWMS.GoodsIsGift(detail2.goodsStatus);
                        row2["ReferPrice"] = drNew["ReferPrice"];
                        row2["PriceStyle"] = drNew["PriceStyle"];
                        row2["OldID"] = drNew["OldID"];
                        row2["OldBillNumberID"] = drNew["OldBillNumberID"];
                        row2["CompleteTotal"] = drNew["CompleteTotal"];
                        row2["NCompleteTotal"] = drNew["NCompleteTotal"];
                        // Split batches get consecutive ShowOrder values because the counter
                        // advances once per row, not once per detail.
                        row2["ShowOrder"] = num;
                        num++;
                        row2["ETypeID"] = drNew["ETypeID"];
                        row2["PriceSource"] = drNew["PriceSource"];
                        dataTable.Rows.Add(row2);
                    }
                }
                // No assembled rows counts as an error and is returned as a message via the catch.
                if (((dataTable == null) || (dataTable.Rows.Count == 0)))
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                // Deletion only starts after every row has been built. It uses the BillNumberId of
                // the first bill row and removes only this direction's rows, so rows of the other
                // direction stay in place.
                this.DelDraftQTY(db, dtDetail.Rows[0]["BillNumberId"].ToInt32IfNull(0), SaleGoodsExchangeType.ToInt32IfNull(0));
                db.ExecSQL($"delete SaleGoodsExchangeBill where BillNumberID = {dtDetail.Rows[0]["BillNumberId"]} and inorout='{(inorout ?? "").Replace("'", "''")}';");
                // The proc inserts the assembled rows from the structured parameter named details.
                db.AddInParam("details", SqlDbType.Structured, "TBType_SaleGoodsExchange", dataTable);
                db.ExecProc("Gp_InsertSaleGoodsExchangeBillDT");
            }
            catch (Exception exception)
            {
                return ("修改单据明细出错：" + exception.Message);
            }
            // Reloads the stored rows of both directions for bill type 160 with this bill code to
            // recompute header totals; the inner join to ptype keeps only rows whose product
            // exists.
            DataTable table2 = db.GetDataTable("select a.* from SaleGoodsExchangeBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  inner join ptype p on a.PtypeId = p.typeId  where b.BillType = 160 and b.BillCode = '" + (param.ERPBillNo ?? "").Replace("'", "''") + "'");
            // With nothing found, the call reports success without touching the header.
            if (((table2 == null) || (table2.Rows.Count == 0)))
            {
                return "";
            }
            decimal num2 = table2.Select("InOrOut='O'").Sum<DataRow>(row => row.Field<decimal>("Qty"));
            decimal num3 = table2.Select("InOrOut='O'").Sum<DataRow>(row => row.Field<decimal>("TaxTotal"));
            decimal num4 = table2.Select("InOrOut='I'").Sum<DataRow>(row => row.Field<decimal>("Qty"));
            decimal num5 = table2.Select("InOrOut='I'").Sum<DataRow>(row => row.Field<decimal>("TaxTotal"));
            num2 -= num4;
            num3 -= num5;
            // When IsBillDate is false, BillDate is also rewritten from param.billDate, or from
            // the current time when that value cannot be used.
            bool flag2 = this.IsBillDate(param.RaldalinConfig.ExtInfo);
            // Money is kept to 2 decimal places and written to both totalmoney and NTotalMoney;
            // the row is selected by SaleGoodsExchangeType and the escaped bill code.
            db.ExecSQL(string.Format("update BillIndex set  LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),num2,num3.ToKeepDecimalPlaces(2, false), num3.ToKeepDecimalPlaces(2, false),flag2? "":(",BillDate='" + param.billDate.ToDateStr(DateTime.Now) + "'"),SaleGoodsExchangeType, (param.ERPBillNo ?? "").Replace("'", "''")));
            return "";
        }

        /// <summary>
        /// Returns the ERP bill number on success and signals every failure by throwing
        /// WMSException. The StopCallBack code marks cases where the caller should stop, including
        /// a bill that is saved but not posted.
        /// </summary>
        public override string CombinationProductSaleCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            string eRPBillNo = param.ERPBillNo;
            // The bill must exist for type "12" and still be a draft; otherwise the call throws
            // with -1 or StopCallBack before any change.
            DataRow draftBillIndexId = this.GetDraftBillIndexId(db, eRPBillNo, "12");
            if (draftBillIndexId == null)
            {
                throw new WMSException(-1, "ERP单据编号不正确!");
            }
            int id = draftBillIndexId["BillNumberId"].ToInt32IfNull(0);
            if (!draftBillIndexId["draft"].ToBoolean(false))
            {
                throw new WMSException(this.StopCallBack, "ERP单据已过账!");
            }
            bool flag = true;
            try
            {
                // The multi-account data is read before the rows are deleted, so AddMultAtype can
                // restore it after reinsertion.
                DataTable mulAccount = this.GetMulAccount(db, param.ERPBillNo, "12");
                decimal num2;
                decimal num3;
                // Besides the two tables, this returns the batch check flag and the header
                // quantity and money totals used below. Both Tables[0] and Tables[1] must contain
                // rows.
                DataSet set = this.UpdateCombinationProductSaleBillDetail(db, shopID, param, "12", out flag, out num2, out num3);
                if ((((set == null) || (set.Tables.Count == 0)) || ((set.Tables[0].Rows.Count == 0) || (set.Tables[1].Rows.Count == 0))))
                {
                    throw new WMSException(-2, "组装明细错误");
                }
                // Everything from the deletion through AddMultAtype and the callback numbers
                // commits or rolls back together. A WMSException keeps its error code when
                // rethrown, while any other exception becomes -2.
                db.BeginTransaction();
                db.ClearParam();
                this.DelDraftQTY(db, id.ToInt32IfNull(0), "12".ToInt32IfNull(0));
                // Both the bill rows and the detail rows for this BillNumberID are cleared, then
                // reinserted from the two tables in the same order.
                db.ExecSQL($"delete PT_Combin_SaleBill where BillNumberID={id};delete PT_Combin_SaleBillDetail where BillNumberID={id};");
                db.AddInParam("details", SqlDbType.Structured, "TBType_CombinationSale", set.Tables[0]);
                db.ExecProc("Gp_InsertCombinationSaleBillDT");
                db.AddInParam("details", SqlDbType.Structured, "TBType_CombinationSale", set.Tables[1]);
                db.ExecProc("Gp_InsertCombinationSaleBillDetailsDT");
                // Runs after both inserts, so it works on the newly inserted rows.
                this.DraftCombinQTY(db, id.ToInt32IfNull(0), "12".ToInt32IfNull(0));
                bool flag2 = this.IsBillDate(param.RaldalinConfig.ExtInfo);
                db.ExecSQL(string.Format("update BillIndex set LastUpdateTime='{0}',totalqty = {1},totalmoney = {2},NTotalMoney= {3}{4} where billtype = {5} and Billcode = '{6}';", new object[]{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), num2, num3.ToKeepDecimalPlaces(2, false), num3.ToKeepDecimalPlaces(2, false),flag2 ? "":(",BillDate='" + param.billDate.ToDateStr(DateTime.Now) + "'"),"12", (param.ERPBillNo ?? "").Replace("'", "''")}));
                // The new summary or comment is the callback prefix plus the callback remark,
                // passed together with the bill's existing Comment and explain values.
                this.UpdateBillSummaryOrComment(db, id.ToInt32IfNull(0), param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark, draftBillIndexId["Comment"].ToString(), draftBillIndexId["explain"].ToString(), "BillIndex");
                this.AddMultAtype(db, mulAccount);
                // The callback numbers are recorded on the upload order inside the transaction,
                // just before the commit.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                db.CommitTransaction();
            }
            catch (WMSException exception)
            {
                db.RollbackTransaction();
                throw new WMSException(exception.ErrorCode, "单据回调失败。" + exception.Message);
            }
            catch (Exception exception2)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, "单据回调失败。" + exception2.Message);
            }
            // Posting runs after the commit, so a failure here leaves the saved rows in place. It
            // is rethrown with StopCallBack and a message saying the bill was saved.
            try
            {
                // The bill type argument works out to the integer 12.
                bool flag3 = this.IsBackToPass(db, param.isDraft, shopID, 12.ToString().ToInt(0, int.MinValue, int.MaxValue), 2);
                // With auto-posting enabled, a cleared batch check flag stops the callback with
                // the bill left unposted; otherwise BackToPass posts it.
                if (flag3 && !flag)
                {
                    throw new WMSException(this.StopCallBack, "未过账。商品有新增,修改或库存不足", param.ERPBillNo);
                }
                if (flag3 && flag)
                {
                    this.BackToPass(db, id, "12", shopID);
                }
            }
            catch (WMSException exception3)
            {
                throw new WMSException(this.StopCallBack, "单据保存成功，" + exception3.Message, param.ERPBillNo);
            }
            return param.ERPBillNo;
        }
    }
}
