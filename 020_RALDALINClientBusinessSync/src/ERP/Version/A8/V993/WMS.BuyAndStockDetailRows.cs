/*
 * Turns one WMS callback detail and its matching ERP source row into ERP bill detail rows,
 * appending one row to returnDetialTable for each goods batch, for purchase, purchase-return,
 * other in/out, stock-move, assembly/disassembly and give-me bills. Each method first lets a batch
 * quantity overwrite the detail for batch-tracked products, then has GetUnit pick a unit row for
 * that detail. All but the move method then build an IxsaVanOrderTaxHelper whose computed
 * quantities, prices and taxes fill the row, next to columns copied from rowDetail. The detail
 * object and addDataParam.IsUpdateProuct are shared state: the detail is changed in place across
 * batches, and the flag is only ever OR-ed toward true.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.Linq;

using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    /// <summary>
    /// WMS
    /// </summary>
    public partial class WMS
    {
        #region 构造格式特性：获取销售退货出库/进货单/退货单中的订单表或单据表


        /// <summary>
        /// 构造格式特性：获取进货单中的订单表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="addDataParam"></param>
        /// <param name="detail"></param>
        /// <param name="rowDetail"></param>
        /// <param name="returnDetialTable"></param>
        /// <param name="raldalinProduct"></param>
        /// <param name="unitTable"></param>
        /// <param name="goodsBatches"></param>
        public override void SetTbType_Buy(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail, DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            DataRow rowUnitInfo = null;
            // One output row is appended per batch. An empty batch list adds no rows and leaves
            // both the detail and the update flag untouched, and a null list makes the foreach
            // throw.
            foreach (GoodsBatchQuery goods in goodsBatches)
            {
                var remark = detail.remark;

                // Only batch-tracked products (IsJobNumber equal to 1) let a batch quantity
                // replace the requested quantity.
                if (raldalinProduct.IsJobNumber == 1)
                {
                    // The detail is the same object on every pass, so an override carries over.
                    // With detail.qty "10" and batches of 4 and 6, the first pass sets qty and
                    // assQty to "4", assUnit to the base unit and unitRate to "1". The second pass
                    // then compares 6 with 4 and rewrites them to "6".
                    if (!goods.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        detail.qty = goods.qty.ToString();
                        detail.assQty = goods.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }
                    // The OR makes the flag sticky: once any batch reports productIsUpdate, it
                    // stays true for the rest of the loop and for anything else that shares
                    // addDataParam.
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || goods.productIsUpdate;
                }

                // The unit lookup runs after the override, so both it and the tax helper receive
                // the detail with any rewritten quantity, unit and rate.
                rowUnitInfo = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
                DataRow dr = returnDetialTable.NewRow();
                // The tax helper derives the quantities, prices, discounts and tax amounts written
                // below from the detail, the source row and the unit row. A fresh helper is built
                // for each batch because the detail may have changed since the last pass.
                IxsaVanOrderTaxHelper taxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, rowUnitInfo);

                // Bill, product, warehouse and reference ids are copied unchanged from the source
                // row, so every batch row for this detail shares them.
                dr["BillNumberId"] = rowDetail["BillNumberId"];
                dr["PtypeId"] = rowDetail["PtypeId"];
                dr["Qty"] = taxHelper.qty;
                dr["SalePrice"] = taxHelper.Price;
                dr["Discount"] = taxHelper.disCount;
                dr["DiscountPrice"] = taxHelper.disPrice;
                dr["Jobno"] = rowDetail["jobnumber"];
                dr["Total"] = taxHelper.disMoney;
                dr["MakeDate"] = rowDetail["BillDate"];
                dr["TaxPrice"] = taxHelper.TaxedPrice;
                dr["TaxTotal"] = taxHelper.TaxedMoney;
                // The remark goes through SubOrderCommentLength with a limit of 255 before it is
                // stored in Comment.
                dr["Comment"] = OrderImportUtil.SubOrderCommentLength(detail.remark, 255);
                dr["OrderID"] = rowDetail["OrderID"];
                dr["intIsUnit2"] = 0;
                // When the source row's IfSerial is not true (false is the fallback), GetSerial
                // receives a quantity of 0. Otherwise it receives the detail quantity, which may
                // already have been rewritten by the batch override above.
                dr["Serial"] = GetSerial(rowDetail["IfSerial"].ToBoolean(false) ? detail.qty.ToDecimalIfNull() : 0, detail.serialNo);
                // Batch number, production date and expiry date come from the detail, not from the
                // GoodsBatchQuery, so every batch row repeats the same values.
                dr["GoodsNumber"] = detail.batchNumber;
                dr["ProduceDate"] = detail.manufactureDate;
                dr["ValidDate"] = detail.validityDate;
                dr["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];
                dr["Tax"] = taxHelper.tax;
                dr["SaleTotal"] = taxHelper.SaleTotal;
                dr["STypeID"] = rowDetail["STypeID"];
                dr["FromBillNumberID"] = rowDetail["FromBillNumberID"];
                dr["FromBillID"] = rowDetail["FromBillID"];
                dr["TaxMoney"] = taxHelper.TaxMoney;
                dr["NSalePrice"] = taxHelper.NSalePrice;
                dr["NSaleTotal"] = taxHelper.NSaleTotal;
                dr["NDiscountPrice"] = taxHelper.NDiscountPrice;
                dr["NTotal"] = taxHelper.NTotal;
                dr["NTaxPrice"] = taxHelper.NTaxPrice;
                dr["NTaxTotal"] = taxHelper.NTaxTotal;
                dr["NTaxMoney"] = taxHelper.NTaxMoney;
                dr["KTypeID"] = rowDetail["KTypeID"];

                dr["CargoId"] = rowDetail["CargoId"];
                dr["UnitId"] = taxHelper.baseUnitId;
                dr["NUnitId"] = taxHelper.nUnitID;
                dr["NQty"] = taxHelper.nQty;
                dr["UnitRate"] = taxHelper.unitRate;
                dr["NUnitMsg"] = rowDetail["NUnitMsg"];
                dr["MUnitId"] = taxHelper.MUnitID;
                dr["MQty"] = taxHelper.MQty;
                dr["MUnitRate"] = taxHelper.MUnitRate;
                dr["MUnitMsg"] = rowDetail["MUnitMsg"];
                dr["MSalePrice"] = taxHelper.MPrice;
                dr["MDiscountPrice"] = taxHelper.MdisPrice;
                dr["MTaxPrice"] = taxHelper.MTaxedPrice;
                dr["CurMSalePrice"] = taxHelper.CurMSalePrice;
                dr["CurMDiscountPrice"] = taxHelper.CurMDiscountPrice;
                dr["CurMTaxPrice"] = taxHelper.CurMTaxPrice;
                dr["ItemId"] = rowDetail["ItemId"];
                dr["IsCombined"] = rowDetail["IsCombined"];
                dr["CompleteQty"] = rowDetail["CompleteQty"];
                dr["entryCode"] = rowDetail["entryCode"];
                dr["InvoiceQty"] = rowDetail["InvoiceQty"];
                dr["InvoiceMoney"] = rowDetail["InvoiceMoney"];
                dr["NInvoiceMoney"] = rowDetail["NInvoiceMoney"];
                // IsGift is derived from the detail's goodsStatus through IWMS.GoodsIsGift instead
                // of being copied from the source row.
                dr["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
                dr["CompleteTotal"] = rowDetail["CompleteTotal"];
                dr["NCompleteTotal"] = rowDetail["NCompleteTotal"];
                dr["LendBillID"] = rowDetail["LendBillID"];
                dr["LendBillNumberID"] = rowDetail["LendBillNumberID"];
                // ID and ShowOrder start at 0 on every added row instead of taking the source
                // row's values.
                dr["ID"] = 0;
                dr["ShowOrder"] = 0;
                dr["AskBillID"] = rowDetail["AskBillID"];
                dr["AskBillNumberID"] = rowDetail["AskBillNumberID"];
                dr["PriceSource"] = rowDetail["PriceSource"];
                returnDetialTable.Rows.Add(dr);
            }
        }



        /// <summary>
        /// 构造格式特性：获取退货单中的订单表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="addDataParam"></param>
        /// <param name="detail"></param>
        /// <param name="rowDetail"></param>
        /// <param name="returnDetialTable"></param>
        /// <param name="raldalinProduct"></param>
        /// <param name="unitTable"></param>
        /// <param name="goodsBatches"></param>
        public override void SetTbType_BuyBack(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail, DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            string remark = "";
            DataRow rowUnitInfo = null;
            foreach (GoodsBatchQuery goods in goodsBatches)
            {
                // remark is refreshed from the detail on each pass and later passed through the
                // 255 limit for the Comment column.
                remark = detail.remark;

                // This is the same batch override as in SetTbType_Buy: for batch-tracked products
                // a differing batch quantity rewrites the shared detail, and the update flag is
                // OR-ed in.
                if (raldalinProduct.IsJobNumber == 1)
                {
                    if (!goods.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        detail.qty = goods.qty.ToString();
                        detail.assQty = goods.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || goods.productIsUpdate;
                }

                rowUnitInfo = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
                DataRow dr = returnDetialTable.NewRow();
                IxsaVanOrderTaxHelper taxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, rowUnitInfo);

                dr["BillNumberId"] = rowDetail["BillNumberId"];
                dr["PtypeId"] = rowDetail["PtypeId"];
                dr["Qty"] = taxHelper.qty;
                dr["SalePrice"] = taxHelper.Price;
                dr["Discount"] = taxHelper.disCount;
                dr["DiscountPrice"] = taxHelper.disPrice;
                dr["JobNo"] = rowDetail["jobnumber"];
                dr["Total"] = taxHelper.disMoney;
                dr["MakeDate"] = rowDetail["BillDate"];
                dr["TaxPrice"] = taxHelper.TaxedPrice;
                dr["TaxTotal"] = taxHelper.TaxedMoney;
                dr["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                dr["intIsUnit2"] = "0";
                // For serial-tracked products, serials come from the database overload of
                // GetSerial, given quantity 1, the detail's serial numbers, the current batch and
                // the source row's STypeID. The flag is OR-ed again here, so serial products can
                // raise it even when IsJobNumber is not 1.
                if (rowDetail["IfSerial"].ToBoolean(false))
                {
                    dr["Serial"] = GetSerial(db, 1, detail.serialNo, goods, rowDetail["STypeID"].ToString());
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || goods.productIsUpdate;
                }
                else
                {
                    dr["Serial"] = "";
                }

                dr["OldID"] = rowDetail["OldID"];
                dr["OldBillNumberID"] = rowDetail["OldBillNumberID"];
                dr["InputCostPrice"] = rowDetail["InputCostPrice"];
                // Unlike SetTbType_Buy, batch number, production date, expiry date and cost price
                // come from the current batch, so each row carries its own batch data.
                dr["GoodsNumber"] = goods.JobNumber;
                dr["ProduceDate"] = goods.OutFactoryDate;
                dr["ValidDate"] = goods.UsefulEndDate;
                dr["GoodsCostPrice"] = goods.price;
                dr["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];
                dr["HandZeroCost"] = rowDetail["HandZeroCost"];
                dr["Tax"] = taxHelper.tax;
                dr["SaleTotal"] = taxHelper.SaleTotal;

                dr["KTypeID"] = rowDetail["KTypeID"];

                dr["STypeID"] = rowDetail["STypeID"];
                dr["TaxMoney"] = taxHelper.TaxMoney;
                dr["NSalePrice"] = taxHelper.NSalePrice;
                dr["NSaleTotal"] = taxHelper.NSaleTotal;
                dr["NDiscountPrice"] = taxHelper.NDiscountPrice;
                dr["NTotal"] = taxHelper.NTotal;
                dr["NTaxPrice"] = taxHelper.NTaxPrice;
                dr["NTaxTotal"] = taxHelper.NTaxTotal;
                dr["NTaxMoney"] = taxHelper.NTaxMoney;
                dr["CargoId"] = rowDetail["CargoId"];
                dr["UnitId"] = taxHelper.baseUnitId;
                dr["NUnitId"] = taxHelper.nUnitID;
                dr["NQty"] = taxHelper.nQty;
                dr["UnitRate"] = taxHelper.unitRate;
                dr["NUnitMsg"] = rowDetail["NUnitMsg"];
                dr["MUnitId"] = taxHelper.MUnitID;
                dr["MQty"] = taxHelper.MQty;
                dr["MUnitRate"] = taxHelper.MUnitRate;
                dr["MUnitMsg"] = rowDetail["MUnitMsg"];
                dr["MSalePrice"] = taxHelper.MPrice;
                dr["MDiscountPrice"] = taxHelper.MdisPrice;
                dr["MTaxPrice"] = taxHelper.MTaxedPrice;
                dr["CurMSalePrice"] = taxHelper.CurMSalePrice;
                dr["CurMDiscountPrice"] = taxHelper.CurMDiscountPrice;
                dr["CurMTaxPrice"] = taxHelper.CurMTaxPrice;
                dr["ItemId"] = rowDetail["ItemId"];
                dr["IsCombined"] = rowDetail["IsCombined"];
                dr["CompleteQty"] = rowDetail["CompleteQTY"];
                dr["InvoiceQty"] = rowDetail["InvoiceQty"];
                dr["InvoiceMoney"] = rowDetail["InvoiceMoney"];
                dr["NInvoiceMoney"] = rowDetail["NInvoiceMoney"];
                // IsGift is copied from the source row here instead of being derived from
                // goodsStatus.
                dr["IsGift"] = rowDetail["IsGift"];
                dr["PriceStyle"] = rowDetail["PriceStyle"];
                dr["CompleteTotal"] = rowDetail["CompleteTotal"];
                dr["NCompleteTotal"] = rowDetail["NCompleteTotal"];
                dr["ID"] = 0;
                dr["ShowOrder"] = 0;
                dr["PriceSource"] = rowDetail["PriceSource"];
                returnDetialTable.Rows.Add(dr);
            }
        }
        
        #endregion 构建其他订单格式

        #region 构造单据格式特性：获取调拨单表和出库单
    
        /// <summary>
        /// 构造格式特性：获取 其他出入库单 表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="detail"></param>
        /// <param name="rowDetail"></param>
        /// <returns></returns>
        public virtual void SetTBType_OtherInOutBill(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail, DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            string remark = "";
            DataRow rowUnitInfo = null;
            foreach (GoodsBatchQuery goods in goodsBatches)
            {
                remark = detail.remark;

                // This override matches the purchase methods. OrderInOrOut is not checked, so it
                // applies in both directions.
                if (raldalinProduct.IsJobNumber == 1)
                {
                    if (!goods.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        detail.qty = goods.qty.ToString();
                        detail.assQty = goods.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }

                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || goods.productIsUpdate;
                }

                rowUnitInfo = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
                DataRow dr = returnDetialTable.NewRow();
                IxsaVanOrderTaxHelper taxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, rowUnitInfo);

                dr["BillNumberId"] = rowDetail["BillNumberId"];
                dr["PtypeId"] = rowDetail["PtypeId"];
                dr["KTypeId"] = rowDetail["KTypeId"];
                dr["PTypeId"] = rowDetail["PTypeId"];
                dr["Qty"] = taxHelper.qty;
                dr["JobNumber"] = rowDetail["JobNumber"];
                dr["GoodsNo"] = rowDetail["GoodsNo"];
                // OutFactoryDate takes the callback's bill date, while ProduceDate below takes the
                // batch's own OutFactoryDate.
                dr["OutFactoryDate"] = addDataParam.ParamCallBack.billDate;
                dr["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                dr["IsUnit2"] = rowDetail["IsUnit2"];
                 // Serial handling and the extra flag update match SetTbType_BuyBack.
                 if (rowDetail["IfSerial"].ToBoolean(false))
                {
                    dr["Serial"] = GetSerial(db, 1, detail.serialNo, goods, rowDetail["STypeID"].ToString());
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || goods.productIsUpdate;
                }
                else
                {
                    dr["Serial"] = "";
                }

                dr["InputCostPrice"] = rowDetail["InputCostPrice"];
                dr["GoodsOrder"] = rowDetail["GoodsOrder"];

                dr["GoodsNumber"] = goods.JobNumber;
                dr["ProduceDate"] = goods.OutFactoryDate;
                dr["ValidDate"] = goods.UsefulEndDate;

                dr["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];
                dr["GoodsCostPrice"] = goods.price;
                dr["GoodsCostTotal"] = rowDetail["GoodsCostTotal"];
                dr["HandZeroCost"] = rowDetail["HandZeroCost"];

                // Price and Total come from the tax helper's Price and disMoney values. This bill
                // type writes no tax or N-prefixed amount columns.
                dr["Price"] = taxHelper.Price;
                dr["Total"] = taxHelper.disMoney;

                //仓库STypeId
                dr["STypeId"] = rowDetail["STypeId"];
                dr["UnitId"] = taxHelper.baseUnitId;
                dr["NUnitId"] = taxHelper.nUnitID;
                dr["NQty"] = taxHelper.nQty;
                dr["UnitRate"] = taxHelper.unitRate;
                dr["NUnitMsg"] = rowDetail["NUnitMsg"];
                dr["MUnitId"] = taxHelper.MUnitID;
                dr["MQty"] = taxHelper.MQty;
                dr["MUnitRate"] = taxHelper.MUnitRate;
                dr["MUnitMsg"] = rowDetail["MUnitMsg"];
                // MPrice is copied from the source row instead of being computed from the unit
                // rate.
                dr["MPrice"] = rowDetail["MPrice"];
                dr["CargoId"] = rowDetail["CargoId"];
                dr["ItemId"] = rowDetail["ItemId"];
                dr["IsCombined"] = rowDetail["IsCombined"];
                dr["ShowOrder"] = 0;
                // contractid is copied only when the source row's table has that column, since
                // reading an absent column from a DataRow throws.
                if (rowDetail.Table.Columns.Contains("contractid"))
                {
                    dr["contractid"] = rowDetail["contractid"];
                }
                returnDetialTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// 设置移库表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="addDataParam"></param>
        /// <param name="detail"></param>
        /// <param name="rowDetail"></param>
        /// <param name="returnDetialTable"></param>
        /// <param name="raldalinProduct"></param>
        /// <param name="unitTable"></param>
        /// <param name="goodsBatches"></param>
        public virtual void SetTBType_MoveBill(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail, DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            string remark = "";
            DataRow rowUnitInfo = null;
            foreach (GoodsBatchQuery goods in goodsBatches)
            {
                remark = detail.remark;

                // Here the override also requires a ReceiptOrder. The update flag is OR-ed only
                // when the quantity actually differs, not for every batch-tracked product as in
                // the other methods.
                if (raldalinProduct.IsJobNumber == 1 && addDataParam.OrderInOrOut == EnumUpInOrOut.ReceiptOrder)
                {
                    if (!goods.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        detail.qty = goods.qty.ToString();
                        detail.assQty = goods.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                        addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || goods.productIsUpdate;
                    }
                }

                // No tax helper is built for this bill type. rowUnitInfo is read only for the
                // auxiliary unit id and rate below.
                rowUnitInfo = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
                DataRow dr = returnDetialTable.NewRow();
                // Price comes from the source row and drives both Total and MPrice.
                var price = rowDetail["Price"].ToDecimalIfNull();
                dr["BillNumberId"] = rowDetail["BillNumberId"];
                dr["PtypeId"] = rowDetail["PtypeId"];
                dr["KTypeId"] = rowDetail["KTypeId"];
                dr["PTypeId"] = rowDetail["PTypeId"];
                // Qty is the batch quantity itself, not a value recomputed by a helper.
                dr["Qty"] = goods.qty;
                dr["Price"] = price;
                // Total is price times batch quantity kept to two places. For example, price 2.5 ×
                // qty 3 gives 7.50.
                dr["Total"] = (price * goods.qty).ToKeepDecimalPlaces(2);
                dr["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                dr["isUnit2"] = rowDetail["isUnit2"];
                if (rowDetail["IfSerial"].ToBoolean(false))
                {
                    dr["Serial"] = GetSerial(db, 1, detail.serialNo, goods, rowDetail["STypeID"].ToString());
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || goods.productIsUpdate;
                }
                else
                {
                    dr["Serial"] = "";
                }

                dr["InputCostPrice"] = rowDetail["InputCostPrice"];

                dr["GoodsNumber"] = goods.JobNumber;
                dr["ProduceDate"] = goods.OutFactoryDate;
                dr["ValidDate"] = goods.UsefulEndDate;

                dr["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];
                dr["GoodsCostPrice"] = goods.price;
                dr["HandZeroCost"] = rowDetail["HandZeroCost"];

                //仓库STypeId
                dr["STypeID"] = rowDetail["STypeID"];
                //调出仓库STypeId
                dr["KTypeId"] = rowDetail["KTypeId"];
                //调入仓库STypeId
                dr["KTypeId2"] = rowDetail["KTypeId2"];

                dr["UnitId"] = rowDetail["UnitId"];
                dr["NUnitId"] = rowDetail["NUnitId"];
                // NQty converts the batch quantity by dividing it by the source UnitRate, so 24
                // with rate 12 gives 2. A rate of 0 or below yields 0 instead of dividing by zero.
                dr["NQty"] = rowDetail["UnitRate"].ToDecimalIfNull() > 0 ? goods.qty / rowDetail["UnitRate"].ToDecimalIfNull() : 0;
                dr["UnitRate"] = rowDetail["UnitRate"];
                dr["NUnitMsg"] = rowDetail["NUnitMsg"];
                dr["MUnitId"] = rowUnitInfo["UnitsId"].ToString();
                // MQty takes the detail's assQty, which equals the batch quantity only when the
                // override above fired.
                dr["MQty"] = detail.assQty;
                dr["MUnitRate"] = rowUnitInfo["UnitRate"].ToDecimalIfNull();
                dr["MUnitMsg"] = rowDetail["MUnitMsg"];
                // For example, price 5 × rate 12 gives 60.00.
                dr["MPrice"] = (price * rowUnitInfo["UnitRate"].ToDecimalIfNull()).ToKeepDecimalPlaces(2);

                // Separate in and out cargo ids are carried for the move instead of a single
                // CargoId.
                dr["Incargoid"] = rowDetail["Incargoid"];
                dr["Outcargoid"] = rowDetail["Outcargoid"];

                dr["ItemId"] = rowDetail["ItemId"];
                dr["IsCombined"] = rowDetail["IsCombined"];

                dr["AllotID"] = rowDetail["AllotID"];
                dr["Showorder"] = 0;
                // The presence of ProjectId1 alone decides whether both ProjectId1 and ProjectId2
                // are copied.
                if (rowDetail.Table.Columns.Contains("ProjectId1"))
                {
                    dr["ProjectId1"] = rowDetail["ProjectId1"];
                    dr["ProjectId2"] = rowDetail["ProjectId2"];
                }
                returnDetialTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// 构造格式特性：获取组装拆卸单表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="detail"></param>
        /// <param name="rowDetail"></param>
        /// <returns></returns>
        public virtual void  SetTBType_DissBill(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail, DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            string remark = "";
            DataRow rowUnitInfo = null;
            // ioType marks the row direction: a ReceiptOrder gives "O" and any other OrderInOrOut
            // value gives "I". It sets InOrOut and chooses the cost price source below.
            var ioType = addDataParam.OrderInOrOut == EnumUpInOrOut.ReceiptOrder ? "O" : "I";
            foreach (GoodsBatchQuery goods in goodsBatches)
            {
                remark = detail.remark;

                if (raldalinProduct.IsJobNumber == 1)
                {
                    // Only receipt orders let a batch quantity rewrite the detail, but the update
                    // flag is OR-ed for every batch-tracked product in either direction.
                    if (addDataParam.OrderInOrOut == EnumUpInOrOut.ReceiptOrder)
                    {
                        if (!goods.qty.Equals(detail.qty.ToDecimalIfNull()))
                        {
                            detail.qty = goods.qty.ToString();
                            detail.assQty = goods.qty.ToString();
                            detail.assUnit = detail.unit;
                            detail.unitRate = "1";
                        }
                    }
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || goods.productIsUpdate;
                }

                rowUnitInfo = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
                IxsaVanOrderTaxHelper taxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, rowUnitInfo);

                DataRow dr = returnDetialTable.NewRow();
                //类型一样
                var price = rowDetail["Price"].ToDecimalIfNull();
                dr["BillNumberID"] = rowDetail["BillNumberID"];
                dr["PTypeId"] = rowDetail["PTypeId"];
                // Qty, CostPrice and Total come from the tax helper. Total uses its Money value,
                // not the disMoney used by the purchase methods.
                dr["Qty"] = taxHelper.qty;
                dr["CostPrice"] = taxHelper.Price;
                dr["Total"] = taxHelper.Money;
                dr["InOrOut"] = ioType;

                dr["MakeDate"] = rowDetail["BillDate"];
                dr["Comment"] = OrderImportUtil.SubOrderCommentLength(remark, 255);
                dr["intisUnitTow"] = rowDetail["IsUnit2"];

                if (rowDetail["IfSerial"].ToBoolean(false))
                {
                    dr["Serial"] = GetSerial(db, 1, detail.serialNo, goods, rowDetail["STypeID"].ToString());
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || goods.productIsUpdate;
                }
                else
                {
                    dr["Serial"] = "";
                }
                dr["InputCostPrice"] = rowDetail["InputCostPrice"];

                dr["GoodsNumber"] = goods.JobNumber;
                dr["ProduceDate"] = goods.OutFactoryDate;
                dr["ValidDate"] = goods.UsefulEndDate;

                dr["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];
                // For "O" rows the cost comes from the batch's price, and for "I" rows from the
                // source row's GoodsCostPrice.
                dr["GoodsCostPrice"] = ioType == "O" ? goods.price : rowDetail["GoodsCostPrice"];
                dr["HandZeroCost"] = rowDetail["HandZeroCost"];

                dr["KTypeId"] = rowDetail["KtypeID"];//仓库
                dr["STypeId"] = rowDetail["STypeId"];


                dr["CargoId"] = rowDetail["CargoId"];
                dr["ItemId"] = rowDetail["ItemId"];
                dr["IsCombined"] = rowDetail["IsCombined"];


                dr["NQty"] = taxHelper.nQty;
                dr["UnitRate"] = taxHelper.unitRate;

                dr["MUnitId"] = taxHelper.MUnitID;
                dr["MUnitRate"] = taxHelper.MUnitRate;
                dr["MQty"] = taxHelper.MQty;
                // CurMSalePrice is filled from the helper's MPrice. No other M-prefixed price
                // column is written for this bill type.
                dr["CurMSalePrice"] = taxHelper.MPrice;

                // ShowOrder is kept from the source row instead of being reset to 0 as in the
                // other methods.
                dr["ShowOrder"] = rowDetail["ShowOrder"];

                returnDetialTable.Rows.Add(dr);
            }
        }
        #endregion 构造单据格式特性：获取调拨单表和出库单

        #region 构造单据格式特性：获取退库单表

        /// <summary>
        /// 构造格式特性：获取退库单表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="detail"></param>
        /// <param name="rowDetail"></param>
        /// <returns></returns>
        public virtual void SetTbType_GiveMe(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail, DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            string remark = "";
            DataRow rowUnitInfo = null;
            foreach (GoodsBatchQuery goods in goodsBatches)
            {
                remark = detail.remark;

                if (raldalinProduct.IsJobNumber == 1)
                {
                    if (!goods.qty.Equals(detail.qty.ToDecimalIfNull()))
                    {
                        detail.qty = goods.qty.ToString();
                        detail.assQty = goods.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || goods.productIsUpdate;
                }

                rowUnitInfo = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
                DataRow dr = returnDetialTable.NewRow();
                IxsaVanOrderTaxHelper taxHelper = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, rowUnitInfo);
                //类型一样
                dr["DbName"] = "GivemeBill";
                dr["BillNumberID"] = rowDetail["BillNumberID"];
                dr["KTypeId"] = rowDetail["KtypeID"];
                dr["PTypeId"] = rowDetail["PTypeId"];

                dr["Qty"] = taxHelper.qty;
                // Comment keeps the source row's comment. When the detail remark is not empty, a
                // label and the remark are appended, so source "A" with an empty remark stays "A".
                // A null source comment becomes an empty prefix.
                dr["Comment"] = rowDetail["Comment"]?.ToString()+(detail.remark.IsNullOrEmpty() ? "" : " 回写：" + detail.remark);
                dr["intIsUnit2"] = rowDetail["IsUnit2"];
                // Serial gets a quantity of 0 unless IfSerial is true, in which case it uses the
                // tax helper's qty, not detail.qty.
                dr["Serial"] = GetSerial(!(rowDetail["IfSerial"].ToBoolean(false)) ? 0 : taxHelper.qty, detail.serialNo);
                dr["InputCostPrice"] = rowDetail["InputCostPrice"];

                // Null production and expiry dates are stored as empty strings.
                dr["ProduceDate"] = detail.manufactureDate ?? "";
                dr["ValidDate"] = detail.validityDate ?? "";

                // GoodsNumber carries the detail's batch number only when the source row's
                // IfUseGoodsNum is true. Otherwise it is empty.
                if (rowDetail["IfUseGoodsNum"].ToBoolean(false))
                {
                    dr["GoodsNumber"] = detail.batchNumber;
                }
                else
                {
                    dr["GoodsNumber"] = "";
                }

                dr["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];
                dr["GoodsCostPrice"] = rowDetail["GoodsCostPrice"];
                dr["HandZeroCost"] = rowDetail["HandZeroCost"];

                //仓库STypeId
                dr["STypeId"] = rowDetail["STypeId"];

                dr["UnitId"] = taxHelper.baseUnitId;
                dr["NUnitId"] = taxHelper.nUnitID;
                dr["NQty"] = taxHelper.nQty;
                dr["UnitRate"] = taxHelper.unitRate;
                dr["NUnitMsg"] = rowDetail["NUnitMsg"];
                dr["MUnitId"] = taxHelper.MUnitID;
                dr["MQty"] = taxHelper.MQty;
                dr["MUnitRate"] = taxHelper.MUnitRate;
                dr["MUnitMsg"] = rowDetail["MUnitMsg"];
                dr["CargoId"] = rowDetail["CargoId"];
                // ItemId is forced to 0 instead of being copied from the source row.
                dr["ItemId"] = 0;
                dr["IsCombined"] = rowDetail["IsCombined"];
                dr["ShowOrder"] = 0;

                returnDetialTable.Rows.Add(dr);
            }
        }
        
      
        #endregion 构造单据格式特性：获取退库单表
    }
}
