/*
 * Builds the request objects for purchase receipts and purchase returns from ERP bills when a WMS
 * callback arrives. GetParamBuyAdd handles orders read with draft 2 and GetParamBuyAdd2 handles
 * unposted purchase bills. Both load a header table and a detail table and store the DataSet as
 * JSON on the upload record. They then call GetBuyIndexParam followed by GetBuyDetialParam.
 * GetParamReturnAdd follows the same path with GetReturnIndexParam and GetReturnDetialParam. The
 * header and detail helpers return an empty string on success or a message that the caller
 * rethrows as WMSException -2; the detail helpers add a zero-priced line for any callback SKU that
 * no ERP detail row matches.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.SDK.RENMETRA.ModelParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    /// <summary>
    /// Every method is virtual and takes its database handle and shop id as arguments. The only
    /// instance state is erpOrderType, so one instance builds bills independently of each other
    /// apart from that field.
    /// </summary>
    public class Buy : CM.CMSQIIV208.Buy
    {

        /// <summary>
        /// Read only by GetBuyDetialParam. When it is 161, each matched ERP detail row has its tax
        /// column set to "0" before the tax helper computes amounts. The default 0 leaves tax
        /// untouched.
        /// </summary>
        public int erpOrderType = 0;

        /// <summary>
        /// 获取生成采购入库单信息 (已过账采购订单)
        /// </summary>
        public virtual ParamBuyAdd GetParamBuyAdd(IDataBase db, Client.Model.APIParam.ParamCallBack param, Client.Model.RaldalinUpOrderBase raldalinUpOrder, string billNumber, int shopId)
        {
            // Rejects the callback with code -5 when GetOrderInfo already returns a row for
            // billNumber with type 34. This stops the same receipt number from being built twice.
            // The check runs before the ERP order is loaded.
            DataTable backisExist = new WMS().GetOrderInfo(db, billNumber, 34);
            if (backisExist != null && backisExist.Rows.Count > 0)
            {
                throw new WMSException(-5, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + billNumber);
            }
            // GetBuyOrderInfo uses its default draft of 2 and filters both header and detail on
            // it. A bill with any other draft value therefore gives the same "not found or not
            // posted" error as a missing bill.
            var dataSet = GetBuyOrderInfo(db, param.ERPBillNo);
            if (dataSet == null)
                throw new WMSException(-2, "未找到采购订单相关信息或单据未过账！");

            var dlyndxorder = dataSet.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0)
                throw new WMSException(-2, "未找到采购订单相关信息或单据未过账！");

            // Both flags come from the first header row and are read with ToInt32IfNull(0). Only a
            // value of 1 blocks the write-back with code -5. Any other value lets processing
            // continue.
            if (dlyndxorder.Rows[0]["orderover"].ToInt32IfNull(0) == 1)
                throw new WMSException(-5, "采购订单已完成，不能再次回写！");

            if (dlyndxorder.Rows[0]["userover"].ToInt32IfNull(0) == 1)
                throw new WMSException(-5, "采购订单已终止执行，不能再次回写！");


            // Tables[1] is the detail result of the second SELECT in GetBuyOrderInfo. It is passed
            // on unchanged to GetBuyDetialParam, which matches callback lines against it.
            var backDetail = dataSet.Tables[1];
            // The snapshot is taken before GetBuyIndexParam overwrites the warehouse and date
            // columns in the header row. It therefore keeps the ERP values as read. It is already
            // set on raldalinUpOrder if a later step throws.
            raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();

            ParamBuyAdd addSaleOut = new ParamBuyAdd();
            var configParam = new Client.Model.APIParam.ParamConfig();
            configParam.shopId = shopId;
            configParam.storageNo = param.storageNo;
            configParam.erpBillKtypeId = dlyndxorder.Rows[0]["KTypeID"].ToString();
            // Resolves the warehouse configuration from the callback's storageNo and the order
            // header's KTypeID, and stores it on param. This must happen before GetBuyIndexParam,
            // which reads param.raldalinConfigErp to replace the header warehouse code and name.
            param.raldalinConfigErp = new WMS().GetErpConfig(db, configParam, param.RaldalinConfig);
            //设置参数Index
            string msg = GetBuyIndexParam(db, addSaleOut, dlyndxorder, param.WMSBillNo, param, billNumber, shopId);
            // A non-empty message means the header could not be built. It becomes a WMSException
            // with code -2 and no details are attempted.
            if (!string.IsNullOrEmpty(msg))
                throw new WMSException(-2, msg);

            //设置明细参数
            msg = GetBuyDetialParam(db, addSaleOut, dlyndxorder, backDetail, param, shopId);
            if (!string.IsNullOrEmpty(msg))
                throw new WMSException(-2, msg);

            // On success the object holds header fields, detail lines, and totals recalculated by
            // WMS.RecalculateMoney.
            return addSaleOut;
        }

        /// <summary>
        /// 获取采购订单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <param name="draft"></param>
        /// <returns></returns>
        public virtual DataSet GetBuyOrderInfo(IDataBase db, string ERPBillNo, int draft = 2)
        {
            //1、获取采购订单信息
            //2、获取采购订单明细信息
            string orderSql = @"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
										  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
										  d.UserCode as DUserCode,d.FullName as DFullName,isnull(b1.UserCode,b.UserCode) as SettleUserCode,
										  isnull(b1.FullName,b.FullName) as SettleFullName,m.UserCode as MUserCode,m.FullName as MFullName
                                      from Dlyndxorder a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
									  left join Btype b on a.btypeid=b.typeId
                                      left join Btype b1 on b.SettleBtypeId=b1.typeId
                                      left join Mtype m on m.Typeid=a.mtypeid
									  left join Employee e on a.etypeid=e.typeId
									  left join Department d on a.ProjectID=d.typeid
                                      where a.Number=@ERPBillNo and a.draft=@draft;

                                   SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
										a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
										a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BomType,a.BtypeOtherCode,a.DetailSign,
                                    p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.nUnit as  SaleUnitId,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,
										k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,a.detailsign,p.bBlockNo,a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                    FROM BakDlyOrder a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndxorder b on a.Vchcode=b.Vchcode
	                                where a.PtypeId=p.typeId AND b.Number=@ERPBillNo and b.draft=@draft
	                                order by a.Vchcode asc ";

            // One batch with two SELECTs returns the header from Dlyndxorder as Tables[0] and its
            // detail lines from BakDlyOrder as Tables[1]. Callers rely on that order. The
            // settlement unit code and name fall back to the business unit's own values through
            // isnull when SettleBtypeId has no match. Because the detail WHERE also requires
            // a.PtypeId=p.typeId, detail rows with no matching ptype are left out.
            db.ClearParam();
            // ClearParam runs first so parameters from an earlier query on the same IDataBase are
            // not sent with this batch. Both statements share the two named parameters.
            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("draft", draft);
            return db.GetDataSet(orderSql);
        }

        /// <summary>
        /// 获取采购入库单主表参数
        /// </summary>
        /// <param name="dlyndxorder">采购单主表</param>
        public virtual string GetBuyIndexParam(IDataBase db, ParamBuyAdd buyAdd, DataTable dlyndxorder, string WMSBillNo, Client.Model.APIParam.ParamCallBack param, string biiNumber, int shopId)
        {
            // Returns a message rather than throwing, so the caller decides the error code. A
            // table with zero rows gets the same message as a null table.
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
                return "未找到采购订单";

            // Only the first header row is used. Every field below is read from this row, and some
            // columns are written back into it first.
            var dlyndRow = dlyndxorder.Rows[0];

            // Both param and its raldalinConfigErp may be null here without failing. If either is
            // null, the warehouse fields stay as the order header holds them.
            var erpConfig = param?.raldalinConfigErp;

            if (erpConfig?.KtypeInfo != null)
            {
                // The resolved warehouse is written into the row itself so that kusercode and
                // kfullname, read further down, pick it up. The DataTable is changed in place.
                dlyndRow["KUserCode"] = erpConfig.KtypeInfo.KUserCode;
                dlyndRow["KFullName"] = erpConfig.KtypeInfo.KFullName;
            }

            // For VchType "150" the order row is itself the source bill, so its own Vchcode and
            // VchType become the source. The date comes from the callback's billDate, with
            // DateTime.Now passed to ToDateStr. Any other type copies the row's stored source
            // columns, and GetBillDate chooses between the callback date and the original date
            // using the ExtInfo configuration.
            if (dlyndRow["VchType"].ToString() == "150")
            {
                buyAdd.sourcevchcode = dlyndRow["Vchcode"].ToString();
                buyAdd.sourcevchtype = dlyndRow["VchType"].ToString();
                dlyndRow["Date"] = param.billDate.ToDateStr(DateTime.Now);
            }
            else
            {
                buyAdd.sourcevchcode = dlyndRow["sourcevchcode"].ToString();
                buyAdd.sourcevchtype = dlyndRow["sourcevchtype"].ToString();
                IWMS wms = new WMS();
                dlyndRow["Date"] = wms.GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dlyndRow["Date"].ToString());
            }


            // The date chosen above was written into the row and is read back here. LogOnDate
            // below copies it, so both dates always agree.
            buyAdd.date = dlyndRow["Date"].ToString();
            // The bill number is the billNumber argument chosen by the caller, not the ERP order
            // number. The ERP number appears only inside the summary text.
            buyAdd.number = biiNumber;
            // The summary joins the ERP bill number, a fixed marker and the callback remark.
            // SubOrderCommentLength then limits the result to 255.
            buyAdd.summary = OrderImportUtil.SubOrderCommentLength("原单:" + param.ERPBillNo + " 第三方回写生成 " + param.remark, 255);
			buyAdd.busercode = dlyndRow["BUserCode"].ToString();
            buyAdd.bfullname = dlyndRow["BFullName"].ToString();
            buyAdd.eusercode = dlyndRow["EUserCode"].ToString();
            buyAdd.efullname = dlyndRow["EFullName"].ToString();
            buyAdd.kusercode = dlyndRow["KUserCode"].ToString();
            buyAdd.kfullname = dlyndRow["KFullName"].ToString();
            buyAdd.dfullname = dlyndRow["DFullName"].ToString();
            buyAdd.dusercode = dlyndRow["DUserCode"].ToString();
            buyAdd.inputno = dlyndRow["InputNo"].ToString();
            buyAdd.settlebusercode = dlyndRow["SettleUserCode"].ToString();
            buyAdd.settlebfullname = dlyndRow["SettleFullName"].ToString();
            buyAdd.billtype = 0;
            buyAdd.LogOnDate = buyAdd.date;

            buyAdd.musercode = dlyndRow["MUserCode"].ToString() ?? "";
            buyAdd.mfullname = dlyndRow["MFullName"].ToString() ?? "";

            //结算方式
            buyAdd.settle = new List<ParamSetle>();//采购结算方式，与现结子表对应

            #region 审计字段
            // Fields 01 to 13 are copied as strings. Fields 14 to 16 are converted with
            // ToDecimalIfNull, so the header row must contain all sixteen columns. The a.*
            // selection supplies them.
            buyAdd.userdefined01 = dlyndRow["UserDefined01"].ToString();
            buyAdd.userdefined02 = dlyndRow["UserDefined02"].ToString();
            buyAdd.userdefined03 = dlyndRow["UserDefined03"].ToString();
            buyAdd.userdefined04 = dlyndRow["UserDefined04"].ToString();
            buyAdd.userdefined05 = dlyndRow["UserDefined05"].ToString();
            buyAdd.userdefined06 = dlyndRow["UserDefined06"].ToString();
            buyAdd.userdefined07 = dlyndRow["UserDefined07"].ToString();
            buyAdd.userdefined08 = dlyndRow["UserDefined08"].ToString();
            buyAdd.userdefined09 = dlyndRow["UserDefined09"].ToString();
            buyAdd.userdefined10 = dlyndRow["UserDefined10"].ToString();
            buyAdd.userdefined11 = dlyndRow["UserDefined11"].ToString();
            buyAdd.userdefined12 = dlyndRow["UserDefined12"].ToString();
            buyAdd.userdefined13 = dlyndRow["UserDefined13"].ToString();
            buyAdd.userdefined14 = dlyndRow["UserDefined14"].ToDecimalIfNull();
            buyAdd.userdefined15 = dlyndRow["UserDefined15"].ToDecimalIfNull();
            buyAdd.userdefined16 = dlyndRow["UserDefined16"].ToDecimalIfNull();
            #endregion

            // The gathering date is computed from the business unit id and the date already chosen
            // above. The return path reads a GatheringDate column instead.
            buyAdd.gatheringdate = CMOrderIndexHelper.GetGatheringDate(db, dlyndRow["btypeId"].ToString(), buyAdd.date);

            // An empty string is the success signal checked by both GetParamBuyAdd and
            // GetParamBuyAdd2.
            return string.Empty;
        }


        /// <summary>
        /// 获取采购入库单明细参数
        /// </summary>
        public virtual string GetBuyDetialParam(IDataBase db, ParamBuyAdd buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, Client.Model.APIParam.ParamCallBack param, int shopId)
        {
            // The callback must carry at least one line. An empty list returns a message, and a
            // null detail list is not checked before Count is read.
            if (param.detail.Count <= 0)
                return "请传入采购单明细";

            // The ERP detail table must have rows, because every callback line is matched against
            // it. A missing table gets the same message as an empty one.
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
                return "未找到采购单明细";

            var backDetail = param.detail;
            DataRow[] dlyndRows = null;
            DataRow dlyndxRow = null;

            // The list is created here, so lines come only from this run. Both the matched path
            // and the new-product path append to it.
            buyAdd.detail = new List<ParamBuyAddDetail>();
            var erpnumcanopen = string.Empty;
            // Only when some callback line has a status that GoodsIsCP accepts is the up-order
            // configuration for "150" with 1 loaded. Its CpBackInStock code then becomes the
            // warehouse for those lines. If no code is configured, erpnumcanopen stays empty and
            // is still used as the lookup key.
            if (backDetail.Any(p => IWMS.GoodsIsCP(p.goodsStatus)))
            {
                var config = new WMS().GetUpOrderConfig(db, shopId, "150", 1); //默认 150采购订单
                if (config != null && !config.CpBackInStock.IsNullOrWhiteSpace())
                {
                    erpnumcanopen = config.CpBackInStock;
                }
            }
            // One id per detail row, duplicates included. The unit lookup therefore receives the
            // same id once for each row that uses it.
            var ptypeIds = bakDlyOrder.AsEnumerable().Select(p => p.Field<string>("ptypeid"))?.ToList();

            DataTable productUnits = new DataTable();
            // More than 100 ids are fetched in pages of 100 and merged into one table. With 250
            // ids the pages hold 100, 100 and 50. After the third page startPage is 4, and 300 is
            // not less than 250, so the loop stops. With 100 or fewer, one call is made.
            if (ptypeIds.Count > 100)
            {
                //分批查询商品单位
                int startPage = 1;
                int pageSize = 100;
                DataTable tempProductUnits = new DataTable();

                do
                {
                    // The page offset is (startPage - 1) * pageSize, so page 1 starts at index 0.
                    // An empty page ends the loop early.
                    var skip = ptypeIds.Skip((startPage - 1) * pageSize);
                    List<string> tempPtypeId = skip?.Take(pageSize)?.ToList();
                    if (tempPtypeId == null || !tempPtypeId.Any()) break;
                    tempProductUnits = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, tempPtypeId.ToJoinSqlString());//根据ptypeid查单位
                    if (tempProductUnits != null && tempProductUnits.Rows.Count > 0)
                        productUnits.Merge(tempProductUnits);
                    startPage++;
                } while ((startPage - 1) * pageSize < ptypeIds.Count);
            }
            else
            {
                productUnits = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypeIds.ToJoinSqlString());
            }
            // Fails the whole bill if no unit rows were found for any product. A product that is
            // only partly covered still passes here.
            if (productUnits == null || productUnits.Rows.Count == 0)
                return "未找到商品的单位信息";

            var configParam = new Client.Model.APIParam.ParamConfig();
            configParam.shopId = shopId;
            // The WMS helper comes from SyncFactory for this shop, unlike the new WMS() used in
            // the header methods. Per-line configuration and unit lookups below go through it.
            var wms = SyncFactory.GetWMS(shopId.ToString());
            //收货仓库分类处理，处理完一个仓库，处理下个仓库的数据
            backDetail = backDetail.OrderBy(p => p.storageNo).ToList();
            foreach (var detai in backDetail)
            {
                dlyndRows = null;
                // When the callback names an ERP detail id, the match must agree on both Dlyorder
                // and skuNo. Otherwise, or when that finds nothing, any row with the same skuNo is
                // a candidate.
                if (!detai.erpdetailId.IsNullOrWhiteSpace())
                {
                    dlyndRows = bakDlyOrder.Select("Dlyorder='" + detai.erpdetailId + "' and skuNo='" + detai.skuNo + "'");
                }
                if (dlyndRows == null || dlyndRows.Count() <= 0)
                {
                    dlyndRows = bakDlyOrder.Select("skuNo='" + detai.skuNo + "'");
                }
                // No ERP row for the SKU: the product is looked up through the shop's mapping by
                // SKU. It is added as a new zero-priced line and productIsUpdate is set. If the
                // mapping has no entry, the whole bill fails with a message naming the SKU.
                if (dlyndRows == null || dlyndRows.Count() <= 0)
                {
                    //允许新增商品
                    var qtproducts = SyncFactory.GetProduct(shopId.ToString()).GetErpProductByEcNo(db, shopId, new List<string> { detai.skuNo });
                    var raldalinProduct = qtproducts?.FirstOrDefault();
                    if (raldalinProduct == null)
                        return "ERP中找不到商品编号:" + detai.skuNo;

                    var detail = GetParamBuyAddDetail(db, wms, shopId, raldalinProduct, param, detai, erpnumcanopen);
                    buyAdd.detail.Add(detail);
                    buyAdd.productIsUpdate = true;
                }
                else
                {
                    //单位处理
                    var unitRow = wms.GetUnit(dlyndRows[0]["ptypeid"].ToString(), productUnits, new List<Client.Model.APIParam.ParamCallBackDetail> { detai });

                    // Among rows for the same SKU, the one in the callback's unit is preferred. If
                    // the order lists the SKU twice in different units and the callback resolves
                    // to the second unit, that row is used. If no SaleUnitName matches, the first
                    // candidate is used.
                    dlyndxRow = dlyndRows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString())?.FirstOrDefault();
                    if (dlyndxRow == null)
                        dlyndxRow = dlyndRows[0];
                    if (erpOrderType == 161) dlyndxRow["tax"] = "0";//联动采购关单不需要传税额
                    //单位转换处理

                    CMOrderTaxHelper taxHelper = CMOrderTaxHelper.GetBackTaxHelper(detai, dlyndxRow, unitRow);
                    //未启用批号管理时，不传批号和有效期
                    if (dlyndxRow["bBlockNo"].ToString() != "1")
                    {
                        detai.batchNumber = "";
                        detai.validityDate = "";
                    }
                    // Only the exact string "0" clears the manufacture date. A null or other value
                    // keeps whatever the callback sent.
                    if (dlyndxRow["IsFactoryDate"].ToString() == "0")
                    {
                        detai.manufactureDate = "";
                    }

                    ParamBuyAddDetail detail = new ParamBuyAddDetail()
                    {
                        qtyother = 0,
                        blockno = detai.batchNumber,
                        custom4 = detai.manufactureDate,
                        prodate = detai.validityDate,
                        detailsign = IWMS.GoodsIsGift(detai.goodsStatus)? (int)GoodsType.goodType: (dlyndxRow["detailsign"].ToInt32IfNull(0) == (int)GoodsType.goodType) ? (int)GoodsType.goodType : (int)GoodsType.normalType,
                        usedtype = 1,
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
                        btypeothercode = ""
                    };
                    // Follows the same source rule as the header. A "150" row links to itself
                    // through its Vchcode and dlyorder. Any other type carries forward the source
                    // columns stored on the row.
                    if (dlyndxRow["VchType"].ToString() == "150")
                    {
                        detail.sourcevchcode = dlyndxRow["Vchcode"].ToInt32IfNull();
                        detail.sourcevchtype = dlyndxRow["VchType"].ToInt32IfNull();
                        detail.sourcedlyorder = dlyndxRow["dlyorder"].ToInt32IfNull();
                    }
                    else
                    {
                        detail.sourcevchcode = dlyndxRow["sourcevchcode"].ToInt32IfNull();
                        detail.sourcedlyorder = dlyndxRow["sourcedlyorder"].ToInt32IfNull();
                        detail.sourcevchtype = dlyndxRow["sourcevchtype"].ToInt32IfNull();
                    }
                    detail.comment = OrderImportUtil.SubOrderCommentLength(detai.remark, 255);
                    detail.pusercode = dlyndxRow["skuNo"].ToString();
                    detail.pfullname = dlyndxRow["skuName"].ToString();

                    // An empty line warehouse falls back to the callback header's storageNo. The
                    // fallback is written back onto the callback item.
                    detai.storageNo = detai.storageNo.IsNullOrEmpty() ? param.storageNo : detai.storageNo;
                    detail.kusercode = detai.storageNo;
                    configParam.erpBillKtypeId = dlyndxRow["KTypeID"].ToString();
                    // Lines with CP status go to the configured CpBackInStock code. erpBillKtypeId
                    // is cleared so the lookup relies on that code alone, and the existing comment
                    // says the default applies when nothing is found.
                    if (IWMS.GoodsIsCP(detai.goodsStatus))
                    {
                        detail.kusercode = erpnumcanopen;
                        configParam.erpBillKtypeId = ""; //清空配置明细。未找到启用默认的
                    }
                    configParam.storageNo = detail.kusercode;
                    // The configuration is looked up again for every line. The final warehouse
                    // code and name come only from its KtypeInfo, so both are null when the lookup
                    // returns no warehouse.
                    var raldalinConfig = wms.GetErpConfig(db, configParam, param.RaldalinConfig);
                    detail.kusercode = raldalinConfig?.KtypeInfo?.KUserCode;
                    detail.kfullname = raldalinConfig?.KtypeInfo?.KFullName;

                    detail.nunit = taxHelper.unitId;

                    detail.qty = taxHelper.qty;

                    detail.price = taxHelper.Price;
                    detail.total = taxHelper.Money;
                    detail.discount = taxHelper.disCount;
                    detail.discountprice = taxHelper.disPrice;

                    detail.discounttotal = taxHelper.disMoney;
                    detail.tax = taxHelper.tax;
                    detail.taxprice = taxHelper.TaxedPrice;
                    detail.taxtotal = taxHelper.TaxTotal;
                    detail.tax_total = taxHelper.TaxedMoney;

                    // The _unit price fields take the tax helper's M-prefixed values, separately
                    // from the price fields above.
                    detail.price_unit = taxHelper.MPrice;
                    detail.discountprice_unit = taxHelper.MdisPrice;
                    detail.taxprice_unit = taxHelper.MTaxedPrice;

                    // Lines with detailsign 1 keep their quantity, discount rate and tax rate, but
                    // every price and amount field is set to 0.
                    if (detail.detailsign == 1)
                    {
                        detail.price = 0;
                        detail.total = 0;
                        detail.discountprice = 0;
                        detail.discounttotal = 0;
                        detail.taxprice = 0;
                        detail.taxtotal = 0;
                        detail.tax_total = 0;

                        detail.price_unit = 0;
                        detail.discountprice_unit = 0;
                        detail.taxprice_unit = 0;
                    }

                    //序列号处理
                    detail.serialno = CMOrderIndexHelper.GetSerialNo(taxHelper.qty, detai.serialNo);

                    buyAdd.detail.Add(detail);

                }
            }

            //参数优化。
            WMS.RecalculateMoney<ParamBuyAddDetail>(buyAdd.detail, bakDlyOrder, 0);

            // The bill total is the sum of every line's tax_total after recalculation. dtotal is
            // set to the same value.
            buyAdd.billtotal = buyAdd.detail.Sum(x => x.tax_total);
            buyAdd.dtotal = buyAdd.billtotal;

            return string.Empty;
        }


        /// <summary>
        /// Builds a line for a SKU that is on no ERP order row, using only the product mapping.
        /// Prices and amounts are zero, so the quantity and unit must come from the callback. A
        /// unit that cannot be resolved throws instead of returning a message.
        /// </summary>
        protected virtual ParamBuyAddDetail GetParamBuyAddDetail(IDataBase db, IWMS wMS, int shopId, Client.Model.RaldalinProductRelations raldalinProduct, Client.Model.APIParam.ParamCallBack param, Client.Model.APIParam.ParamCallBackDetail backDetail, string cpBackInStock)
        {
            // Like the matched path, this clears the batch fields on the callback item itself. The
            // decision uses the mapping's IsJobNumber flag, not a bBlockNo column.
            if (raldalinProduct.IsJobNumber != 1)
            {
                // 不启用批号：不传递批号和有效期
                backDetail.batchNumber = "";
                backDetail.validityDate = "";
            }
            if (raldalinProduct.IsFactoryDate == 0)
            {
                //不启用生产日期：不传递生产日期
                backDetail.manufactureDate = "";
            }
            var detail = new ParamBuyAddDetail()
            {
                qtyother = 0,
                blockno = backDetail.batchNumber,
                custom4 = backDetail.manufactureDate,
                prodate = backDetail.validityDate,
                detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? (int)GoodsType.goodType : (int)GoodsType.normalType,
                usedtype = 1,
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
                btypeothercode = ""
            };
            // The first branch that matches wins, checked against either the unit name or the unit
            // rate. A unitRate of "1" selects the base unit even when assUnit names a larger one.
            // A rate equal to UnitRate1 selects bigUnit1.
            if (backDetail.assUnit == raldalinProduct.unit || backDetail.unitRate.ToDecimalIfNull() == 1)
            {
                detail.unitname = raldalinProduct.unit;
            }
            else if (backDetail.assUnit == raldalinProduct.bigUnit1 || backDetail.unitRate.ToDecimalIfNull() == raldalinProduct.UnitRate1)
            {
                detail.unitname = raldalinProduct.bigUnit1;
            }
            else if (backDetail.assUnit == raldalinProduct.bigUnit2 || backDetail.unitRate.ToDecimalIfNull() == raldalinProduct.UnitRate2)
            {
                detail.unitname = raldalinProduct.bigUnit2;
            }
            // If neither names nor rates match, the WMSException -2 propagates out of
            // GetBuyDetialParam. No further lines for the bill are built.
            if (detail.unitname.IsNull())
            {
                throw new WMSException(-2, "ERP中找不到商品编号:" + backDetail.skuNo + ",单位:[" + backDetail.unit + "]信息");//这里强制不使用工程商品对应关系中的单位。按商品对应关系中的单位
            }

            // The fixed prefix marks the line as a product added during write-back. The remark
            // follows, and the text is cut to 255.
            detail.comment = OrderImportUtil.SubOrderCommentLength("回写新增商品 " + backDetail.remark, 255);
            detail.pusercode = raldalinProduct.ErpProductNo;
            detail.pfullname = raldalinProduct.ErpProductName;
            backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
            detail.kusercode = backDetail.storageNo;
            // A CP line uses the cpBackInStock argument, which is empty when no code was
            // configured. That empty value is then used as the lookup key.
            if (IWMS.GoodsIsCP(backDetail.goodsStatus))
            {
                detail.kusercode = cpBackInStock;
            }

            // Unlike matched lines, erpBillKtypeId is never set here, so only the warehouse code
            // and shop id drive the lookup.
            var configParam = new Client.Model.APIParam.ParamConfig();
            configParam.shopId = shopId;
            // The configuration lookup uses the routed warehouse code, and its result sets the
            // final warehouse code and name.
            configParam.storageNo = detail.kusercode;
            var raldalinConfig = wMS.GetErpConfig(db, configParam, param.RaldalinConfig);
            detail.kusercode = raldalinConfig?.KtypeInfo?.KUserCode;
            detail.kfullname = raldalinConfig?.KtypeInfo?.KFullName;

            // The quantity is the callback quantity as sent, not converted by a tax helper. Every
            // amount is 0 and discount is 1, so the line adds nothing to billtotal unless
            // RecalculateMoney changes it.
            detail.qty = backDetail.qty.ToDecimalIfNull();
            detail.price = 0;
            detail.total = 0;
            detail.discount = 1;
            detail.discountprice = 0;
            detail.discounttotal = 0;
            detail.tax = 0;
            detail.taxprice = 0;
            detail.taxtotal = 0;
            detail.tax_total = 0;

            // The _unit prices copy the zero prices set just above.
            detail.price_unit = detail.price;
            detail.discountprice_unit = detail.discountprice;
            detail.taxprice_unit = detail.taxprice;

            //序列号处理
            detail.serialno = CMOrderIndexHelper.GetSerialNo(detail.qty, backDetail.serialNo);

            return detail;
        }

        /// <summary>
        /// 获取生成采购单信息 (未过账采购单)
        /// </summary>
        public virtual ParamBuyAdd GetParamBuyAdd2(IDataBase db, Client.Model.APIParam.ParamCallBack param, Client.Model.RaldalinUpOrderBase raldalinUpOrder, string biiNumber, int shopId)
        {
            // GetBuyInfo uses its default draft of 1. Its header query has no draft filter, so
            // posted bills are returned as well and must be rejected by the check below.
            var dataSet = GetBuyInfo(db, param.ERPBillNo);
            if (dataSet == null)
                throw new WMSException(-2, "未找到采购单相关信息或单据未过账！");

            var dlyndxorder = dataSet.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0)
                throw new WMSException(-2, "未找到采购单相关信息！");

            // A header whose draft column is "2" is refused with -5. Unlike GetParamBuyAdd, no
            // duplicate check through GetOrderInfo runs first.
            if (dlyndxorder.Rows[0]["draft"].ToString() == "2")
                throw new WMSException(-5, "采购单已过账！");

            // The snapshot is taken before the header row is changed, as in GetParamBuyAdd.
            raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();

            var bakDlyOrder = dataSet.Tables[1];

            ParamBuyAdd buyAdd = new ParamBuyAdd();
            var configParam = new Client.Model.APIParam.ParamConfig();
            configParam.shopId = shopId;
            configParam.storageNo = param.storageNo;
            configParam.erpBillKtypeId = dlyndxorder.Rows[0]["KTypeID"].ToString();
            // Must run before GetBuyIndexParam, which uses param.raldalinConfigErp to override the
            // header warehouse.
            param.raldalinConfigErp = new WMS().GetErpConfig(db, configParam, param.RaldalinConfig);
            //设置参数Index
            string msg = GetBuyIndexParam(db, buyAdd, dlyndxorder, param.WMSBillNo, param, biiNumber, shopId);
            if (!string.IsNullOrEmpty(msg))
                throw new WMSException(-2, msg);

            //设置明细参数
            msg = GetBuyDetialParam(db, buyAdd, dlyndxorder, bakDlyOrder, param, shopId);
            if (!string.IsNullOrEmpty(msg))
                throw new WMSException(-2, msg);

            //结算方式
            var settleRow = bakDlyOrder.Select("atypeid<>'' and Qty=0 and PtypeId=''").FirstOrDefault();
            if (settleRow != null)
                buyAdd.settle = new List<ParamSetle>()
                {
                    new ParamSetle()
                    {
                        // AUserCode and AFullName exist only because GetBuyInfo runs with draft 1,
                        // which adds the atypecw join and those columns.
                        ausercode = settleRow["AUserCode"].ToString(),
                        afullname = settleRow["AFullName"].ToString(),
                        total = settleRow["total"].ToDecimalIfNull(),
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
                        freedom13 = ""
                    }
                };

            // The returned bill is built from an unposted purchase bill. Its settle list is set
            // only when a settlement row was found.
            return buyAdd;
        }

        /// <summary>
        /// 获取采购单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ERPBillNo"></param>
        /// <param name="draft"></param>
        /// <returns></returns>
        public virtual DataSet GetBuyInfo(IDataBase db, string ERPBillNo, int draft = 1)
        {
            //1、获取采购单信息
            //2、获取采购单明细信息
            string orderSql = @"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
										  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
										  d.UserCode as DUserCode,d.FullName as DFullName,da.Memo as DifAtypeName,b1.UserCode as SettleUserCode,
										  b1.FullName as SettleFullName,m.UserCode as MUserCode,m.FullName as MFullName
                                      from Dlyndx a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
									  left join Btype b on a.btypeid=b.typeId
                                      left join Btype b1 on a.SettleBtypeId=b1.typeId
                                      left join Mtype m on m.Typeid=a.mtypeid
									  left join Employee e on a.etypeid=e.typeId
									  left join Department d on a.ProjectID=d.typeid
                                      left join DifAtype da on da.Rec=a.DifAtype and da.VchType=a.VchType
                                      where a.Number=@ERPBillNo;

                                   SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
										a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
										a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BomType,a.BtypeOtherCode,a.DetailSign,
                                    p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,
										k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,p.bBlockNo,a.atypeid" + (draft == 1 ? ",at.FullName as AFullName,at.UserCode as AUserCode" : "") + @",a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                    FROM " + (draft == 1 ? "BakDly" : "DlyBuy") + @" a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndx b on a.Vchcode=b.Vchcode
                                    " + (draft == 1 ? @"left join atypecw at on at.typeId=a.atypeid" : "") + @"  
	                                where (a.PtypeId=p.typeId or a.PtypeId='') AND b.Number=@ERPBillNo
	                                order by a.Vchcode asc ";

            // The header is read from Dlyndx with no draft filter. The draft argument only changes
            // the SQL text: 1 reads details from BakDly with the account names, any other value
            // reads DlyBuy without them. The settlement unit comes straight from a.SettleBtypeId
            // with no fallback, and only ERPBillNo is bound.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            return db.GetDataSet(orderSql);
        }

        /// <summary>
        /// 生成采购退货单
        /// </summary>
        public virtual ParamBuyOrderReturn GetParamReturnAdd(IDataBase db, Client.Model.APIParam.ParamCallBack param, Client.Model.RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            // GetReturnOrderInfo defaults to draft 1 and filters both header and detail on it. A
            // bill with another draft value is therefore reported as not found.
            var dataSet = GetReturnOrderInfo(db, param.ERPBillNo);
            if (dataSet == null)
                throw new WMSException(-2, "未找到采购退货订单相关信息或单据已过账！");

            var dlyndxorder = dataSet.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0)
                throw new WMSException(-2, "未找到采购退货单相关信息或单据已过账！");

            // A header whose draft column is "2" is refused with -5 before anything else is built.
            if (dlyndxorder.Rows[0]["draft"].ToString() == "2")
                throw new WMSException(-5, "该单据已过账！");

            var bakDlyOrder = dataSet.Tables[1];

            // The snapshot is stored before GetReturnDetialParam may overwrite warehouse columns
            // in detail rows.
            raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();

            ParamBuyOrderReturn buyAdd = new ParamBuyOrderReturn();
            //设置参数Index
            string msg = GetReturnIndexParam(db, buyAdd, dlyndxorder, param.WMSBillNo, param, shopId);
            if (!string.IsNullOrEmpty(msg))
                throw new WMSException(-2, msg);
            //设置明细参数
            msg = GetReturnDetialParam(db, buyAdd, dlyndxorder, bakDlyOrder, param, shopId);
            if (!string.IsNullOrEmpty(msg))
                throw new WMSException(-2, msg);

            //结算方式
            var settleRow = bakDlyOrder.Select("atypeid<>'' and Qty=0 and PtypeId=''").FirstOrDefault();
            if (settleRow != null)
                buyAdd.settle = new List<ParamSetle>()
                {
                    new ParamSetle()
                    {
                        ausercode = settleRow["AUserCode"].ToString(),
                        afullname = settleRow["AFullName"].ToString(),
                        total = settleRow["total"].ToDecimalIfNull(),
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
                        freedom13 = ""
                    }
                };
            // The return bill carries the header, the detail lines after RecalculateMoney, and an
            // optional settlement entry.
            return buyAdd;
        }

        /// <summary>
        /// 获取采购退货单
        /// </summary>
        public virtual DataSet GetReturnOrderInfo(IDataBase db, string ERPBillNo, int draft = 1)
        {
            //1、获取采购退货订单信息
            //2、获取采购退货订单明细信息
            string orderSql = @"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
										  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
										  d.UserCode as DUserCode,d.FullName as DFullName,b1.UserCode as SettleUserCode,
										  b1.FullName as SettleFullName,m.UserCode as MUserCode,m.FullName as MFullName
                                      from Dlyndx a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
									  left join Btype b on a.btypeid=b.typeId
                                      left join Btype b1 on a.SettleBtypeId=b1.typeId
                                      left join Mtype m on m.Typeid=a.mtypeid
									  left join Employee e on a.etypeid=e.typeId
									  left join Department d on a.ProjectID=d.typeid
                                      where a.Number=@ERPBillNo and a.draft=@draft;

                                   SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
										a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
										a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BomType,a.BtypeOtherCode,a.DetailSign,
                                    p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,
										k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,p.bBlockNo,p.manserialnum,a.atypeid" + (draft == 1 ? ",at.FullName as AFullName,at.UserCode as AUserCode" : "") + @",a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                    FROM " + (draft == 1 ? "BakDly" : "DlyBuy") + @" a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndx b on a.Vchcode=b.Vchcode
                                    " + (draft == 1 ? @"left join atypecw at on at.typeId=a.atypeid" : "") + @"
	                                where (a.PtypeId=p.typeId or a.PtypeId='') AND b.Number=@ERPBillNo and b.draft=@draft
	                                order by a.Vchcode asc ";

            // The shape matches GetBuyInfo, but both statements filter on draft and the detail
            // adds p.manserialnum. GetReturnDetialParam reads that column to decide whether serial
            // numbers are attached, so a detail table from another query would lack it.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("draft", draft);
            return db.GetDataSet(orderSql);
        }

        /// <summary>
        /// 生成采购退货单主表参数
        /// </summary>
        public virtual string GetReturnIndexParam(IDataBase db, ParamBuyOrderReturn buyAdd, DataTable dlyndxorder, string WMSBillNo, Client.Model.APIParam.ParamCallBack param, int shopId)
        {
            // The same null or empty rule as GetBuyIndexParam applies, returning a message.
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
                return "未找到采购退货单";

            var dlyndxRow = dlyndxorder.Rows[0];

            IWMS wms = new WMS();
            // The return date always goes through GetBillDate. There is no "150" branch, and the
            // result is written back into the header row.
            dlyndxRow["Date"] = wms.GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dlyndxRow["Date"].ToString());

            // Source fields come from the bill's own SourceVchcode and SourceVchType columns.
            buyAdd.sourcevchcode = dlyndxRow["SourceVchcode"].ToString();
            buyAdd.sourcevchtype = dlyndxRow["SourceVchType"].ToString();
            buyAdd.date = dlyndxRow["Date"].ToString();
            // The number is the ERP bill's own Number, so the return keeps the existing bill
            // number rather than taking one from the caller.
            buyAdd.number = dlyndxRow["Number"].ToString();
            // The summary has the fixed marker and remark but no ERP bill number, cut to 255.
            buyAdd.summary = OrderImportUtil.SubOrderCommentLength("第三方回写生成 " + param.remark, 255);
			buyAdd.busercode = dlyndxRow["BUserCode"].ToString();
            buyAdd.bfullname = dlyndxRow["BFullName"].ToString();
            buyAdd.eusercode = dlyndxRow["EUserCode"].ToString();
            buyAdd.efullname = dlyndxRow["EFullName"].ToString();
            buyAdd.kusercode = dlyndxRow["KUserCode"].ToString();
            buyAdd.kfullname = dlyndxRow["KFullName"].ToString();
            buyAdd.dfullname = dlyndxRow["DFullName"].ToString();
            buyAdd.dusercode = dlyndxRow["DUserCode"].ToString();
            buyAdd.inputno = dlyndxRow["InputNo"].ToString();
            buyAdd.settlebusercode = dlyndxRow["SettleUserCode"].ToString();
            buyAdd.settlebfullname = dlyndxRow["SettleFullName"].ToString();
            buyAdd.billtype = 0;
            buyAdd.LogOnDate = dlyndxRow["Date"].ToString();

            buyAdd.musercode = dlyndxRow["MUserCode"].ToString() ?? "";
            buyAdd.mfullname = dlyndxRow["MFullName"].ToString() ?? "";

            //结算方式
            buyAdd.settle = new List<ParamSetle>();//采购结算方式，与现结子表对应
            // Read directly from the header's GatheringDate column rather than computed as in the
            // purchase path.
            buyAdd.gatheringdate = dlyndxRow["GatheringDate"].ToString();
            #region 审计字段
            buyAdd.userdefined01 = dlyndxRow["UserDefined01"].ToString();
            buyAdd.userdefined02 = dlyndxRow["UserDefined02"].ToString();
            buyAdd.userdefined03 = dlyndxRow["UserDefined03"].ToString();
            buyAdd.userdefined04 = dlyndxRow["UserDefined04"].ToString();
            buyAdd.userdefined05 = dlyndxRow["UserDefined05"].ToString();
            buyAdd.userdefined06 = dlyndxRow["UserDefined06"].ToString();
            buyAdd.userdefined07 = dlyndxRow["UserDefined07"].ToString();
            buyAdd.userdefined08 = dlyndxRow["UserDefined08"].ToString();
            buyAdd.userdefined09 = dlyndxRow["UserDefined09"].ToString();
            buyAdd.userdefined10 = dlyndxRow["UserDefined10"].ToString();
            buyAdd.userdefined11 = dlyndxRow["UserDefined11"].ToString();
            buyAdd.userdefined12 = dlyndxRow["UserDefined12"].ToString();
            buyAdd.userdefined13 = dlyndxRow["UserDefined13"].ToString();
            buyAdd.userdefined14 = dlyndxRow["UserDefined14"].ToDecimalIfNull();
            buyAdd.userdefined15 = dlyndxRow["UserDefined15"].ToDecimalIfNull();
            buyAdd.userdefined16 = dlyndxRow["UserDefined16"].ToDecimalIfNull();
            #endregion
            return string.Empty;
        }

        /// <summary>
        /// 生成采购退货单明细参数
        /// </summary>
        public virtual string GetReturnDetialParam(IDataBase db, ParamBuyOrderReturn buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, Client.Model.APIParam.ParamCallBack param, int shopId)
        {
            // As in the purchase path, at least one callback line is required. An empty list
            // yields a message.
            if (param.detail.Count <= 0)
                return "请传入采购退货单明细";

            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
                return "未找到采购退货明细";

            var backDetail = param.detail;
            DataRow[] dlyndRows = null;
            DataRow dlyndxRow = null;
            buyAdd.detail = new List<ParamBuyOrderReturnDetail>();
            KtypeInfo cpktypeInfo = null;
            // For CP lines the return configuration for "6" with 2 is loaded. Its CpBackInStock
            // code is resolved to full warehouse details. cpktypeInfo stays null when no code is
            // configured or the code is unknown, and CP lines then keep their normal warehouse.
            if (backDetail.Any(p => IWMS.GoodsIsCP(p.goodsStatus)))
            {
                var config = new WMS().GetUpOrderConfig(db, shopId, "6", 2);
                if (config != null && !config.CpBackInStock.IsNullOrWhiteSpace())
                {
                    cpktypeInfo = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string> { config.CpBackInStock })?.FirstOrDefault();
                }
            }

            // Settlement rows contribute empty ids to this list. Unlike the purchase path, the
            // paged loop below always runs, so 30 ids take one pass: after it, 100 is not less
            // than 30.
            var ptypeIds = bakDlyOrder.AsEnumerable().Select(p => p.Field<string>("ptypeid"))?.ToList();

            DataTable productUnits = new DataTable();
            //分批查询商品单位
            int startPage = 1;
            int pageSize = 100;
            DataTable tempProductUnits = new DataTable();

            do
            {
                var skip = ptypeIds.Skip((startPage - 1) * pageSize);
                List<string> tempPtypeId = skip?.Take(pageSize)?.ToList();
                if (tempPtypeId == null || !tempPtypeId.Any()) break;
                tempProductUnits = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, tempPtypeId.ToJoinSqlString());//根据ptypeid查单位
                if (tempProductUnits != null && tempProductUnits.Rows.Count > 0)
                    productUnits.Merge(tempProductUnits);
                startPage++;
            } while ((startPage - 1) * pageSize < ptypeIds.Count);
            if (productUnits == null || productUnits.Rows.Count == 0)
                return "未找到商品的单位信息";

            var configParam = new Client.Model.APIParam.ParamConfig();
            configParam.shopId = shopId;
            var wms = SyncFactory.GetWMS(shopId.ToString());
            var backcomment = "";
            // Set per callback line: 1 for gift status, otherwise 0. It is used both in the
            // fallback match and as the line's detailsign.
            int isdetailsign = 0;
            foreach (var detai in backDetail)
            {
                isdetailsign = IWMS.GoodsIsGift(detai.goodsStatus) ? 1 : 0;
                dlyndRows = null;
                if (!detai.erpdetailId.IsNullOrWhiteSpace())
                {
                    dlyndRows = bakDlyOrder.Select("Dlyorder='" + detai.erpdetailId + "' and skuNo='" + detai.skuNo + "'");
                }
                if (dlyndRows == null || dlyndRows.Count() <= 0)
                {
                    // The SKU-only fallback also requires detailsign to equal the gift flag. A
                    // gift callback line therefore matches only ERP gift rows, and a normal line
                    // only normal rows.
                    dlyndRows = bakDlyOrder.Select(string.Format("skuNo='{0}'  and detailsign={1}", detai.skuNo, isdetailsign));
                }
                // No matching row: the product is found through the mapping, and
                // GetParamBuyOrderReturnDetail may return several lines, one per batch. A missing
                // mapping fails the bill with a message.
                if (dlyndRows == null || dlyndRows.Count() <= 0)
                {
                    //允许新增商品
                    var qtproducts = SyncFactory.GetProduct(shopId.ToString()).GetErpProductByEcNo(db, shopId, new List<string> { detai.skuNo });
                    var raldalinProduct = qtproducts?.FirstOrDefault();
                    if (raldalinProduct == null)
                        return "采购退货单中找不到商品编号:" + detai.skuNo;

                    //必须给detai的qty,assUnit,assQty,unitrate重新赋值。
                    var details = GetParamBuyOrderReturnDetail(db, wms, shopId, raldalinProduct, param, detai, cpktypeInfo);
                    buyAdd.detail.AddRange(details);
                    buyAdd.productIsUpdate = true;
                }
                else
                {
                    //单位处理
                    var unitRow = wms.GetUnit(dlyndRows[0]["ptypeid"].ToString(), productUnits, new List<Client.Model.APIParam.ParamCallBackDetail> { detai });

                    // Prefers the candidate row whose SaleUnitName matches the resolved unit,
                    // otherwise the first candidate, as in the purchase path.
                    dlyndxRow = dlyndRows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString())?.FirstOrDefault();
                    if (dlyndxRow == null)
                        dlyndxRow = dlyndRows[0];

                    // Runs only when the callback names a warehouse that differs from the row's,
                    // so the ternary inside always takes detai.storageNo. The row's ktypeid,
                    // KUserCode and KFullName are overwritten in place. A later callback line
                    // matching the same row compares against the new values.
                    if (dlyndxRow["KUserCode"].ToString() != detai.storageNo && !detai.storageNo.IsNullOrWhiteSpace())
                    {
                        //配置的仓库信息与商品绑定的不一致。需要传入正确仓库信息
                        configParam.storageNo = detai.storageNo.IsNullOrWhiteSpace() ? dlyndxRow["KUserCode"].ToString() : detai.storageNo;
                        configParam.erpBillKtypeId = dlyndxRow["KTypeID"].ToString();
                        var erpconfig = wms.GetErpConfig(db, configParam, param.RaldalinConfig);
                        dlyndxRow["ktypeid"] = erpconfig?.KtypeInfo?.KtypeID;
                        dlyndxRow["KUserCode"] = erpconfig?.KtypeInfo?.KUserCode;
                        dlyndxRow["KFullName"] = erpconfig?.KtypeInfo?.KFullName;
                    }

                    // The batch list is built from the chosen row, the order type code, 6 and the
                    // callback line. One return line is produced for each entry. If the list is
                    // empty, this callback line adds nothing.
                    var goodsbatchlist = wms.GetGoodsBatchInfoList(db, shopId, dlyndxRow, param.orderTypeCode, 6, detai);
                    foreach (var goodsbatch in goodsbatchlist)
                    {
                        backcomment = detai.remark;
                        // For batch-managed products the callback quantity is replaced by each
                        // batch quantity. If they differ, assQty, assUnit and unitRate are also
                        // reset to the base unit and the unit row is resolved again. With a
                        // callback of 10 and batches of 6 and 4, the lines get 6 and 4, and the
                        // callback item is left holding 4.
                        if (dlyndxRow["bBlockNo"].ToString() == "1")
                        {
                            if (!goodsbatch.qty.Equals(detai.qty.ToDecimalIfNull()))
                            {
                                detai.qty = goodsbatch.qty.ToString();
                                detai.assQty = goodsbatch.qty.ToString();
                                detai.assUnit = detai.unit;
                                detai.unitRate = "1";
                                unitRow = wms.GetUnit(dlyndRows[0]["ptypeid"].ToString(), productUnits, new List<Client.Model.APIParam.ParamCallBackDetail> { detai });
                            }
                            detai.qty = goodsbatch.qty.ToString();
                            // productIsUpdate is only ever raised here and never cleared, so one
                            // batch reporting a change marks the whole bill.
                            buyAdd.productIsUpdate = buyAdd.productIsUpdate || goodsbatch.productIsUpdate;
                        }
                        else
                        {
                            // For products without batch management, the batch number and expiry
                            // are cleared on the batch entry, so the line below sends them empty.
                            goodsbatch.JobNumber = "";
                            goodsbatch.UsefulEndDate = "";
                        }

                        //单位转换处理
                        CMOrderTaxHelper taxHelper = CMOrderTaxHelper.GetBackTaxHelper(detai, dlyndxRow, unitRow);
                        if (dlyndxRow["IsFactoryDate"].ToString() == "0")
                        {
                            goodsbatch.OutFactoryDate = "";
                        }

                        ParamBuyOrderReturnDetail detail = new ParamBuyOrderReturnDetail()
                        {
                            qtyother = 0,
                            blockno = goodsbatch.JobNumber,
                            custom4 = goodsbatch.OutFactoryDate,
                            prodate = goodsbatch.UsefulEndDate,
                            comment = OrderImportUtil.SubOrderCommentLength(backcomment, 255), //备注
                            sourcedlyorder = dlyndxRow["SourceDlyOrder"].ToInt32IfNull(),//源单(对应Dlyndx中的主表ID)
                            sourcevchcode = dlyndxRow["SourceVchcode"].ToInt32IfNull(),
                            sourcevchtype = dlyndxRow["SourceVchType"].ToInt32IfNull(),
                            usedtype = 1,
                            pdetail = 0,
                            detailsign = isdetailsign,//明细行标记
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
                            btypeothercode = ""
                        };

                        detail.pusercode = dlyndxRow["skuNo"].ToString();
                        detail.pfullname = dlyndxRow["skuName"].ToString();

                        // The warehouse comes from the row, which may have been overwritten when
                        // the callback named another warehouse. A CP line with a resolved
                        // cpktypeInfo replaces it.
                        detail.kusercode = dlyndxRow["KUserCode"].ToString();
                        detail.kfullname = dlyndxRow["KFullName"].ToString();

                        if (IWMS.GoodsIsCP(detai.goodsStatus) && cpktypeInfo != null)
                        {
                            detail.kusercode = cpktypeInfo.KUserCode;
                            detail.kfullname = cpktypeInfo.KFullName;
                        }

                        detail.nunit = taxHelper.unitId;

                        detail.qty = taxHelper.qty;

                        detail.price = taxHelper.Price;
                        detail.total = taxHelper.Money;
                        detail.discount = taxHelper.disCount;
                        detail.discountprice = taxHelper.disPrice;

                        detail.discounttotal = taxHelper.disMoney;
                        detail.tax = taxHelper.tax;
                        detail.taxprice = taxHelper.TaxedPrice;
                        detail.taxtotal = taxHelper.TaxTotal;
                        detail.tax_total = taxHelper.TaxedMoney;

                        detail.price_unit = taxHelper.MPrice;
                        detail.discountprice_unit = taxHelper.MdisPrice;
                        detail.taxprice_unit = taxHelper.MTaxedPrice;

                        // Gift lines keep quantity and rates but every price and amount is zeroed,
                        // as in the purchase path.
                        if (detail.detailsign == 1)
                        {
                            detail.price = 0;
                            detail.total = 0;
                            detail.discountprice = 0;
                            detail.discounttotal = 0;
                            detail.taxprice = 0;
                            detail.taxtotal = 0;
                            detail.tax_total = 0;

                            detail.price_unit = 0;
                            detail.discountprice_unit = 0;
                            detail.taxprice_unit = 0;
                        }

                        //序列号处理
                        if (dlyndxRow["manserialnum"].ToString() == "1")
                        {
                            detail.serialno = CMOrderIndexHelper.GetSerialNo(db, 6, detai.serialNo, goodsbatch);
                            buyAdd.productIsUpdate = buyAdd.productIsUpdate || goodsbatch.productIsUpdate;
                        }
                        buyAdd.detail.Add(detail);
                    }
                }
            }

            //参数优化。
            WMS.RecalculateMoney<ParamBuyOrderReturnDetail>(buyAdd.detail, bakDlyOrder, 0);

            return string.Empty;
        }


        /// <summary>
        /// Builds return lines for a product absent from the ERP return bill. There is one line per
        /// batch entry that GetGoodsBatchInfoList reports, so an empty batch list yields an empty
        /// list.
        /// </summary>
        protected virtual List<ParamBuyOrderReturnDetail> GetParamBuyOrderReturnDetail(IDataBase db, IWMS wMS, int shopId, Client.Model.RaldalinProductRelations raldalinProduct, Client.Model.APIParam.ParamCallBack param, Client.Model.APIParam.ParamCallBackDetail backDetail, KtypeInfo cpktypeInfo)
        {
            var configParam = new Client.Model.APIParam.ParamConfig();
            configParam.shopId = shopId;
            configParam.storageNo = backDetail.storageNo;
            // The lookup uses the callback storageNo before any fallback to the header storageNo.
            // An empty callback warehouse is looked up as empty here.
            var raldalinConfig = wMS.GetErpConfig(db, configParam, param.RaldalinConfig);
            // A three-column row stands in for an ERP detail row so GetGoodsBatchInfoList can be
            // called the same way as for matched lines. Batch management, product id and warehouse
            // id come from the mapping and the configuration.
            var row = new DataTable() { Columns = { "bBlockNo", "PtypeId", "ktypeid" } }.NewRow();
            row["bBlockNo"] = raldalinProduct.IsJobNumber;
            row["PtypeId"] = raldalinProduct.ERPType;
            row["ktypeid"] = raldalinConfig?.KtypeInfo?.KtypeID;

            var details = new List<ParamBuyOrderReturnDetail>();
            var goodsbatchlist = wMS.GetGoodsBatchInfoList(db, shopId, row, param.orderTypeCode, 6, backDetail);

            foreach (var goodsbatch in goodsbatchlist)
            {
                // For batch-managed products each batch's number, production date and expiry are
                // copied onto the callback item. A differing quantity resets assQty, assUnit and
                // unitRate "1". That makes the unit choice below take the base unit through its
                // first branch.
                if (row["bBlockNo"].ToString() == "1")
                {
                    backDetail.batchNumber = goodsbatch.JobNumber;
                    backDetail.manufactureDate = goodsbatch.OutFactoryDate;
                    backDetail.validityDate = goodsbatch.UsefulEndDate;
                    if (backDetail.qty.ToDecimalIfNull() != goodsbatch.qty)
                    {
                        backDetail.assQty = goodsbatch.qty.ToString();
                        backDetail.assUnit = backDetail.unit;
                        backDetail.unitRate = "1";
                    }
                    backDetail.qty = goodsbatch.qty.ToString();
                }
                else
                {
                    // Without batch management only batch number and expiry are cleared. The
                    // manufacture date is handled separately below.
                    backDetail.batchNumber = "";
                    backDetail.validityDate = "";
                }
                if (raldalinProduct.IsFactoryDate == 0)
                {
                    backDetail.manufactureDate = "";
                }
                var detail = new ParamBuyOrderReturnDetail()
                {
                    qtyother = 0,
                    blockno = backDetail.batchNumber,
                    custom4 = backDetail.manufactureDate,
                    prodate = backDetail.validityDate,
                    detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? (int)GoodsType.goodType : (int)GoodsType.normalType,
                    usedtype = 1,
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
                    btypeothercode = ""
                };
                // The same first-match unit rule as GetParamBuyAddDetail applies: name or rate
                // against base, bigUnit1, then bigUnit2. No match throws -2 out of
                // GetReturnDetialParam.
                if (backDetail.assUnit == raldalinProduct.unit || backDetail.unitRate.ToDecimalIfNull() == 1)
                {
                    detail.unitname = raldalinProduct.unit;
                }
                else if (backDetail.assUnit == raldalinProduct.bigUnit1 || backDetail.unitRate.ToDecimalIfNull() == raldalinProduct.UnitRate1)
                {
                    detail.unitname = raldalinProduct.bigUnit1;
                }
                else if (backDetail.assUnit == raldalinProduct.bigUnit2 || backDetail.unitRate.ToDecimalIfNull() == raldalinProduct.UnitRate2)
                {
                    detail.unitname = raldalinProduct.bigUnit2;
                }
                if (detail.unitname.IsNull())
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + backDetail.skuNo + ",单位:[" + backDetail.unit + "]信息");//这里强制不使用工程商品对应关系中的单位。按商品对应关系中的单位
                }

                detail.comment = OrderImportUtil.SubOrderCommentLength("回写新增商品 " + backDetail.remark, 255);
                detail.pusercode = raldalinProduct.ErpProductNo;
                detail.pfullname = raldalinProduct.ErpProductName;
                // The header storageNo fallback is written back to the callback item. For the line
                // itself, either branch below replaces the warehouse code.
                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                detail.kusercode = backDetail.storageNo;
                // CP lines with a resolved cpktypeInfo use that warehouse. All other lines use the
                // configuration looked up at the start, whose values are null when it found no
                // warehouse.
                if (IWMS.GoodsIsCP(backDetail.goodsStatus) && cpktypeInfo != null)
                {
                    detail.kusercode = cpktypeInfo.KUserCode;
                    detail.kfullname = cpktypeInfo.KFullName;
                }
                else
                {
                    detail.kusercode = raldalinConfig?.KtypeInfo?.KUserCode;
                    detail.kfullname = raldalinConfig?.KtypeInfo?.KFullName;
                }

                // The quantity is the callback quantity, possibly replaced by the batch quantity
                // above. All amounts are zero and discount is 1.
                detail.qty = backDetail.qty.ToDecimalIfNull();
                detail.price = 0;
                detail.total = 0;
                detail.discount = 1;
                detail.discountprice = 0;
                detail.discounttotal = 0;
                detail.tax = 0;
                detail.taxprice = 0;
                detail.taxtotal = 0;
                detail.tax_total = 0;

                detail.price_unit = detail.price;
                detail.discountprice_unit = detail.discountprice;
                detail.taxprice_unit = detail.taxprice;

                //序列号处理
                if (raldalinProduct.IsEnableSerial == "1")
                {
                    detail.serialno = CMOrderIndexHelper.GetSerialNo(db, 11, backDetail.serialNo, goodsbatch);
                }

                // Each batch adds one line. The caller appends the whole list and sets
                // productIsUpdate even when the list is empty.
                details.Add(detail);
            }

            return details;
        }
    }
}
