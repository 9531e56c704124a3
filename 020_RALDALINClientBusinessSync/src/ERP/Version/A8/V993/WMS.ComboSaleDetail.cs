/*
 * Builds the write-back data for a combination-product sale bill from warehouse callback lines.
 * UpdateCombinationProductSaleBillDetail loads the bill's combination (master) rows and component
 * (detail) rows, matches each callback line to a component row, and splits it into one row per
 * batch with prices from IxsaVanOrderTaxHelper. It then checks each combination row against its
 * template and lowers the combination quantity to the number of complete sets the components can
 * fill. GetCombinationProduct supplies those templates. AddNewComSaleDetail appends a zero-priced
 * line for a product that is not on the bill.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : V992.WMS
    {
        /// <summary>
        /// 组合品单销售出库
        /// </summary>
        /// <param name="db">db</param>
        /// <param name="shopID">企业ID</param>
        /// <param name="param">回传参数</param>
        /// <param name="billType">billtype</param>
        /// <returns></returns>
        public new DataSet UpdateCombinationProductSaleBillDetail(IDataBase db, int shopID, ParamCallBack param,
           string billType, out bool isCheckBatch, out decimal qtyTotal, out decimal moneyTotal)
        {
            // Totals start at zero. isCheckBatch starts true and is only ever set to false further
            // down, so any single batch, serial or quantity mismatch clears it for the whole bill.
            qtyTotal = 0;
            moneyTotal = 0;
            DataSet returnDATA = new DataSet();
            isCheckBatch = true;
            // A callback with no lines is rejected before any database query runs.
            if (param.detail == null || param.detail.Count == 0)
            {
                throw new WMSException(-1, "获取明细错误");
            }

            try
            {
                // An unparsable bill type becomes 0. Single quotes in the bill code are doubled
                // because both values are spliced directly into the SQL text below.
                int billTypeId = billType.ToInt32IfNull(0);
                string billCode = (param.ERPBillNo ?? "").Replace("'", "''");
                // One batch with two SELECTs, both filtered by bill type and code. The first
                // returns the combination rows (PT_Combin_SaleBill) and the second the component
                // rows (PT_Combin_SaleBillDetail). The left join on MUnitID leaves SaleUnitName
                // null when a row has no matching unit.
                DataSet dsSale = db.GetDataSet(@"select a.*,p.UserCode as PUserCode,p.FullName as PFullName,p.IfUseGoodsNum,p.iscombinationproduct,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,pu.FullName as SaleUnitName from PT_Combin_SaleBill a 
inner join BillIndex b on a.BillNumberId = b.BillNumberId 
inner join PType p on a.PtypeId = p.typeId
left join PType_Units pu ON a.MUnitID = pu.UnitsId
where b.BillType = " + billTypeId + " and b.BillCode = '" + billCode + @"';
select a.*,p.UserCode as PUserCode,p.FullName as PFullName,p.IfUseGoodsNum,p.iscombinationproduct,p.IfSerial,b.etypeid,b.btypeid,b.Stypeid,pu.FullName as SaleUnitName from PT_Combin_SaleBillDetail a 
inner join BillIndex b on a.BillNumberId = b.BillNumberId 
inner join PType p on a.PtypeId = p.typeId
left join PType_Units pu ON a.MUnitID = pu.UnitsId
where b.BillType = " + billTypeId + " and b.BillCode = '" + billCode + "'");
                // Both result sets must exist and hold rows; a bill with combination rows but no
                // component rows is treated as an error.
                if (dsSale == null || dsSale.Tables.Count != 2 || dsSale.Tables[0].Rows.Count == 0 || dsSale.Tables[1].Rows.Count == 0)
                {
                    throw new WMSException(-1, "获取明细错误");
                }
                var dtSaleMaster = dsSale.Tables[0];
                var dtSale = dsSale.Tables[1];
                // Declaring a variable of the table type and selecting from it gives an empty
                // table with that type's columns. dtSaleCom collects component rows, and its clone
                // dtSaleNew collects the combination rows.
                string queryComsql = "declare @p1 dbo.TBType_CombinationSale; select * from @p1";

                var dtSaleCom = db.GetDataTable(queryComsql);
                var dtSaleNew = dtSaleCom.Clone();
                var ptypeIDList = new List<string>();
                var newPtypeIdlist = new List<string>();
                // Product ids of every component row, used only for the paged unit lookup below.
                foreach (DataRow row in dtSale.Rows)
                {
                    if (!newPtypeIdlist.Contains(row["ptypeid"]))
                    {
                        newPtypeIdlist.Add(row["ptypeid"].ToString());
                    }
                }

                // Only combination rows whose iscombinationproduct is "1" are kept; these ids
                // later select the templates in GetCombinationProduct.
                foreach (DataRow row in dtSaleMaster.Rows)
                {
                    if (!ptypeIDList.Contains(row["ptypeid"]) && row["iscombinationproduct"].ToString() == "1")
                    {
                        ptypeIDList.Add(row["ptypeid"].ToString());
                    }
                }

                var dttmp = new DataTable();
                int num = 1;
                int size = 30;
                DataTable dtUnit = new DataTable();
                // Unit data is fetched 30 product ids at a time and merged into dttmp. For
                // example, 65 ids give pages of 30, 30 and 5, and the fourth page is empty and
                // ends the loop.
                while (true)
                {
                    var list = newPtypeIdlist.Skip((num - 1) * size).Take(size)?.ToList();
                    if (list == null || !list.Any()) break;
                    dtUnit =  SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db,list.ToJoinSqlString());
                    if (dtUnit != null && dtUnit.Rows.Count > 0)
                    {
                        dttmp.Merge(dtUnit);
                    }

                    num++;
                }

                // The check only fails when no unit rows came back at all; products missing from a
                // partial result are not detected here.
                if (dttmp == null || dttmp.Rows.Count == 0)
                {
                    throw new WMSException(-1, "未找到商品的单位信息");
                }
                //获取策略ERP配置数据
                ParamConfig erpConfigParam = new ParamConfig();
                // The ERP config is keyed by shop, storage number and the first component row's
                // KtypeId. It is stored on param, and its KTypeId and KtypeInfo.CargoId are
                // written onto every component row built below.
                erpConfigParam.shopId = shopID;
                erpConfigParam.storageNo = param.storageNo;
                erpConfigParam.erpBillKtypeId = dtSale.Rows[0]["KtypeId"].ToString();
                param.raldalinConfigErp = new WMS().GetErpConfig(db, erpConfigParam, param.RaldalinConfig);

                

                var strRemark = "";
                // Copies each combination row into the table-type layout, column by column,
                // wherever the names match. Columns that have no same-named source keep their
                // default value. Jobnumber and intisUnitTow are filled explicitly, the latter from
                // the source column isUnit2.
                foreach (DataRow row in dtSaleMaster.Select())
                {
                    DataRow rowNew = dtSaleNew.NewRow();
                    foreach (DataColumn col in dtSaleNew.Columns)
                    {
                        if (dtSaleMaster.Columns.Contains(col.ColumnName))
                        {
                            rowNew[col.ColumnName] = row[col.ColumnName];
                        }
                    }

                    rowNew["Jobnumber"] = row["jobnumber"];
                    rowNew["intisUnitTow"] = row["isUnit2"];

                    dtSaleNew.Rows.Add(rowNew);
                }

                // hasSetDate decides whether lines without batch management carry the callback's
                // manufacture and validity dates or empty strings.
                bool hasSetDate = IsSetDate(param.RaldalinConfig.ExtInfo);

                // strRemark takes the current line's remark on each pass, so every row built for
                // that line uses that line's remark.
                foreach (var detail in param.detail)
                {
                    strRemark = detail.remark;
                    string skuNoFilter = (detail.skuNo ?? "").Replace("'", "''");
                    string assUnitFilter = (detail.assUnit ?? "").Replace("'", "''");
                    // Matching falls back in three steps: component Id plus SKU code, then SKU
                    // code plus sale unit name, then SKU code alone. Only the first matched row
                    // (rows[0]) is used afterwards.
                    DataRow[] rows = dtSale.Select(string.Format("Id={0} and PUserCode='{1}'",
                           detail.erpdetailId.ToInt32IfNull(0), skuNoFilter));
                    if (rows == null || rows.Count() <= 0)
                    {
                        rows = dtSale.Select("PUserCode='" + skuNoFilter + "' and SaleUnitName='" + assUnitFilter + "'");
                    }
                    if (rows == null || rows.Count() <= 0)
                    {
                        rows = dtSale.Select("PUserCode='" + skuNoFilter + "'");
                    }
                    if (rows == null || rows.Count() <= 0)
                    {
                        throw new WMSException(-2, "明细中找不到商品编号:" + detail.skuNo);
                    }

                    // Resolves the unit row for the matched product from the merged unit table,
                    // based on the callback line.
                    DataRow unitRow = GetUnit(rows[0]["ptypeid"].ToString(), dttmp, new List<ParamCallBackDetail>() { detail });

                    var queryTmps = new List<GoodsBatchQuery>();
                    // Batch-managed products may return several batches, and each becomes its own
                    // component row.
                    if (rows[0]["IfUseGoodsNum"].ToBoolean(false))
                    {
                        queryTmps = GetGoodsBatchInfoList(db, shopID, rows[0], "", billType.ToInt32IfNull(0), detail);
                    }
                    else
                    {
                        // Otherwise a single pseudo-batch carries the whole callback quantity and
                        // the bill's goods cost price.
                        queryTmps.Add(new GoodsBatchQuery()
                        {
                            JobNumber = "",
                            OutFactoryDate = hasSetDate ? detail.manufactureDate : "",
                            UsefulEndDate = hasSetDate ? detail.validityDate : "",
                            ptypeId = rows[0]["PtypeId"].ToString(),
                            ktypeId = rows[0]["ktypeId"].ToString(),
                            qty = detail.qty.ToDecimalIfNull(0),
                            price = rows[0]["GoodsCostPrice"].ToDecimalIfNull(0)
                        });
                    }

                    foreach (var queryTmp in queryTmps)
                    {
                        if (rows[0]["IfUseGoodsNum"].ToBoolean(false))
                        {
                            // When a batch quantity differs from the line quantity, the line is
                            // rewritten in the base unit and the unit row is resolved again. For
                            // example, a line of 2 boxes with a batch of 12 becomes qty 12, assQty
                            // 12, unitRate 1. This change persists on detail for the following
                            // batches and in the caller's param.
                            if (!queryTmp.qty.Equals(detail.qty.ToDecimalIfNull(0))) //需要重新换算基本单位
                            {
                                detail.qty = queryTmp.qty.ToString();
                                detail.assQty = queryTmp.qty.ToString();
                                detail.assUnit = detail.unit;
                                detail.unitRate = "1";
                                unitRow = GetUnit(rows[0]["ptypeid"].ToString(), dttmp, new List<ParamCallBackDetail>() { detail });
                            }

                            // A batch flagged productIsUpdate clears isCheckBatch.
                            isCheckBatch = isCheckBatch && !queryTmp.productIsUpdate;
                        }
                        // The helper derives quantity, unit conversions, prices, discount, tax and
                        // amounts from the callback line, the bill row and the unit row.
                        IxsaVanOrderTaxHelper backHelper = new IxsaVanOrderTaxHelper(db, shopID).GetBackTaxHelper(detail, rows[0], unitRow);

                        // Identity and reference columns come from the matched bill row, amounts
                        // from the helper, and batch number and dates from the batch entry.
                        DataRow newRowCom = dtSaleCom.NewRow();
                        newRowCom["pindexid"] = rows[0]["pindexid"];
                        newRowCom["combinationptypeid"] = rows[0]["combinationptypeid"];
                        newRowCom["BillNumberId"] = rows[0]["BillNumberId"];
                        newRowCom["PtypeId"] = rows[0]["PtypeId"];
                        newRowCom["Qty"] = backHelper.qty;
                        newRowCom["SalePrice"] = backHelper.Price;
                        newRowCom["Discount"] = backHelper.disCount;
                        newRowCom["DiscountPrice"] = backHelper.disPrice;
                        newRowCom["Jobnumber"] = rows[0]["jobnumber"];
                        newRowCom["Total"] = backHelper.disMoney;
                        // OutFactoryDate takes the bill date; the batch's own dates go into
                        // ProduceDate and ValidDate.
                        newRowCom["OutFactoryDate"] = param.billDate;
                        newRowCom["TaxPrice"] = backHelper.TaxedPrice;
                        newRowCom["TaxTotal"] = backHelper.TaxedMoney;
                        newRowCom["Comment"] = OrderImportUtil.SubOrderCommentLength(strRemark, 255);
                        newRowCom["OrderID"] = rows[0]["OrderID"];
                        newRowCom["intisUnitTow"] = rows[0]["isUnit2"];
                        newRowCom["GoodsNumber"] = queryTmp.JobNumber;
                        newRowCom["ProduceDate"] = queryTmp.OutFactoryDate;
                        newRowCom["ValidDate"] = queryTmp.UsefulEndDate;
                        newRowCom["GoodsCostPrice"] = queryTmp.price;
                        newRowCom["GoodsBTypeID"] = rows[0]["GoodsBTypeID"];
                        newRowCom["HandZeroCost"] = rows[0]["HandZeroCost"];
                        newRowCom["Tax"] = backHelper.tax;
                        newRowCom["SaleTotal"] = backHelper.SaleTotal;
                        newRowCom["KTypeID"] = param.raldalinConfigErp.KTypeId;
                        newRowCom["STypeID"] = rows[0]["Stypeid"];
                        newRowCom["TaxMoney"] = backHelper.TaxMoney;
                        newRowCom["NSalePrice"] = backHelper.NSalePrice;
                        newRowCom["NSaleTotal"] = backHelper.NSaleTotal;
                        newRowCom["NDiscountPrice"] = backHelper.NDiscountPrice;
                        newRowCom["NTotal"] = backHelper.NTotal;
                        newRowCom["NTaxPrice"] = backHelper.NTaxPrice;
                        newRowCom["NTaxTotal"] = backHelper.NTaxTotal;
                        newRowCom["NTaxMoney"] = backHelper.NTaxMoney;
                        newRowCom["CargoId"] = param.raldalinConfigErp.KtypeInfo.CargoId;
                        newRowCom["UnitId"] = rows[0]["UnitID"];
                        newRowCom["NUnitId"] = rows[0]["NUnitID"];
                        newRowCom["NQty"] = backHelper.nQty;
                        newRowCom["UnitRate"] = backHelper.unitRate;
                        newRowCom["NUnitMsg"] = rows[0]["NUnitMsg"];
                        newRowCom["MUnitId"] = backHelper.MUnitID;
                        newRowCom["MQty"] = backHelper.MQty;
                        newRowCom["MUnitRate"] = backHelper.MUnitRate;
                        newRowCom["MUnitMsg"] = rows[0]["MUnitMsg"];
                        newRowCom["MSalePrice"] = backHelper.MPrice;
                        newRowCom["MDiscountPrice"] = backHelper.MdisPrice;
                        newRowCom["MTaxPrice"] = backHelper.MTaxedPrice;
                        newRowCom["CurMSalePrice"] = backHelper.CurMSalePrice;
                        newRowCom["CurMDiscountPrice"] = backHelper.CurMDiscountPrice;
                        newRowCom["CurMTaxPrice"] = backHelper.CurMTaxPrice;
                        newRowCom["ItemId"] = rows[0]["ItemId"];
                        newRowCom["IsCombined"] = rows[0]["IsCombined"];
                        newRowCom["entryCode"] = rows[0]["entryCode"];
                        newRowCom["PriceSource"] = rows[0]["PriceSource"];
                        // The gift flag is derived from the callback line's goods status, not from
                        // the bill row.
                        newRowCom["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
                        newRowCom["BeforePromoID"] = rows[0]["BeforePromoID"];
                        newRowCom["ReferPrice"] = rows[0]["ReferPrice"];
                        newRowCom["PriceStyle"] = rows[0]["PriceStyle"];
                        newRowCom["PromoType"] = rows[0]["PromoType"];
                        newRowCom["OMBillID"] = "0";
                        newRowCom["LendBillID"] = rows[0]["LendBillID"];
                        newRowCom["LendBillNumberID"] = rows[0]["LendBillNumberID"];
                        // ID and ShowOrder start at 0; ShowOrder is renumbered once all rows are
                        // added.
                        newRowCom["ID"] = 0;
                        newRowCom["ShowOrder"] = 0;
                        newRowCom["DiyID"] = rows[0]["DiyID"];
                        newRowCom["combinationptypeid"] = rows[0]["combinationptypeid"];
                        newRowCom["IsPromotion"] = "0";
                        newRowCom["IsVipPoint"] = "0";
                        // For serial-tracked products, the serial text comes from GetSerial using
                        // the first component row's STypeID. The batch's productIsUpdate flag
                        // again clears isCheckBatch.
                        if (rows[0]["IfSerial"].ToBoolean(false))
                        {
                            newRowCom["Serial"] = GetSerial(db, 1, detail.serialNo, queryTmp, dtSale.Rows[0]["STypeID"].ToString());
                            isCheckBatch = isCheckBatch && !queryTmp.productIsUpdate;
                        }
                        else
                        {
                            newRowCom["Serial"] = "";
                        }
                        dtSaleCom.Rows.Add(newRowCom);
                    }
                }
             
                // Renumbering happens only after all component rows exist, so the order follows
                // insertion order across all lines and batches.
                SetTabelShowOrder(dtSaleCom, "ShowOrder");

                // Loads active, checked templates for the combination products collected earlier.
                DataTable dtCombinationProductDetail = GetCombinationProduct(db, ptypeIDList);

                // Each combination row is checked against the components built for it.
                foreach (DataRow rowNew in dtSaleNew.Select())
                {
                    // Components are linked by their combinationptypeid equalling the combination
                    // row's Ptypeid.
                    DataRow[] drs = dtSaleCom.Select($"combinationptypeid='{rowNew["Ptypeid"]}'");
                    // A combination row with no components, or any run where no templates were
                    // found, is skipped here and adds nothing to qtyTotal or moneyTotal.
                    if (drs != null && drs.Count() != 0 && dtCombinationProductDetail != null && dtCombinationProductDetail.Rows.Count != 0)
                    {
                        DataRow drParent = dtCombinationProductDetail.Select($"CombinationProductPtypeId='{rowNew["Ptypeid"]}'").FirstOrDefault();
                        // The combination row must have a template with a non-empty
                        // CombinationProductID.
                        if (drParent == null || drParent["CombinationProductID"].ToString().IsNullOrEmpty())
                        {
                            throw new WMSException(-2, $"未找到商品[{rowNew["PFullName"]}]对应的组合品模版");
                        }
                        // minQty starts at the bill's combination quantity and can only decrease.
                        decimal minQty = rowNew["Qty"].ToDecimalIfNull(0);
                        //所有要货子商品求出可要货数
                        foreach (DataRow dr in drs)
                        {
                            // Each component must appear in its combination's template.
                            drParent = dtCombinationProductDetail.Select($"CombinationProductPtypeId='{rowNew["Ptypeid"]}' and Ptypeid='{dr["Ptypeid"]}'").FirstOrDefault();
                            if (drParent == null || drParent["CombinationProductID"].ToString().IsNullOrEmpty())
                            {
                                throw new WMSException(-2, $"商品[{rowNew["PFullName"]}]的组合品模版信息错误");
                            }
                            // A component matches when its quantity equals the template quantity
                            // times the combination quantity. Otherwise the complete sets it
                            // covers are counted, truncated. For example, combination 5, template
                            // 2 and component 7 gives 7/2 = 3.5, so 3, and minQty becomes 3. A
                            // template quantity of 0 throws a divide-by-zero, which the outer
                            // catch turns into a WMSException.
                            if (dr["Qty"].ToDecimalIfNull(0) != drParent["Qty"].ToDecimalIfNull(0) * rowNew["Qty"].ToDecimalIfNull(0))
                            {
                                int qty = (int)(dr["Qty"].ToDecimalIfNull(0) / drParent["Qty"].ToDecimalIfNull(0));//数量是否在同一个数量
                                minQty = qty < minQty ? qty : minQty;
                                isCheckBatch = false;
                            }
                        }

                        // The bill quantity is compared as an integer against minQty. Only a
                        // change rebuilds the combination row's amounts.
                        if (rowNew["Qty"].ToInt32IfNull(0) != minQty)
                        {
                            // A fresh helper starts from minQty times the stored tax-inclusive
                            // unit price in the main unit, with main-unit rate 1 and the auxiliary
                            // unit cleared.
                            IxsaVanOrderTaxHelper backHelper = new IxsaVanOrderTaxHelper(db, shopID);
                            backHelper.TaxedMoney = minQty * rowNew["MTaxPrice"].ToDecimalIfNull(0);
                            backHelper.MQty = minQty;
                            backHelper.qty = minQty;
                            backHelper.baseUnitId = rowNew["UnitID"].ToString();
                            backHelper.MUnitID = rowNew["MUnitID"].ToString();
                            backHelper.MUnitRate = 1;
                            backHelper.nUnitRate = 0;
                            backHelper.nUnitID = 0;
                            backHelper.nQty = 0;
                            // The recalculation using the row's tax and discount runs only for a
                            // positive amount; otherwise the helper's remaining fields are written
                            // back as they are.
                            if (backHelper.TaxedMoney > 0)
                            {
                                RecalculateIxsaVanOrderTaxHelper(backHelper, rowNew["tax"].ToDecimalIfNull(0), rowNew["disCount"].ToDecimalIfNull(0));
                            }
                            rowNew["Qty"] = backHelper.qty;
                            rowNew["SalePrice"] = backHelper.Price;
                            rowNew["Discount"] = backHelper.disCount;
                            rowNew["DiscountPrice"] = backHelper.disPrice;
                            rowNew["Total"] = backHelper.disMoney;
                            rowNew["OutFactoryDate"] = param.billDate;
                            rowNew["TaxPrice"] = backHelper.TaxedPrice;
                            rowNew["TaxTotal"] = backHelper.TaxedMoney;
                            rowNew["Tax"] = backHelper.tax;
                            rowNew["SaleTotal"] = backHelper.SaleTotal;
                            rowNew["TaxMoney"] = backHelper.TaxMoney;
                            rowNew["NSalePrice"] = backHelper.NSalePrice;
                            rowNew["NSaleTotal"] = backHelper.NSaleTotal;
                            rowNew["NDiscountPrice"] = backHelper.NDiscountPrice;
                            rowNew["NTotal"] = backHelper.NTotal;
                            rowNew["NTaxPrice"] = backHelper.NTaxPrice;
                            rowNew["NTaxTotal"] = backHelper.NTaxTotal;
                            rowNew["NTaxMoney"] = backHelper.NTaxMoney;
                            rowNew["NQty"] = backHelper.nQty;
                            rowNew["UnitRate"] = backHelper.unitRate;
                            rowNew["MUnitId"] = backHelper.MUnitID;
                            rowNew["MQty"] = backHelper.MQty;
                            rowNew["MUnitRate"] = backHelper.MUnitRate;
                            rowNew["MSalePrice"] = backHelper.MPrice;
                            rowNew["MDiscountPrice"] = backHelper.MdisPrice;
                            rowNew["MTaxPrice"] = backHelper.MTaxedPrice;
                            rowNew["CurMSalePrice"] = backHelper.CurMSalePrice;
                            rowNew["CurMDiscountPrice"] = backHelper.CurMDiscountPrice;
                            rowNew["CurMTaxPrice"] = backHelper.CurMTaxPrice;
                        }
                        // Totals cover only the combination rows that were checked, using their
                        // final quantity and tax-inclusive total.
                        qtyTotal += rowNew["Qty"].ToDecimalIfNull(0);
                        moneyTotal += rowNew["TaxTotal"].ToDecimalIfNull(0);
                    }
                }
              

                // The returned set has two tables in fixed order: combination rows first, then a
                // copy of the component rows.
                returnDATA.Tables.Add(dtSaleNew);
                var tmp = new DataTable();
                // BTypeID is removed from the component table when present, before it is copied
                // into the result.
                if (dtSaleCom.Columns.Contains("BTypeID"))//直接删除，容错
                {
                    dtSaleCom.Columns.Remove("BTypeID");
                }
                tmp = dtSaleCom.Copy<DataTable>();
                returnDATA.Tables.Add(tmp);
            }
            catch (Exception ex)
            {
                // Every exception inside the try, including the -2 errors raised above, leaves as
                // a WMSException with code -1 and the original message.
                throw new WMSException(-1, ex.Message);
            }

            return returnDATA;
        }

        /// <summary>
        /// 主要处理组合品信息
        /// </summary>
        /// <returns>The combination product.</returns>
        /// <param name="ptypeIds">Ptype identifiers.</param>
        public virtual DataTable GetCombinationProduct(IDataBase db, List<string> ptypeIds)
        {
            // Joins template headers to their component lines and keeps only templates with
            // IsStop=0 and IsCheck=1 whose combination product id is in the list. The header price
            // is exposed as cPrice alongside all joined columns.
            string sql = "select a.Price as cPrice,* from CombinationProductIndex a inner join CombinationProductDetail b on a.CombinationProductID=b.CombinationProductID " +
               $"and a.IsStop=0 and a.IsCheck=1 and a.CombinationProductPtypeId in ({ptypeIds.ToJoinSqlString()})";

            DataTable dtCombinationProductDetail = db.GetDataTable(sql);

            return dtCombinationProductDetail;
        }

        /// <summary>
        /// 添加主商品新数据
        /// </summary>
        /// <param name="detail">回传明细</param>
        /// <param name="rowNew">Row new.</param>
        /// <param name="dtSale">Dt sale.</param>
        public virtual void AddNewComSaleDetail(IDataBase db, int shopId, ParamCallBackDetail detail, DataRow rowNew,
          DataTable dtSale)
        {
            // Looks up the product's id, warehouse, cargo, unit and conversion data from the SKU
            // code, storage number and auxiliary unit. The fields read from info below all come
            // from this lookup.
            var info = GetBillNewDetailParam(db, shopId, detail.skuNo, detail.storageNo, detail.assUnit);
            var tmps = new List<GoodsBatchQuery>();
            // The new row in dtSale has every price, tax and money column set to zero and OrderID
            // -1. Only quantities, units and warehouse data carry real values.
            DataRow rowNew2 = dtSale.NewRow();
            rowNew2["pindexid"] = info["ptypeid"] + "_" + (dtSale.Rows.Count + 1) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssFFF");
            rowNew2["combinationptypeid"] = "";
            rowNew2["STypeID"] = rowNew["STypeID"];
            rowNew2["BillNumberId"] = rowNew["BillNumberId"];
            rowNew2["PtypeId"] = info["ptypeid"];
            rowNew2["Qty"] = detail.qty;
            rowNew2["SalePrice"] = "0";
            rowNew2["Discount"] = 0;
            rowNew2["DiscountPrice"] = "0";
            rowNew2["Jobnumber"] = "";
            rowNew2["Total"] = 0;
            rowNew2["TaxPrice"] = 0;
            rowNew2["TaxTotal"] = 0;
            rowNew2["OrderID"] = "-1";
            rowNew2["intisUnitTow"] = "0";
            rowNew2["GoodsBTypeID"] = "";
            rowNew2["GoodsCostPrice"] = "0";
            rowNew2["HandZeroCost"] = "0";
            rowNew2["Tax"] = 0;
            rowNew2["SaleTotal"] = 0;
            rowNew2["KTypeID"] = info["ktypeid"];
            rowNew2["TaxMoney"] = 0;
            rowNew2["NSalePrice"] = 0;
            rowNew2["NSaleTotal"] = 0;
            rowNew2["NDiscountPrice"] = 0;
            rowNew2["NTotal"] = 0;
            rowNew2["NTaxPrice"] = 0;
            rowNew2["NTaxTotal"] = 0;
            rowNew2["NTaxMoney"] = 0;
            rowNew2["CargoId"] = info["cargoid"];
            rowNew2["UnitId"] = info["defaultUnit"];
            rowNew2["NUnitId"] = info["nUnitid"];
            // The auxiliary-unit quantity is the line quantity divided by nUnitrate, and 0 when
            // the rate is not positive. For example, qty 24 with rate 12 gives 2.
            rowNew2["NQty"] = info["nUnitrate"].ToDecimalIfNull(0) > 0 ? detail.qty.ToDecimalIfNull(0) / info["nUnitrate"].ToDecimalIfNull(0) : 0;
            rowNew2["UnitRate"] = info["nUnitrate"];
            rowNew2["NUnitMsg"] = "";
            rowNew2["MUnitId"] = info["unitid"];
            rowNew2["MQty"] = detail.assQty;
            rowNew2["MUnitRate"] = info["unitrate"];
            rowNew2["MUnitMsg"] = "";
            rowNew2["MSalePrice"] = "0";
            rowNew2["MDiscountPrice"] = "0";
            rowNew2["MTaxPrice"] = "0";
            rowNew2["CurMSalePrice"] = "0";
            rowNew2["CurMDiscountPrice"] = "0";
            rowNew2["CurMTaxPrice"] = "0";
            rowNew2["ItemId"] = 0;
            rowNew2["IsCombined"] = "0";
            rowNew2["entryCode"] = "";
            rowNew2["PriceSource"] = "";
            rowNew2["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
            rowNew2["BeforePromoID"] = "0";
            rowNew2["ReferPrice"] = "0";
            rowNew2["PriceStyle"] = "0";
            rowNew2["PromoType"] = "0";
            rowNew2["OMBillID"] = "0";
            rowNew2["LendBillID"] = "0";
            rowNew2["LendBillNumberID"] = "0";
            rowNew2["ID"] = "0";
            rowNew2["ShowOrder"] = "0";
            rowNew2["DiyID"] = "0";
            rowNew2["combinationptypeid"] = "";
            rowNew2["pindexid"] = "";
            rowNew2["IsPromotion"] = "0";
            rowNew2["IsVipPoint"] = "0";
            rowNew2["intisUnitTow"] = "0";

            // The row joins dtSale before any batch rows are built, so the batch rows below can
            // copy its pindexid.
            dtSale.Rows.Add(rowNew2);

            var remark = "";
            // Each batch entry in tmps yields a row in rowNew's own table, copying STypeID and
            // BillNumberId from rowNew.
            foreach (var tmp in tmps)
            {
                remark = detail.remark;
                DataRow newRow = rowNew.Table.NewRow();
                newRow["pindexid"] = rowNew2["pindexid"];
                newRow["combinationptypeid"] = "";
                newRow["STypeID"] = rowNew["STypeID"];
                newRow["BillNumberId"] = rowNew["BillNumberId"];
                // For batch-managed products, a batch quantity that differs from the line quantity
                // switches both the line and the info row to the base unit with rate 1. Later rows
                // and the MUnitId and MUnitRate below therefore use the base unit.
                if (info["IfUseGoodsNum"].ToBoolean(false))
                {
                    if (!tmp.qty.Equals(detail.qty.ToDecimalIfNull(0))) //需要重新换算基本单位
                    {
                        detail.qty = tmp.qty.ToString();
                        detail.assQty = tmp.qty.ToString();
                        detail.assUnit = detail.unit;
                        detail.unitRate = "1";
                        info["unitid"] = info["defaultUnit"];
                        info["unitrate"] = "1";
                    }
                }
                newRow["PtypeId"] = info["ptypeid"];
                newRow["Qty"] = detail.qty;
                newRow["SalePrice"] = "0";
                newRow["Discount"] = 0;
                newRow["DiscountPrice"] = "0";
                newRow["JobNo"] = "";
                newRow["Total"] = 0;
                newRow["TaxPrice"] = 0;
                newRow["TaxTotal"] = 0;
                // The comment records the auxiliary quantity and unit before the remark, passed
                // through SubOrderCommentLength with a limit of 255.
                newRow["Comment"] = OrderImportUtil.SubOrderCommentLength($" 回写新增：{detail.assQty}{detail.assUnit} {remark}", 255);
                newRow["OrderID"] = "-1";
                newRow["intisUnitTow"] = "0";
                newRow["GoodsNumber"] = tmp.JobNumber;
                newRow["ProduceDate"] = tmp.OutFactoryDate;
                newRow["ValidDate"] = tmp.UsefulEndDate;
                newRow["GoodsBTypeID"] = "";
                newRow["GoodsCostPrice"] = "0";
                newRow["HandZeroCost"] = "0";
                newRow["Tax"] = 0;
                newRow["SaleTotal"] = 0;
                newRow["KTypeID"] = info["ktypeid"];
                newRow["TaxMoney"] = 0;
                newRow["NSalePrice"] = 0;
                newRow["NSaleTotal"] = 0;
                newRow["NDiscountPrice"] = 0;
                newRow["NTotal"] = 0;
                newRow["NTaxPrice"] = 0;
                newRow["NTaxTotal"] = 0;
                newRow["NTaxMoney"] = 0;
                newRow["CargoId"] = info["cargoid"];
                newRow["UnitId"] = info["defaultUnit"];
                newRow["NUnitId"] = info["nUnitid"];
                // Same auxiliary-quantity rule as above, applied to the possibly rewritten
                // base-unit quantity.
                newRow["NQty"] = info["nUnitrate"].ToDecimalIfNull(0) > 0 ? detail.qty.ToDecimalIfNull(0) / info["nUnitrate"].ToDecimalIfNull(0) : 0;
                newRow["UnitRate"] = info["nUnitrate"];
                newRow["NUnitMsg"] = "";
                newRow["MUnitId"] = info["unitid"];
                newRow["MQty"] = detail.assQty;
                newRow["MUnitRate"] = info["unitrate"];
                newRow["MUnitMsg"] = "";
                newRow["MSalePrice"] = "0";
                newRow["MDiscountPrice"] = "0";
                newRow["MTaxPrice"] = "0";
                newRow["CurMSalePrice"] = "0";
                newRow["CurMDiscountPrice"] = "0";
                newRow["CurMTaxPrice"] = "0";
                newRow["ItemId"] = 0;
                newRow["IsCombined"] = "0";
                newRow["entryCode"] = "";
                newRow["PriceSource"] = "";
                newRow["IsGift"] = IWMS.GoodsIsGift(detail.goodsStatus);
                newRow["ReferPrice"] = "0";
                newRow["PriceStyle"] = "0";
                newRow["PromoType"] = "0";
                newRow["ID"] = "0";
                newRow["ShowOrder"] = "0";
                newRow["pindexid"] = "";
                // A serial is produced only for serial-tracked products, using rowNew's STypeId;
                // otherwise the column is an empty string.
                newRow["Serial"] = info["IfSerial"].ToBoolean(false) ? GetSerial(db, 1, detail.serialNo, tmp, rowNew["STypeId"].ToString()) : "";
                // The row is added to the table that owns rowNew, not to dtSale.
                rowNew.Table.Rows.Add(newRow);
            }
        }
    }
}
