/*
 * Builds the transfer-order write-back payload (ParamTransferOrderAdd) after a warehouse callback.
 * It reads the ERP header from Dlyndx and its detail rows from BakDly, then merges them with the
 * callback's detail lines. Both entry points load the two tables through GetOrderInfo, store a
 * JSON snapshot on the up-order, fill the header with GetIndexParam, then fill the detail with
 * either GetDetialParam or GetDetialParam2. GetDetialParam walks callback lines and may split them
 * by batch; GetDetialParam2 walks ERP rows and writes mapped in/out quantity fields. The helpers
 * report problems as a non-empty string, which the entry points turn into a WMSException, and
 * GetParamTransferOrderDetail builds a zero-priced line from a product relation instead of an ERP
 * row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    /// <summary>
    /// 思强V2 调拨单
    /// </summary>
    public class TransferOrder
    {
        /// <summary>
        /// Loads the unposted bill (draft 1), stores the raw data set as JSON on raldalinUpOrder,
        /// then fills header and detail; any message returned by the helpers becomes a WMSException
        /// with the ERP IO error code.
        /// </summary>
        public virtual ParamTransferOrderAdd GetParamTransferOrderAdd(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, int orderType)
        {
            // Header and detail are both read with draft 1, the same value GetOrderInfo defaults
            // to.
            DataSet dsOrderInfo = GetOrderInfo(db, param.ERPBillNo, 1);

            if (dsOrderInfo == null)
            {
                // A null data set and an empty header table give different messages but the same
                // error code.
                throw new WMSException((int)EnumResponse.ReturnCallBackERPIOError, "未找到调拨单相关信息或单据已过账！");
            }
            // Table 0 holds the header row from the first SELECT, table 1 the detail rows from the
            // second.
            var dlyndxorder = dsOrderInfo.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0)
            {
                throw new WMSException((int)EnumResponse.ReturnCallBackERPIOError, "未找到调拨单信息或单据已过账！");
            }
            // A draft value of 2 is treated as posted and reported with the ReturnCallBackOhter
            // code rather than the IO error code.
            if (dlyndxorder.Rows[0]["draft"].ToString() == "2")
            {
                throw new WMSException((int)EnumResponse.ReturnCallBackOhter, "该单据已过账！");
            }
            var bakDlyOrder = dsOrderInfo.Tables[1];
            // The snapshot is taken before GetIndexParam overwrites the header's Date column, so
            // it keeps the date exactly as read from the ERP.
            raldalinUpOrder.ErpBillOriginalInfo = dsOrderInfo.GetJsonByObj();

            ParamTransferOrderAdd orderAddObj = new ParamTransferOrderAdd();

            //单据头表
            var indexParamStr = this.GetIndexParam(db, orderAddObj, dlyndxorder, param.WMSBillNo, param, shopId);
            if (!string.IsNullOrEmpty(indexParamStr))
            {
                throw new WMSException((int)EnumResponse.ReturnCallBackERPIOError, indexParamStr);
            }
            //单据体
            indexParamStr = this.GetDetialParam(db, orderAddObj, dlyndxorder, bakDlyOrder, param, shopId, orderType);
            // Detail errors follow the same path: a non-empty message aborts the build and no
            // payload is returned.
            if (!string.IsNullOrEmpty(indexParamStr))
            {
                throw new WMSException((int)EnumResponse.ReturnCallBackERPIOError, indexParamStr);
            }
            return orderAddObj;
        }


        /// <summary>
        /// Same flow as GetParamTransferOrderAdd, except the detail is built by GetDetialParam2,
        /// which relies on cfdPairs to map the logical names Qty, InQty and OutQty to field names.
        /// </summary>
        public virtual ParamTransferOrderAdd GetParamTransferOrderAdd2(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId, int orderType, Dictionary<string, string> cfdPairs)
        {
            DataSet dsOrderInfo = GetOrderInfo(db, param.ERPBillNo, 1);

            if (dsOrderInfo == null)
            {
                throw new WMSException((int)EnumResponse.ReturnCallBackERPIOError, "未找到调拨单相关信息或单据已过账！");
            }
            var dlyndxorder = dsOrderInfo.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0)
            {
                throw new WMSException((int)EnumResponse.ReturnCallBackERPIOError, "未找到调拨单信息或单据已过账！");
            }
            if (dlyndxorder.Rows[0]["draft"].ToString() == "2")
            {
                throw new WMSException((int)EnumResponse.ReturnCallBackOhter, "该单据已过账！");
            }
            var bakDlyOrder = dsOrderInfo.Tables[1];
            raldalinUpOrder.ErpBillOriginalInfo = dsOrderInfo.GetJsonByObj();

            ParamTransferOrderAdd orderAddObj = new ParamTransferOrderAdd();

            //单据头表
            var indexParamStr = this.GetIndexParam(db, orderAddObj, dlyndxorder, param.WMSBillNo, param, shopId);
            if (!string.IsNullOrEmpty(indexParamStr))
            {
                throw new WMSException((int)EnumResponse.ReturnCallBackERPIOError, indexParamStr);
            }
            //单据体
            indexParamStr = this.GetDetialParam2(db, orderAddObj, dlyndxorder, bakDlyOrder, param, shopId, orderType, cfdPairs);
            if (!string.IsNullOrEmpty(indexParamStr))
            {
                throw new WMSException((int)EnumResponse.ReturnCallBackERPIOError, indexParamStr);
            }
            return orderAddObj;
        }




        /// <summary>
        /// 获取单据单头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <param name="draft"></param>
        /// <returns></returns>
        public virtual DataSet GetOrderInfo(IDataBase db, string ERPBillNo, int draft = 1)
        {
            // Two statements run in one batch. The first returns the header with codes and names
            // of both stocks (KTypeID and ktypeid2), the Btype, employee, Mtype, department and
            // difference type. The second returns every BakDly row of the same bill with product
            // code, name, unit data and both stock codes, ordered by Vchcode. Both filter on the
            // same Number and draft parameters, so a bill in another draft state yields empty
            // tables.
            string sqlQuery = @" select  a.*,k.Rec as Kid,k.UserCode as KUserCode, k.FullName as KFullName,k2.Rec as Kid2,k2.UserCode as KUserCode2, k2.FullName as KFullName2,
											  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
											  d.UserCode as DUserCode,d.FullName as DFullName,da.Memo as DifAtypeName,a.Appoint,m.UserCode as MUserCode,m.FullName as MFullName
                                      from Dlyndx a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
                                      LEFT JOIN Stock k2 ON a.ktypeid2= k2.typeId
										  left join Btype b on a.btypeid=b.typeId
										  left join Employee e on a.etypeid=e.typeId
                                      left join Mtype m on m.Typeid=a.mtypeid
										  left join Department d on a.ProjectID=d.typeid
                                      left join DifAtype da on da.Rec=a.DifAtype and da.VchType=a.VchType
                                      where a.Number=@ERPBillNo and a.draft=@draft;

                                   SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.KTypeID2,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
									a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
									a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BomType,a.BtypeOtherCode,a.DetailSign,
                                    p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.Rec as Kid,k.UserCode as KUserCode,
									k.FullName as KFullName,k2.Rec as Kid2,k2.UserCode as KUserCode2, k2.FullName as KFullName2,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,p.bBlockNo,a.usedtype,p.manserialnum,a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                    FROM BakDly a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
                                    LEFT JOIN Stock k2 ON a.ktypeid2= k2.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndx b on a.Vchcode=b.Vchcode
	                                where a.PtypeId=p.typeId AND b.Number=@ERPBillNo  and b.draft=@draft
	                                order by a.Vchcode asc ";
            // The shared db object may still carry parameters from an earlier call, so they are
            // cleared before the two values are bound; the bill number is passed as a parameter,
            // not spliced into the SQL text.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("draft", draft);
            return db.GetDataSet(sqlQuery.ToString());
        }




        /// <summary>
        /// 获取单头信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="buyAdd"></param>
        /// <param name="dlyndxorder"></param>
        /// <param name="WMSBillNo">EAS 采购订单号</param>
        /// <param name="param"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual string GetIndexParam(IDataBase db, ParamTransferOrderAdd buyAdd, DataTable dlyndxorder, string WMSBillNo, ParamCallBack param, int shopId)
        {
            // Returns a message instead of throwing; callers treat any non-empty result as failure
            // and an empty string as success.
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
            {
                return "未找到调拨单";
            }
            // Only the first header row is used.
            DataRow drIndex = dlyndxorder.Rows[0];

            IWMS Iwms = new WMS();
            // The resolved bill date is written back into the header row itself. Every later read
            // of Date, here and for LogOnDate, therefore sees the value GetBillDate chose from the
            // config ext info and the callback's billDate rather than the ERP date.
            drIndex["Date"] = Iwms.GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, drIndex["Date"].ToString(), "yyyy-MM-dd");

            buyAdd.date = drIndex["Date"].ToString();
            buyAdd.number = drIndex["Number"].ToString();//--单据号码
            // The summary is a fixed prefix plus the callback remark, cut to 255 characters by
            // SubOrderCommentLength.
            buyAdd.summary = OrderImportUtil.SubOrderCommentLength("第三方回写生成 " + param.remark, 255);
            buyAdd.busercode = drIndex["BUserCode"].ToString();//--供应商id
            buyAdd.bfullname = drIndex["BFullName"].ToString();
            buyAdd.eusercode = drIndex["EUserCode"].ToString();
            buyAdd.efullname = drIndex["EFullName"].ToString();

            buyAdd.kusercode = drIndex["KUserCode"].ToString();
            buyAdd.kfullname = drIndex["KFullName"].ToString();

            buyAdd.kusercode2 = drIndex["KUserCode2"].ToString();
            buyAdd.kfullname2 = drIndex["KFullName2"].ToString();

            buyAdd.dfullname = drIndex["DFullName"].ToString();
            buyAdd.dusercode = drIndex["DUserCode"].ToString();//--部门id

            buyAdd.difatypename = drIndex["DifAtypeName"].ToString();//--差异类型。可为空字段
            // Appoint becomes nsetcost, defaulting to 0 when the column is null.
            buyAdd.nsetcost = drIndex["Appoint"].ToInt32IfNull(0);
            buyAdd.inputno = drIndex["InputNo"].ToString();//--制单人id

            //--商品结算 前台默认供应商和采购员，如果这里是空的需要添加 这里
            buyAdd.settlebusercode = drIndex["BUserCode"].ToString();//供应商id
            buyAdd.settlebfullname = drIndex["BFullName"].ToString();//供应商id

            buyAdd.billtype = 0;//--单据状态  ？
            buyAdd.LogOnDate = drIndex["Date"].ToString();

            buyAdd.musercode = drIndex["MUserCode"].ToString() ?? ""; //--部门编码
            buyAdd.mfullname = drIndex["MFullName"].ToString() ?? ""; //--部门名称


            // The settlement list is sent empty, never null.
            buyAdd.settle = new List<ParamSetle>();      //--能为空，我们给了一个空列表
            //更多结算行信息传送客户化字段

            buyAdd.gatheringdate = drIndex["GatheringDate"].ToString();//预计采购入库日期 这里如果不传就默认单据日期
            //客户化字段
            buyAdd.userdefined01 = drIndex["UserDefined01"].ToString();
            buyAdd.userdefined02 = drIndex["UserDefined02"].ToString();
            buyAdd.userdefined03 = drIndex["userdefined03"].ToString();
            buyAdd.userdefined04 = drIndex["UserDefined04"].ToString();

            buyAdd.userdefined05 = drIndex["UserDefined05"].ToString();
            buyAdd.userdefined06 = drIndex["UserDefined06"].ToString();
            buyAdd.userdefined07 = drIndex["UserDefined07"].ToString();
            buyAdd.userdefined08 = drIndex["UserDefined08"].ToString();

            buyAdd.userdefined09 = drIndex["UserDefined09"].ToString();
            buyAdd.userdefined10 = drIndex["UserDefined10"].ToString();
            buyAdd.userdefined11 = drIndex["UserDefined11"].ToString();
            buyAdd.userdefined12 = drIndex["UserDefined12"].ToString();
            buyAdd.userdefined13 = drIndex["UserDefined13"].ToString();

            // Custom fields 14 to 16 are numeric and default to 0; fields 01 to 13 are copied as
            // strings.
            buyAdd.userdefined14 = drIndex["UserDefined14"].ToDecimalIfNull(0);
            buyAdd.userdefined15 = drIndex["UserDefined15"].ToDecimalIfNull(0);
            buyAdd.userdefined16 = drIndex["UserDefined16"].ToDecimalIfNull(0);
            // Always succeeds once a header row exists.
            return string.Empty;
        }

        /// <summary>
        /// 获取单体信息
        /// 
        /// </summary>
        /// <param name="buyAdd"></param>
        /// <param name="detialParamStr"></param>
        /// <returns></returns>
        public virtual string GetDetialParam(IDataBase db, ParamTransferOrderAdd buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int shopId, int orderType)
        {

            // Both the callback detail and the ERP detail must be non-empty; either gap returns a
            // message rather than throwing.
            if (param.detail.Count <= 0)
            {
                return "请传入调拨单明细";
            }
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "未找到调拨单明细";
            }
            var backDetailList = param.detail;
            DataRow[] drBakDly = null;
            DataRow drBakDlyPro = null;
            ParamTransferOrderAddDetail orderDeatailObj = null;
            // The detail list is replaced rather than appended to, so calling the method again on
            // the same object does not duplicate lines.
            buyAdd.detail = new List<ParamTransferOrderAddDetail>();



            // Product ids of every ERP detail row, read as strings, are used to fetch all unit
            // definitions in one query.
            var bakDlyIds = bakDlyOrder.AsEnumerable().Select(p => p.Field<string>("ptypeid")).ToList();

            // True when any callback line has goods status cp, compared in lower case.
            var backIns = backDetailList.Where(p => p.goodsStatus.ToLower() == EnumBackGoodsStatus.cp.ToString()).Any();
            //有次品入此仓库

            if (backIns)
            {
                var invalidConfigInfo = new WMS().GetUpOrderConfig(db, shopId, ((int)EnumOrderType.InvalidOrder).ToString(), (int)EnumOrderNature.In);
                if (invalidConfigInfo != null && (!invalidConfigInfo.CpBackInStock.IsNullOrWhiteSpace()))
                {
                    var invalidKType = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string>() { invalidConfigInfo.CpBackInStock }).FirstOrDefault();
                }
            }


            // 获取辅助信息
            var productUnitList = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, bakDlyIds.ToJoinSqlString());

            var wms = SyncFactory.GetWMS(shopId.ToString());
            List<GoodsBatchQuery> infoBatchList = new List<GoodsBatchQuery>();
            //次品备注
            string memo = "";
            List<string> iswmsInstockKtypes = new List<string>();
            // Only purchase orders read IsWmsInstockKtypes, a comma-separated list of stock ids
            // from the config ext info. For other order types the list stays empty, so the
            // stock-membership checks below never match.
            if (orderType == (int)EnumOrderType.PurchaseOrder)
            {
                var iswmsInstockKtype = param.RaldalinConfig.ExtInfo.Find(p => p.KeyWord == ((EnumIdentification)EnumIdentification.IsWmsInstockKtypes).ToString());
                if (iswmsInstockKtype != null && !iswmsInstockKtype.KeyValue.IsNullOrWhiteSpace())
                {
                    iswmsInstockKtypes = iswmsInstockKtype.KeyValue.Split(',').ToList();
                }
            }
            // Running total of the quantities written to detail lines, used by the purchase-order
            // quantity check.
            decimal BackQty = 0;
            // Each callback line is matched to ERP rows and may yield several detail lines, one
            // per batch record returned by GetGoodsBatchInfoList.
            foreach (var backDetail in backDetailList)
            {
                memo = backDetail.remark;
                drBakDly = null;
                // Matching first tries the ERP detail id (Dlyorder) together with the SKU code,
                // then falls back to the SKU code alone. Values go through EscapeFilterValue so a
                // quote inside a code does not break the filter expression.
                if (!backDetail.erpdetailId.IsNullOrWhiteSpace())
                {
                    drBakDly = bakDlyOrder.Select("Dlyorder='" + EscapeFilterValue(backDetail.erpdetailId) + "' and skuNo='" + EscapeFilterValue(backDetail.skuNo) + "'");

                }

                if (drBakDly == null || drBakDly.Count() <= 0)
                {
                    drBakDly = bakDlyOrder.Select("skuNo='" + EscapeFilterValue(backDetail.skuNo) + "'");
                }

                // With no row found the method stops and returns a message naming the SKU and,
                // when present, the batch and expiry date. Lines already added for earlier
                // callback lines stay in buyAdd.detail.
                if (drBakDly == null || drBakDly.Count() <= 0)
                {
                    return "调拨单中找不到商品编号:" + backDetail.skuNo + (backDetail.batchNumber.IsNullOrEmpty() ? "" : "批次:" + backDetail.batchNumber) + (backDetail.validityDate.IsNullOrEmpty() ? "" : "到期日期:" + backDetail.validityDate);
                }
                // 先获取一个单位

                DataRow productUnit = wms.GetUnit(drBakDly[0]["ptypeid"].ToString(), productUnitList, new List<ParamCallBackDetail>() { backDetail });
                // Among the matched rows, the one whose sale unit name equals the unit picked by
                // GetUnit is preferred, otherwise the first match. Example: rows in box and in
                // piece, with the callback resolving to piece, pick the piece row.
                drBakDlyPro = drBakDly.Where(p => p["SaleUnitName"].ToString() == productUnit["UnitName"].ToString()).FirstOrDefault();
                if (drBakDlyPro == null)
                {
                    drBakDlyPro = drBakDly[0];
                }

                //是否要进行 税额计算和金额计算
                CMOrderTaxHelper backTaxHelper = new CMOrderTaxHelper();
                // NewRow gives a row with the detail table's schema that is never added to the
                // table; it only carries the fields the batch lookup reads.
                DataRow drBakDlyProTemp = bakDlyOrder.NewRow();
                drBakDlyProTemp["bBlockNo"] = drBakDlyPro["bBlockNo"];
                drBakDlyProTemp["PtypeId"] = drBakDlyPro["PtypeId"];


                // For transfer orders the batch lookup runs against the receiving stock ktypeid2.
                // Other order types keep the row's stock but have batch handling switched off by
                // setting bBlockNo to 0.
                if (orderType == (int)EnumOrderType.TransferOrder)
                {
                    drBakDlyProTemp["ktypeid"] = drBakDlyPro["ktypeid2"];
                }
                else
                {
                    //采购订单不获取批次
                    drBakDlyProTemp["bBlockNo"] = "0";
                }
                // One detail line is emitted per batch record, so a batch-managed product split
                // over two batches turns one callback line into two detail lines.
                foreach (GoodsBatchQuery infoBatch in wms.GetGoodsBatchInfoList(db, shopId, drBakDlyProTemp, param.orderTypeCode, dlyndxorder.Rows[0]["VchType"].ToInt32IfNull(0), backDetail))
                {
                    memo = backDetail.remark;
                    // This tests the real ERP row's bBlockNo, not the temp row's, so a purchase
                    // order with a batch-managed product still enters the batch branch.
                    if (drBakDlyPro["bBlockNo"].ToString() == EnumIsBatch.Enable.ToInt32().ToString())
                    {

                        //入出仓
                        if (orderType == (int)EnumOrderType.TransferOrder)
                        {
                            //入库将数量改回原单位
                            if (infoBatch.qty != backDetail.qty.ToDecimalIfNull(0))
                            {
                                // When the batch quantity differs from the callback quantity, the
                                // callback line is rewritten to that quantity with rate 1 and the
                                // unit is looked up again, so the tax helper prices just this
                                // batch. Example: callback 10 and batch 4 give qty and assQty 4.
                                // The rewrite stays on backDetail, so the next batch is compared
                                // with 4.
                                backDetail.qty = infoBatch.qty.ToString();
                                backDetail.assQty = infoBatch.qty.ToString();
                                backDetail.assUnit = backDetail.unit;
                                backDetail.unitRate = "1";
                                productUnit = wms.GetUnit(drBakDly[0]["ptypeid"].ToString(), productUnitList, new List<ParamCallBackDetail>() { backDetail });
                            }

                            // Any batch record reporting productIsUpdate flags the order; this OR
                            // never clears a flag set earlier.
                            buyAdd.productIsUpdate = buyAdd.productIsUpdate || infoBatch.productIsUpdate;
                        }
                        else
                        {
                            // Outside transfer orders the batch number and dates come from the
                            // callback line.
                            infoBatch.JobNumber = backDetail.batchNumber;
                            infoBatch.OutFactoryDate = backDetail.manufactureDate;
                            infoBatch.UsefulEndDate = backDetail.validityDate;
                            // Any difference between the callback and the ERP row in batch number,
                            // manufacture date (Custom4) or expiry (ProDate) triggers the batch
                            // policy check.
                            if (drBakDlyPro["bBlockNo"].ToString() == EnumIsBatch.Enable.ToInt32().ToString()
                                && (backDetail.batchNumber != drBakDlyPro["Blockno"].ToString()
                                || backDetail.manufactureDate != drBakDlyPro["ManufactureDate"].ToString()
                                || backDetail.validityDate != drBakDlyPro["ProDate"].ToString()))
                            {
                                // The policy defaults to Exact and is replaced by the
                                // BillGoodsBatchType of the build config for this VchType when
                                // that value is present; Exact always flags the order.
                                BillGoodsBatchTypeEnum goodsBatchTypeEnum = BillGoodsBatchTypeEnum.Exact;
                                var renmetraInitConfig = wms.GetUpOrderConfig(db, shopId, dlyndxorder.Rows[0]["VchType"].ToString(), (int)EnumOrderNature.Build);
                                if (renmetraInitConfig != null)
                                {
                                    if (!renmetraInitConfig.BillGoodsBatchType.IsNullOrEmpty())
                                    {
                                        goodsBatchTypeEnum = renmetraInitConfig.BillGoodsBatchType.ToEnum(BillGoodsBatchTypeEnum.Exact);
                                    }
                                }

                                if (goodsBatchTypeEnum == BillGoodsBatchTypeEnum.Exact)
                                {
                                    buyAdd.productIsUpdate = true;
                                }
                                else
                                {
                                    if (iswmsInstockKtypes.Where(p => p == drBakDlyPro["Kid"].ToString()).Any())
                                    {
                                        if (iswmsInstockKtypes.Where(p => p == drBakDlyPro["Kid2"].ToString()).Any())
                                        {
                                            if (goodsBatchTypeEnum == BillGoodsBatchTypeEnum.Exact)
                                            {
                                                buyAdd.productIsUpdate = true;
                                            }
                                        }
                                    }
                                }
                                // The message and the remark suffix are set whenever the flag is
                                // on at this point, including when an earlier line turned it on.
                                if (buyAdd.productIsUpdate)
                                {
                                    buyAdd.productUpdateMessage = "商品入出库批次不一致，请确认";
                                    backDetail.remark += "出入库批次不一致";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Products without batch management send no batch number or expiry date.
                        infoBatch.JobNumber = "";
                        infoBatch.UsefulEndDate = "";
                    }
                    // Manufacture date is cleared when the product does not track factory dates,
                    // whatever its batch setting.
                    if (drBakDlyPro["IsFactoryDate"].ToString() == ((int)EnumIsFactoryDate.notEnable).ToString())
                    {
                        infoBatch.OutFactoryDate = "";
                    }
                    // Unit id, quantity, prices, discount and tax for the line come from
                    // CMOrderTaxHelper, based on the callback line, the ERP row and the chosen
                    // unit.
                    backTaxHelper = CMOrderTaxHelper.GetBackTaxHelper(backDetail, drBakDlyPro, productUnit);


                    // detailsign marks a gift when the callback status says so, otherwise keeps
                    // the ERP row's gift flag; any other ERP value becomes notEnable.
                    orderDeatailObj = new ParamTransferOrderAddDetail()
                    {
                        qtyother = 0,
                        blockno = infoBatch.JobNumber,
                        custom4 = infoBatch.OutFactoryDate,
                        prodate = infoBatch.UsefulEndDate,
                        detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? (int)EnumIsGift.Enable : (drBakDlyPro["detailsign"].ToInt32IfNull(0) == (int)EnumIsGift.Enable ? (int)EnumIsGift.Enable : (int)EnumIsGift.notEnable),
                        comment = OrderImportUtil.SubOrderCommentLength(memo, 255),//--备注(数据最大255长度)
                        usedtype = 1,    //--类型
                        pdetail = 0,
                        serialno = new List<ParamSerialNo>(),
                        c1usercode = "",
                        c1fullname = "",
                        c2usercode = "",
                        c2fullname = "",
                        billunit = "",
                        custom3 = "",
                        freedom01 = "",
                        freedom02 = "",
                        freedom03 = "",
                        freedom04 = "",
                        freedom05 = "",
                        freedom06 = "",
                        freedom07 = "",
                        freedom08 = "",
                        freedom09 = "",
                        freedom10 = "",
                        freedom11 = "",
                        freedom12 = "",
                        freedom13 = "",
                        btypeothercode = ""              //--商家商品编号（供内部使用）,可为空
                    };
                    orderDeatailObj.pusercode = drBakDlyPro["skuNo"].ToString();//--商品编号
                    orderDeatailObj.pfullname = drBakDlyPro["skuName"].ToString();//--商品名称
                    // Defective goods replace the comment with the callback remark plus a
                    // defective marker, again capped at 255 characters.
                    if (backDetail.goodsStatus.ToLower() == EnumBackGoodsStatus.cp.ToString())
                    {
                        orderDeatailObj.comment = OrderImportUtil.SubOrderCommentLength(backDetail.remark + " 次品", 255);
                    }
                    // Both warehouses come from the ERP row, not from the callback.
                    orderDeatailObj.kusercode = drBakDlyPro["KUserCode"].ToString();
                    orderDeatailObj.kfullname = drBakDlyPro["KFullName"].ToString();

                    orderDeatailObj.kusercode2 = drBakDlyPro["KUserCode2"].ToString();
                    orderDeatailObj.kfullname2 = drBakDlyPro["KFullName2"].ToString();

                    orderDeatailObj.nunit = backTaxHelper.unitId;//--商品单位
                    orderDeatailObj.qty = backTaxHelper.qty;    //--数量

                    // BackQty sums the helper quantity of every emitted line across all callback
                    // lines.
                    BackQty += backTaxHelper.qty;

                    orderDeatailObj.price = backTaxHelper.Price;  //--无税单价
                    orderDeatailObj.total = backTaxHelper.Money; //--未税金额
                    orderDeatailObj.discount = backTaxHelper.disCount;  //--折扣
                    orderDeatailObj.discountprice = backTaxHelper.disPrice;  //--折扣后单价
                    orderDeatailObj.discounttotal = backTaxHelper.disMoney;   //--折扣金额
                    orderDeatailObj.tax = backTaxHelper.tax;  //--税率
                    orderDeatailObj.taxprice = backTaxHelper.TaxedPrice;  //--含税单价
                    orderDeatailObj.taxtotal = backTaxHelper.TaxTotal;   //--税额
                    orderDeatailObj.tax_total = backTaxHelper.TaxedMoney;  //--含税金额



                    // The _unit price fields repeat the per-line prices.
                    orderDeatailObj.price_unit = orderDeatailObj.price;  //--无税单价
                    orderDeatailObj.discountprice_unit = orderDeatailObj.discountprice;  //--折扣后单价
                    orderDeatailObj.taxprice_unit = orderDeatailObj.taxprice;  //--含税单价


                    // Serial numbers are attached only for products with manserialnum enabled; the
                    // vchtype is passed for purchase orders and 0 otherwise.
                    if (drBakDlyPro["manserialnum"].ToString() == EnumIsBatch.Enable.ToInt32().ToString())
                    {
                        orderDeatailObj.serialno = CMOrderIndexHelper.GetSerialNo(db, orderType == ((int)EnumOrderType.PurchaseOrder) ? dlyndxorder.Rows[0]["VchType"].ToInt32IfNull(0) : 0, backDetail.serialNo, infoBatch);
                        buyAdd.productIsUpdate = buyAdd.productIsUpdate || infoBatch.productIsUpdate;
                    }
                    buyAdd.detail.Add(orderDeatailObj);
                }
                // Sum of positive Qty over all ERP rows, taken after each callback line. For
                // purchase orders it is compared with BackQty so far, and the order is flagged
                // only when both Kid and Kid2 of the first ERP row are in IsWmsInstockKtypes.
                // Example: ERP rows 5 and 5 give 10; a BackQty of 8 with both stocks listed sets
                // the mismatch message.
                decimal dlyQySum = bakDlyOrder.Compute("Sum(Qty)", "Qty>0").ToDecimalIfNull();
                if (orderType == ((int)EnumOrderType.PurchaseOrder) && dlyQySum != BackQty)
                {
                    if (iswmsInstockKtypes.Where(p => p == bakDlyOrder.Rows[0]["Kid"].ToString()).Any())
                    {
                        if (iswmsInstockKtypes.Where(p => p == bakDlyOrder.Rows[0]["Kid2"].ToString()).Any())
                        {
                            buyAdd.productIsUpdate = true;
                            buyAdd.productUpdateMessage = "商品入出库数量不一致，请确认";
                        }
                    }
                }
            }
            // Line amounts go through WMS.RecalculateMoney together with the ERP detail rows once
            // every line has been added.
            WMS.RecalculateMoney<ParamTransferOrderAddDetail>(buyAdd.detail, bakDlyOrder);
            return string.Empty;
        }






        /// <summary>
        /// 获取单体信息
        /// 
        /// </summary>
        /// <param name="buyAdd"></param>
        /// <param name="detialParamStr"></param>
        /// <returns></returns>
        public virtual string GetDetialParam2(IDataBase db, ParamTransferOrderAdd buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int shopId, int orderType, Dictionary<string, string> cfdPairs)
        {
            // Same input checks as GetDetialParam.
            if (param.detail.Count <= 0)
            {
                return "请传入调拨单明细";
            }
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
            {
                return "未找到调拨单明细";
            }
            List<ParamCallBackDetail> backDetailList = param.detail;
            ParamTransferOrderAddDetail orderDeatailObj = null;
            // The detail list is replaced, so lines from an earlier call are dropped.
            buyAdd.detail = new List<ParamTransferOrderAddDetail>();

            //获取回传明细的产品ID
            List<string> ptypeidList = new List<string>();
            // Distinct product ids of the ERP rows, kept in first-seen order, feed a single unit
            // query.
            foreach (DataRow dr in bakDlyOrder.Select())
            {
                if (!ptypeidList.Contains(dr["ptypeid"].ToString()))
                {
                    ptypeidList.Add(dr["ptypeid"].ToString());
                }
            }

            // 获取辅助信息
            var productUnitList = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypeidList.ToJoinSqlString());
            var wms = SyncFactory.GetWMS(shopId.ToString());
            List<GoodsBatchQuery> infoBatchList = new List<GoodsBatchQuery>();
            //次品备注
            string memo = "";

            // Serial numbers already stored for this bill, keyed by ERP detail id, are looked up
            // by the header's Vchcode and VchType.
            var serialDic = new WMS().GetSerialNoDic(db, dlyndxorder.Rows[0]["Vchcode"].ToString(), dlyndxorder.Rows[0]["VchType"].ToString());

            // Every callback SKU must exist in the ERP detail; unlike the checks above, this one
            // throws directly instead of returning a message.
            backDetailList.ForEach(item =>
            {
                if (bakDlyOrder.Select("skuNo='" + EscapeFilterValue(item.skuNo) + "'").FirstOrDefault() == null)
                {
                    throw new WMSException((int)EnumResponse.ReturnCallBackERPIOError, "调拨单中找不到商品编号:" + item.skuNo + (item.batchNumber.IsNullOrEmpty() ? "" : "批次:" + item.batchNumber) + (item.validityDate.IsNullOrEmpty() ? "" : "到期日期:" + item.validityDate));
                }
            });

            decimal InQtySum = 0;
            decimal OutQtySum = 0;

            // This loop is driven by the ERP rows: each ERP row yields exactly one detail line,
            // and callback lines only contribute quantities, serial numbers and the remark. ERP
            // rows without a matching callback line still produce a line.
            foreach (DataRow drBakDlyPro in bakDlyOrder.Select())
            {
                // Sums restart for each ERP row.
                InQtySum = 0;
                OutQtySum = 0;
                // Callback lines match by ERP detail id and SKU, falling back to SKU alone.
                var backDetails = backDetailList.Where(p => p.erpdetailId == drBakDlyPro["Dlyorder"].ToString() && p.skuNo == drBakDlyPro["skuNo"].ToString()).ToList();

                if (backDetails == null || backDetails.Count == 0)
                {
                    backDetails = backDetailList.Where(p => p.skuNo == drBakDlyPro["skuNo"].ToString()).ToList();
                }

                if (backDetails == null || backDetails.Count() <= 0)
                {
                    backDetails = new List<ParamCallBackDetail>();
                }


                List<ParamSerialNo> serialNoList = new List<ParamSerialNo>();

                // The sum starts from the value GetFiledValue returns on the ERP row for the
                // mapped InQty (purchase) or OutQty (transfer) name, so callback quantities are
                // added on top of it.
                if (orderType == (int)EnumOrderType.PurchaseOrder && cfdPairs.ContainsKey("InQty"))
                {
                    InQtySum = drBakDlyPro.GetFiledValue(cfdPairs["InQty"]).ToDecimalIfNull();
                }
                else if (orderType == (int)EnumOrderType.TransferOrder && cfdPairs.ContainsKey("OutQty"))
                {
                    OutQtySum = drBakDlyPro.GetFiledValue(cfdPairs["OutQty"]).ToDecimalIfNull();
                }

                // 先获取一个单位

                foreach (var backDetail in backDetails)
                {
                    DataRow productUnit = wms.GetUnit(drBakDlyPro["ptypeid"].ToString(), productUnitList, new List<ParamCallBackDetail>() { backDetail });
                    // Serial numbers stored under the callback line's ERP detail id are added to
                    // this row's list.
                    if (serialDic != null && serialDic.Count > 0 && serialDic.ContainsKey(backDetail.erpdetailId))
                    {
                        foreach (var item in serialDic[backDetail.erpdetailId])
                        {
                            serialNoList.Add(new ParamSerialNo
                            {
                                sn = item
                            });
                        }
                    }
                    // The comment uses the remark of the last matched callback line.
                    memo = backDetail.remark;
                    //ERP单据单位并非辅助单位      //ERP单据单位是基本单位    //转化为基本单位
                    if (drBakDlyPro["SaleUnitRate"].ToDecimalIfNull() != 1 && productUnit["UnitRate"].ToDecimalIfNull() == 1)
                    {
                        // When the ERP row uses a larger unit and the callback unit is the base
                        // unit, the callback quantity is divided by the row's rate. Example:
                        // SaleUnitRate 12 and assQty 24 give 2. The converted value is written
                        // back onto the callback line.
                        backDetail.assQty = (backDetail.assQty.ToDecimalIfNull() / drBakDlyPro["SaleUnitRate"].ToDecimalIfNull()).ToString();
                    }
                    //ERP单据单位是基本单位   //ERP单据单位并非基本单位   //转化为ERP单据单位
                    if (drBakDlyPro["SaleUnitRate"].ToDecimalIfNull() == 1 && productUnit["UnitRate"].ToDecimalIfNull() != 1)
                    {
                        // When the ERP row uses the base unit and the callback unit is larger, the
                        // quantity is multiplied by the callback unit's rate. Example: rate 6 and
                        // assQty 3 give 18. Both rates 1, or both other than 1, leave assQty
                        // unchanged.
                        backDetail.assQty = (backDetail.assQty.ToDecimalIfNull() * productUnit["UnitRate"].ToDecimalIfNull()).ToString();
                    }

                    // Only the sum matching the order type is accumulated, and only when cfdPairs
                    // maps it.
                    if (orderType == (int)EnumOrderType.PurchaseOrder && cfdPairs.ContainsKey("InQty"))
                    {
                        InQtySum += backDetail.assQty.ToDecimalIfNull();
                    }
                    else if (orderType == (int)EnumOrderType.TransferOrder && cfdPairs.ContainsKey("OutQty"))
                    {
                        OutQtySum += backDetail.assQty.ToDecimalIfNull();
                    }
                }

                // Line values come straight from the ERP row rather than being recomputed from
                // callback quantities.
                orderDeatailObj = new ParamTransferOrderAddDetail()
                {
                    qtyother = drBakDlyPro["QtyOther"].ToDecimalIfNull(0),                     //QtyOther
                    blockno = drBakDlyPro["Blockno"].ToString(),
                    custom4 = drBakDlyPro["Custom4"].ToString(),
                    prodate = drBakDlyPro["prodate"].ToString(),
                    detailsign = drBakDlyPro["DetailSign"].ToInt32IfNull(0),                    //DetailSign
                    comment = OrderImportUtil.SubOrderCommentLength(memo, 255),     //备注(数据最大255长度)
                    usedtype = drBakDlyPro["usedtype"].ToInt32IfNull(0),                     //类型
                    pdetail = drBakDlyPro["pdetail"].ToInt32IfNull(0),                          //pdetail
                    serialno = serialNoList,
                    pusercode = drBakDlyPro["skuNo"].ToString(),                    //--商品编号
                    pfullname = drBakDlyPro["skuName"].ToString(),                  //--商品名称

                    kusercode = drBakDlyPro["KUserCode"].ToString(),                  //--仓库编号
                    kfullname = drBakDlyPro["KFullName"].ToString(),              //--仓库名称

                    kusercode2 = drBakDlyPro["KUserCode2"].ToString(),                  //--仓库编号
                    kfullname2 = drBakDlyPro["KFullName2"].ToString(),              //--仓库名称
                    unitname = drBakDlyPro["SaleUnitName"].ToString(),                 //--商品单位

                    c1usercode = "",
                    c1fullname = "",
                    c2usercode = "",
                    c2fullname = "",
                    billunit = "",
                    custom3 = "",
                    freedom01 = "",
                    freedom02 = "",
                    freedom03 = "",
                    freedom04 = "",
                    freedom05 = "",
                    freedom06 = "",
                    freedom07 = "",
                    freedom08 = "",
                    freedom09 = "",
                    freedom10 = "",
                    freedom11 = "",
                    freedom12 = "",
                    freedom13 = "",
                    btypeothercode = ""  //--商家商品编号（供内部使用）,可为空     
                };

                orderDeatailObj.qty = drBakDlyPro["qty"].ToDecimalIfNull(0);            //--数量
                orderDeatailObj.price = drBakDlyPro["price"].ToDecimalIfNull(0);            //--无税单价
                orderDeatailObj.total = drBakDlyPro["total"].ToDecimalIfNull(0);          //--未税金额
                orderDeatailObj.discount = drBakDlyPro["discount"].ToDecimalIfNull(0);        //--折扣
                orderDeatailObj.discountprice = drBakDlyPro["DiscountPrice"].ToDecimalIfNull(0); //--折扣后单价
                orderDeatailObj.discounttotal = drBakDlyPro["discounttotal"].ToDecimalIfNull(0);    //--折扣金额
                orderDeatailObj.tax = drBakDlyPro["tax"].ToDecimalIfNull(0);            //--税率
                orderDeatailObj.taxprice = drBakDlyPro["taxprice"].ToDecimalIfNull(0);       //--含税单价
                orderDeatailObj.taxtotal = drBakDlyPro["TaxTotal"].ToDecimalIfNull(0);       //--税额
                orderDeatailObj.tax_total = drBakDlyPro["tax_total"].ToDecimalIfNull(0);      //--含税金额

                orderDeatailObj.price_unit = orderDeatailObj.price;                //--无税单位单价
                orderDeatailObj.discountprice_unit = orderDeatailObj.discountprice;          //--折扣后单位单价
                orderDeatailObj.taxprice_unit = orderDeatailObj.taxprice;               //--含税单位单价

                // The accumulated in or out quantity is written into the mapped field of the new
                // line.
                if (orderType == (int)EnumOrderType.PurchaseOrder && cfdPairs.ContainsKey("InQty"))
                {
                    orderDeatailObj.SetFiledValue(cfdPairs["InQty"], InQtySum);
                }
                else if (orderType == (int)EnumOrderType.TransferOrder && cfdPairs.ContainsKey("OutQty"))
                {
                    orderDeatailObj.SetFiledValue(cfdPairs["OutQty"], OutQtySum);
                }
                buyAdd.detail.Add(orderDeatailObj);
            }
            // cfdPairs must contain Qty or this indexer throws KeyNotFoundException; a missing
            // InQty or OutQty mapping counts as a total of 0.
            decimal totalQty = buyAdd.detail.Sum(p => p.GetFiledValue(cfdPairs["Qty"]).ToDecimalIfNull());
            decimal totalInQty = 0;
            if (cfdPairs.ContainsKey("InQty"))
            {
                totalInQty = buyAdd.detail.Sum(p => p.GetFiledValue(cfdPairs["InQty"]).ToDecimalIfNull());
            }
            decimal totalOutQty = 0;
            if (cfdPairs.ContainsKey("OutQty"))
            {
                totalOutQty = buyAdd.detail.Sum(p => p.GetFiledValue(cfdPairs["OutQty"]).ToDecimalIfNull());
            }
            // Posting is allowed only when both the in and out totals equal the Qty total.
            // Example: Qty 10, InQty 10 and no OutQty mapping compare 10 with 0, so the order is
            // flagged.
            if (totalQty != totalInQty || totalQty != totalOutQty)
            {
                buyAdd.productIsUpdate = true;
                buyAdd.productUpdateMessage = "回写的入出库数量不一致，不进行过账";
            }
            else
            {
                // Unlike GetDetialParam, this path also clears the flag when the totals agree.
                buyAdd.productIsUpdate = false;
            }
            return string.Empty;
        }






        /// <summary>
        /// 获取库存调拨单 具体明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="wMS"></param>
        /// <param name="shopId"></param>
        /// <param name="raldalinProduct"></param>
        /// <param name="param"></param>
        /// <param name="backDetail"></param>
        /// <param name="cpktypeInfo">次品仓库配置</param>
        /// <returns></returns>
        protected virtual ParamTransferOrderAddDetail GetParamTransferOrderDetail(IDataBase db, IWMS wMS, int shopId, RaldalinProductRelations raldalinProduct, ParamCallBack param, ParamCallBackDetail backDetail, KtypeInfo cpktypeInfo)
        {

            //先不需要批次信息和不启用保质期的产品 自动回传入库也要回传 而且必须从基础信息表。因为接单规则必须根据批次的
            if (raldalinProduct.IsJobNumber != EnumIsBatch.Enable.ToInt32())
            {
                // For products without batch management, batch number and expiry are cleared on
                // the callback line itself, not only on the output.
                backDetail.batchNumber = "";
                backDetail.validityDate = "";
            }

            if (raldalinProduct.IsFactoryDate == (int)EnumIsFactoryDate.notEnable)
            {
                // Manufacture date is cleared on the callback line when the product does not track
                // it.
                backDetail.manufactureDate = "";
            }

            // The line has no batch split; detailsign is Enable for gift status and 0 otherwise.
            ParamTransferOrderAddDetail orderDeatailObj = new ParamTransferOrderAddDetail()
            {
                qtyother = 0,
                blockno = backDetail.batchNumber,//--批次
                custom4 = backDetail.manufactureDate,
                prodate = backDetail.validityDate,//--有效期
                detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? (int)EnumIsGift.Enable : 0, //是否赠品
                usedtype = 1,    //--类型
                pdetail = 0,
                serialno = new List<ParamSerialNo>(),//这里的EAS默认自己计算
                c1usercode = "",
                c1fullname = "",
                c2usercode = "",
                c2fullname = "",
                billunit = "",
                custom3 = "",
                freedom01 = "",
                freedom02 = "",
                freedom03 = "",
                freedom04 = "",
                freedom05 = "",
                freedom06 = "",
                freedom07 = "",
                freedom08 = "",
                freedom09 = "",
                freedom10 = "",
                freedom11 = "",
                freedom12 = "",
                freedom13 = "",
                btypeothercode = "",
            };

            // The unit is chosen by checking the base unit, then bigUnit1, then bigUnit2, matching
            // either the callback assUnit name or its unitRate; a rate of 1 always resolves to the
            // base unit. Example: an unknown assUnit with unitRate 12 and UnitRate1 12 picks
            // bigUnit1.
            if (backDetail.assUnit == raldalinProduct.unit || (backDetail.unitRate.ToDecimalIfNull(0) == 1))
            {
                orderDeatailObj.unitname = raldalinProduct.unit;
            }
            else if (backDetail.assUnit == raldalinProduct.bigUnit1 || backDetail.unitRate.ToDecimalIfNull(0) == raldalinProduct.UnitRate1)
            {
                orderDeatailObj.unitname = raldalinProduct.bigUnit1;
            }
            else if (backDetail.assUnit == raldalinProduct.bigUnit2 || backDetail.unitRate.ToDecimalIfNull(0) == raldalinProduct.UnitRate2)
            {
                orderDeatailObj.unitname = raldalinProduct.bigUnit2;
            }

            // No match throws with the SKU and the callback unit.
            if (orderDeatailObj.unitname.IsNull())
            {
                throw new WMSException((int)EnumResponse.ReturnCallBackERPIOError, "ERP中找不到商品编号:" + backDetail.skuNo + ",单位:[" + backDetail.unit + "]信息");
            }
            orderDeatailObj.comment = OrderImportUtil.SubOrderCommentLength("回写新增商品 " + backDetail.remark, 255);//--备注(数据最大255长度)

            orderDeatailObj.pusercode = raldalinProduct.ErpProductNo;//--商品编号
            orderDeatailObj.pfullname = raldalinProduct.ErpProductName;//--商品名称

            //入出仓
            backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
            // An empty line storage number falls back to the callback header's storageNo, and the
            // filled-in value is kept on backDetail.
            orderDeatailObj.kusercode = backDetail.storageNo;//--仓库编号入或者出的哪


            if (IWMS.GoodsIsCP(backDetail.goodsStatus) && cpktypeInfo != null)
            {
                orderDeatailObj.kusercode = cpktypeInfo.KUserCode;
                orderDeatailObj.kfullname = cpktypeInfo.KFullName;
            }

            // Warehouse code and name are set from the ERP config resolved for this shop and
            // storage number; when the config or its KtypeInfo is null, both become null.
            ParamConfig p = new ParamConfig()
            {
                shopId = shopId,
                storageNo = backDetail.storageNo,
            };
            var exts = wMS.GetErpConfig(db, p, param.RaldalinConfig);
            orderDeatailObj.kusercode = exts?.KtypeInfo?.KUserCode;
            orderDeatailObj.kfullname = exts?.KtypeInfo?.KFullName;

            // Only the quantity is carried; all prices and amounts are 0 and the discount factor
            // is 1.
            orderDeatailObj.qty = backDetail.qty.ToDecimalIfNull(0);    //--数量
            orderDeatailObj.price = 0;  //--无税单价
            orderDeatailObj.total = 0; //--未税金额
            orderDeatailObj.discount = 1;  //--折扣
            orderDeatailObj.discountprice = 0;  //--折扣后单价
            orderDeatailObj.discounttotal = 0;   //--折扣金额
            orderDeatailObj.tax = 0;  //--税率
            orderDeatailObj.taxprice = 0;  //--含税单价
            orderDeatailObj.taxtotal = 0;   //--税额
            orderDeatailObj.tax_total = 0;  //--含税金额

            orderDeatailObj.price_unit = orderDeatailObj.price;  //--无税单位单价
            orderDeatailObj.discountprice_unit = orderDeatailObj.discountprice;  //--折扣后单位单价
            orderDeatailObj.taxprice_unit = orderDeatailObj.taxprice;  //--含税单位单价

            // Serial numbers are derived by CMOrderIndexHelper from the line quantity and the
            // callback serial list.
            orderDeatailObj.serialno = CMOrderIndexHelper.GetSerialNo(orderDeatailObj.qty, backDetail.serialNo);
            return orderDeatailObj;


        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted DataTable.Select filter, for
        /// example A'B becomes A''B; null stays null.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
