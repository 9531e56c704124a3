
/*
 * Turns WMS callback lines into ERP bill detail rows. AddNewOtherDetail expands one callback line
 * into one row per batch, or a single row when batch stock is off, and appends them to the
 * template row's table. UpdateSaleBackBillDetail loads a sale-back bill (BillType 45), or a sale
 * bill (BillType 11) when billIndex > 0, by its ERP bill code, and loads unit data for its goods
 * in pages of 30. Each callback line is then matched to an existing detail and copied into dt with
 * amounts from the tax helper; an unmatched line goes to AddNewSaleBackDetail, which writes zero
 * prices. When billIndex is 0, the bill's old salebackbill rows are deleted afterwards, so dt
 * holds their replacements.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    using System;
    using System.Data;
    using System.Collections.Generic;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Model.APIParam;
    using global::RALDALIN.Client.Model.QueryResult;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using System.Linq;
    using global::RALDALIN.Client.Model;

    public partial class WMS : Interface.IWMS
    {

        /// <summary>
        /// rowNew is only a template: the method reads STypeID, BillNumberId, OldBillNumberID and
        /// btypeid from it and adds new rows to its table, never rowNew itself. When batch stock is
        /// on, the method may overwrite detail's qty, unit and rate fields, and the caller sees
        /// those changes.
        /// </summary>
        public  virtual void AddNewOtherDetail(IDataBase db,
           int shopId, ParamCallBackDetail detail, DataRow rowNew)
        {
            // The returned dictionary supplies every key read below (ptypeid, ktypeId, cargoid,
            // defaultUnit, unitid, unitrate, nUnitid, nUnitrate, IfSerial, IfUseGoodsNum).
            var billParam = GetBillNewDetailParam(db, shopId, detail.skuNo, detail.storageNo, detail.assUnit);

            List<GoodsBatchQuery> resultList = new List<GoodsBatchQuery>();
            // A missing or unparsable IfUseGoodsNum value counts as false, which takes the
            // single-row path.
            var useGoodsNum = StringExtension.ToBoolean(billParam["IfUseGoodsNum"], false);
            if (useGoodsNum)
            {
                // tmpRow is never added to the table; it only carries the goods, store, cargo and
                // customer ids that the batch lookup needs.
                DataRow tmpRow = rowNew.Table.NewRow();
                tmpRow["PtypeId"] = billParam["ptypeid"];
                tmpRow["ktypeid"] = billParam["ktypeId"];
                tmpRow["cargoid"] = billParam["cargoid"];
                tmpRow["btypeid"] = rowNew["btypeid"];   //销售订单详细信息表中读取出来的是客户ID
                // Each returned batch becomes one detail row, so an empty list adds no rows for
                // this callback line.
                resultList = GetGoodsBatchInfoList(db, shopId, tmpRow, "", OtherOutOrderVchtype.ToInt32IfNull(0), detail);
            }
            else
            {
                //处理开关没开时的情况
                GoodsBatchQuery batch = new GoodsBatchQuery();
                batch.JobNumber = "";
                batch.OutFactoryDate = "";
                batch.UsefulEndDate = "";
                batch.ptypeId = billParam["ptypeid"].ToString();
                batch.ktypeId = billParam["ktypeId"].ToString();
                batch.qty = detail.qty.ToDecimalIfNull(0);
                resultList.Add(batch);
            }

            string tmpStr = "";
            foreach (var batch in resultList)
            {
                // tmpStr is reset to the callback remark on every pass and appended to each row's
                // comment.
                tmpStr = detail.remark;
                DataRow iRow = rowNew.Table.NewRow();
                iRow["STypeID"] = rowNew["STypeID"];
                iRow["BillNumberId"] = rowNew["BillNumberId"];
                iRow["OldBillNumberID"] = rowNew["OldBillNumberID"];
                if (useGoodsNum)
                {
                    // When a batch quantity differs from the callback quantity, the line is
                    // switched to base units: qty and assQty both become the batch quantity, the
                    // rate becomes 1, and the unit becomes the default unit. detail is changed in
                    // place, so the next batch is compared with the previous batch's quantity. For
                    // example, qty 10 split into batches of 6 and 4 gives qty 6 and then qty 4.
                    if (!batch.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                    {
                        detail.qty = batch.qty.ToString();
                        detail.assQty = batch.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                        billParam["unitid"] = billParam["defaultUnit"];
                        billParam["unitrate"] = "1";
                    }
                }
                iRow["KTypeId"] = billParam["ktypeId"];
                iRow["PTypeId"] = billParam["ptypeid"];
                iRow["Qty"] = detail.qty;
                iRow["JobNumber"] = "";
                iRow["GoodsNo"] = 0;
                // OutFactoryDate is always DateTime.MaxValue here, whatever the batch's factory
                // date. The batch's own date goes into ProduceDate below.
                iRow["OutFactoryDate"] = DateTime.MaxValue;
                // The comment is the prefix plus assisting quantity, unit and remark, cut to 255
                // by SubOrderCommentLength.
                iRow["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit + tmpStr, 255);
                iRow["IsUnit2"] = 0;
                // Serial numbers are requested only for goods flagged IfSerial; other goods get an
                // empty string.
                iRow["Serial"] = StringExtension.ToBoolean(billParam["IfSerial"], false) ? GetSerial(db, 1, detail.serialNo, batch, rowNew["STypeId"].ToString()) : "";
                iRow["InputCostPrice"] = 0;
                iRow["GoodsOrder"] = -1;
                // With batch stock on, batch number and dates come from the batch lookup;
                // otherwise they come straight from the callback detail.
                iRow["GoodsNumber"] = useGoodsNum ? batch.JobNumber : detail.batchNumber;
                iRow["ProduceDate"] = useGoodsNum ? batch.OutFactoryDate : detail.manufactureDate;
                iRow["ValidDate"] = useGoodsNum ? batch.UsefulEndDate : detail.validityDate;
                iRow["GoodsBTypeID"] = "";
                iRow["GoodsCostPrice"] = 0;
                iRow["GoodsCostTotal"] = 0;
                iRow["HandZeroCost"] = 0;
                iRow["Price"] = 0;
                iRow["Total"] = 0;
                iRow["UnitId"] = billParam["defaultUnit"];
                iRow["NUnitId"] = billParam["nUnitid"];
                // NQty is qty divided by the second unit's rate, or 0 when the rate is zero or
                // unparsable. For example, qty 24 with nUnitrate 12 gives 2.
                iRow["NQty"] = (billParam["nUnitrate"].ToDecimalIfNull(0) > 0 ? detail.qty.ToDecimalIfNull(0) / billParam["nUnitrate"].ToDecimalIfNull(0) : 0);

                iRow["UnitRate"] = billParam["nUnitrate"];
                iRow["NUnitMsg"] = "";
                iRow["MUnitId"] = billParam["unitid"];
                iRow["MQty"] = detail.assQty;
                iRow["MUnitRate"] = billParam["unitrate"];
                iRow["MUnitMsg"] = "";
                iRow["MPrice"] = 0;
                iRow["CargoId"] = billParam["cargoid"];
                iRow["ItemId"] = 0;  //明细表ID
                iRow["IsCombined"] = 0;
                iRow["ShowOrder"] = 0;
                iRow["contractid"] = 0;
                // Rows are appended in batch order to the same table that holds the template row.
                rowNew.Table.Rows.Add(iRow);
            }
        }

        /// <summary>
        /// 回写销售退货单
        /// </summary>
        public string UpdateSaleBackBillDetail(IDataBase db,
                                                       int shopId,
                                                       ParamCallBack param,
                                                       string billType,
                                                       DataTable dt,
                                                       out decimal qtyTotal,
                                                       out decimal moneyTotal, out bool isCheckBatch, int billIndex = 0)
        {
            // isCheckBatch stays true unless any callback line has no matching bill detail and is
            // added as new.
            isCheckBatch = true;
            qtyTotal = 0; moneyTotal = 0;
            List<ParamCallBackDetail> detail = param.detail;
            // An empty or missing callback detail list returns a message and leaves dt untouched.
            if (detail == null || detail.Count == 0)
            {
                return "回写单据明细为空";
            }

            // The bill is looked up by its ERP code, with single quotes doubled inside the
            // literal. Goods code, batch and serial flags, and sale-unit name come joined from
            // ptype and PType_Units.
            string sql = "select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName "
                    + "from salebackbill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  "
                    + " inner join ptype p on a.PtypeId = p.typeId left join PType_Units pu ON a.MUnitID = pu.UnitsId "
                    + " where b.BillType = 45 and b.BillCode = '" + (param.ERPBillNo ?? "").Replace("'", "''") + "'";

            // A positive billIndex reads the sale bill (BillType 11) instead, and the rows built
            // below are assigned to billIndex.
            if (billIndex > 0)
            {
                sql = "select a.*,p.UserCode as PUserCode,p.IfUseGoodsNum,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,b.BillDate,pu.FullName as SaleUnitName "
                    + "from SaleBill a inner join BillIndex b on a.BillNumberId = b.BillNumberId  "
                    + " inner join ptype p on a.PtypeId = p.typeId  left join PType_Units pu ON a.MUnitID = pu.UnitsId "
                    + " where b.BillType = 11 and b.BillCode = '" + (param.ERPBillNo ?? "").Replace("'", "''") + "'";
            }
            DataTable billDt = db.GetDataTable(sql);
            List<string> ptypeIds = new List<string>();
            // Distinct goods ids, collected in order of first appearance for the paged unit
            // lookup.
            foreach (DataRow row in billDt.Rows)
            {
                if (!ptypeIds.Contains(row["ptypeid"].ToString()))
                {
                    ptypeIds.Add(row["ptypeid"].ToString());
                }
            }
            DataTable unitInfo = new DataTable();
            var page = 1;
            var pageSize = 30;
            var tmpProducUnit = new DataTable();
            // Unit data is fetched 30 goods ids at a time and merged. For example, 65 ids take
            // pages of 30, 30 and 5, and the empty fourth page ends the loop.
            while (true)
            {
                List<string> tmpPtypeIds = ptypeIds.Skip((page - 1) * pageSize).Take(pageSize).ToList();
                if (tmpPtypeIds == null || !tmpPtypeIds.Any()) break;
                tmpProducUnit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, tmpPtypeIds.ToJoinSqlString());
                if (tmpProducUnit != null && tmpProducUnit.Rows.Count > 0)
                {
                    unitInfo.Merge(tmpProducUnit);
                }
                page++;
            }

            // This check also catches a bill code that matched no detail rows, because that leaves
            // no ids to look up.
            if (unitInfo == null || unitInfo.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }

            // The ExtInfo setting decides whether dates survive when a product does not keep batch
            // stock.
            bool isSetDat = IsSetDate(param.RaldalinConfig.ExtInfo);
            //回写单据明细不为空=已有明细=修改
            foreach (var rowNew in detail)
            {
                // Matching narrows step by step: first by detail Id plus goods code, then by goods
                // code plus sale-unit name, then by goods code alone. Only the first match found
                // is used.
                DataRow[] rows = billDt.Select(string.Format("Id={0} and PUserCode='{1}'", rowNew.erpdetailId.ToInt32IfNull(0), rowNew.skuNo));
                if (rows == null || rows.Count() <= 0)
                {
                    rows = billDt.Select("PUserCode='" + rowNew.skuNo + "' and SaleUnitName='" + rowNew.assUnit + "'");
                }
                if (rows == null || rows.Count() <= 0)
                {
                    rows = billDt.Select("PUserCode='" + rowNew.skuNo + "'");
                }

                // The BTypeID column is added only for the new-row path and is removed again
                // before returning.
                if (rows == null || rows.Count() <= 0)
                {
                    if (!dt.Columns.Contains("BTypeID"))
                    {
                        dt.Columns.Add("BTypeID");
                    }

                    DataRow iRow = dt.NewRow();
                    // A new line takes its bill, store and date from the first row of the loaded
                    // bill. It is not added to qtyTotal or moneyTotal.
                    iRow["BillNumberId"] = billIndex > 0 ? billIndex : billDt.Rows[0]["BillNumberId"];
                    iRow["STypeId"] = billDt.Rows[0]["STypeId"];
                    iRow["MakeDate"] = billDt.Rows[0]["BillDate"];
                    iRow["OldBillNumberID"] = "0";
                    AddNewSaleBackDetail(db, shopId, rowNew, iRow);
                    isCheckBatch = false;
                    dt.Rows.Add(iRow);
                    continue;
                }
                DataRow row = rows[0];
                //若商品“不保存批次库存量”，则批号、生产和失效日期不向ERP回写（因为修改后，ERP中已删除批次记录信息）
                //普通模式按明细查询到的批次信息中“IfUseGoodsNum”为“0”表示为“不保存批次库存量”，
                //而在批次模式下IfUseGoodsNum为false
                if (row["IfUseGoodsNum"].ToInt32IfNull(0) == 0 &&
                    !row["IfUseGoodsNum"].ToBoolean(false))
                {
                    // Batch number is always cleared here; dates are kept only when isSetDat is
                    // on.
                    rowNew.batchNumber = "";
                    rowNew.manufactureDate = isSetDat ? rowNew.manufactureDate : "";
                    rowNew.validityDate = isSetDat ? rowNew.validityDate : "";
                }

                // The unit row for this goods id comes from unitInfo and drives the tax helper's
                // unit conversions.
                DataRow des = GetUnit(rows[0]["ptypeid"].ToString(), unitInfo, new List<ParamCallBackDetail>() { rowNew });

                // Quantities, discounted, taxed and second-unit amounts all come from this helper,
                // built from the callback line, the existing detail and the unit row.
                IxsaVanOrderTaxHelper taxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(rowNew, row, des);

                DataRow rowI = dt.NewRow();
                rowI["BillNumberId"] = billIndex > 0 ? billIndex : row["BillNumberId"];
                rowI["PtypeId"] = row["PtypeId"];
                rowI["Qty"] = taxHelper.qty;
                rowI["SalePrice"] = taxHelper.Price;
                rowI["Discount"] = taxHelper.disCount;
                rowI["DiscountPrice"] = taxHelper.disPrice;
                rowI["JobNo"] = row["jobnumber"];
                rowI["Total"] = taxHelper.disMoney;
                rowI["MakeDate"] = row["BillDate"];
                rowI["TaxPrice"] = taxHelper.TaxedPrice;
                rowI["TaxTotal"] = taxHelper.TaxedMoney;
                rowI["Comment"] = OrderImportUtil.SubOrderCommentLength(rowNew.remark, 255);
                rowI["intisUnit2"] = "0";
                // The serial count is the callback quantity only for goods flagged IfSerial, and 0
                // otherwise.
                rowI["Serial"] = GetSerial(row["IfSerial"].ToBoolean(false) ? rowNew.qty.ToDecimalIfNull(0) : 0, rowNew.serialNo);
                if (billIndex > 0)
                {
                    // Writing into another bill links each row back to the source sale bill row.
                    // Otherwise the existing row's links are kept.
                    rowI["OldID"] = row["Id"];
                    rowI["OldBillNumberID"] = row["BillNumberId"];
                }
                else
                {
                    rowI["OldID"] = row["OldID"];
                    rowI["OldBillNumberID"] = row["OldBillNumberID"];
                }
                rowI["InputCostPrice"] = row["InputCostPrice"];
                rowI["GoodsNumber"] = rowNew.batchNumber;
                rowI["ProduceDate"] = rowNew.manufactureDate;
                rowI["ValidDate"] = rowNew.validityDate;
                rowI["GoodsBTypeID"] = row["GoodsBTypeID"];
                rowI["GoodsCostPrice"] = row["GoodsCostPrice"];
                rowI["HandZeroCost"] = row["HandZeroCost"];
                rowI["Tax"] = row["Tax"];
                rowI["SaleTotal"] = taxHelper.SaleTotal;
                // Store and cargo come from the sync configuration, not from the original detail
                // row.
                rowI["KTypeID"] = param.raldalinConfigErp.KTypeId;
                rowI["STypeID"] = row["Stypeid"];

                rowI["FromBillNumberID"] = 0;
                rowI["FromBillID"] = 0;
                rowI["TaxMoney"] = taxHelper.TaxMoney;
                rowI["NSalePrice"] = taxHelper.NSalePrice;
                rowI["NSaleTotal"] = taxHelper.NSaleTotal;
                rowI["NDiscountPrice"] = taxHelper.NDiscountPrice;
                rowI["NTotal"] = taxHelper.NTotal;
                rowI["NTaxPrice"] = taxHelper.NTaxPrice;
                rowI["NTaxTotal"] = taxHelper.NTaxTotal;
                rowI["NTaxMoney"] = taxHelper.NTaxMoney;
                rowI["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                rowI["UnitId"] = taxHelper.baseUnitId;
                rowI["NUnitId"] = taxHelper.nUnitID;
                rowI["NQty"] = taxHelper.nQty;
                rowI["UnitRate"] = taxHelper.unitRate;
                rowI["NUnitMsg"] = row["NUnitMsg"];
                rowI["MUnitId"] = taxHelper.MUnitID;
                rowI["MQty"] = taxHelper.MQty;
                rowI["MUnitRate"] = taxHelper.MUnitRate;
                rowI["MUnitMsg"] = row["MUnitMsg"];
                rowI["MSalePrice"] = taxHelper.MPrice;
                rowI["MDiscountPrice"] = taxHelper.MdisPrice;
                rowI["MTaxPrice"] = taxHelper.MTaxedPrice;
                rowI["CurMSalePrice"] = taxHelper.CurMSalePrice;
                rowI["CurMDiscountPrice"] = taxHelper.CurMDiscountPrice;
                rowI["CurMTaxPrice"] = taxHelper.CurMTaxPrice;
                rowI["ItemId"] = row["ItemId"];
                rowI["IsCombined"] = row["IsCombined"];
                rowI["CompleteQTY"] = row["CompleteQTY"];
                rowI["InvoiceQty"] = row["InvoiceQty"];
                rowI["InvoiceMoney"] = row["InvoiceMoney"];
                rowI["NInvoiceMoney"] = row["NInvoiceMoney"];
                rowI["IsGift"] = GoodsIsGift(rowNew.goodsStatus);
                rowI["ReferPrice"] = row["ReferPrice"];
                rowI["PriceStyle"] = row["PriceStyle"];
                rowI["PromoType"] = row["PromoType"];
                rowI["OMBillID"] = row["OMBillID"];
                rowI["CompleteTotal"] = row["CompleteTotal"];
                rowI["NCompleteTotal"] = row["NCompleteTotal"];
                // ID and ShowOrder are placeholders; SetTabelShowOrder renumbers ShowOrder after
                // the loop.
                rowI["ID"] = 0;
                rowI["ShowOrder"] = 0;
                rowI["ETypeID"] = row["ETypeID"];
                rowI["PriceSource"] = row["PriceSource"];
                rowI["CouponCode"] = row["CouponCode"];
                dt.Rows.Add(rowI);
                // The totals add only matched lines, using taxed money for the amount.
                qtyTotal += taxHelper.qty;
                moneyTotal += taxHelper.TaxedMoney;
            }


            if (dt == null || dt.Rows.Count == 0)
            {
                // This is the only failure that throws rather than returning a message.
                throw new CustomEx.WMSException(-2, "组装明细错误");
            }
            SetTabelShowOrder(dt, "ShowOrder");
            if (billIndex == 0)
            {
                // When billIndex is 0, draft quantities are released first and then every existing
                // salebackbill row of the bill is deleted, leaving dt to hold the replacement
                // rows.
                DelDraftQTY(db, billDt.Rows[0]["BillNumberId"].ToInt32IfNull(0), billType.ToInt32IfNull(0));
                db.ExecSQL(string.Format("delete salebackbill where BillNumberID = {0};", billDt.Rows[0]["BillNumberId"]));
            }
            if (dt.Columns.Contains("BTypeID"))
            {
                dt.Columns.Remove("BTypeID");
            }

            return "";
        }

        /// <summary>
        /// 添加新的销售退货明细
        /// </summary>
        public virtual void AddNewSaleBackDetail(IDataBase db, int shopId, ParamCallBackDetail detail, DataRow rowNew)
        {
            // Fills a new sale-back row with the goods, store, cargo and units from the lookup,
            // and zero for every price and amount.
            Dictionary<string, string> billParam = GetBillNewDetailParam(db, shopId, detail.skuNo, detail.storageNo, detail.assUnit);

            rowNew["PtypeId"] = billParam["ptypeid"];
            rowNew["Qty"] = detail.qty;
            rowNew["SalePrice"] = 0;
            rowNew["Discount"] = 0;
            rowNew["DiscountPrice"] = 0;
            rowNew["JobNo"] = "";
            rowNew["Total"] = 0;
            rowNew["TaxPrice"] = 0;
            rowNew["TaxTotal"] = 0;
            // Unlike the other-detail comment, this one does not include the callback remark.
            rowNew["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit, 255);
            rowNew["intisUnit2"] = "0";
            rowNew["Serial"] = GetSerial(StringExtension.ToBoolean(billParam["IfSerial"], false) ? detail.qty.ToDecimalIfNull(0) : 0, detail.serialNo);
            rowNew["OldID"] = "";
            rowNew["InputCostPrice"] = 0;
            // When batch stock is off, batch number and both dates are cleared on detail itself,
            // whatever the date setting.
            if (!StringExtension.ToBoolean(billParam["IfUseGoodsNum"], false))
            {
                detail.batchNumber = "";
                detail.manufactureDate = "";
                detail.validityDate = "";
            }
            rowNew["GoodsNumber"] = detail.batchNumber;
            rowNew["ProduceDate"] = detail.manufactureDate;
            rowNew["ValidDate"] = detail.validityDate;
            rowNew["GoodsBTypeID"] = "";
            rowNew["GoodsCostPrice"] = 0;
            rowNew["HandZeroCost"] = 0;
            rowNew["Tax"] = 0;
            rowNew["SaleTotal"] = 0;
            rowNew["KTypeID"] = billParam["ktypeId"];
            rowNew["FromBillNumberID"] = 0;
            rowNew["FromBillID"] = 0;
            rowNew["TaxMoney"] = 0;
            rowNew["NSalePrice"] = 0;
            rowNew["NSaleTotal"] = 0;
            rowNew["NDiscountPrice"] = 0;
            rowNew["NTotal"] = 0;
            rowNew["NTaxPrice"] = 0;
            rowNew["NTaxTotal"] = 0;
            rowNew["NTaxMoney"] = 0;
            rowNew["CargoId"] = billParam["cargoid"];
            rowNew["UnitId"] = billParam["defaultUnit"];
            rowNew["NUnitId"] = billParam["nUnitid"];
            // The same NQty rule as in AddNewOtherDetail: qty divided by nUnitrate, or 0 when the
            // rate is not positive.
            rowNew["NQty"] = (billParam["nUnitrate"].ToDecimalIfNull(0) > 0 ? detail.qty.ToDecimalIfNull(0) / billParam["nUnitrate"].ToDecimalIfNull(0) : 0);
            rowNew["UnitRate"] = billParam["nUnitrate"];
            rowNew["NUnitMsg"] = "";
            rowNew["MUnitId"] = billParam["unitid"];
            rowNew["MQty"] = detail.assQty;
            rowNew["MUnitRate"] = billParam["unitrate"];
            rowNew["MUnitMsg"] = "";
            rowNew["MSalePrice"] = 0;
            rowNew["MDiscountPrice"] = 0;
            rowNew["MTaxPrice"] = 0;
            rowNew["CurMSalePrice"] = 0;
            rowNew["CurMDiscountPrice"] = 0;
            rowNew["CurMTaxPrice"] = 0;
            rowNew["ItemId"] = 0;  //明细表ID
            rowNew["IsCombined"] = 0;
            rowNew["CompleteQTY"] = 0;
            rowNew["InvoiceQty"] = 0;
            rowNew["InvoiceMoney"] = 0;
            rowNew["NInvoiceMoney"] = 0;
            rowNew["IsGift"] = GoodsIsGift(detail.goodsStatus);
            rowNew["ReferPrice"] = 0;
            rowNew["PriceStyle"] = 0;
            rowNew["PromoType"] = 0;
            rowNew["OMBillID"] = 0;
            rowNew["CompleteTotal"] = 0;
            rowNew["NCompleteTotal"] = 0;
            rowNew["ID"] = 0;
            rowNew["ShowOrder"] = 0;
            rowNew["PriceSource"] = "";
            rowNew["CouponCode"] = "";
        }
    }
}
