/*
 * Turns one incoming order line into ERP bill-detail rows for exchange, stock-transfer,
 * consignment and gift bills, and builds a per-product unit table. Each SetTB* method walks the
 * line's list of stock batches and appends one row per batch to the target detail table. For
 * batch-tracked products it may first rewrite the line's quantity to the batch's quantity, then
 * recomputes unit and tax figures through GetUnit and IxsaVanOrderTaxHelper; the remaining columns
 * are copied from a template source row. AddNewDetail builds that batch list and template row from
 * the bill header, passes them to SyncEvent2 and merges the returned rows into the detail table.
 * The ParamCallBackDetail object and addDataParam.IsUpdateProuct are shared, mutable state across
 * these calls.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using global::RALDALIN.Client.Business.Sync;
    using global::RALDALIN.Client.Business.Sync.CustomEx;
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIParam;
    using global::RALDALIN.Client.Model.Enum;
    using global::RALDALIN.Client.Model.QueryResult;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;

    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V992.WMS
    {
        #region 换货/换出单
        /// <summary>
        /// Appends one exchange-bill detail row per entry in goodsBatches; an empty list adds no
        /// rows. The detail object is changed in place, so after the call it holds the quantity of
        /// the last batch that was processed.
        /// </summary>
        public void SetTBType_SaleGoodsExchange(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail,
                                          DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            // Read again on every pass so that each batch row carries the line's remark.
            string remark = "";
            DataRow unitRow = null;
            // Numbering for ShowOrder starts at 1 and rises by one per batch row, so two batches
            // give rows 1 and 2.
            int ShowOrder = 1;
            foreach (var detailRom in goodsBatches)
            {

                remark = detail.remark;
                //一商品多批次 入库
                if (raldalinProduct.IsJobNumber == 1 && addDataParam.OrderInOrOut == EnumUpInOrOut.入库)
                {
                    // Only inbound batch-tracked lines are split here. Example: detail.qty "10"
                    // with batches of 6 and 4 gives detail.qty "6", then "4", each in the base
                    // unit with rate 1. A single batch of 10 matches the current quantity and
                    // leaves the line's assist unit and rate as they were.
                    if (!detailRom.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        detail.qty = detailRom.qty.ToString();
                        detail.assQty = detailRom.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }
                    // OR keeps a true value that an earlier batch or line already set.
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || detailRom.productIsUpdate;
                }

                //多单位处理
                unitRow = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
                DataRow newRow = returnDetialTable.NewRow();

                // Built after the quantity rewrite and after GetUnit, so every price, tax and unit
                // figure below is for this batch's quantity; a new helper is made for each batch.
                var taxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, unitRow);

                newRow["BillNumberID"] = rowDetail["BillNumberID"];

                newRow["InOrOut"] = rowDetail["InOrOut"];
                newRow["PtypeID"] = rowDetail["PtypeID"];
                newRow["Qty"] = taxHelper.qty;
                newRow["SalePrice"] = taxHelper.Price;
                newRow["Discount"] = taxHelper.disCount;
                newRow["DiscountPrice"] = taxHelper.disPrice;
                newRow["Jobnumber"] = rowDetail["jobnumber"];
                newRow["Total"] = taxHelper.disMoney;
                // Holds today's date as yyyy-MM-dd text, while the batch's own production date
                // goes into ProduceDate further down.
                newRow["OutFactoryDate"] = System.DateTime.Now.ToString("yyyy-MM-dd");

                newRow["TaxPrice"] = taxHelper.TaxedPrice;
                newRow["TaxTotal"] = taxHelper.TaxedMoney;
                newRow["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);

                // The source column IsUnit2 is copied into the target column named intisUnitTow.
                newRow["intisUnitTow"] = rowDetail["IsUnit2"];


                if (rowDetail["IfSerial"].ToBoolean(false))
                {
                    // The second argument is 1 for inbound and 0 for outbound, so GetSerial is
                    // told the direction of the stock movement.
                    newRow["Serial"] = GetSerial(db, addDataParam.OrderInOrOut == EnumUpInOrOut.入库 ? 1 : 0, detail.serialNo, detailRom, rowDetail["STypeID"].ToString());
                    // The flag is combined with OR, as in the other bill types, so a flag that an
                    // earlier line or batch set is kept.
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || detailRom.productIsUpdate;
                }
                else
                {
                    newRow["Serial"] = "";
                }

                newRow["InputCostPrice"] = rowDetail["InputCostPrice"];

                // For products without batch tracking, AddNewDetail supplies one synthetic batch
                // with an empty job number, so these columns then hold empty or date-only values.
                newRow["GoodsNumber"] = detailRom.JobNumber;
                newRow["ProduceDate"] = detailRom.OutFactoryDate;
                newRow["ValidDate"] = detailRom.UsefulEndDate;
                newRow["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];
                // An inbound row takes the batch's price as cost; an outbound row keeps the cost
                // already on the source row.
                newRow["GoodsCostPrice"] = addDataParam.OrderInOrOut == EnumUpInOrOut.入库 ? detailRom.price : rowDetail["GoodsCostPrice"];
                newRow["HandZeroCost"] = rowDetail["HandZeroCost"];
                newRow["Tax"] = taxHelper.tax;
                newRow["SaleTotal"] = taxHelper.SaleTotal;
                newRow["KTypeID"] = rowDetail["KtypeID"];
                newRow["TaxMoney"] = taxHelper.TaxMoney;
                newRow["NSalePrice"] = taxHelper.NSalePrice;
                newRow["NSaleTotal"] = taxHelper.NSaleTotal;
                newRow["NDiscountPrice"] = taxHelper.NDiscountPrice;
                newRow["NTotal"] = taxHelper.NTotal;
                newRow["NTaxPrice"] = taxHelper.NTaxPrice;
                newRow["NTaxTotal"] = taxHelper.NTaxTotal;
                newRow["NTaxMoney"] = taxHelper.NTaxMoney;
                newRow["CargoId"] = rowDetail["CargoId"];

                // Unit ids come from the tax helper here, not from the source row, so they follow
                // any unit change made above.
                newRow["UnitId"] = taxHelper.baseUnitId;
                newRow["NUnitId"] = taxHelper.nUnitID;
                newRow["NQty"] = taxHelper.nQty;
                newRow["UnitRate"] = taxHelper.unitRate;
                newRow["NUnitMsg"] = rowDetail["NUnitMsg"];

                #region 多单位辅单位
                newRow["MUnitId"] = taxHelper.MUnitID;
                newRow["MQty"] = taxHelper.MQty;
                newRow["MUnitRate"] = taxHelper.MUnitRate;
                newRow["MUnitMsg"] = rowDetail["MUnitMsg"];
                newRow["MSalePrice"] = taxHelper.MPrice;
                newRow["MDiscountPrice"] = taxHelper.MdisPrice;
                newRow["MTaxPrice"] = taxHelper.MTaxedPrice;
                newRow["CurMSalePrice"] = taxHelper.CurMSalePrice;
                newRow["CurMDiscountPrice"] = taxHelper.CurMDiscountPrice;
                newRow["CurMTaxPrice"] = taxHelper.CurMTaxPrice;
                #endregion

                newRow["ItemId"] = rowDetail["ItemId"];
                newRow["IsCombined"] = rowDetail["IsCombined"];

                newRow["CompleteQty"] = rowDetail["CompleteQty"];
                newRow["InvoiceQty"] = rowDetail["InvoiceQty"];
                newRow["InvoiceMoney"] = rowDetail["InvoiceMoney"];
                newRow["NInvoiceMoney"] = rowDetail["NInvoiceMoney"];
                // The gift flag comes from the order line's goods status, not from the source row.
                newRow["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);

                newRow["ReferPrice"] = rowDetail["ReferPrice"];
                newRow["PriceStyle"] = rowDetail["PriceStyle"];
                newRow["OldID"] = rowDetail["OldID"];
                newRow["OldBillNumberID"] = rowDetail["OldBillNumberID"];
                newRow["CompleteTotal"] = rowDetail["CompleteTotal"];
                newRow["NCompleteTotal"] = rowDetail["NCompleteTotal"];
                newRow["ShowOrder"] = ShowOrder;
                ShowOrder++;
                newRow["ETypeID"] = rowDetail["ETypeID"];
                newRow["PriceSource"] = rowDetail["PriceSource"];

                // The row is added only once every column has been set, so a failing lookup above
                // leaves no partial row in the table.
                returnDetialTable.Rows.Add(newRow);
            }
        }
        #endregion  换货/换出单

        #region 获取转入转出单明细
        /// <summary>
        /// Builds one stock-transfer detail row per batch. Unlike the exchange bill, ShowOrder is
        /// fixed at 0 and unit ids come from the source row.
        /// </summary>
        public void SetTBType_STypeMoveBill(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail,
                                            DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            string remark = "";
            DataRow unitRow = null;

            foreach (var detailRom in goodsBatches)
            {
                remark = detail.remark;
                //一商品多批次 入库
                if (raldalinProduct.IsJobNumber == 1 && addDataParam.ErpVchType == StypeTransferOutBilltype)
                {
                    // The split applies only when the bill's voucher type equals
                    // StypeTransferOutBilltype, and the update flag is changed only when a batch
                    // quantity differs from the line's current quantity.
                    if (!detailRom.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        detail.qty = detailRom.qty.ToString();
                        detail.assQty = detailRom.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";

                        addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || detailRom.productIsUpdate;
                    }
                }

                #region taxHelper
                //多单位处理
                unitRow = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
                // Computed after any quantity rewrite so Qty, NQty and the assist-unit figures
                // match this batch.
                var taxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, unitRow);
                #endregion

                DataRow newRow = returnDetialTable.NewRow();

                //加权单价
                decimal price = rowDetail["Price"].ToDecimalIfNull();

                #region newRow assignment
                // Column names here follow the transfer table's own casing (BillNumberId,
                // PtypeId), which differs from the exchange table.
                newRow["BillNumberId"] = rowDetail["BillNumberId"];
                newRow["BillType"] = rowDetail["BillType"];
                newRow["PtypeId"] = rowDetail["PtypeId"];
                newRow["Qty"] = taxHelper.qty;
                newRow["Price"] = taxHelper.Price;
                newRow["Total"] = taxHelper.disMoney;
                newRow["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                newRow["GoodsNumber"] = detailRom.JobNumber;
                newRow["ProduceDate"] = detailRom.OutFactoryDate;
                newRow["ValidDate"] = detailRom.UsefulEndDate;
                newRow["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];//供应商
                // The cost column takes the batch's price, while the cost total below is built
                // from the source row's cost price.
                newRow["GoodsCostPrice"] = detailRom.price;        //批次价格
                // Source cost price times this batch's quantity. For example, 12.5 × 4 gives 50. A
                // missing cost price goes through ToDecimalIfNull first.
                newRow["GoodsCostTotal"] = rowDetail["GoodsCostPrice"].ToDecimalIfNull() * taxHelper.qty;
                newRow["HandZeroCost"] = rowDetail["HandZeroCost"];
                newRow["KTypeID"] = rowDetail["KTypeID"];
                // Both warehouse columns get the same source warehouse id.
                newRow["KTypeID2"] = rowDetail["KTypeID"];
                newRow["STypeID"] = rowDetail["Stypeid"];

                // Base and counting unit ids are copied from the source row, while the quantities
                // and rate come from the tax helper.
                newRow["UnitId"] = rowDetail["UnitID"];
                newRow["NUnitId"] = rowDetail["NUnitID"];
                newRow["IsUnit2"] = rowDetail["IsUnit2"];
                newRow["NQty"] = taxHelper.nQty;
                newRow["UnitRate"] = taxHelper.unitRate;
                newRow["NUnitMsg"] = rowDetail["NUnitMsg"];

                newRow["MUnitId"] = taxHelper.MUnitID;
                newRow["MQty"] = taxHelper.MQty;
                newRow["MPrice"] = taxHelper.MPrice;
                newRow["MUnitRate"] = taxHelper.MUnitRate;
                newRow["MUnitMsg"] = rowDetail["MUnitMsg"];
                newRow["ItemId"] = rowDetail["ItemId"];
                newRow["IsCombined"] = rowDetail["IsCombined"];
                // Every transfer row gets ShowOrder 0, so rows split from one line are not
                // numbered.
                newRow["ShowOrder"] = 0;
                newRow["InCargoID"] = rowDetail["InCargoID"];
                newRow["OutCargoID"] = rowDetail["OutCargoID"];
                newRow["FromBillNumberID"] = rowDetail["FromBillNumberID"];
                newRow["FromBillID"] = rowDetail["FromBillID"];
                newRow["InputCostPrice"] = rowDetail["InputCostPrice"];

                if (rowDetail["IfSerial"].ToBoolean(false))
                {
                    // Direction 1 is always passed here, whatever the bill's in/out setting.
                    newRow["Serial"] = GetSerial(db, 1, detail.serialNo, detailRom, rowDetail["STypeID"].ToString());
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || detailRom.productIsUpdate;
                }
                else
                {
                    newRow["Serial"] = "";
                }

                #endregion newRow assignment

                returnDetialTable.Rows.Add(newRow);
            }
        }
        #endregion

        #region 获取委托代销单/委托代销退货单
        /// <summary>
        /// Builds one consignment or consignment-return detail row per batch. The rows differ from
        /// the exchange bill in the BillType, OrderID and IsUnit2 columns.
        /// </summary>
        public void SetTbType_Commission(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail,
                                       DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            string remark = "";
            DataRow unitRow = null;

            foreach (var detailRom in goodsBatches)
            {
                remark = detail.remark;
                //一商品多批次 入库
                if (raldalinProduct.IsJobNumber == 1)
                {
                    // The quantity is rewritten for any batch-tracked product here, with no check
                    // on direction or voucher type.
                    if (!detailRom.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        detail.qty = detailRom.qty.ToString();
                        detail.assQty = detailRom.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || detailRom.productIsUpdate;
                }

                //多单位处理
                unitRow = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
                DataRow newRow = returnDetialTable.NewRow();

                var taxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, unitRow);

                newRow["BillNumberId"] = rowDetail["BillNumberId"];
                // The bill type comes from the current voucher type in addDataParam, not from the
                // source row.
                newRow["BillType"] = addDataParam.ErpVchType;
                newRow["PtypeId"] = rowDetail["PtypeId"];
                newRow["Qty"] = taxHelper.qty;
                newRow["SalePrice"] = taxHelper.Price;
                newRow["Discount"] = taxHelper.disCount;
                newRow["DiscountPrice"] = taxHelper.disPrice;
                newRow["Jobno"] = rowDetail["jobnumber"];
                newRow["Total"] = taxHelper.disMoney;

                newRow["TaxPrice"] = taxHelper.TaxedPrice;
                newRow["TaxTotal"] = taxHelper.TaxedMoney;
                newRow["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);

                // Keeps the link from the source row to its order.
                newRow["OrderID"] = rowDetail["OrderID"];

                newRow["GoodsNumber"] = detailRom.JobNumber;
                newRow["ProduceDate"] = detailRom.OutFactoryDate;
                newRow["ValidDate"] = detailRom.UsefulEndDate;
                newRow["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];
                newRow["GoodsCostPrice"] = detailRom.price;
                newRow["HandZeroCost"] = rowDetail["HandZeroCost"];
                newRow["Tax"] = taxHelper.tax;
                newRow["SaleTotal"] = taxHelper.SaleTotal;
                newRow["KTypeID"] = rowDetail["KTypeID"];
                newRow["STypeID"] = rowDetail["Stypeid"];
                newRow["TaxMoney"] = taxHelper.TaxMoney;
                newRow["NSalePrice"] = taxHelper.NSalePrice;
                newRow["NSaleTotal"] = taxHelper.NSaleTotal;
                newRow["NDiscountPrice"] = taxHelper.NDiscountPrice;
                newRow["NTotal"] = taxHelper.NTotal;
                newRow["NTaxPrice"] = taxHelper.NTaxPrice;
                newRow["NTaxTotal"] = taxHelper.NTaxTotal;
                newRow["NTaxMoney"] = taxHelper.NTaxMoney;
                newRow["CargoId"] = rowDetail["CargoID"];

                // Unit ids are copied from the source row while NQty and UnitRate come from the
                // helper, so both sides must describe the same unit.
                newRow["UnitId"] = rowDetail["UnitID"];
                newRow["NUnitId"] = rowDetail["NUnitID"];
                newRow["NQty"] = taxHelper.nQty;
                newRow["UnitRate"] = taxHelper.unitRate;
                newRow["NUnitMsg"] = rowDetail["NUnitMsg"];

                #region 多单位辅单位
                newRow["MUnitId"] = taxHelper.MUnitID;
                newRow["MQty"] = taxHelper.MQty;
                newRow["MUnitRate"] = taxHelper.MUnitRate;
                newRow["MUnitMsg"] = rowDetail["MUnitMsg"];
                newRow["MSalePrice"] = taxHelper.MPrice;
                newRow["MDiscountPrice"] = taxHelper.MdisPrice;
                newRow["MTaxPrice"] = taxHelper.MTaxedPrice;
                newRow["CurMSalePrice"] = taxHelper.CurMSalePrice;
                newRow["CurMDiscountPrice"] = taxHelper.CurMDiscountPrice;
                newRow["CurMTaxPrice"] = taxHelper.CurMTaxPrice;
                #endregion

                newRow["ItemId"] = rowDetail["ItemId"];
                newRow["IsCombined"] = rowDetail["IsCombined"];

                newRow["PriceSource"] = rowDetail["PriceSource"];//价格来源标记
                newRow["ReferPrice"] = rowDetail["ReferPrice"];
                newRow["PriceStyle"] = rowDetail["PriceStyle"];
                newRow["ShowOrder"] = 0;
                // IsUnit2 is set to 0 for every consignment row, whatever the source row holds.
                newRow["IsUnit2"] = 0;

                if (rowDetail["IfSerial"].ToBoolean(false))
                {
                    // Direction 1 is always passed to GetSerial.
                    newRow["Serial"] = GetSerial(db, 1, detail.serialNo, detailRom, rowDetail["STypeID"].ToString());
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || detailRom.productIsUpdate;
                }
                else
                {
                    newRow["Serial"] = "";
                }
                returnDetialTable.Rows.Add(newRow);
            }
        }
        #endregion 获取委托代销单/委托代销退货单

        #region 获取赠品单
        /// <summary>
        /// Builds one gift-bill detail row per batch. Only quantity, unit, batch and cost columns
        /// are filled; no price or tax columns are set.
        /// </summary>
        public void SetTBType_Give(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail,
                                           DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            string remark = "";
            DataRow unitRow = null;

            foreach (var detailRom in goodsBatches)
            {
                remark = detail.remark;
                //一商品多批次 入库
                if (raldalinProduct.IsJobNumber == 1)
                {
                    if (!detailRom.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        detail.qty = detailRom.qty.ToString();
                        detail.assQty = detailRom.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || detailRom.productIsUpdate;
                }

                //多单位处理
                unitRow = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
                DataRow newRow = returnDetialTable.NewRow();

                // Only quantity and unit figures are read from this helper for gift rows.
                var taxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, unitRow);
                // Every gift row gets the fixed table tag "givebill".
                newRow["DbName"] = "givebill";
                newRow["BillNumberID"] = rowDetail["BillNumberID"];
                newRow["KTypeId"] = rowDetail["KtypeID"];
                newRow["PTypeId"] = rowDetail["PTypeId"];
                newRow["Qty"] = taxHelper.qty;
                newRow["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                // The source IsUnit2 value goes into the target column intIsUnit2.
                newRow["intIsUnit2"] = rowDetail["IsUnit2"];

                if (rowDetail["IfSerial"].ToBoolean(false))
                {
                    newRow["Serial"] = GetSerial(db, 1, detail.serialNo, detailRom, rowDetail["STypeId"].ToString());
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || detailRom.productIsUpdate;
                }
                else
                {
                    newRow["Serial"] = "";
                }

                newRow["InputCostPrice"] = rowDetail["InputCostPrice"];
                newRow["GoodsNumber"] = detailRom.JobNumber;
                newRow["ProduceDate"] = detailRom.OutFactoryDate;
                newRow["ValidDate"] = detailRom.UsefulEndDate;
                newRow["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];
                // Gift rows always take the batch's price as cost price.
                newRow["GoodsCostPrice"] = detailRom.price;
                newRow["HandZeroCost"] = rowDetail["HandZeroCost"];
                newRow["STypeId"] = rowDetail["STypeId"];

                // Unit ids come from the helper, as in the exchange bill, not from the source row.
                newRow["UnitId"] = taxHelper.baseUnitId;
                newRow["NUnitId"] = taxHelper.nUnitID;
                newRow["NQty"] = taxHelper.nQty;
                newRow["UnitRate"] = taxHelper.unitRate;
                newRow["NUnitMsg"] = rowDetail["NUnitMsg"];

                newRow["MUnitId"] = taxHelper.MUnitID;
                newRow["MQty"] = taxHelper.MQty;
                newRow["MUnitRate"] = taxHelper.MUnitRate;
                newRow["MUnitMsg"] = rowDetail["MUnitMsg"];
                newRow["CargoId"] = rowDetail["CargoId"];
                newRow["ItemId"] = rowDetail["ItemId"];
                newRow["IsCombined"] = rowDetail["IsCombined"];
                newRow["ShowOrder"] = 0;
                returnDetialTable.Rows.Add(newRow);
            }
        }



        #endregion 获取赠品单明细

        /// <summary>
        /// Builds a template row and a batch list for a product that has no existing detail line,
        /// then lets SyncEvent2 turn them into bill-detail rows that are merged into
        /// returnDetialTable.
        /// </summary>
        public virtual void AddNewDetail(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable)
        {
            // Without the delegate no rows could be built, so the call fails with code -2 and the
            // ERP product number.
            if (SyncEvent2 == null)
            {
                throw new WMSException(-2, "明细中找不到商品编号:" + raldalinProduct.ErpProductNo);
            }

            var m_DataSet = addDataParam.ErpDataSet;
            // Warehouse, staff, stype and bill number are all taken from the first header row, so
            // the header table must have at least one row.
            var m_DataTable = m_DataSet.Tables[indexTableName];

            var paramCfg = new ParamConfig();
            var ktypeInfo = new KtypeInfo();
            paramCfg.shopId = shopId;
            paramCfg.storageNo = detail.storageNo;
            paramCfg.erpBillKtypeId = m_DataTable.Rows[0]["KTypeID"].ToString();
            // The warehouse and cargo ids used below come from the configuration lookup for the
            // line's storage number, not from the header directly.
            ktypeInfo = GetErpConfig(db, paramCfg, addDataParam.ParamCallBack.RaldalinConfig).KtypeInfo;

            var goodsBatches = new List<GoodsBatchQuery>();
            // NewRow only creates a detached row, so detailRow is never added to returnDetialTable
            // itself; it only carries values to the batch lookup and to SyncEvent2.
            var detailRow = returnDetialTable.NewRow();
            detailRow["PtypeId"] = raldalinProduct.ERPType;
            detailRow["ktypeid"] = ktypeInfo.KtypeID;
            detailRow["cargoid"] = ktypeInfo.CargoId;
            detailRow["etypeid"] = m_DataTable.Rows[0]["ETypeID"].ToString();
            detailRow["STypeID"] = m_DataTable.Rows[0]["STypeID"].ToString();
            detailRow["BillNumberId"] = m_DataTable.Rows[0]["BillNumberId"];
            // Real batches are looked up only for inbound batch-tracked products; every other case
            // gets a single synthetic batch.
            if (addDataParam.OrderInOrOut == EnumUpInOrOut.入库 && raldalinProduct.IsJobNumber == 1)
            {
                // The column is added so that detailRow can carry the partner id to
                // GetGoodsBatchInfoList.
                if (!returnDetialTable.Columns.Contains("BTypeID"))
                {
                    returnDetialTable.Columns.Add("BTypeID");
                }
                detailRow["btypeid"] = m_DataTable.Rows[0]["BTypeID"].ToString();
                // The voucher type is converted with ToInt32IfNull(0), so a missing value becomes
                // 0.
                goodsBatches = GetGoodsBatchInfoList(db, shopId, detailRow, addDataParam.ParamCallBack.orderTypeCode, addDataParam.ErpVchType.ToInt32IfNull(0), detail);
            }
            else
            {
                // The line's production and expiry dates are carried only when IsSetDate reports
                // true for the config; otherwise both stay empty.
                var setDate = IsSetDate(addDataParam.ParamCallBack.RaldalinConfig.ExtInfo);
                goodsBatches.Add(new GoodsBatchQuery()
                {
                    JobNumber = "",
                    OutFactoryDate = setDate ? detail.manufactureDate : "",
                    UsefulEndDate = setDate ? detail.validityDate : "",
                    ptypeId = raldalinProduct.ERPType,
                    ktypeId = ktypeInfo.KtypeID,
                    qty = detail.qty.ToDecimalIfNull()
                });
            }

            // Clone copies only the schema, so with no delegate result there is an empty table of
            // the right shape.
            DataTable itemSource = returnDetialTable.Clone();
            if (SyncEvent2 != null)
            {
                itemSource = SyncEvent2(db, unitTable, detail, raldalinProduct, detailRow, goodsBatches);
            }

            // Rows are merged only when the delegate returned a non-empty table; a null result
            // adds nothing.
            if (itemSource != null && itemSource.Rows.Count > 0)
            {
                returnDetialTable.Merge(itemSource);
            }

            // The column is removed whether or not this call added it, so the table leaves without
            // a BTypeID column.
            if (returnDetialTable.Columns.Contains("BTypeID"))
            {
                returnDetialTable.Columns.Remove("BTypeID");
            }
        }

        /// <summary>
        /// Builds a unit table for the given products, with one base-unit row per product followed
        /// by one row for each larger unit that has an id.
        /// </summary>
        public DataTable GetUintTable(List<RaldalinProductRelations> raldalinProducts)
        {
            DataTable _Return = new DataTable();
            _Return.Columns.Add("PtypeID", typeof(string));
            _Return.Columns.Add("PUserCode", typeof(string));
            _Return.Columns.Add("PFullName", typeof(string));
            // UnitsId is an int column, so a unit id that cannot convert to int will fail when it
            // is assigned.
            _Return.Columns.Add("UnitsId", typeof(int));
            _Return.Columns.Add("UnitName", typeof(string));
            _Return.Columns.Add("UnitRate", typeof(decimal));
            // IsDefaultUnit and RateType are string columns, so the numbers written to them are
            // stored as text.
            _Return.Columns.Add("IsDefaultUnit", typeof(string));
            _Return.Columns.Add("RateType", typeof(string));
            foreach (var item in raldalinProducts)
            {
                DataRow dr = _Return.NewRow();
                dr["PtypeID"] = item.ERPType;
                dr["PUserCode"] = item.ErpProductNo;
                dr["PFullName"] = item.ErpProductName;
                dr["UnitsId"] = item.unitId;
                dr["UnitName"] = item.unit;
                // The base unit always has rate 1, is marked as the default unit and has RateType
                // 0.
                dr["UnitRate"] = 1;
                dr["IsDefaultUnit"] = 1;
                dr["RateType"] = 0;
                _Return.Rows.Add(dr);

                // Checks bigUnitId1 to bigUnitId3. For example, a product with bigUnitId1 and
                // bigUnitId2 set gives three rows: the base unit and those two larger units.
                for (int i = 1; i < 4; i++)
                {
                    // A slot is skipped when its bigUnitId value does not pass IsNotNull, and the
                    // loop then goes on to the next slot.
                    if (item.GetFiledValue("bigUnitId" + i, false).IsNotNull())
                    {
                        DataRow dr2 = _Return.NewRow();
                        dr2["PtypeID"] = item.ERPType;
                        dr2["PUserCode"] = item.ErpProductNo;
                        dr2["PFullName"] = item.ErpProductName;
                        dr2["UnitsId"] = item.GetFiledValue("bigUnitId" + i, false);
                        dr2["UnitName"] = item.GetFiledValue("bigUnit" + i, false);
                        // The rate is copied from the matching UnitRate field into a decimal
                        // column.
                        dr2["UnitRate"] = item.GetFiledValue("UnitRate" + i, false);
                        dr2["IsDefaultUnit"] = 0;
                        dr2["RateType"] = item.GetFiledValue("RateType" + i, false);
                        _Return.Rows.Add(dr2);
                    }
                }
            }

            // Rows keep the order of the product list, and each product's base unit comes before
            // its larger units.
            return _Return;
        }
    }
}
