/*
 * Builds the detail rows that are written back to the ERP for one WMS order callback.
 * GetDetialTableByOrder settles the bill type, then calls GetReturnTable, which returns an empty
 * table shaped like that type's database table type and subscribes that type's row writers to
 * SyncEvent, SyncEvent2 and SyncEvent3. Each callback detail is then matched to a row of the ERP
 * detail table. Unmatched details go to AddNewDetail and flag the order for product update.
 * Matched details get a warehouse and a batch list and are handed to SyncEvent, whose writers,
 * such as SetTBType_Sale and SetTBType_SaleBack, add one row per batch to the returned table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Msg.Push;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : V992.WMS
    {
        /// <summary>
        /// 获取要插入ERP订单的详情表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="product"></param>
        /// <param name="shopId"></param>
        /// <param name="addDataParam"></param>
        /// <param name="productRelations"></param>
        /// <param name="unitTable"></param>
        /// <returns></returns>
        public virtual DataTable GetDetialTableByOrder(IDataBase db, IProduct product, int shopId, AddDataParam addDataParam,
                                              List<RaldalinProductRelations> productRelations, DataTable unitTable)
        {
            // dlyndx is the bill index table, and only its first row's Kid is read, in the batch
            // consistency check below. detialTable holds the ERP's existing detail rows, which
            // callback details are matched against.
            DataTable dlyndx = addDataParam.ErpDataSet.Tables[WMS.indexTableName];
            DataTable detialTable = addDataParam.ErpDataSet.Tables[detailTableName];
            List<ParamCallBackDetail> detials = addDataParam.ParamCallBack.detail;
            ParamConfig erpConfig = new ParamConfig();
            KtypeInfo ktypeInfo = new KtypeInfo();
            DataRow newRow = null;
            RaldalinProductRelations raldalinProduct = null;

            // The bill type chooses both the return table's shape and which writers are
            // subscribed. The two exchange order types are mapped onto the plain sale or purchase
            // type so they reuse those tables and writers.
            string erpVchType = addDataParam.ErpVchType;

            //如果是换货
            if (addDataParam.UpOderType == EnumUpOrderType.销售换货单)
            {
                erpVchType = WMS.SaleBilltype;
            }
            if (addDataParam.UpOderType == EnumUpOrderType.采购换货单)
            {
                erpVchType = WMS.BuyBilltype;
            }
            // This must run before the loop because it also subscribes the writers that SyncEvent
            // invokes for matched details.
            var returnDetialTable = GetReturnTable(db, erpVchType);
            var batchs = new List<GoodsBatchQuery>();//商品批次信息

            //出库订单内码
            List<string> billids = new List<string>();  //区分入出库订单批次是否变更使用的订单内码
            // Only inbound orders read the bill id list, so for outbound orders billids stays
            // empty. The ext config entry holds a comma separated string, so "101,102" gives the
            // two ids "101" and "102".
            if (addDataParam.OrderInOrOut == EnumUpInOrOut.入库订单)
            {
                //取出订单内码
                RaldalinExtConfig t_ext = addDataParam.ParamCallBack.RaldalinConfig.ExtInfo.Find(p => p.KeyWord == EnumIdentification.UpInOutOrderBillKids.ToString());
                if (t_ext != null && !t_ext.KeyValue.IsNullOrWhiteSpace())
                {
                    billids = t_ext.KeyValue.Split(',').ToList();
                }
            }

            string sqlwhere = "";
            // For purchase orders and their returns, every row lookup below is narrowed by
            // inorout: 'O' for an outbound order and 'I' otherwise.
            if (addDataParam.UpOderType == EnumUpOrderType.采购订单 || addDataParam.UpOderType == EnumUpOrderType.采购订单退单)
            {
                sqlwhere = " and inorout='" + (addDataParam.OrderInOrOut == EnumUpInOrOut.出库订单 ? "O" : "I") + "'";
            }


            // isSetDate decides whether products without batch tracking carry the callback's
            // production and expiry dates or blank dates.
            bool isSetDate = this.IsSetDate(addDataParam.ParamCallBack.RaldalinConfig.ExtInfo); ;//是否设置有效期

            bool isGift = false;
            foreach (var detail in detials)
            {
                // The first relation whose shop SKU matches is used. A missing relation, a
                // relation with no ERP product id, or one with no unit throws WMSException with
                // code -2, which ends the whole call without returning a table.
                raldalinProduct = productRelations.Where(p => p.EcShopSkuNo == detail.skuNo).FirstOrDefault();
                if (raldalinProduct == null || raldalinProduct.ERPType.IsNullOrEmpty())
                {
                    throw new WMSException(-2,
                                                "未在ERP中找到商品[" + detail.skuNo + "]相关单位信息！");
                }

                if (raldalinProduct.unit.IsNullOrEmpty())
                {
                    throw new WMSException(-2,
                                                "未找到商品[" + raldalinProduct.ErpProductName + "]相关单位信息！");
                }

                isGift = IWMS.GoodsIsGift(detail.goodsStatus);
                //增加备注
                string remark = detail.remark;

                // The row lookup runs in up to three steps, and each step keeps the gift flag and
                // the inorout filter. The first step matches the order line id (the fallback is 0)
                // together with the ERP product id. The second matches the product code and the
                // callback's auxiliary unit name. The third matches the product code alone.
                newRow = detialTable.Select(string.Format("OrderId={0} and PtypeId='{1}' and IsGift={2} ", detail.erpdetailId.ToInt32IfNull(0), raldalinProduct.ERPType, isGift ? 1 : 0) + sqlwhere).FirstOrDefault();
                if (newRow == null)//已录入商品，并未生产订单明细
                {
                    //不存在普通分类中，可能被助排行分成新行中
                    newRow = detialTable.Select(string.Format("PUserCode='{0}' and SaleUnitName='{1}' and IsGift={2} ", raldalinProduct.ErpProductNo, detail.assUnit, isGift ? 1 : 0) + sqlwhere).FirstOrDefault();
                }
                // This last step ignores the unit, so it takes whichever row the table returns
                // first for that product code and gift flag.
                if (newRow == null)//已录入商品，并未生产订单明细
                {
                    //不存在普通分类中，可能被助排行分成新行中
                    newRow = detialTable.Select(string.Format("PUserCode='{0}' and IsGift={1} ", raldalinProduct.ErpProductNo, isGift ? 1 : 0) + sqlwhere).FirstOrDefault();
                }

                // A detail with no matching row is added through AddNewDetail and not through a
                // writer. The order is flagged for product update with a message, and the later
                // details are still processed.
                if (newRow == null)
                {
                    this.AddNewDetail(db, shopId, addDataParam, detail, returnDetialTable, raldalinProduct, unitTable);
                    addDataParam.IsUpdateProuct = true;
                    addDataParam.Message = "有新增商品";
                }
                else
                {
                    // KtypeID and CargoId are overwritten from the matched row on each pass, so an
                    // earlier detail's warehouse is not carried over unless the configuration
                    // lookup below replaces it.
                    ktypeInfo.KtypeID = newRow["KTypeID"].ToString();
                    ktypeInfo.CargoId = newRow["CargoId"].ToString();

                    // If the detail's warehouse code differs from the callback header's or from
                    // the matched row's kUserCode, the warehouse is resolved from the shop's
                    // configuration. The row's KtypeID is passed in as the bill warehouse.
                    if (detail.storageNo != addDataParam.ParamCallBack.storageNo || detail.storageNo != newRow["kUserCode"].ToString())
                    {
                        erpConfig.shopId = shopId;
                        erpConfig.storageNo = detail.storageNo;
                        erpConfig.erpBillKtypeId = ktypeInfo.KtypeID;
                        ktypeInfo = this.GetErpConfig(db, erpConfig, addDataParam.ParamCallBack.RaldalinConfig).KtypeInfo;
                    }

                    // A fresh list for each detail means batches from a previous detail are never
                    // passed to the writers.
                    batchs = new List<GoodsBatchQuery>();
                    // For batch-tracked products, GetGoodsBatchInfoList supplies the batches for
                    // outbound orders and for inbound transfers, and for other inbound bills the
                    // list stays empty. Products without batch tracking get one batch built here.
                    if (raldalinProduct.IsJobNumber == 1)
                    {
                        if (addDataParam.OrderInOrOut == EnumUpInOrOut.入库订单 &&
                            addDataParam.ErpVchType == WMS.TransferOrderBilltype)
                        {
                            //取规则设定的商品批次模式
                            BillGoodsBatchTypeEnum billGoodsBatchType = BillGoodsBatchTypeEnum.约束模式;
                            // The batch mode starts as 约束模式 and is replaced by the transfer rule's
                            // setting when that setting exists and is not empty, with 约束模式 given
                            // to ToEnum as its default.
                            var upOrderSetupModel = GetUpOrderConfig(db, shopId, TransferOrderBilltype, 2);
                            if (upOrderSetupModel != null && !upOrderSetupModel.BillGoodsBatchType.IsNullOrEmpty())
                            {
                                billGoodsBatchType = upOrderSetupModel.BillGoodsBatchType.ToEnum(BillGoodsBatchTypeEnum.约束模式);
                            }

                            // In 约束模式 the order is flagged and the detail's remark is marked when
                            // no bill ids were configured, or when the first index row's Kid is
                            // among them. The remark is changed on the detail object itself, so
                            // the writers copy the marked text.
                            if (billGoodsBatchType == BillGoodsBatchTypeEnum.约束模式)
                            {
                                if (billids == null || billids.Count == 0)
                                {
                                    addDataParam.IsUpdateProuct = true;
                                    addDataParam.Message = "商品入出库批次不一致，请确认";
                                    detail.remark += "出入库批次不一致";
                                }
                                else
                                {
                                    if (billids.Where(p => p == dlyndx.Rows[0]["Kid"].ToString()).Any())
                                    {
                                        addDataParam.IsUpdateProuct = true;
                                        addDataParam.Message = "商品入出库批次不一致，请确认";
                                        detail.remark += "出入库批次不一致";
                                    }
                                }
                            }


                            // ErpVchType is passed here as the bill type number, not the remapped
                            // erpVchType, with 0 as the ToInt32IfNull fallback.
                            batchs = GetGoodsBatchInfoList(db, shopId, newRow, addDataParam.ParamCallBack.orderTypeCode, addDataParam.ErpVchType.ToInt32IfNull(0), detail);
                        }
                        else
                        {
                            if (addDataParam.OrderInOrOut == EnumUpInOrOut.出库订单)
                            {
                                batchs = GetGoodsBatchInfoList(db, shopId, newRow, addDataParam.ParamCallBack.orderTypeCode, addDataParam.ErpVchType.ToInt32IfNull(0), detail);
                            }
                        }
                    }
                    else
                    {
                        // One batch with no batch number covers the detail's whole quantity,
                        // priced at the matched row's GoodsCostPrice. For example, qty "5" on a
                        // row with GoodsCostPrice 12.5 gives one batch of 5 at 12.5.
                        batchs.Add(new GoodsBatchQuery()
                        {
                            JobNumber = "",
                            OutFactoryDate = isSetDate ? detail.manufactureDate : "",
                            UsefulEndDate = isSetDate ? detail.validityDate : "",
                            ptypeId = raldalinProduct.ERPType,
                            ktypeId = ktypeInfo.KtypeID,
                            qty = detail.qty.ToDecimalIfNull(0),
                            price = newRow["GoodsCostPrice"].ToDecimalIfNull(0)
                        });
                    }

                    // The resolved warehouse is written back onto the matched row because the
                    // writers read KtypeID and CargoId from rowDetail, not from ktypeInfo.
                    newRow["KTypeID"] = ktypeInfo.KtypeID;
                    newRow["CargoId"] = ktypeInfo.CargoId;

                    // For bill types that subscribe no writer, such as the combination sale types,
                    // matched details add no rows.
                    if (SyncEvent != null)
                    {
                        SyncEvent(db, shopId, addDataParam, detail, newRow, returnDetialTable, raldalinProduct, unitTable, batchs);
                    }
                }

            }
            //增加排序
            this.SetTabelShowOrder(returnDetialTable, "ShowOrder");
            // Before this return, SetTabelShowOrder is applied to the ShowOrder column, which the
            // writers shown here leave at 0.
            return returnDetialTable;
        }

        /// <summary>
        /// Maps a bill type to a database table type name and subscribes that type's writers.
        /// SyncEvent writes rows for matched details, and SyncEvent2 and SyncEvent3 are added only
        /// where the type lists them. Subscriptions use +=, so every call adds another set of
        /// handlers to the same events.
        /// </summary>
        public DataTable GetReturnTable(IDataBase db, string erpVchType)
        {
            var returnTableName = "";
            var returnTableSql = "";

            switch (erpVchType)
            {
                case SaleBilltype://销售
                    returnTableName = "TBType_Sale";
                    SyncEvent += SetTBType_Sale;
                    SyncEvent2 += GetNewTBType_Sale;
                    SyncEvent3 += AddTBType_Sale;
                    break;
                case SaleOrderReturnBilltype://退货
                    returnTableName = "TBType_SaleBack";
                    SyncEvent += SetTBType_SaleBack;
                    SyncEvent2 += GetNewTBType_SaleBack;
                    SyncEvent3 += AddTBType_SaleBack;
                    break;
                case BuyBilltype://采购
                    returnTableName = "TbType_Buy";
                    SyncEvent += SetTbType_Buy;
                    SyncEvent2 += GetNewTbType_Buy;
                    SyncEvent3 += AddTbType_Buy;
                    break;
                case "6"://采购退回
                    returnTableName = "TbType_BuyBack";
                    SyncEvent += SetTbType_BuyBack;
                    SyncEvent2 += GetNewTbType_BuyBack;
                    SyncEvent3 += AddTbType_BuyBack;
                    break;
                case OtherInOrderVchtype://其它入库单
                case OtherOutOrderVchtype://其它出库单
                    returnTableName = "TBType_OtherInOutBill";
                    SyncEvent += SetTBType_OtherInOutBill;
                    SyncEvent2 += GetNewTBType_OtherInOutBill;
                    SyncEvent3 += AddTBType_OtherInOutBill;
                    break;
                case TransferOrderBilltype://普通调拨
                    returnTableName = "TBType_MoveBill";
                    SyncEvent += SetTBType_MoveBill;
                    SyncEvent3 += AddTBType_MoveBill;
                    break;
                // This transfer type reuses the ordinary transfer's SetTBType_MoveBill writer but
                // has its own AddTBType_MoveBjBill handler.
                case TransferOrderBilltype2://倍戒调拨单
                    returnTableName = "TBType_MoveBjBill";
                    SyncEvent += SetTBType_MoveBill;
                    SyncEvent3 += AddTBType_MoveBjBill;
                    break;
                case DisAndAssVchtype://装拆单
                    returnTableName = "TBType_DissBill";
                    SyncEvent += SetTBType_DissBill;
                    SyncEvent3 += AddTBType_DissBill;
                    break;
                case ReceiveOrderVchtype://领用
                    returnTableName = "TbType_GiveMe";
                    SyncEvent += SetTbType_GiveMe;
                    SyncEvent3 += AddTbType_GiveMe;
                    break;
                case SaleGoodsExchangeType://销售换货
                    returnTableName = "TBType_SaleGoodsExchange";
                    SyncEvent += SetTBType_SaleGoodsExchange;
                    SyncEvent3 += AddTBType_SaleGoodsExchange;
                    break;

                // Both stock-point transfer directions share one table type and one pair of
                // writers.
                case StypeTransferInBilltype://主仓入分仓
                case StypeTransferOutBilltype://分仓入主仓
                    returnTableName = "TBType_STypeMoveBill";
                    SyncEvent += SetTBType_STypeMoveBill;
                    SyncEvent3 += AddTBType_STypeMoveBill;
                    break;
                // The four entrust and be-entrusted bill types share the TbType_Commission table
                // type and its writers.
                case EntrustOutBackBillType://委托退还
                case BeEntrustInBillType://受托入库
                case EntrustOutBillType://委托出库
                case BeEntrustInBackBillType://受托退还
                    returnTableName = "TbType_Commission";
                    SyncEvent += SetTbType_Commission;
                    SyncEvent2 += GetNewTBType_Commission;
                    SyncEvent3 += AddTbType_Commission;
                    break;
                case GiveOrderVchtype://赠品
                    returnTableName = "TBType_Give";
                    SyncEvent += SetTBType_Give;
                    SyncEvent3 += AddTBType_Give;
                    break;
                // The two combination sale types only set a table name and subscribe no writer.
                case "12"://销售组合单
                    returnTableName = "TBType_CombinationSale";
                    break;

                case CombinationProductSaleReturnType:
                    returnTableName = "TBType_CombinationSaleBack";
                    break;
                default:
                    break;
            }

            // Declaring a variable of the user-defined table type and selecting from it returns
            // zero rows with exactly that type's columns. For example, SaleBilltype gives "declare
            // @p1 dbo.TBType_Sale; select * from @p1".
            returnTableSql = "declare @p1 dbo." + returnTableName + "; select * from @p1";

            return db.GetDataTable(returnTableSql);
        }

        /// <summary>
        /// Writes one sales detail row per batch. The order's row supplies ids, the warehouse and
        /// the bill, while IxsaVanOrderTaxHelper supplies quantity, price and tax in the base,
        /// auxiliary and main units.
        /// </summary>
        public void SetTBType_Sale(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail,
             DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {

            // The remark is re-read from the detail for each batch, so it includes any marking the
            // caller added for an inconsistent batch.
            var remark = "";
            DataRow unitRow = null;
            foreach (var batch in goodsBatches)
            {
                remark = detail.remark;
                // For batch-tracked products, a batch quantity that differs from the detail's
                // quantity is written into the detail in the base unit, with rate 1, so the tax
                // helper prices just this batch. Because the detail itself changes, each batch is
                // compared with the previous batch's quantity: a qty of 10 with batches 6 and 4
                // becomes 6 and then 4.
                if (raldalinProduct.IsJobNumber == 1)
                {
                    if (!batch.qty.Equals(detail.qty.ToDecimalIfNull(0)))//数量不一致，按批次的来
                    {
                        detail.qty = batch.qty.ToString();
                        detail.assQty = batch.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";//数据源主单位与辅助单位转换系数
                    }
                    // IsUpdateProuct is combined with OR, so once it is true it stays true.
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || batch.productIsUpdate;
                }
                // The unit row is looked up after the rewrite, so it matches any changed unit on
                // the detail.
                unitRow = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });

                DataRow erptNewRow = returnDetialTable.NewRow();
                // A new helper is built for each batch from the rewritten detail, the matched row
                // and the unit row. All quantity, price and tax columns below, in the base,
                // auxiliary and main units, come from it.
                IxsaVanOrderTaxHelper ixsaVanOrderTax = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, unitRow);
                erptNewRow["BillNumberId"] = rowDetail["BillNumberId"];
                // The product id comes from the relation, while ids of the bill, order line, item
                // and entry come from the matched row.
                erptNewRow["PtypeId"] = raldalinProduct.ERPType;
                erptNewRow["Qty"] = ixsaVanOrderTax.qty;
                erptNewRow["SalePrice"] = ixsaVanOrderTax.Price;
                erptNewRow["Discount"] = ixsaVanOrderTax.disCount;
                erptNewRow["DiscountPrice"] = rowDetail["DiscountPrice"];
                erptNewRow["Jobnumber"] = "";
                erptNewRow["Total"] = ixsaVanOrderTax.disMoney;
                // OutFactoryDate takes the callback's bill date, and the batch's own production
                // date goes to ProduceDate below.
                erptNewRow["OutFactoryDate"] = addDataParam.ParamCallBack.billDate;
                erptNewRow["TaxPrice"] = ixsaVanOrderTax.TaxedPrice;
                erptNewRow["TaxTotal"] = ixsaVanOrderTax.TaxedMoney;
                // The remark is passed to SubOrderCommentLength with 255 as the length argument.
                erptNewRow["Comment"] = OrderImportUtil.SubOrderCommentLength(remark,255);//备注
                erptNewRow["OrderID"] = rowDetail["OrderID"];
                erptNewRow["intisUnitTow"] = "0";
                // A serial is built only for rows whose IfSerial is true, from the callback's
                // serial text, this batch and the row's STypeID.
                if (rowDetail["IfSerial"].ToBoolean(false))
                {
                    erptNewRow["Serial"] = GetSerial(db, 1, detail.serialNo, batch, rowDetail["STypeID"].ToString());
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || batch.productIsUpdate;
                }
                else
                {
                    erptNewRow["Serial"] = "";
                }
                // The batch number, dates and cost price come from the batch, so rows for
                // different batches of one detail differ in these columns.
                erptNewRow["GoodsNumber"] = batch.JobNumber;
                erptNewRow["ProduceDate"] = batch.OutFactoryDate;
                erptNewRow["ValidDate"] = batch.UsefulEndDate;
                erptNewRow["GoodsBTypeID"] = "";
                erptNewRow["GoodsCostPrice"] = batch.price;
                erptNewRow["HandZeroCost"] = "0";
                erptNewRow["Tax"] = ixsaVanOrderTax.tax;
                erptNewRow["SaleTotal"] = ixsaVanOrderTax.SaleTotal;
                erptNewRow["KTypeID"] = rowDetail["KtypeID"];
                erptNewRow["CargoId"] = rowDetail["CargoId"];
                erptNewRow["STypeID"] = rowDetail["STypeID"];
                erptNewRow["TaxMoney"] = ixsaVanOrderTax.TaxMoney;
                erptNewRow["NSalePrice"] = ixsaVanOrderTax.NSalePrice;
                erptNewRow["NSaleTotal"] = ixsaVanOrderTax.NSaleTotal;
                erptNewRow["NDiscountPrice"] = ixsaVanOrderTax.NDiscountPrice;
                erptNewRow["NTotal"] = ixsaVanOrderTax.NTotal;
                erptNewRow["NTaxPrice"] = ixsaVanOrderTax.NTaxPrice;
                erptNewRow["NTaxTotal"] = ixsaVanOrderTax.NTaxTotal;
                erptNewRow["NTaxMoney"] = ixsaVanOrderTax.NTaxMoney;
                erptNewRow["UnitId"] = ixsaVanOrderTax.baseUnitId;
                erptNewRow["NUnitId"] = ixsaVanOrderTax.nUnitID;
                erptNewRow["NQty"] = ixsaVanOrderTax.nQty;
                erptNewRow["UnitRate"] = ixsaVanOrderTax.unitRate;
                erptNewRow["NUnitMsg"] = "";
                erptNewRow["MUnitId"] = ixsaVanOrderTax.MUnitID;
                erptNewRow["MQty"] = ixsaVanOrderTax.MQty;
                erptNewRow["MUnitRate"] = ixsaVanOrderTax.MUnitRate;
                erptNewRow["MUnitMsg"] = "";
                erptNewRow["MSalePrice"] = ixsaVanOrderTax.MPrice;
                erptNewRow["MDiscountPrice"] = ixsaVanOrderTax.MdisPrice;
                erptNewRow["MTaxPrice"] = ixsaVanOrderTax.MTaxedPrice;
                erptNewRow["CurMSalePrice"] = ixsaVanOrderTax.CurMSalePrice;
                erptNewRow["CurMDiscountPrice"] = ixsaVanOrderTax.CurMDiscountPrice;
                erptNewRow["CurMTaxPrice"] = ixsaVanOrderTax.CurMTaxPrice;
                erptNewRow["ItemId"] = rowDetail["ItemId"];
                erptNewRow["IsCombined"] = rowDetail["IsCombined"];
                // In sale rows the completion and invoice figures start at 0, and ID and ShowOrder
                // are also set to 0.
                erptNewRow["CompleteQTY"] = 0;
                erptNewRow["CompleteTotal"] = 0;
                erptNewRow["NCompleteTotal"] = 0;
                erptNewRow["entryCode"] = rowDetail["entryCode"];
                erptNewRow["InvoiceQty"] = 0;
                erptNewRow["InvoiceMoney"] = 0;
                erptNewRow["NInvoiceMoney"] = 0;
                erptNewRow["PriceSource"] = rowDetail["PriceSource"];
                erptNewRow["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
                erptNewRow["BeforePromoID"] = "0";
                erptNewRow["ReferPrice"] = "0";
                erptNewRow["PriceStyle"] = "0";
                erptNewRow["PromoType"] = rowDetail["PromoType"];
                erptNewRow["OMBillID"] = "0";
                erptNewRow["LendBillID"] = "0";
                erptNewRow["LendBillNumberID"] = "0";
                erptNewRow["ID"]=0;
                erptNewRow["ShowOrder"] = 0;
                erptNewRow["DiyID"] = "0";
                erptNewRow["combinationptypeid"] = rowDetail["combinationptypeid"];
                erptNewRow["pindexid"] = rowDetail["pindexid"];
                erptNewRow["ETypeID"] = rowDetail["etypeid"];
                erptNewRow["PriceDetailId"] = "0";
                erptNewRow["PriceRuleId"] = "0"; 

                returnDetialTable.Rows.Add(erptNewRow);
            }
        }

        /// <summary>
        /// Writes one sales return row per batch in the same way as SetTBType_Sale. Here more
        /// columns are copied from the matched row: product id, discount-free cost and tax, the
        /// source bill ids, and the completion and invoice figures.
        /// </summary>
        public void SetTBType_SaleBack(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail,
             DataTable returnDetialTable, RaldalinProductRelations raldalinProduct, DataTable unitTable, List<GoodsBatchQuery> goodsBatches)
        {
            DataRow unitRow = null;
            foreach (var batch in goodsBatches)
            {
                var remark = detail.remark;
                if (raldalinProduct.IsJobNumber == 1)
                {
                    // A differing batch quantity rewrites the detail just as in the sale writer,
                    // so later batches compare against the previous batch's quantity.
                    if (!batch.qty.Equals(detail.qty.ToDecimalIfNull(0)))//数量不一致，按批次的来
                    {
                        detail.qty = batch.qty.ToString();
                        detail.assQty = batch.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";//数据源主单位与辅助单位转换系数
                    }
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || batch.productIsUpdate;
                }
                unitRow = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });

                DataRow erptNewRow = returnDetialTable.NewRow();
                // As in the sale writer, a new helper for each batch supplies all the computed
                // quantity, price and tax columns.
                IxsaVanOrderTaxHelper ixsaVanOrderTax = new IxsaVanOrderTaxHelper(db, shopId).GetBackTaxHelper(detail, rowDetail, unitRow);
                erptNewRow["BillNumberId"] = rowDetail["BillNumberId"];
                erptNewRow["PtypeId"] = rowDetail["PtypeId"];
                erptNewRow["Qty"] = ixsaVanOrderTax.qty;
                erptNewRow["SalePrice"] = ixsaVanOrderTax.Price;
                erptNewRow["Discount"] = ixsaVanOrderTax.disCount;
                erptNewRow["DiscountPrice"] = ixsaVanOrderTax.disPrice;
                // JobNo and MakeDate come from the matched row, not from the batch or the
                // callback.
                erptNewRow["JobNo"] = rowDetail["jobnumber"];
                erptNewRow["Total"] = ixsaVanOrderTax.disMoney;
                erptNewRow["MakeDate"] = rowDetail["BillDate"];
                erptNewRow["TaxPrice"] = ixsaVanOrderTax.TaxedPrice;
                erptNewRow["TaxTotal"] = ixsaVanOrderTax.TaxedMoney;
                // The comment is taken from detail.remark at write time and passed to
                // SubOrderCommentLength with 255.
                erptNewRow["Comment"] = OrderImportUtil.SubOrderCommentLength(detail.remark,255);//备注
                erptNewRow["intisUnit2"] = "0";
                if (rowDetail["IfSerial"].ToBoolean(false))
                {
                    erptNewRow["Serial"] = GetSerial(db, 1, detail.serialNo, batch, rowDetail["STypeID"].ToString());
                    addDataParam.IsUpdateProuct = addDataParam.IsUpdateProuct || batch.productIsUpdate;
                }
                else
                {
                    erptNewRow["Serial"] = "";
                }
                // OldID and OldBillNumberID are copied from the matched row, which keeps the link
                // to the bill being returned, while FromBillNumberID and FromBillID are set to 0.
                erptNewRow["OldID"] = rowDetail["OldID"];
                erptNewRow["OldBillNumberID"] = rowDetail["OldBillNumberID"];
                erptNewRow["InputCostPrice"] = rowDetail["InputCostPrice"];
                // The batch number and dates come from the callback detail, not from the batch, so
                // every batch row of one detail carries the same values.
                erptNewRow["GoodsNumber"] = detail.batchNumber;
                erptNewRow["ProduceDate"] = detail.manufactureDate;
                erptNewRow["ValidDate"] = detail.validityDate;
                erptNewRow["GoodsBTypeID"] = rowDetail["GoodsBTypeID"];
                erptNewRow["GoodsCostPrice"] = rowDetail["GoodsCostPrice"];
                erptNewRow["HandZeroCost"] = rowDetail["HandZeroCost"];
                // Tax and GoodsCostPrice are copied from the matched row, while TaxMoney and the
                // other totals come from the helper.
                erptNewRow["Tax"] = rowDetail["Tax"];
                erptNewRow["SaleTotal"] = ixsaVanOrderTax.SaleTotal;
                erptNewRow["KTypeID"] = rowDetail["KtypeID"];
                erptNewRow["STypeID"] = rowDetail["Stypeid"];
                erptNewRow["FromBillNumberID"] = 0;
                erptNewRow["FromBillID"] = 0;
                erptNewRow["TaxMoney"] = ixsaVanOrderTax.TaxMoney;
                erptNewRow["NSalePrice"] = ixsaVanOrderTax.NSalePrice;
                erptNewRow["NSaleTotal"] = ixsaVanOrderTax.NSaleTotal;
                erptNewRow["NDiscountPrice"] = ixsaVanOrderTax.NDiscountPrice;
                erptNewRow["NTotal"] = ixsaVanOrderTax.NTotal;
                erptNewRow["NTaxPrice"] = ixsaVanOrderTax.NTaxPrice;
                erptNewRow["NTaxTotal"] = ixsaVanOrderTax.NTaxTotal;
                erptNewRow["NTaxMoney"] = ixsaVanOrderTax.NTaxMoney;
                erptNewRow["CargoId"] = rowDetail["CargoID"];
                erptNewRow["UnitId"] = ixsaVanOrderTax.baseUnitId;
                erptNewRow["NUnitId"] = ixsaVanOrderTax.nUnitID;
                erptNewRow["NQty"] = ixsaVanOrderTax.nQty;
                erptNewRow["UnitRate"] = ixsaVanOrderTax.unitRate;
                erptNewRow["NUnitMsg"] = rowDetail["NUnitMsg"];
                erptNewRow["MUnitId"] = ixsaVanOrderTax.MUnitID;
                erptNewRow["MQty"] = ixsaVanOrderTax.MQty;
                erptNewRow["MUnitRate"] = ixsaVanOrderTax.MUnitRate;
                erptNewRow["MUnitMsg"] = rowDetail["MUnitMsg"];
                erptNewRow["MSalePrice"] = ixsaVanOrderTax.MPrice;
                erptNewRow["MDiscountPrice"] = ixsaVanOrderTax.MdisPrice;
                erptNewRow["MTaxPrice"] = ixsaVanOrderTax.MTaxedPrice;
                erptNewRow["CurMSalePrice"] = ixsaVanOrderTax.CurMSalePrice;
                erptNewRow["CurMDiscountPrice"] = ixsaVanOrderTax.CurMDiscountPrice;
                erptNewRow["CurMTaxPrice"] = ixsaVanOrderTax.CurMTaxPrice;
                erptNewRow["ItemId"] = rowDetail["ItemId"];
                erptNewRow["IsCombined"] = rowDetail["IsCombined"];
                // The completion and invoice figures are kept from the matched row, unlike the
                // sale writer, which sets them to 0.
                erptNewRow["CompleteQTY"] = rowDetail["CompleteQTY"];
                erptNewRow["InvoiceQty"] = rowDetail["InvoiceQty"];
                erptNewRow["InvoiceMoney"] = rowDetail["InvoiceMoney"];
                erptNewRow["NInvoiceMoney"] = rowDetail["NInvoiceMoney"];
                erptNewRow["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
                erptNewRow["ReferPrice"] = rowDetail["ReferPrice"];
                erptNewRow["PriceStyle"] = rowDetail["PriceStyle"];
                erptNewRow["PromoType"] = rowDetail["PromoType"];
                erptNewRow["OMBillID"] = rowDetail["OMBillID"];
                erptNewRow["CompleteTotal"] = rowDetail["CompleteTotal"];
                erptNewRow["NCompleteTotal"] = rowDetail["NCompleteTotal"];
                erptNewRow["ID"] = 0;
                erptNewRow["ShowOrder"] = 0;
                erptNewRow["ETypeID"] = rowDetail["ETypeID"];
                erptNewRow["PriceSource"] = rowDetail["PriceSource"];
                erptNewRow["CouponCode"] = rowDetail["CouponCode"];
                returnDetialTable.Rows.Add(erptNewRow);
            }
        }
    }
}
