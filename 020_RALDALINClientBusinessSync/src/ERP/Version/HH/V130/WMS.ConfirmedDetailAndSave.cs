/*
 * Turns a WMS callback's confirmed detail lines into ERP bakdly rows, then saves the bill and
 * decides whether to post it. GetBakDly matches each callback detail to a row of the ERP detail
 * table, or builds a new row when no match exists. It expands each match into one row per batch
 * entry, prices each row through HHOrderTaxHelper, and writes the summed taxed amount back to the
 * index row. Along the way it sets IsUpdateProuct and Message on addDataParam when quantities,
 * batches or freight differ. AddErpBill writes the bill in one transaction, then posts it in a
 * separate step that refuses to post when those flags are set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// Returns a table shaped like the detail table plus the extra columns added below. The
        /// caller's data is changed too: Total and fctotal are written into the first index row,
        /// and callback items may be altered. The index table must have at least one row and
        /// ParamCallBack.detail must be non-null, because both are read without checks.
        /// </summary>
        public virtual DataTable GetBakDly(IDataBase db, AddDataParam addDataParam)
        {
            DataTable dlyndx = addDataParam.ErpDataSet.Tables[indexTableName];
            DataTable dly = addDataParam.ErpDataSet.Tables[detailTableName];
            int vchType = addDataParam.ErpVchType.ToInt32IfNull(0);
            // Clone copies only the schema. The extra columns are added so that later assignments
            // to them cannot fail when the ERP detail table lacks them.
            DataTable bakDly = dly.Clone();
            bakDly.Columns.Add("SnNo",typeof(string));
            if (!bakDly.Columns.Contains("InPrice"))
            {
                bakDly.Columns.Add("InPrice", typeof(decimal));
            }
            if (!bakDly.Columns.Contains("InTotal"))
            {
                bakDly.Columns.Add("InTotal", typeof(decimal));
            }
            if (!bakDly.Columns.Contains("Projectid"))
            {
                bakDly.Columns.Add("Projectid", typeof(decimal));
            }
            if (!bakDly.Columns.Contains("VipCardID"))
            {
                bakDly.Columns.Add("VipCardID", typeof(int));
            }
            if (!bakDly.Columns.Contains("stuffTotal"))
            {
                bakDly.Columns.Add("stuffTotal", typeof(decimal));
            }
            if (!bakDly.Columns.Contains("MenTotal"))
            {
                bakDly.Columns.Add("MenTotal", typeof(decimal));
            }
            if (!bakDly.Columns.Contains("ProdureTotal"))
            {
                bakDly.Columns.Add("ProdureTotal", typeof(decimal));
            }
            if (!bakDly.Columns.Contains("FeeTotal"))
            {
                bakDly.Columns.Add("FeeTotal", typeof(decimal));
            }
            // The index row's vchCode is stamped onto every output row as vchcode.
            string msgOrderCode = dlyndx.Rows[0]["vchCode"].ToString();
            List<ParamCallBackDetail> details = addDataParam.ParamCallBack.detail;
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = addDataParam.ShopId;
            SyncFactory.GetStock(addDataParam.ShopId.ToString());
            int PStutas = 0;
            DataRow unitRow = null;
            int usedtyped = 0;
            string usedtypeFilter = "";
            // usedtypeFilter is appended to every Select expression below, so matching only sees
            // detail rows of the side being confirmed. It stays empty for other bill types. For
            // example, DisAndAssVchtype with InBound gives usedtyped 2 and the filter " and
            // usedtype=2".
            if (vchType == WGRKDBillType)
            {
                usedtyped = 1;
                usedtypeFilter = " and usedtype=1";
            }

            if (vchType == DisAndAssVchtype) //组装拆卸
            {
                usedtyped = addDataParam.OrderInOrOut == EnumUpInOrOut.InBound ? 2 : 1;
                usedtypeFilter = " and usedtype=" + usedtyped.ToString();
            }
            if (vchType == SaleGoodsExchangeType)
            {
                // The enum value of OrderInOrOut is used directly as the usedtype number.
                usedtyped = (int)addDataParam.OrderInOrOut;
                usedtypeFilter = " and usedtype=" + usedtyped.ToString();
            }
            IProduct product = SyncFactory.GetProduct(addDataParam.ShopId.ToString());
            //查找货品
            DataRow[] goodsDetails = dly.Select("atypeid='0000100001'" + usedtypeFilter);
            List<string> goodsIds = goodsDetails.Select(p => p.Field<string>("ptypeid")).Distinct().ToList();
            int pagenum = 1;
            int PageSize = 150;
            DataTable unitTable = new DataTable();
            DataTable resultUnitTable = new DataTable();
            
            // Unit rows are fetched for the distinct ptypeids in pages of 150 and merged into
            // resultUnitTable. With 320 ids the pages hold 150, 150 and 20 ids. The fourth
            // Skip(450) yields nothing, and the loop ends.
            while (true)
            {
                var sublist = goodsIds.Skip((pagenum - 1) * PageSize).Take(PageSize).ToList();
                if (sublist == null || !(sublist.Any()))
                {
                    break;
                }
                unitTable = product.GetProductUnitByPtypeId(db, sublist.ToJoinSqlString());
                if (unitTable != null && unitTable.Rows.Count > 0)
                {
                    resultUnitTable.Merge(unitTable);
                }
                pagenum++;
            }
            // Throws when no unit rows came back, which also happens when the detail has no goods
            // lines at all, since then the loop exits at once.
            if (resultUnitTable == null || resultUnitTable.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }
            RaldalinStorageRelations raldalinStorageRelations = new RaldalinStorageRelations(); //KtypeId
            DataRow dr = null;
            DataRow dlyd;
            string msgNote = "";
            decimal totalAmount = 0; //主表合计
            List<GoodsBatchQuery> ndxsktypeids = null;
            decimal totalFeeTotal = 0;
            // Captures the original freight total before any rows are built, so it can be shared
            // out and compared after the loop.
            if (dly.Columns.Contains("FeeTotal"))
            {
                totalFeeTotal = dly.Compute("Sum(FeeTotal)", "atypeid='0000100001'").ToDecimalIfNull();
            }
            int colRowNo = 0;
            decimal sumQty = 0;
            List<string> krecList = new List<string>();
            // The comma-separated control list is only read for order type 2101. An empty list
            // means every batch or quantity mismatch is flagged. Otherwise a mismatch is flagged
            // only when the index row's Krec2 appears in the list.
            if (addDataParam.ParamCallBack.orderTypeCode.ToEnum<EnumUpOrderType>() == (EnumUpOrderType)2101)
            {
                var paramKrec2 = addDataParam.ParamCallBack.RaldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SeldaZoBatchControlBillNo.ToString());
                if (paramKrec2 != null && !paramKrec2.KeyValue.IsNullOrWhiteSpace())
                {
                    krecList = paramKrec2.KeyValue.Split(',').ToList();
                }
            }

            bool IsSetDat = IsSetDate(addDataParam.ParamCallBack.RaldalinConfig.ExtInfo);

            BillGoodsBatchTypeEnum batchTypeEnum = BillGoodsBatchTypeEnum.Clear;
            // batchTypeEnum stays Clear unless the up-order setup for this bill type names another
            // value; mismatch flagging below only happens under Clear.
            UpOrderSetup upOrderSetup = GetUpOrderConfig(db, addDataParam.ShopId, dlyndx.Rows[0]["VchType"].ToString(), (int)UpFlowsDirection.OrderToErp);
            if (upOrderSetup != null && !String.IsNullOrEmpty(upOrderSetup.BillGoodsBatchType))
            {
                batchTypeEnum = upOrderSetup.BillGoodsBatchType.ToEnum<BillGoodsBatchTypeEnum>();
            }
            foreach (ParamCallBackDetail item in details) //ntfmqry
            {
                // The gift flag takes part in the first two match filters and is written to each
                // output row.
                PStutas = IWMS.GoodsIsGift(item.goodsStatus) ? 1 : 0;
                goodsDetails = null;
                // Matching narrows in three steps. First it tries ERP detail id plus SKU. Then it
                // tries SKU with batch number and production date when given. Last it tries SKU
                // alone. The last step drops the gift-flag condition but keeps the usedtype
                // filter.
                if (!item.erpdetailId.IsNullOrWhiteSpace())
                {
                    goodsDetails = dly.Select(string.Format("DlyOrder='{0}' and pusercode='{1}' and PStutas={2}{3}", item.erpdetailId, item.skuNo, PStutas,usedtypeFilter));
                }
                if (goodsDetails == null || goodsDetails.Count() <= 0)
                {
                    goodsDetails = dly.Select(string.Format("pusercode='{0}' {1} {2}  and PStutas={3}{4}", item.skuNo, item.batchNumber.IsNullOrEmpty() ? "" : " and Blockno='" + item.batchNumber + "'", item.manufactureDate.IsNullOrEmpty() ? "" : " and ProDate='" + item.manufactureDate + "'", PStutas,usedtypeFilter));
                }
                if (goodsDetails == null || goodsDetails.Count() <= 0)
                {
                    goodsDetails = dly.Select("pusercode='" + item.skuNo + "'" + usedtypeFilter);
                }
                // With no match, transfer, assembly and exchange bills fail. Other types look up
                // the ERP product mapped to the SKU, build a fresh detail row for it, and mark the
                // bill as changed.
                if (goodsDetails == null || goodsDetails.Count() <= 0)
                {
                    if (vchType == TransferVchtype|| vchType == TransferVchtype2 || vchType == DisAndAssVchtype || vchType == SaleGoodsExchangeType)
                    {
                        throw new WMSException(-2, "明细中找不到商品编号:" + item.skuNo);
                    }

                    List<RaldalinProductRelations> listpRelations = product.GetErpProductByEcNo(db, addDataParam.ShopId, new List<string> { item.skuNo });
                    RaldalinProductRelations pRelations = listpRelations?.FirstOrDefault();
                    if (pRelations == null)
                    {
                        throw new WMSException(-2, "ERP中找不到商品编号:" + item.skuNo);
                    }
                    DataTable productUnit = product.GetProductUnitByPtypeId(db, "'" + pRelations.ERPType + "'");
                    unitRow = GetUnit(pRelations.ERPType, productUnit, new List<ParamCallBackDetail> { item });
                    dlyd = GetDetialRow(db, addDataParam.ParamCallBack, pRelations, unitRow, dlyndx, dly, item,vchType,addDataParam.ShopId);
                    addDataParam.IsUpdateProuct = true;
                    addDataParam.Message = "商品信息有添加";
                }
                else
                {
                    // The unit is resolved from the first match's ptypeid. The match whose
                    // SaleUnitName equals that unit's Unit1 is preferred, and the first match is
                    // used when none agrees.
                    unitRow = GetUnit(goodsDetails.AsEnumerable().ToList()[0]["ptypeid"].ToString(), resultUnitTable, new List<ParamCallBackDetail> { item });
                    dlyd = goodsDetails.Where(p => p["SaleUnitName"].ToString() == unitRow["Unit1"].ToString()).FirstOrDefault();
                    if (dlyd == null)
                    {
                        dlyd = goodsDetails[0];
                    }
                }
                // A line without its own storage number inherits the header's storage number.
                item.storageNo = item.storageNo.IsNullOrEmpty() ? addDataParam.ParamCallBack.storageNo : item.storageNo;
                raldalinStorageRelations.ERPType = dlyd["ktypeid"].ToString();
                // The warehouse defaults to the matched row's ktypeid. It is resolved again
                // through GetErpConfig when the line's storage differs from the header storage or
                // from the row's kusercode.
                if (item.storageNo != addDataParam.ParamCallBack.storageNo || item.storageNo != dlyd["kusercode"].ToString()) //入出库单据 
                {
                    paramConfig.shopId = addDataParam.ShopId;
                    paramConfig.storageNo = item.storageNo;
                    paramConfig.erpBillKtypeId = dlyd["ktypeid"].ToString();
                    RaldalinConfigErp raldalinConfigErp = GetErpConfig(db, paramConfig, addDataParam.ParamCallBack.RaldalinConfig);
                    raldalinStorageRelations.ERPType = raldalinConfigErp.KTypeId;
                }
                ndxsktypeids = new List<GoodsBatchQuery>();
                // Batch-managed goods (PJobManCode 1) take their batch entries from
                // GetGoodsBatchInfoList, which may split one callback line into several entries.
                // Before that, order type 2101 flags a batch, validity or production-date mismatch
                // against the ERP row.
                if (dlyd["PJobManCode"].ToInt32IfNull(0) == 1)
                {
                    if (addDataParam.ParamCallBack.orderTypeCode.ToEnum<EnumUpOrderType>() == (EnumUpOrderType)2101)
                    {
                        if (item.batchNumber != dlyd["Blockno"].ToString()||item.validityDate != dlyd["UsefulEndDate"].ToString() || item.manufactureDate != dlyd["ProDate"].ToString()){
                            if (batchTypeEnum == BillGoodsBatchTypeEnum.Clear)
                            {
                                if (krecList==null|| krecList.Count == 0)
                                {
                                    addDataParam.IsUpdateProuct = true;
                                    addDataParam.Message = "商品入出库批次不一致，请确认";
                                    item.remark += " 出入库批次不一致";
                                }
                                else
                                {
                                    if (krecList.Where(p => p == dlyndx.Rows[0]["Krec2"].ToString()).Any())
                                    {
                                        addDataParam.IsUpdateProuct = true;
                                        addDataParam.Message = "商品入出库批次不一致，请确认";
                                        item.remark += " 出入库批次不一致";
                                    }
                                }
                            }

                        }
                    }
                    //货品是批次管理
                    ndxsktypeids = GetGoodsBatchInfoList(db, addDataParam.ShopId, dlyd, addDataParam.ParamCallBack.orderTypeCode.ToString(), addDataParam.ErpVchType.ToInt32IfNull(0), item);
                }
                else {
                    // Goods without batch management get a single entry with no job number. Dates
                    // are filled only when IsSetDate allows it, and the quantity comes from the
                    // callback line.
                    ndxsktypeids.Add(new GoodsBatchQuery()
                    {
                        JobNumber = "",
                        OutFactoryDate = IsSetDat ? item.manufactureDate : "",
                        UsefulEndDate = IsSetDat ? item.validityDate : "",
                        GoodsOrderID = dlyd["goodsorderID"].ToStringIfNull(""),
                        GoodsBatchID = dlyd["GoodsBatchID"].ToStringIfNull(""),
                        ptypeId = dlyd["ptypeId"].ToStringIfNull(""),
                        ktypeId = dlyd["ktypeId"].ToStringIfNull(""),
                        qty = item.qty.ToDecimalIfNull(0)
                    });
                }
                // One output row is built per batch entry, each starting as a copy of the matched
                // ERP row.
                foreach (GoodsBatchQuery goodsBatchQuery in ndxsktypeids)
                {
                    dr = bakDly.NewRow();
                    CopyDataRow(dlyd, dr);
                    dr["ktypeid"] = raldalinStorageRelations.ERPType;
                    dr["ktypeid2"] = dlyd["ktypeid2"].ToString();
                    // For outbound transfers the two warehouses swap places. The ERP row's ktypeid
                    // stays as ktypeid, and the resolved warehouse goes to ktypeid2.
                    if (addDataParam.UpOderType == (EnumUpOrderType)TransferVchtype
                        && addDataParam.OrderInOrOut == EnumUpInOrOut.OutBound)
                    {
                        dr["ktypeid"] = dlyd["ktypeid"].ToString();
                        dr["ktypeid2"] = raldalinStorageRelations.ERPType;
                    }

                    msgNote = item.remark;
                    // When a batch entry's quantity differs from the line quantity, the callback
                    // item itself is rewritten to that batch. Its qty and assQty take the batch
                    // quantity, its rate becomes 1, and its unit is looked up again, so the tax
                    // helper prices only this portion. Because the item stays changed, a line of
                    // 10 split 6 and 4 first becomes 6, then 4.
                    if (dlyd["PJobManCode"].ToInt32IfNull(0) == 1)
                    {
                        if (!goodsBatchQuery.qty.Equals(item.qty.ToDecimalIfNull(0)))
                        {//数量不相等，重新计算单价
                            item.qty = goodsBatchQuery.qty.ToString();
                            item.assQty = goodsBatchQuery.qty.ToString();
                            item.assUnit = item.unit;
                            item.unitRate = "1";
                            unitRow = GetUnit(dlyd["ptypeid"].ToString(), resultUnitTable, new List<ParamCallBackDetail> { item });
                        }
                    }
                    // All quantities, prices, discounts and tax amounts of the row come from this
                    // helper, which is built from the item, the ERP row, the unit and the gift
                    // flag.
                    HHOrderTaxHelper helper = HHOrderTaxHelper.GetBackTaxHelper(db,addDataParam.ShopId, item, dlyd, unitRow, PStutas);
                    // ColRowNo counts across all output rows of the bill, starting at 0.
                    dr["ColRowNo"] = colRowNo;
                    colRowNo++;
                    dr["VchType"] = vchType;
                    dr["Blockno"] = goodsBatchQuery.JobNumber;
                    dr["ProDate"] = goodsBatchQuery.OutFactoryDate;
                    dr["UsefulEndDate"] = goodsBatchQuery.UsefulEndDate;
                    dr["goodsorderID"] = goodsBatchQuery.GoodsOrderID.ToInt32IfNull(0);
                    dr["GoodsBatchID"] = goodsBatchQuery.GoodsBatchID;
                    dr["vchcode"] = msgOrderCode;
                    dr["DlyOrder"] = dlyd["DlyOrder"];
                    // The callback remark is cut to at most 255 characters before it is stored.
                    dr["Comment"] = OrderImportUtil.SubOrderCommentLength(msgNote, 255);
                    dr["date"] = addDataParam.ParamCallBack.billDate.ToString("yyyy-MM-dd");
                    dr["usedtype"] = dlyd["usedtype"].ToString();
                    dr["period"] = dlyd["period"].ToString();
                    dr["Qty"] = helper.qty;
                    dr["discount"] = helper.disCount;
                    dr["DiscountPrice"] = helper.disPrice;
                    dr["Price"] = helper.Price;
                    dr["total"] = helper.Money;
                    dr["TaxPrice"] = helper.TaxedPrice;
                    dr["TaxTotal"] = helper.TaxMoney;
                    dr["Tax_total"] = helper.TaxedMoney;
                    dr["tax"] = helper.tax;
                    dr["discounttotal"] = helper.disMoney;
                    dr["AssQty"] = helper.MQty;
                    dr["AssPrice"] = helper.MPrice;
                    dr["AssDiscountPrice"] = helper.MdisPrice;
                    dr["AssTaxPrice"] = helper.MTaxedPrice;
                    dr["UnitRate"] = helper.unitRate;
                    dr["unit"] = helper.unitId;
                    dr["PStutas"] = PStutas;
                    dr["YearPeriod"] = dlyd["YearPeriod"].ToString();
                    dr["SideQty"] = dlyd["SideQty"].ToString();
                    dr["pgholqty"] = dlyd["pgholqty"].ToString();
                    dr["pgholInqty"] = dlyd["pgholInqty"].ToString();
                    dr["RetailPrice"] = helper.RetailPrice;
                    dr["DeptID"] = dlyd["DeptID"].ToString();//组装拆卸装配用到
                    dr["OrderCode"] = dlyd["OrderCode"].ToString();//调拨使用
                    dr["orderVchType"] = dlyd["orderVchType"].ToString();//调拨使用
                    dr["OrderDlyCode"] = dlyd["OrderDlyCode"].ToString();//调拨使用
                    /*奇门调拨单*/
                    if (addDataParam.UpOderType == (EnumUpOrderType)150 || addDataParam.UpOderType == (EnumUpOrderType)151)
                    {
                        // For up-order types 150 and 151, the order link columns point back to
                        // this bill's own index row and detail row. Other types copy upNumber
                        // instead.
                        dr["OrderCode"] = dlyndx.Rows[0]["vchcode"];
                        dr["orderVchType"] = dlyndx.Rows[0]["VchType"];
                        dr["OrderDlyCode"] = dlyd["DlyOrder"];
                    }
                    else
                    {
                        dr["upNumber"] = dlyd["upNumber"].ToInt32IfNull(0);//调拨使用和互好不一致,暂无API推调拨
                    }
                    dr["bomtype"] = dlyd["bomtype"].ToInt32IfNull(0);
                    if (vchType == OtherInOrderVchtype) //其他入库
                    {
                        // Other-in bills carry the taxed amount and taxed price as cost.
                        dr["costtotal"] = helper.TaxedMoney;
                        dr["costprice"] = helper.TaxedPrice;
                    }
                    if (vchType == BuyVchtype) //采购入库
                    {
                        // Purchase bills store the discounted price and amount as the in-price and
                        // in-total.
                        dr["InPrice"] = helper.disPrice; //购货价改了，用折扣价格
                        dr["InTotal"] = helper.disMoney;
                    }
                    if (vchType == WGRKDBillType) //委外入库
                    {
                        dr["stuffTotal"] = dlyd["stuffTotal"].ToString();
                        dr["MenTotal"] = dlyd["MenTotal"].ToString();
                        dr["ProdureTotal"] = dlyd["ProdureTotal"].ToString();
                    }
                    dr["fctotal"] = helper.Money;
                    // Serial numbers are recorded only for SN-managed goods whose callback line
                    // lists serials. For outbound transfers the batch entry's warehouse is
                    // switched to ktypeid2 first, so serials are looked up in the source
                    // warehouse.
                    if (dlyd["SNManCode"].ToInt32IfNull(0) == 1)
                    {//需要序列号管理
                        if (item.serialNo != null && item.serialNo.Count > 0)
                        {
                            if (addDataParam.UpOderType == (EnumUpOrderType)TransferVchtype
                           && addDataParam.OrderInOrOut == EnumUpInOrOut.OutBound)
                            {
                                goodsBatchQuery.ktypeId = dlyd["ktypeid2"].ToString();
                            }
                            GoodsSerialNoQuery goodsSerial = SetSnBakdly(
                            db,
                            dlyd["btypeid"].ToString(),
                            0,
                            vchType,
                            0,
                            addDataParam.ParamCallBack.billDate,
                            item.serialNo,
                            goodsBatchQuery);
                            dr["SnNo"] = String.Join(",", goodsSerial.SerialNo.Split(",", false));
                        }
                    }
                   
                    // The row's own freight is copied here, defaulting to 0; GetFreightPrice below
                    // shares out the bill's freight across bakDly.
                    dr["FeeTotal"] = GetRowValue(dlyd, "FeeTotal", 0);
                    bakDly.Rows.Add(dr);
                    // The running totals feed the header amount and the quantity check after the
                    // loop.
                    totalAmount += helper.TaxedMoney;
                    sumQty += helper.qty;
                }
            } //循环明细结果
            // Compares the built quantity with the sum of positive goods quantities in the ERP
            // detail. For order type 2101 a difference is flagged under the same control-list rule
            // as batch mismatches.
            decimal sumQty2 = dly.Compute("Sum(Qty)", "atypeid='0000100001' and Qty>0").ToDecimalIfNull();
            if (sumQty2 != sumQty
                && addDataParam.ParamCallBack.orderTypeCode.ToEnum<EnumUpOrderType>() == (EnumUpOrderType)2101)
            {
                if (krecList == null || krecList.Count == 0)
                {
                    addDataParam.IsUpdateProuct = true;
                    addDataParam.Message = "商品入出库数量不一致，请确认";
                }
                else
                {
                    if (krecList.Where(p => p == dlyndx.Rows[0]["Krec2"].ToString()).Any())
                    {
                        addDataParam.IsUpdateProuct = true;
                        addDataParam.Message = "商品入出库数量不一致，请确认";
                    }
                }
            }
            HHOrderDetailHelper.GetFreightPrice(totalFeeTotal, addDataParam.ParamCallBack.RaldalinConfig.ExtInfo, bakDly);//分担运费
            if (totalFeeTotal > 0)
            {
                // When the bill carries freight, it is flagged as changed if the quantity differs
                // or the freight sum in dly no longer equals the sum taken before the loop.
                decimal dlyFeeTotal = dly.Compute("Sum(FeeTotal)", "atypeid='0000100001'").ToDecimalIfNull();
                if (sumQty2 != sumQty || totalFeeTotal != dlyFeeTotal)
                {
                    addDataParam.IsUpdateProuct = true;
                    addDataParam.Message = "单据有运费信息且商品信息有修改";
                }
            }
           
            // RecalculateMoney may adjust the total. The adjusted value is passed to
            // SetAddAtypeBakdly and then written as both Total and fctotal of the index row.
            totalAmount = RecalculateMoney(db, addDataParam.ShopId, dly, bakDly, totalAmount, vchType, usedtyped);
            SetAddAtypeBakdly(db, dly, bakDly, vchType, addDataParam,totalAmount);
            dlyndx.Rows[0]["Total"] = totalAmount;
            dlyndx.Rows[0]["fctotal"] = totalAmount;
            return bakDly;
        }
        /// <summary>
        /// Works in two phases. The first saves the bill inside one transaction and rolls back on
        /// any error. The second runs after commit and decides whether to post, so a failure there
        /// leaves the saved bill in place and reports its number.
        /// </summary>
        public override void AddErpBill(IDataBase db, AddDataParam addDataParam, DataSet addDataSet, DataSet erpData)
        {
            try
            {
                // Uses the same usedtype rule as GetBakDly, so the delete below only removes rows
                // of the side being written.
                int vchType = addDataParam.ErpVchType.ToInt(0);
                //单据过滤条件 usedtype
                string detailSelect = "";
                if (vchType == WGRKDBillType) {
                    detailSelect = " and usedtype=1";
                }
                if (vchType == DisAndAssVchtype)
                {
                    int usedtype= addDataParam.OrderInOrOut == EnumUpInOrOut.InBound ? 2 : 1;
                    detailSelect = " and usedtype=" + usedtype.ToString();
                }
                if (vchType == SaleGoodsExchangeType)
                {
                    int usedtype = (int)addDataParam.OrderInOrOut;
                    detailSelect = " and usedtype=" + usedtype.ToString();
                }
                // A nonzero vchcode in the first table of addDataSet means the bill already exists
                // and only its detail is replaced. Take-out orders first fail when a bill with the
                // new ERP number already exists, and then are always inserted as new bills.
                int newverchcode = addDataSet.Tables[0].Rows[0]["vchcode"].ToInt32IfNull(0);
                if (addDataParam.UpOderType == EnumUpOrderType.TakeOutOrder ||
                    addDataParam.UpOderType == EnumUpOrderType.TakeOutOrderReturn)
                {
                    if (ExistsErpBill(db, addDataParam.NewErpNumber))
                    {
                        throw new WMSException(StopCallBack, "WMS单号：" + addDataParam.ParamCallBack.WMSBillNo + ",已生成相关单据："
                            + addDataParam.NewErpNumber, addDataParam.NewErpNumber);
                    }
                    newverchcode = 0;
                }
                // The transaction starts after the duplicate check. Index insert, detail rewrite,
                // custom fields and wave-order sync commit or roll back together.
                db.BeginTransaction();
                if (newverchcode == 0)
                {
                    newverchcode = AddDlyNdx(db, addDataParam.NewErpNumber, addDataParam, addDataSet.Tables[indexTableName]);
                    if (newverchcode == 0)
                    {
                        throw new WMSException(-2, "添加主表错误");
                    }
                }
                else
                { //删除bakdly
                    // Goods bakdly rows of this vchcode, vchtype and usedtype are deleted before
                    // AddBakDly inserts them again, so a resent callback replaces the detail
                    // instead of duplicating it.
                    string deleSql = $"delete [bakdly] where vchcode={newverchcode} and vchtype={vchType} and atypeid='0000100001'{detailSelect};";
                    db.ExecSQL(deleSql);
                }
                AddBakDly(db, newverchcode, addDataParam, addDataSet);
                //有自定义表更新扩展表中dlyndxid
                if (addDataSet.Tables[customFieldsTableName] != null && addDataSet.Tables[customFieldsTableName].Rows.Count > 0)
                {
                    // Custom-field updates run only for take-out orders and returns, and only when
                    // that table has rows.
                    if (addDataParam.UpOderType == EnumUpOrderType.TakeOutOrder || addDataParam.UpOderType == EnumUpOrderType.TakeOutOrderReturn) {
                        DataTable dt = addDataSet.Tables[customFieldsTableName];
                        UpdateXwNdxVsf(db, addDataParam.ParamCallBack, addDataParam.ShopId, dt, newverchcode, addDataParam.ErpVchType.ToInt(0), (int)addDataParam.OrderInOrOut);
                    }
                }
                if (addDataParam.IsSyncWaveOrder
                    && addDataParam.UpOderType != EnumUpOrderType.TakeOutOrder
                    && addDataParam.UpOderType != EnumUpOrderType.TakeOutOrderReturn
                    && erpData != null
                    && erpData.Tables[detailTableName] != null)
                {
                    AddNewErpBill(db, addDataParam, erpData);
                }
                db.CommitTransaction();
            }
            catch (WMSException ex)
            {
                db.RollbackTransaction();
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                throw new WMSException(-2, ex.Message);
            }

            try
            {
                int vchType = addDataParam.ErpVchType.ToInt(0);
                // Take-out types swap in their own vchtype for the posting check only; BackToPass
                // below still receives ErpVchType.
                switch (addDataParam.UpOderType) {
                    case EnumUpOrderType.TakeOutOrder:
                        vchType = VchTypeConst.TakeOutOrder_7;
                        break;
                    case EnumUpOrderType.TakeOutOrderReturn:
                        vchType = VchTypeConst.TakeOutOrderReturn_8;
                        break;
                }
                bool IsBackPass = IsBackToPass(db, addDataParam.ParamCallBack.isDraft, addDataParam.ShopId, vchType, (int)addDataParam.OrderInOrOut);
                // Posting is refused when GetBakDly flagged changes. The resulting exception is
                // caught below and rethrown with StopCallBack and the generated-bill prefix,
                // unless its message contains the not-found text.
                if (IsBackPass && addDataParam.IsUpdateProuct)
                {
                    throw new WMSException(-StopCallBack, addDataParam.Message);
                }

                if (IsBackPass)
                {
                    // Transfer, assembly and exchange bill types run an extra check that can
                    // switch posting off even when it is enabled.
                    if (addDataParam.UpOderType == (EnumUpOrderType)2102 || addDataParam.UpOderType == (EnumUpOrderType)2101 || addDataParam.UpOderType == (EnumUpOrderType)TransferVchtype)
                    {
                        IsBackPass = CheckTransferOrderToPass(db, addDataParam.ShopId, addDataParam.NewErpNumber, addDataParam.ErpVchType,(int)addDataParam.OrderInOrOut);
                    }
                    if (addDataParam.UpOderType == (EnumUpOrderType)DisAndAssVchtype || addDataParam.UpOderType == (EnumUpOrderType)1602 || addDataParam.UpOderType == (EnumUpOrderType)1601)
                    {
                        IsBackPass = CheckDisAndAssOrderToPass(db, addDataParam.ShopId, addDataParam.NewErpNumber, addDataParam.ErpVchType.ToInt(0),(int)addDataParam.OrderInOrOut);
                    }
                    if (addDataParam.UpOderType == (EnumUpOrderType)160 || addDataParam.UpOderType == (EnumUpOrderType)16002 || addDataParam.UpOderType == (EnumUpOrderType)16001)
                    {
                        IsBackPass = CheckSaleGoodsExchangeToPass(db, addDataParam.ShopId, addDataParam.NewErpNumber, addDataParam.ErpVchType.ToInt(0), (int)addDataParam.OrderInOrOut);
                    }
                }
                if (IsBackPass)
                {
                    Order erporder = new Order();
                    erporder.BackToPass(db, addDataParam.NewErpNumber, addDataParam.ErpVchType.ToInt(0), addDataParam.ParamCallBack.RaldalinConfig.NotVerifyCode);
                }
            }
            catch (WMSException ex)
            {
                // A not-found error during posting becomes code -1, asking for a resend. Every
                // other failure reports the already generated bill number with StopCallBack.
                if (ex.Message.Contains("未找到单据"))
                {
                    throw new WMSException(-1, "过账时未找到单据，请重新推送。");
                }
                string msg = "已生成单据:" + addDataParam.NewErpNumber + ",未过账。" + ex.Message;
                throw new WMSException(StopCallBack, msg, addDataParam.NewErpNumber);
            }
            catch (Exception ex)
            {
                string msg = "已生成单据:" + addDataParam.NewErpNumber + ",未过账。" + ex.Message;
                throw new WMSException(StopCallBack, msg, addDataParam.NewErpNumber);
            }
        }
    }
}
