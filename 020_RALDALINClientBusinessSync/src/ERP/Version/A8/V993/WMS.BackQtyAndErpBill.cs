/*
 * Writes WMS callback results back into the ERP database as bills and records how much of each ERP
 * detail line has been sent back. GetUpOrderItem compares callback quantities with ERP detail
 * rows; it uses stored up-order items through SetBackQty when they exist and otherwise builds new
 * ones through SetBackQty2. In both cases, detail rows that are only partly sent back have their
 * remaining quantity rewritten for a follow-on bill. AddErpBill saves the bill in one transaction
 * and posts it in a second, separate step. SetOrderStatus writes custom fields and remarks onto an
 * existing bill, and GetNewTBType_Commission expands one detail into a zero-priced row per goods
 * batch.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryResult;

#endregion

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : V992.WMS
    {
        /// <summary>
        /// Builds one zero-priced detail row per goods batch in a clone of rowNew's table and
        /// returns that clone, so the caller decides where the rows end up. Quantity comes from
        /// detail, and the batch number, production date and validity date come from each batch. An
        /// empty goodsBatches list returns an empty table.
        /// </summary>
        public DataTable GetNewTBType_Commission(IDataBase db, DataTable unitTable, ParamCallBackDetail detail, RaldalinProductRelations raldalinProduct, DataRow rowNew, List<GoodsBatchQuery> goodsBatches)
        {
            string WMSSNCode = String.Empty;

            // Clone copies the schema only, so the returned table starts empty; each row built
            // below is copied in through ItemArray.
            DataTable dt = rowNew.Table.Clone();
            // unit fills the M* unit columns and is read without a null check, while unit2 is the
            // optional unit whose RateType is 1 and fills the N* columns.
            DataRow unit = GetUnit(raldalinProduct.ERPType, unitTable, new List<ParamCallBackDetail>() { detail });
            DataRow unit2 = unitTable.Select("ptypeid = '" + raldalinProduct.ERPType + "' and RateType=1").FirstOrDefault();
            foreach (var goodsBatch in goodsBatches)
            {
                DataRow dr = rowNew.Table.NewRow();

                dr["BillNumberId"] = rowNew["BillNumberId"];
                dr["STypeID"] = rowNew["STypeID"];
                dr["ETypeID"] = rowNew["ETypeID"];

                // For job-number products, a batch quantity that differs from the callback
                // quantity overwrites qty, assQty, assUnit and unitRate on the caller's detail
                // object. The change persists, so later batches and the caller see the last
                // batch's values.
                if (raldalinProduct.IsJobNumber == 1)
                {
                    if (!goodsBatch.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                    {
                        detail.qty = goodsBatch.qty.ToString();
                        detail.assQty = goodsBatch.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                    }
                }

                dr["PtypeId"] = rowNew["PtypeId"];
                dr["KTypeId"] = rowNew["ktypeId"];
                // Qty is the callback quantity (possibly replaced by the batch quantity above),
                // and every price, total and tax field below is set to zero.
                dr["Qty"] = detail.qty;
                dr["SalePrice"] = "0";
                dr["Discount"] = 0;
                dr["DiscountPrice"] = "0";
                dr["Jobno"] = "";
                dr["Total"] = 0;
                dr["TaxPrice"] = 0;
                dr["TaxTotal"] = 0;
                // The comment is cut to 255 characters by SubOrderCommentLength; WMSSNCode is
                // empty here, so only the assistant quantity and unit follow the prefix.
                dr["Comment"] = OrderImportUtil.SubOrderCommentLength(" 回写新增：" + detail.assQty + detail.assUnit + " " + WMSSNCode, 255);
                dr["OrderID"] = "-1";
                dr["GoodsNumber"] = goodsBatch.JobNumber;
                dr["ProduceDate"] = goodsBatch.OutFactoryDate;
                dr["ValidDate"] = goodsBatch.UsefulEndDate;
                dr["GoodsBTypeID"] = "";
                dr["GoodsCostPrice"] = "0";
                dr["HandZeroCost"] = "0";
                dr["Tax"] = 0;
                dr["SaleTotal"] = 0;
                dr["TaxMoney"] = 0;
                dr["NSalePrice"] = 0;
                dr["NSaleTotal"] = 0;
                dr["NDiscountPrice"] = 0;
                dr["NTotal"] = 0;
                dr["NTaxPrice"] = 0;
                dr["NTaxTotal"] = 0;
                dr["NTaxMoney"] = 0;
                dr["CargoId"] = rowNew["CargoId"];
                dr["UnitId"] = raldalinProduct.unitId;
                // NQty defaults to 0 and is replaced only when a RateType 1 unit exists for the
                // product.
                dr["NQty"] = 0;


                if (unit2 != null)
                {
                    dr["NUnitId"] = unit2["UnitsId"];

                    // NQty is the base quantity divided by that unit's rate, for example qty 12
                    // with UnitRate 6 gives 2. A zero or missing rate keeps NQty at 0 instead of
                    // dividing by zero.
                    dr["NQty"] = unit2["UnitRate"].ToDecimalIfNull(0) > 0 ? detail.qty.ToDecimalIfNull(0) / unit2["UnitRate"].ToDecimalIfNull(0) : 0;
                    dr["UnitRate"] = unit2["UnitRate"].ToDecimalIfNull(0);
                }

                dr["NUnitMsg"] = "";

                dr["MUnitId"] = unit["UnitsId"];
                dr["MQty"] = detail.assQty;
                dr["MUnitRate"] = unit["UnitRate"];
                dr["MUnitMsg"] = "";
                dr["MSalePrice"] = "0";
                dr["MDiscountPrice"] = "0";
                dr["MTaxPrice"] = "0";
                dr["CurMSalePrice"] = "0";
                dr["CurMDiscountPrice"] = "0";
                dr["CurMTaxPrice"] = "0";
                dr["ItemId"] = 0;
                dr["IsCombined"] = "0";
                dr["PriceSource"] = "";
                dr["ReferPrice"] = "0";
                dr["PriceStyle"] = "0";
                dr["PromoType"] = "0";
                dr["ShowOrder"] = "0";
                // This writes to the source row rowNew, not to the new row dr.
                rowNew["IsUnit2"] = 0;
                // Serials are fetched only when IsEnableSerial is the string "1"; otherwise the
                // column is left empty.
                dr["Serial"] = raldalinProduct.IsEnableSerial == "1" ? GetSerial(db, 1, detail.serialNo, goodsBatch, rowNew["STypeId"].ToString()) : "";

                dt.Rows.Add(dr.ItemArray);
            }

            return dt;
        }


        /// <summary>
        /// Validates that the ERP data set has a main table and a detail table, then loads any
        /// up-order items already stored for this ERP bill number and bill type. If such items
        /// exist they are updated through SetBackQty; if not, fresh items are built from the detail
        /// rows through SetBackQty2.
        /// </summary>
        public override List<RaldalinUpOrderItem> GetUpOrderItem(IDataBase db, int shopId, DataSet erpDataSet, AddDataParam addDataParam)
        {
            List<RaldalinUpOrderItem> orderItems = new List<RaldalinUpOrderItem>();

            DataTable dt = erpDataSet.Tables[indexTableName];
            // A missing or empty main table stops the write-back with code -2 before any detail is
            // read.
            if (dt == null || dt.Rows.Count <= 0)
            {
                throw new WMSException(-2, "保存ERP单据时，单据主表信息获取错误");
            }

            DataTable dtDetail = erpDataSet.Tables[detailTableName];
            if (dtDetail == null || dtDetail.Rows.Count <= 0)
            {
                throw new WMSException(-2, "保存ERP单据时，单据明细获取错误");
            }

            // The bill type of the first main-table row chooses which stored items match, together
            // with the callback's ERP bill number.
            List<RaldalinUpOrderItem> raldalinUpOrderItems = new RaldalinDal().GetRaldalinUpOrderItem(db, shopId, addDataParam.ParamCallBack.ERPBillNo, dt.Rows[0]["BillType"].ToString());
            List<ParamCallBackDetail> paramDetail = addDataParam.ParamCallBack.detail;
            var product = SyncFactory.GetProduct(shopId.ToString() );

            if (raldalinUpOrderItems != null && raldalinUpOrderItems.Count > 0)
            {
                orderItems = SetBackQty(db, shopId, erpDataSet, raldalinUpOrderItems, paramDetail);
            }
            else
            {
                orderItems = SetBackQty2(db, shopId, erpDataSet, paramDetail, addDataParam.IsSyncWaveOrder);
            }

            return orderItems;
        }


        /// <summary>
        /// For each stored item, sums the callback quantities whose erpdetailId matches the item.
        /// If the item still has more outstanding than this callback covers, a row with the
        /// remaining quantity is appended to the detail table. Returns the same list after setting
        /// each item's BackQty to this callback's sum.
        /// </summary>
        public virtual List<RaldalinUpOrderItem> SetBackQty(IDataBase db, int shopId, DataSet erpDataSet, List<RaldalinUpOrderItem> raldalinUpOrderItems, List<ParamCallBackDetail> paramDetail)
        {
            decimal backQty = 0;

            DataTable dtDetail = erpDataSet.Tables[detailTableName];
            DataTable dtDetail2 = erpDataSet.Tables[detailTableName2];

            foreach (var item in raldalinUpOrderItems)
            {
                // Reset for each item, so an item with no matching callback lines gets a BackQty
                // of 0.
                backQty = 0;
                var icurParamDetail = paramDetail.Where(p => p.erpdetailId == item.ErpDetailId).ToList();
                if (icurParamDetail != null && icurParamDetail.Count > 0)
                {
                    backQty = icurParamDetail.Sum(p => p.qty.ToDecimalIfNull(0));
                }

                // OriginalInfo holds the item's saved detail row as JSON; only its first row is
                // used.
                DataTable dtOriginalInfo = item.OriginalInfo.JsonToDataTable();
                if (dtOriginalInfo != null && dtOriginalInfo.Rows.Count > 0)
                {
                    DataRow dr = dtOriginalInfo.Rows[0];
                    // Remaining quantity is Qty minus the BackQty already stored minus this
                    // callback's quantity. For example, Qty 10, stored BackQty 2 and callback 5
                    // give a new row with Qty 3.
                    if (item.Qty - item.BackQty > backQty)
                    {
                        dr["Qty"] = item.Qty - item.BackQty - backQty;
                        // MQty is scaled by the same share, so MQty 20 with remaining 3 of Qty 10
                        // becomes 6. A zero Qty keeps the saved MQty unchanged.
                        dr["MQty"] = item.Qty != 0 ? dr["MQty"].ToDecimalIfNull(0) * (item.Qty - item.BackQty - backQty) / item.Qty : dr["MQty"];

                        dtDetail.Rows.Add(dr.ItemArray);
                    }
                }

                // This replaces the stored value with this callback's sum rather than adding to
                // it.
                item.BackQty = backQty;
            }

            return raldalinUpOrderItems;
        }

        /// <summary>
        /// Creates one up-order item per ERP detail row, carrying ids, units, batch data and
        /// quantities. Each item's BackQty is the sum of the callback quantities with the same
        /// detail id.
        /// </summary>
        public virtual List<RaldalinUpOrderItem> SetBackQty2(IDataBase db, int shopId, DataSet erpDataSet, List<ParamCallBackDetail> paramDetail, bool IsSyncWaveOrder)
        {
            DataTable dt = erpDataSet.Tables[indexTableName];
            DataTable dtDetail = erpDataSet.Tables[detailTableName];

            List<RaldalinUpOrderItem> orderItems = new List<RaldalinUpOrderItem>();
            // Select() returns an array of the rows, so the loop can rewrite a row's quantities
            // while it iterates.
            foreach (DataRow dr in dtDetail.Select())
            {
                RaldalinUpOrderItem orderItem = new RaldalinUpOrderItem();

                // A one-row clone is serialised to JSON before any quantity is changed, so
                // OriginalInfo keeps the full original Qty and MQty.
                var clone = dtDetail.Clone();
                clone.Rows.Add(dr.ItemArray);
                orderItem.OriginalInfo = clone.GetJsonByObj();

                orderItem.ShopId = shopId.ToString();
                orderItem.ErpOrderId = dr["BillNumberId"].ToString();
                orderItem.ErpOrderNo = dt.Rows[0]["BillCode"].ToString();
                orderItem.ErpOrderType = dt.Rows[0]["BillType"].ToString();
                orderItem.ErpDetailId = dr["Id"].ToString();
                orderItem.AtypeId = dr["AtypeId"].ToString();
                orderItem.KtypeId = dr["ktypeid"].ToString();
                orderItem.PtypeId = dr["PtypeId"].ToString();
                // Qty is the base quantity and SaleQty is MQty; both become 0 when the column is
                // null.
                orderItem.Qty = dr["Qty"].ToDecimalIfNull(0);
                orderItem.SaleQty = dr["MQty"].ToDecimalIfNull(0);
                if (paramDetail != null && paramDetail.Count > 0)
                {
                    List<ParamCallBackDetail> icurParamDetail = paramDetail.Where(p => p.erpdetailId == orderItem.ErpDetailId).ToList();
                    if (icurParamDetail != null && icurParamDetail.Count > 0)
                    {
                        orderItem.BackQty = icurParamDetail.Sum(p => p.qty.ToDecimalIfNull(0));
                    }

                    // Only wave-order syncs rewrite the detail row to the outstanding amount, and
                    // only when something is left. For example, Qty 10, MQty 20 and BackQty 4
                    // become Qty 6 and MQty 12, while a fully covered row keeps its original
                    // values.
                    if (IsSyncWaveOrder && orderItem.Qty - orderItem.BackQty > 0)
                    {
                        dr["Qty"] = orderItem.Qty - orderItem.BackQty;
                        dr["MQty"] = orderItem.Qty != 0 ? orderItem.SaleQty * (orderItem.Qty - orderItem.BackQty) / orderItem.Qty : dr["MQty"];
                    }
                }

                orderItem.Unit = dr["UnitID"].ToString();
                orderItem.SaleUnit = dr["MUnitID"].ToString();
                orderItem.UnitRate = dr["MUnitRate"].ToDecimalIfNull(0);
                orderItem.ProductType = dr["IsGift"].ToString();
                orderItem.BatchNumber = dr["GoodsNumber"].ToString();
                orderItem.ManufactureDate = dr["ProduceDate"].ToString();
                orderItem.ValidityDate = dr["ValidDate"].ToString();
                orderItem.SerialNo = dr["Serial"].ToString();

                orderItems.Add(orderItem);
            }

            return orderItems;
        }

        /// <summary>
        /// Writes custom fields and a remark onto an existing ERP bill and runs all statements as
        /// one SQL batch. Throws code -2 when the bill is missing or when there is nothing to
        /// write.
        /// </summary>
        public override bool SetOrderStatus(IDataBase db, string billNo, string erpOrderType, Dictionary<string, string> customerFields, string strRemark, int summaryOrComment)
        {
            string tableName = "BillIndex";
            // Buy and sale orders are kept in OrderIndex; every other bill type is read from and
            // updated in BillIndex.
            if (erpOrderType == BuyOrderBilltype.ToString() || erpOrderType == SaleOrderBilltype.ToString())
            {
                tableName = "OrderIndex";
            }
            string sql = "select top 1 * from " + tableName + " where  Billcode=@Number  and BillType=@BillType";
            db.AddInParam("Number", billNo);
            db.AddInParam("BillType", erpOrderType);
            var dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new WMSException(-2, "未设置单据[" + billNo + "]的信息");
            }

            // The parameters from the lookup are cleared because the batch below registers its
            // own, including a fresh BillType.
            db.ClearParam();
            sql = string.Empty;

            // Each custom field key is used directly as both a column name and a parameter name.
            if (customerFields != null && customerFields.Count > 0)
            {
                sql = "select top 1 * from Custom_BillIndex where  BillId=@BillId  and BillType=@BillType";
                db.AddInParam("BillId", dt.Rows[0]["billNumberId"]);
                db.AddInParam("BillType", erpOrderType);
                var dtCustom = db.GetDataTable(sql);
                db.ClearParam();
                if (dtCustom == null || dtCustom.Rows.Count == 0)
                {
                    string str = "";
                    // strField is a placeholder that is later replaced with the comma-prefixed
                    // column list, so the columns line up with the parameters added in the same
                    // order.
                    sql = "INSERT INTO [Custom_BillIndex] ([BillId],[BillType]strField) VALUES (@BillId,@BillType";
                    if (customerFields.Count > 0)
                    {
                        foreach (var item in customerFields)
                        {
                            str += "," + item.Key;
                            sql += ",@" + item.Key;
                            db.AddInParam(item.Key, OrderImportUtil.SubOrderCommentLength(item.Value, 255));
                        }
                    }
                    sql = sql.Replace("strField", str);
                    sql += ");";
                } else
                {
                    sql = "update Custom_BillIndex set ";
                    string tempCustomValue = "";
                    foreach (var item in customerFields)
                    {
                        // On update, a non-empty existing value gets the new value appended after
                        // a semicolon; an empty one is replaced. Either result is cut to 255
                        // characters.
                        tempCustomValue= dtCustom.Rows[0][item.Key].ToString();
                        sql = sql + item.Key + "=@" + item.Key + ",";
                        db.AddInParam(item.Key, OrderImportUtil.SubOrderCommentLength(tempCustomValue.IsNullOrEmpty()? item.Value : tempCustomValue + ";" + item.Value, 255));
                    }
                    sql = sql.TrimEnd(',');
                    sql += " where BillId=@BillId and BillType=@BillType;";
                }
                // Any custom-field change also stamps LastUpdateTime on the bill's main table in
                // the same batch.
                sql = sql + "update " + tableName + " set LastUpdateTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where billNumberId=@BillId and BillType=@BillType;";
            }
           
            if (!strRemark.IsNullOrEmpty())
            {
                sql = sql + "update " + tableName + " set LastUpdateTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',Comment=@Comment,Explain=@Explain where billNumberId=@BillId and BillType=@BillType;";
                // The raw Comment and Explain values of the bill are passed with the remark and
                // mode flag. Their Summary result goes to Comment and their Comment result goes to
                // Explain.
                var DicSummaryComment = GetSummaryOrComment(summaryOrComment, strRemark, dt.Rows[0]["Comment"].ToString(), dt.Rows[0]["Explain"].ToString());

                db.AddInParam("Comment", DicSummaryComment["Summary"]);
                db.AddInParam("Explain", DicSummaryComment["Comment"]);
            }
            // Empty SQL means there were no custom fields and no remark.
            if (sql.IsNullOrEmpty())
            {
                throw new WMSException(-2, "单据[" + billNo + "]没有信息需要设置");
            }
            // BillId and BillType are added last because every statement in the batch refers to
            // them.
            db.AddInParam("BillId", dt.Rows[0]["billNumberId"]);
            db.AddInParam("BillType", erpOrderType);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Copies the prices, quantities, discounts and taxes of a callback line into the helper. A
        /// zero or empty value falls back to the value before it in the chain: price to discount
        /// price to tax-included price, and money to discount money to tax-included money.
        /// </summary>
        private static void setHelper(ParamCallBackDetail item, IxsaVanOrderTaxHelper helper)
        {
            helper.Price = item.price.ToDecimalIfNull(0);
            helper.NSalePrice = helper.CurMSalePrice = helper.MPrice = item.assPrice.ToDecimalIfNull(0);
            helper.NSaleTotal = helper.Money = item.total.ToDecimalIfNull(0);
            helper.MQty = item.assQty.ToDecimalIfNull(0);
            helper.qty = item.qty.ToDecimalIfNull(0);
            helper.disCount = item.discount.ToDecimalIfNull(0);
            // A missing discount price means no discount, so disPrice becomes Price.
            helper.disPrice = helper.NDiscountPrice = item.disPrice.ToDecimalIfNull(0) == 0 ? helper.Price : item.disPrice.ToDecimalIfNull(0);
            if (helper.Price > 0)
            {
                // When disPrice over Price lies above 1 and at most 2, that ratio replaces the
                // callback discount. For example, Price 10 and disPrice 15 give 1.5. Ratios at or
                // below 1 leave the callback value as it is.
                var curValue = helper.disPrice / helper.Price;
                if (curValue > 1 && curValue <= 2 && curValue != helper.disCount)
                {
                    helper.disCount = curValue;
                }
            }
            helper.MdisPrice = helper.CurMDiscountPrice = item.mDisPrice.ToDecimalIfNull(0) == 0 ? helper.MPrice : item.mDisPrice.ToDecimalIfNull(0);
            helper.disMoney = helper.NTotal = item.disMoney.ToDecimalIfNull(0) == 0 ? helper.Money : item.disMoney.ToDecimalIfNull(0);
            helper.tax = item.tax.ToDecimalIfNull(0);
            helper.TaxedPrice = helper.NTaxPrice = item.taxedPrice.ToDecimalIfNull(0) == 0 ? helper.disPrice : item.taxedPrice.ToDecimalIfNull(0);
            helper.MTaxedPrice = helper.CurMTaxPrice = item.mTaxedPrice.ToDecimalIfNull(0) == 0 ? helper.MdisPrice : item.mTaxedPrice.ToDecimalIfNull(0);
            helper.TaxedMoney = helper.NTaxTotal = item.taxedMoney.ToDecimalIfNull(0) == 0 ? helper.disMoney : item.taxedMoney.ToDecimalIfNull(0);
            helper.TaxMoney = helper.NTaxMoney = item.taxMoney.ToDecimalIfNull(0);
        }

        /// <summary>
        /// Saves a WMS callback as an ERP bill in one transaction, then posts it in a second,
        /// independent step. A failure in the first step rolls everything back. A failure in
        /// posting leaves the saved bill in place and reports its number.
        /// </summary>
        public override void AddErpBill(IDataBase db, AddDataParam addDataParam, DataSet addDataSet, DataSet erpData)
        {
            int billIndexId = 0;

            try
            {
                // Combination-product returns and sales are handled entirely by their own
                // callbacks and return before any transaction starts here.
                if (addDataParam.UpOderType == EnumUpOrderType.Return_Product)
                {
                    CombinationProductSaleReturnCallBack(db, addDataParam.ShopId, addDataParam.RaldalinUpOrder, addDataParam.ParamCallBack);
                    return;
                }
                if (addDataParam.UpOderType == EnumUpOrderType.Sell_Product)
                {
                    CombinationProductSaleCallBack(db, addDataParam.ShopId, addDataParam.RaldalinUpOrder, addDataParam.ParamCallBack);
                    return;
                }

                string erpVchType = addDataParam.ErpVchType;

                billIndexId = addDataSet.Tables[0].Rows[0]["BillNumberId"].ToInt32IfNull(0);
                // Single async stock-in and stock-out always get a new main record, even when the
                // data set carries an existing BillNumberId.
                if (addDataParam.UpOderType == EnumUpOrderType.AsyncErpStockIn_Single || addDataParam.UpOderType == EnumUpOrderType.AsyncErpStockOut_Single)
                {
                    billIndexId = 0;
                }

                db.BeginTransaction();

                //主表
                if (billIndexId == 0)
                {
                    billIndexId = AddBillIndex(db, addDataParam.NewErpNumber, addDataParam, addDataSet.Tables[indexTableName]);
                    if (billIndexId == 0)
                    {
                        throw new WMSException(-2, "添加主表错误");
                    }
                }

                //添加本次回写多币种表
                DataTable multCurrencyTable = null;
                // Only these bill types load the multi-currency accounts; for the others the table
                // stays null when passed to AddMultAtype.
                if (erpVchType == SaleBilltype || erpVchType == SaleOrderReturnBilltype || erpVchType == SaleOrderReturnBilltype || erpVchType == BuyBilltype || erpVchType == "6" || erpVchType == CombinationProductSaleReturnType)
                {
                    multCurrencyTable = GetMulAccount(db, addDataParam.ParamCallBack.ERPBillNo, erpVchType);
                    // The table is renamed before being added so later steps can find it in
                    // addDataSet as accountTable.
                    multCurrencyTable.TableName = "accountTable";
                    addDataSet.Tables.Add(multCurrencyTable);
                }

                //直运信息
                AddBakDly(db, billIndexId, addDataParam, addDataSet);

                //添加多组件信息
                AddMultAtype(db, multCurrencyTable);

                //针对分拣过的波次单 生成新单据
                if (addDataParam.IsSyncWaveOrder && addDataParam.UpOderType != EnumUpOrderType.AsyncErpStockIn_Single && addDataParam.UpOderType != EnumUpOrderType.AsyncErpStockOut_Single && erpData != null && erpData.Tables[detailTableName] != null)
                {
                    AddNewErpBill(db, addDataParam, erpData);
                }

                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }

            //过账 独立事务
            try
            {
                // Single async stock-in and stock-out are posted as buy and sale bills rather than
                // as the callback's ERP bill type.
                string erpOrderType = addDataParam.ErpVchType;
                switch (addDataParam.UpOderType)
                {
                    case EnumUpOrderType.AsyncErpStockIn_Single: erpOrderType = BuyBilltype; break;
                    case EnumUpOrderType.AsyncErpStockOut_Single: erpOrderType = SaleBilltype; break;
                }

                bool isBackToPass = IsBackToPass(db, addDataParam.ParamCallBack.isDraft, addDataParam.ShopId, erpOrderType, (int)addDataParam.OrderInOrOut);

                // When posting is due but the product was being updated, a negative StopCallBack
                // error is raised. The catch below turns it into a StopCallBack error that carries
                // the new bill number.
                if (isBackToPass && addDataParam.IsUpdateProuct)
                {
                    throw new WMSException(-StopCallBack, addDataParam.Message);
                }
                if (isBackToPass)
                {
                    // Transfers, assembly orders and goods exchanges each run their own check,
                    // which can turn posting off again.
                    if (addDataParam.UpOderType == EnumUpOrderType.Transfer
                        || addDataParam.UpOderType == EnumUpOrderType.AsyncErpStockIn_Transfer
                        || addDataParam.UpOderType == EnumUpOrderType.AsyncErpStockOut_Transfer)
                    {
                        isBackToPass = CheckTransferOrderToPass(db, addDataParam.ShopId, addDataParam.NewErpNumber, addDataParam.ErpVchType, (int)addDataParam.OrderInOrOut);
                    }
                    if (addDataParam.UpOderType == EnumUpOrderType.AssemblyOrder
                        || addDataParam.UpOderType == EnumUpOrderType.AsyncErpStockIn_Assembly
                        || addDataParam.UpOderType == EnumUpOrderType.AsyncErpStockOut_Assembly)
                    {
                        isBackToPass = CheckDisAndAssOrderToPass(db, addDataParam.ShopId, addDataParam.NewErpNumber, addDataParam.ErpVchType.ToInt(0), (int)addDataParam.OrderInOrOut);
                    }
                    if (addDataParam.UpOderType == EnumUpOrderType.Goods_Exchange
                        || addDataParam.UpOderType == EnumUpOrderType.AsyncErpStockIn_Exchange
                        || addDataParam.UpOderType == EnumUpOrderType.AsyncErpStockOut_Exchange)
                    {
                        isBackToPass = CheckSaleGoodsExchangeToPass(db, addDataParam.ShopId, addDataParam.NewErpNumber, addDataParam.ErpVchType.ToInt(0), (int)addDataParam.OrderInOrOut);
                    }
                }
                if (isBackToPass)
                {
                    BackToPass(db, billIndexId, erpOrderType, addDataParam.ShopId);
                }

            }
            catch (WMSException ex)
            {
                // Posting errors do not undo the saved bill; the error carries StopCallBack and
                // the new ERP number so the caller knows a bill exists but was not posted.
                var errorMsg = "已生成单据:" + addDataParam.NewErpNumber + ",未过账。" + ex.Message;
                throw new WMSException(StopCallBack, errorMsg, addDataParam.NewErpNumber);
            }
            catch (Exception ex)
            {
                var errorMsg = "已生成单据:" + addDataParam.NewErpNumber + ",未过账。" + ex.Message;
                throw new WMSException(StopCallBack, errorMsg, addDataParam.NewErpNumber);
            }
        }

    }
}
