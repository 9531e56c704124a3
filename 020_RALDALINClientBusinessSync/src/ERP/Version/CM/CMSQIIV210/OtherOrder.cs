/*
 * Turns a WMS callback for an "other" inbound or outbound bill into the parameter object used to
 * write that bill back to the ERP. GetOrderInfo loads the bill's header row and detail rows by ERP
 * number. The Get...IndexParam methods copy the header fields. The Get...DetialParam methods walk
 * the callback lines, match each one to an ERP detail row by detail id and SKU, and build a
 * zero-priced line when the SKU is not on the bill. Outbound lines are split into one line per
 * batch from GetGoodsBatchInfoList. Callback detail objects and loaded DataRows are changed in
 * place, and failures surface as WMSException with code -2 or -5.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.RENMETRA.ModelParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.SDK.RENMETRA;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    /// <summary>
    /// Every public and protected member is virtual, so a subclass can replace a single step, such
    /// as the header copy, the detail match or the new-product line, and keep the rest.
    /// </summary>
    public class OtherOrder
    {
        /// <summary>
        /// Entry point for the inbound bill: it loads the bill, checks it, records the loaded data
        /// on raldalinUpOrder, then fills the header and detail. Any error string from the two
        /// builders is rethrown as WMSException code -2, so a caller gets either a complete object
        /// or an exception.
        /// </summary>
        public virtual ParamOtherInOrder GetParamOtherInOrderAdd(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            DataSet orderInfo = this.GetOrderInfo(db, param.ERPBillNo);
            // Because the query filters on draft, a bill with another draft value yields an empty
            // header table and ends here or at the next check.
            if (orderInfo == null)
                throw new WMSException(-2, "未找到其他入库单相关信息或单据已过账！");

            DataTable dlyndxorder = orderInfo.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0)
                throw new WMSException(-2, "未找到其他入库单信息或单据已过账！");

            if (dlyndxorder.Rows[0]["draft"].ToString() == "2")
                throw new WMSException(-5, "该单据已过账！");

            // Table 1 may be empty at this point; GetInDetialParam reports that case as an error
            // message.
            DataTable bakDlyOrder = orderInfo.Tables[1];

            // Assigned before GetInIndexParam rewrites the header row's Date in this same DataSet,
            // and it stays set even if a later step throws.
            raldalinUpOrder.ErpBillOriginalInfo = orderInfo.GetJsonByObj();

            ParamOtherInOrder buyAdd = new ParamOtherInOrder();

            string error = this.GetInIndexParam(db, buyAdd, dlyndxorder, param.WMSBillNo, param, shopId);
            if (!string.IsNullOrEmpty(error))
            {
                throw new WMSException(-2, error);
            }
            error = this.GetInDetialParam(db, buyAdd, dlyndxorder, bakDlyOrder, param, shopId);
            if (!string.IsNullOrEmpty(error))
            {
                throw new WMSException(-2, error);
            }
            return buyAdd;
        }

        public virtual DataSet GetOrderInfo(IDataBase db, string ERPBillNo, int draft = 1)
        {
            // In the detail query, WHERE a.PtypeId=p.typeId drops detail rows with no matching
            // ptype despite the LEFT JOIN, so each returned row has skuNo and the product flags.
            // The unit join on nUnit and PtypeId supplies SaleUnitName, which the detail builders
            // compare with the unit resolved for the WMS line.
            string sql = @"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
											  b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
											  d.UserCode as DUserCode,d.FullName as DFullName,da.Memo as DifAtypeName,m.UserCode as MUserCode,m.FullName as MFullName
                                      from Dlyndx a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
									  left join Btype b on a.btypeid=b.typeId
									  left join Employee e on a.etypeid=e.typeId
                                      left join Mtype m on m.Typeid=a.mtypeid
									  left join Department d on a.ProjectID=d.typeid
                                      left join DifAtype da on da.Rec=a.DifAtype and da.VchType=a.VchType
                                      where a.Number=@ERPBillNo and a.draft=@draft;

                                   SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
									a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
									a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BomType,a.BtypeOtherCode,a.DetailSign,
                                    p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,
									k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,p.bBlockNo,p.manserialnum,
                                    a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                    FROM BakDly a
	                                LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                    LEFT JOIN Stock k ON a.KTypeID= k.typeId
	                                left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId 
	                                left join Dlyndx b on a.Vchcode=b.Vchcode
	                                where a.PtypeId=p.typeId AND b.Number=@ERPBillNo and b.draft=@draft
	                                order by a.Vchcode asc ";

            // Parameters are reset before binding because both statements read the same two named
            // parameters.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("draft", draft);
            // Callers read the result tables by index, Tables[0] as header and Tables[1] as
            // detail, matching the statement order above.
            return db.GetDataSet(sql);
        }

        /// <summary>
        /// Copies the first header row into buyAdd and returns an empty string on success, or a
        /// message when the header table is empty.
        /// </summary>
        public virtual string GetInIndexParam(IDataBase db, ParamOtherInOrder buyAdd, DataTable dlyndxorder, string WMSBillNo, ParamCallBack param, int shopId)
        {
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1) return "未找到其他入库单";
            DataRow dr = dlyndxorder.Rows[0];
            IWMS iwms = new WMS();
            // The Date cell is replaced with the date GetBillDate chooses from the config's
            // ExtInfo, the callback's billDate and the ERP date, formatted yyyy-MM-dd; both date
            // and LogOnDate then read the new value.
            dr["Date"] = iwms.GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dr["Date"].ToString(), "yyyy-MM-dd");
            buyAdd.date = dr["Date"].ToString();
            buyAdd.number = dr["Number"].ToString();
            // The summary starts with the fixed prefix followed by the callback remark, and
            // SubOrderCommentLength applies the comment length limit to the whole string.
            buyAdd.summary = OrderImportUtil.SubOrderCommentLength("第三方回写生成 " + param.remark);
            buyAdd.busercode = dr["BUserCode"].ToString();
            buyAdd.bfullname = dr["BFullName"].ToString();
            buyAdd.eusercode = dr["EUserCode"].ToString();
            buyAdd.efullname = dr["EFullName"].ToString();
            buyAdd.kusercode = dr["KUserCode"].ToString();
            buyAdd.kfullname = dr["KFullName"].ToString();
            buyAdd.dfullname = dr["DFullName"].ToString();
            buyAdd.dusercode = dr["DUserCode"].ToString();
            buyAdd.difatypename = dr["DifAtypeName"].ToString();
            buyAdd.inputno = dr["InputNo"].ToString();
            // The settlement unit is the same btype as the bill's own unit.
            buyAdd.settlebusercode = dr["BUserCode"].ToString();
            buyAdd.settlebfullname = dr["BFullName"].ToString();
            buyAdd.billtype = 0; //这里直接使用ERP的单号
            buyAdd.LogOnDate = dr["Date"].ToString();
            buyAdd.musercode = dr["MUserCode"].ToString() ?? "";
            buyAdd.mfullname = dr["MFullName"].ToString() ?? "";
            // settle starts as an empty list.
            buyAdd.settle = new List<ParamSetle>();

            buyAdd.gatheringdate = dr["GatheringDate"].ToString();
            buyAdd.userdefined01 = dr["UserDefined01"].ToString();
            buyAdd.userdefined02 = dr["UserDefined02"].ToString();
            buyAdd.userdefined03 = dr["UserDefined03"].ToString();
            buyAdd.userdefined04 = dr["UserDefined04"].ToString();
            buyAdd.userdefined05 = dr["UserDefined05"].ToString();
            buyAdd.userdefined06 = dr["UserDefined06"].ToString();
            buyAdd.userdefined07 = dr["UserDefined07"].ToString();
            buyAdd.userdefined08 = dr["UserDefined08"].ToString();
            buyAdd.userdefined09 = dr["UserDefined09"].ToString();
            buyAdd.userdefined10 = dr["UserDefined10"].ToString();
            buyAdd.userdefined11 = dr["UserDefined11"].ToString();
            buyAdd.userdefined12 = dr["UserDefined12"].ToString();
            buyAdd.userdefined13 = dr["UserDefined13"].ToString();
            // The last three user fields are numeric, and empty or null cells become 0.
            buyAdd.userdefined14 = dr["UserDefined14"].ToDecimalIfNull(0);
            buyAdd.userdefined15 = dr["UserDefined15"].ToDecimalIfNull(0);
            buyAdd.userdefined16 = dr["UserDefined16"].ToDecimalIfNull(0);
            return string.Empty;
        }

        /// <summary>
        /// Builds one detail line per callback line for the inbound bill, then passes all lines
        /// with the ERP detail table to WMS.RecalculateMoney. It returns a message instead of
        /// throwing for an empty callback, an empty ERP detail table, or a SKU found neither on the
        /// bill nor in the product mapping. That last message is returned mid-loop, so
        /// buyAdd.detail may already hold earlier lines.
        /// </summary>
        public virtual string GetInDetialParam(IDataBase db, ParamOtherInOrder buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int shopId)
        {
            // param.detail must not be null; an empty list is reported as an error.
            if (param.detail.Count <= 0) return "请传入其他入库单明细";
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1) return "未找到其他入库单明细";
            var params1 = param.detail;

            DataRow[] drbakDly = null; //此标记必须为空
            DataRow drbakDlyOrder = null;
            ParamOtherInOrderDetail buyAddDetail = null;
            buyAdd.detail = new List<ParamOtherInOrderDetail>();

            KtypeInfo cpktypeInfo = null;
            // The config with code 140 and type 1 is read only when at least one callback line has
            // cp status. Its CpBackInStock code is resolved to a warehouse. cpktypeInfo stays null
            // when the setting or the stock is missing, which turns off the warehouse override
            // below.
            if (params1.Any(p => IWMS.GoodsIsCP(p.goodsStatus)))
            {
                var spmqssetting = new WMS().GetUpOrderConfig(db, shopId, "140", 1);
                if (spmqssetting != null && !string.IsNullOrWhiteSpace(spmqssetting.CpBackInStock))//出库取出库，入库取入库
                {
                    cpktypeInfo = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string>() { spmqssetting.CpBackInStock }).FirstOrDefault();
                }
            }

            // All product ids on the bill are collected and their units are fetched in one query,
            // so GetUnit in the loop works on this in-memory table. DataTable column lookups
            // ignore case, so ptypeid reads the PTypeID column.
            var ptypeids = bakDlyOrder.AsEnumerable().Select(p => p.Field<string>("ptypeid")).ToList();
            var unitData = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypeids.ToJoinSqlString());
            IWMS dServer = SyncFactory.GetWMS(shopId.ToString());
            foreach (var detail in params1)
            {
                // Reset so that a match from the previous callback line is not carried into this
                // one.
                drbakDly = null;
                // The first try is the exact ERP detail row, matched on Dlyorder plus SKU. If the
                // callback gives no detail id, or that id matches nothing, any row with the same
                // SKU is used instead.
                if (!string.IsNullOrWhiteSpace(detail.erpdetailId))
                {
                    drbakDly = bakDlyOrder.Select("Dlyorder='" + EscapeFilterValue(detail.erpdetailId) + "' and skuNo='" + EscapeFilterValue(detail.skuNo) + "'");
                }
                if (drbakDly == null || drbakDly.Count() <= 0)
                {
                    drbakDly = bakDlyOrder.Select("skuNo='" + EscapeFilterValue(detail.skuNo) + "'");
                }
                // With no row for this SKU, the line is treated as a product added on the WMS
                // side. It is looked up through the shop's product mapping and built with zero
                // prices, and productIsUpdate marks that the bill gained a product.
                if (drbakDly == null || drbakDly.Count() <= 0)//判断是否是新增的商品
                {
                    var ptypeinfo = SyncFactory.GetProduct(shopId.ToString()).GetErpProductByEcNo(db, shopId, new List<string> { detail.skuNo })?.FirstOrDefault();
                    if (ptypeinfo == null)
                    {
                        return "其他入库单中找不到商品编号:" + detail.skuNo;
                    }
                    var buildAdd = this.GetParamOtherInOrderDetail(db, dServer, shopId, ptypeinfo, param, detail, cpktypeInfo);
                    buyAdd.detail.Add(buildAdd);
                    buyAdd.productIsUpdate = true;
                    continue;
                }
                // Several bill rows can carry the same SKU in different units. GetUnit picks the
                // unit row for the callback line, and the bill row whose SaleUnitName equals that
                // row's UnitName is preferred. For example, with rows in box and piece and a
                // resolved unit of piece, the piece row is chosen; when no unit name matches, the
                // first row is used.
                DataRow dr = dServer.GetUnit(drbakDly[0]["ptypeid"].ToString(), unitData, new List<ParamCallBackDetail> { detail });
                drbakDlyOrder = drbakDly.Where(p => p["SaleUnitName"].ToString() == dr["UnitName"].ToString()).FirstOrDefault();
                if (drbakDlyOrder == null)
                {
                    drbakDlyOrder = drbakDly[0];
                }
                // The tax helper works out unit id, quantity, prices, discount and tax amounts
                // from the callback line, the chosen bill row and the unit row, and every money
                // field of the line comes from it.
                CMOrderTaxHelper taxHelper = CMOrderTaxHelper.GetBackTaxHelper(detail, drbakDlyOrder, dr);

                // Batch number and expiry are cleared when the product is not batch-managed
                // (bBlockNo is not "1"), and the manufacture date is cleared when IsFactoryDate is
                // "0". These writes change the callback detail object itself.
                if (drbakDlyOrder["bBlockNo"].ToString() != "1")
                {
                    detail.batchNumber = "";
                    detail.validityDate = "";
                }
                if (drbakDlyOrder["IsFactoryDate"].ToString() == "0")
                {
                    detail.manufactureDate = "";
                }
                // The warehouse defaults to the bill row's warehouse. detailsign is 1 for a gift
                // status or when the bill row was already marked 1, and 0 otherwise.
                buyAddDetail = new ParamOtherInOrderDetail
                {
                    qtyother = 0,
                    comment = OrderImportUtil.SubOrderCommentLength(detail.remark),
                    pusercode = drbakDlyOrder["skuNo"].ToString(),
                    pfullname = drbakDlyOrder["skuName"].ToString(),
                    kusercode = drbakDlyOrder["KUserCode"].ToString(),
                    kfullname = drbakDlyOrder["KFullName"].ToString(),
                    nunit = taxHelper.unitId,
                    qty = taxHelper.qty,
                    price = taxHelper.Price,
                    total = taxHelper.Money,
                    discount = taxHelper.disCount,
                    discountprice = taxHelper.disPrice,
                    discounttotal = taxHelper.disMoney,
                    tax = taxHelper.tax,
                    taxprice = taxHelper.TaxedPrice,
                    taxtotal = taxHelper.TaxTotal,
                    tax_total = taxHelper.TaxedMoney,
                    blockno = detail.batchNumber,
                    custom4 = detail.manufactureDate,
                    prodate = detail.validityDate,
                    detailsign = IWMS.GoodsIsGift(detail.goodsStatus) ? 1 : drbakDlyOrder["detailsign"].ToInt32IfNull(0) == 1 ? 1 : 0,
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
                    price_unit = 0,
                    discountprice_unit = 0,
                    taxprice_unit = 0,
                    btypeothercode = ""
                };
                // The per-unit prices are copied after construction because the initializer sets
                // them to 0.
                buyAddDetail.price_unit = buyAddDetail.price;
                buyAddDetail.discountprice_unit = buyAddDetail.discountprice;
                buyAddDetail.taxprice_unit = buyAddDetail.taxprice;
                // The cp test here is case-insensitive through ToLower, and it applies only when a
                // warehouse was resolved from config above.
                if (detail.goodsStatus.ToLower() == "cp" && cpktypeInfo != null)//正品直接取配置
                {
                    buyAddDetail.kusercode = cpktypeInfo.KUserCode;
                    buyAddDetail.kfullname = cpktypeInfo.KFullName;
                }

                // Serial numbers are built from the line quantity and the callback's serialNo
                // value.
                buyAddDetail.serialno = CMOrderIndexHelper.GetSerialNo(buyAddDetail.qty, detail.serialNo);
                buyAdd.detail.Add(buyAddDetail);
            }
            // Money is recalculated over every line, including lines added for new products,
            // against the ERP detail rows.
            WMS.RecalculateMoney(buyAdd.detail, bakDlyOrder, 0);
            return string.Empty;
        }

        /// <summary>
        /// Outbound counterpart of GetParamOtherInOrderAdd, with the same load, check, record and
        /// build order; it differs only in the builders it calls and the messages it uses.
        /// </summary>
        public virtual ParamOtherOutOrder GetParamOtherOutOrderAdd(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {
            DataSet orderInfo = this.GetOrderInfo(db, param.ERPBillNo);
            if (orderInfo == null)
                throw new WMSException(-2, "未找到其他出库单相关信息或单据已过账！");

            DataTable dlyndxorder = orderInfo.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0)
                throw new WMSException(-2, "未找到其他出库单信息或单据已过账！");

            if (dlyndxorder.Rows[0]["draft"].ToString() == "2")
                throw new WMSException(-5, "该单据已过账！");

            DataTable bakDlyOrder = orderInfo.Tables[1];

            raldalinUpOrder.ErpBillOriginalInfo = orderInfo.GetJsonByObj();

            ParamOtherOutOrder buyAdd = new ParamOtherOutOrder();

            string error = this.GetOutIndexParam(db, buyAdd, dlyndxorder, param.WMSBillNo, param, shopId);
            if (!string.IsNullOrEmpty(error))
            {
                throw new WMSException(-2, error);
            }
            error = this.GetOutDetialParam(db, buyAdd, dlyndxorder, bakDlyOrder, param, shopId);
            if (!string.IsNullOrEmpty(error))
            {
                throw new WMSException(-2, error);
            }
            return buyAdd;

        }

        /// <summary>
        /// Same header copy as GetInIndexParam, plus nsetcost taken from the Appoint column, with 0
        /// for an empty cell.
        /// </summary>
        public virtual string GetOutIndexParam(IDataBase db, ParamOtherOutOrder buyAdd, DataTable dlyndxorder, string WMSBillNo, ParamCallBack param, int shopId)
        {
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1) return "未找到其他出库单";
            DataRow dr = dlyndxorder.Rows[0];
            IWMS iwms = new WMS();
            dr["Date"] = iwms.GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dr["Date"].ToString(), "yyyy-MM-dd");
            buyAdd.date = dr["Date"].ToString();
            buyAdd.number = dr["Number"].ToString();
            buyAdd.summary = OrderImportUtil.SubOrderCommentLength("第三方回写生成 " + param.remark);
            buyAdd.nsetcost = dr["Appoint"].ToInt32IfNull(0);
            buyAdd.busercode = dr["BUserCode"].ToString();
            buyAdd.bfullname = dr["BFullName"].ToString();
            buyAdd.eusercode = dr["EUserCode"].ToString();
            buyAdd.efullname = dr["EFullName"].ToString();
            buyAdd.kusercode = dr["KUserCode"].ToString();
            buyAdd.kfullname = dr["KFullName"].ToString();
            buyAdd.dfullname = dr["DFullName"].ToString();
            buyAdd.dusercode = dr["DUserCode"].ToString();
            buyAdd.difatypename = dr["DifAtypeName"].ToString();
            buyAdd.inputno = dr["InputNo"].ToString();
            buyAdd.settlebusercode = dr["BUserCode"].ToString();
            buyAdd.settlebfullname = dr["BFullName"].ToString();
            buyAdd.billtype = 0; //这里直接使用ERP的单号
            buyAdd.LogOnDate = dr["Date"].ToString();
            buyAdd.musercode = dr["MUserCode"].ToString() ?? "";
            buyAdd.mfullname = dr["MFullName"].ToString() ?? "";
            buyAdd.settle = new List<ParamSetle>();

            buyAdd.gatheringdate = dr["GatheringDate"].ToString();
            buyAdd.userdefined01 = dr["UserDefined01"].ToString();
            buyAdd.userdefined02 = dr["UserDefined02"].ToString();
            buyAdd.userdefined03 = dr["UserDefined03"].ToString();
            buyAdd.userdefined04 = dr["UserDefined04"].ToString();
            buyAdd.userdefined05 = dr["UserDefined05"].ToString();
            buyAdd.userdefined06 = dr["UserDefined06"].ToString();
            buyAdd.userdefined07 = dr["UserDefined07"].ToString();
            buyAdd.userdefined08 = dr["UserDefined08"].ToString();
            buyAdd.userdefined09 = dr["UserDefined09"].ToString();
            buyAdd.userdefined10 = dr["UserDefined10"].ToString();
            buyAdd.userdefined11 = dr["UserDefined11"].ToString();
            buyAdd.userdefined12 = dr["UserDefined12"].ToString();
            buyAdd.userdefined13 = dr["UserDefined13"].ToString();
            buyAdd.userdefined14 = dr["UserDefined14"].ToDecimalIfNull(0);
            buyAdd.userdefined15 = dr["UserDefined15"].ToDecimalIfNull(0);
            buyAdd.userdefined16 = dr["UserDefined16"].ToDecimalIfNull(0);
            return string.Empty;
        }

        /// <summary>
        /// Outbound detail builder. Unlike the inbound builder, one callback line can produce
        /// several bill lines, one per batch returned by GetGoodsBatchInfoList. The ERP warehouse
        /// on a matched row can also be replaced when the WMS reports a different storage number.
        /// The method also stops early when no unit data exist for the bill's products.
        /// </summary>
        public virtual string GetOutDetialParam(IDataBase db, ParamOtherOutOrder buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int shopId)
        {
            if (param.detail.Count <= 0) return "请传入其他出库单明细";
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1) return "未找到其他出库单明细";
            var params1 = param.detail;

            DataRow[] drbakDly = null; //此标记必须为空
            DataRow drbakDlyOrder = null;
            ParamOtherOutOrderDetail buyAddDetail = null;
            buyAdd.detail = new List<ParamOtherOutOrderDetail>();
            KtypeInfo cpktypeInfo = null;
            // This test compares goodsStatus with "cp" directly, and the config is read with code
            // 141 and type 2.
            if (params1.Any(p => p.goodsStatus.ToLower() == "cp"))
            {
                var spmqssetting = new WMS().GetUpOrderConfig(db, shopId, "141", 2);
                if (spmqssetting != null && !string.IsNullOrWhiteSpace(spmqssetting.CpBackInStock))//出库取出库，入库取入库
                {
                    cpktypeInfo = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string>() { spmqssetting.CpBackInStock }).FirstOrDefault();
                }
            }

            var ptypeids = bakDlyOrder.AsEnumerable().Select(p => p.Field<string>("ptypeid")).ToList();
            var unitData = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypeids.ToJoinSqlString());
            // An empty unit table stops the whole build, because each matched line needs a unit
            // row.
            if (unitData == null || unitData.Rows.Count == 0) { return "未找到商品的单位信息"; }
            // One ParamConfig is shared by all loop iterations; storageNo and erpBillKtypeId keep
            // the last values set until they are overwritten.
            var ParamConfig = new ParamConfig();
            ParamConfig.shopId = shopId;
            var dServer = SyncFactory.GetWMS(shopId.ToString());
            string detailNotes = string.Empty;
            foreach (var detail in params1)
            {
                drbakDly = null;
                if (!string.IsNullOrWhiteSpace(detail.erpdetailId))
                {
                    drbakDly = bakDlyOrder.Select("Dlyorder='" + EscapeFilterValue(detail.erpdetailId) + "' and skuNo='" + EscapeFilterValue(detail.skuNo) + "'");
                }
                if (drbakDly == null || drbakDly.Count() <= 0)
                {
                    drbakDly = bakDlyOrder.Select("skuNo='" + EscapeFilterValue(detail.skuNo) + "'");
                }
                if (drbakDly == null || drbakDly.Count() <= 0)//判断是否是新增的商品
                {
                    var ptypeinfo = SyncFactory.GetProduct(shopId.ToString()).GetErpProductByEcNo(db, shopId, new List<string> { detail.skuNo })?.FirstOrDefault();
                    if (ptypeinfo == null)
                    {
                        return "其他出库单中找不到商品编号:" + detail.skuNo;
                    }

                    // New-product lines come back as a list, one per batch, and are added
                    // together.
                    var buildAdd = this.GetParamOtherOutOrderDetail(db, dServer, shopId, ptypeinfo, param, detail, cpktypeInfo);
                    buyAdd.detail.AddRange(buildAdd);
                    buyAdd.productIsUpdate = true;
                    continue;
                }
                var unitRow = dServer.GetUnit(drbakDly[0]["ptypeid"].ToString(), unitData, new List<ParamCallBackDetail> { detail });
                drbakDlyOrder = drbakDly.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                if (drbakDlyOrder == null)
                {
                    drbakDlyOrder = drbakDly[0];
                }

                // When the WMS reports a non-empty storage number that differs from the bill row's
                // warehouse code, the warehouse is resolved through GetErpConfig and written into
                // the bill row itself. The batch query, the line's kusercode and kfullname, and
                // the rows later passed to RecalculateMoney therefore all see the new warehouse.
                if (drbakDlyOrder["KUserCode"].ToString() != detail.storageNo && !string.IsNullOrWhiteSpace(detail.storageNo))
                {
                    ParamConfig.storageNo = detail.storageNo.IsNullOrWhiteSpace() ? drbakDlyOrder["KUserCode"].ToString() : detail.storageNo;

                    ParamConfig.erpBillKtypeId = drbakDlyOrder["KTypeID"].ToString();
                    var erpconfig = dServer.GetErpConfig(db, ParamConfig, param.RaldalinConfig);

                    drbakDlyOrder["ktypeid"] = erpconfig?.KtypeInfo?.KtypeID;
                    drbakDlyOrder["KUserCode"] = erpconfig?.KtypeInfo?.KUserCode;
                    drbakDlyOrder["KFullName"] = erpconfig?.KtypeInfo?.KFullName;
                }

                // Batches are queried with the possibly updated bill row, the bill type code and
                // 141, and each returned batch becomes its own line.
                var goodsBatcheses = dServer.GetGoodsBatchInfoList(db, shopId, drbakDlyOrder, param.orderTypeCode, 141, detail);
                foreach (var goodsBatchQuery in goodsBatcheses)
                {
                    detailNotes = detail.remark;
                    // For batch-managed products, the callback detail takes the batch quantity.
                    // When that quantity differs, the assist quantity and unit are reset to the
                    // base unit with rate 1 and the unit row is resolved again. Because detail
                    // changes in place, each batch is compared with the quantity left by the
                    // previous one: a WMS qty of 10 split into 6 and 4 compares 6 with 10, then 4
                    // with 6.
                    if (drbakDlyOrder["bBlockNo"].ToString() == "1")
                    {
                        if (!goodsBatchQuery.qty.Equals(detail.qty.ToDecimalIfNull(0)))
                        {
                            detail.qty = goodsBatchQuery.qty.ToString();
                            detail.assQty = goodsBatchQuery.qty.ToString();
                            detail.assUnit = detail.unit;
                            detail.unitRate = "1";
                            unitRow = dServer.GetUnit(drbakDly[0]["ptypeid"].ToString(), unitData, new List<ParamCallBackDetail> { detail });
                        }
                        detail.qty = goodsBatchQuery.qty.ToString();
                        // productIsUpdate is OR-ed, so a single batch that updated product data
                        // keeps it true.
                        buyAdd.productIsUpdate |= goodsBatchQuery.productIsUpdate; //有更新过商品信息
                    }
                    else
                    {
                        // For products without batch management, the batch's number and expiry are
                        // cleared so they do not reach the line.
                        goodsBatchQuery.JobNumber = "";
                        goodsBatchQuery.UsefulEndDate = "";
                    }
                    if (drbakDlyOrder["IsFactoryDate"].ToString() == "0")
                    {
                        goodsBatchQuery.OutFactoryDate = "";
                    }

                    // The helper is built per batch, after the quantity and unit row above have
                    // been adjusted.
                    CMOrderTaxHelper taxHelper = CMOrderTaxHelper.GetBackTaxHelper(detail, drbakDlyOrder, unitRow);
                    buyAddDetail = new ParamOtherOutOrderDetail
                    {
                        qtyother = 0,
                        comment = OrderImportUtil.SubOrderCommentLength(detailNotes),
                        pusercode = drbakDlyOrder["skuNo"].ToString(),
                        pfullname = drbakDlyOrder["skuName"].ToString(),
                        kusercode = drbakDlyOrder["KUserCode"].ToString(),
                        kfullname = drbakDlyOrder["KFullName"].ToString(),
                        nunit = taxHelper.unitId,
                        qty = taxHelper.qty,
                        price = taxHelper.Price,
                        total = taxHelper.Money,
                        discount = taxHelper.disCount,
                        discountprice = taxHelper.disPrice,
                        discounttotal = taxHelper.disMoney,
                        tax = taxHelper.tax,
                        taxprice = taxHelper.TaxedPrice,
                        taxtotal = taxHelper.TaxTotal,
                        tax_total = taxHelper.TaxedMoney,
                        blockno = goodsBatchQuery.JobNumber,
                        custom4 = goodsBatchQuery.OutFactoryDate, //商品有启用生产日期，生产日期等于商品的生产日期
                        prodate = goodsBatchQuery.UsefulEndDate,
                        detailsign = IWMS.GoodsIsGift(detail.goodsStatus) ? 1 : drbakDlyOrder["detailsign"].ToInt32IfNull(0) == 1 ? 1 : 0,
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
                    buyAddDetail.price_unit = buyAddDetail.price;
                    buyAddDetail.discountprice_unit = buyAddDetail.discountprice;
                    buyAddDetail.taxprice_unit = buyAddDetail.taxprice;
                    if (detail.goodsStatus.ToLower() == "cp" && cpktypeInfo != null)//正品直接取配置
                    {
                        buyAddDetail.kusercode = cpktypeInfo.KUserCode;
                        buyAddDetail.kfullname = cpktypeInfo.KFullName;
                    }

                    // Serial numbers are set only for products with manserialnum "1", using the
                    // batch; other lines keep the empty list from the initializer.
                    if (drbakDlyOrder["manserialnum"].ToString() == "1")
                    {
                        buyAddDetail.serialno = CMOrderIndexHelper.GetSerialNo(db, 141, detail.serialNo, goodsBatchQuery); //设置序列号
                        buyAdd.productIsUpdate |= goodsBatchQuery.productIsUpdate; //有更新过商品信息
                    }
                    buyAdd.detail.Add(buyAddDetail);
                }

            }
            WMS.RecalculateMoney(buyAdd.detail, bakDlyOrder, 0);
            return string.Empty;
        }
        /// <summary>
        /// Builds an inbound line for a SKU that is not on the ERP bill, from its product mapping
        /// record. Prices and taxes are zero, discount is 1, and quantity is the callback quantity,
        /// or 0 when that is empty. It throws instead of returning a message when no unit matches.
        /// </summary>
        protected virtual ParamOtherInOrderDetail GetParamOtherInOrderDetail(IDataBase db, IWMS wMS, int shopId, RaldalinProductRelations raldalinProduct, ParamCallBack param, ParamCallBackDetail backDetail, KtypeInfo cpktypeInfo)
        {
            // Batch and date fields are cleared on the callback detail itself when the product has
            // batch numbers or factory dates turned off.
            if (raldalinProduct.IsJobNumber != 1)
            {
                backDetail.batchNumber = "";
                backDetail.validityDate = "";
            }
            if (raldalinProduct.IsFactoryDate == 0)
            {
                backDetail.manufactureDate = "";
            }
            ParamOtherInOrderDetail buyAddDetail = new ParamOtherInOrderDetail
            {
                qtyother = 0,
                blockno = backDetail.batchNumber,
                custom4 = backDetail.manufactureDate,  //商品有启用生产日期，生产日期等于商品的生产日期
                prodate = backDetail.validityDate,  //商品有启用有效期，日期等于商品的有效截至期
                detailsign = IWMS.GoodsIsGift((backDetail.goodsStatus)) ? 1 : 0,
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
            // The unit is the first match in the order base, big unit 1, big unit 2, compared by
            // assist unit name or by unit rate. For example, assUnit "carton" with unitRate "12"
            // and UnitRate1 12 gives bigUnit1. A rate of 1 always selects the base unit; when
            // nothing matches, unitname stays unset and the method throws.
            if (backDetail.assUnit == raldalinProduct.unit || backDetail.unitRate.ToDecimalIfNull(0) == 1)
            {
                buyAddDetail.unitname = raldalinProduct.unit;
            }
            else if (backDetail.assUnit == raldalinProduct.bigUnit1 || backDetail.unitRate.ToDecimalIfNull(0) == raldalinProduct.UnitRate1)
            {
                buyAddDetail.unitname = raldalinProduct.bigUnit1;
            }
            else if (backDetail.assUnit == raldalinProduct.bigUnit2 || backDetail.unitRate.ToDecimalIfNull(0) == raldalinProduct.UnitRate2)
            {
                buyAddDetail.unitname = raldalinProduct.bigUnit2;
            }
            if (buyAddDetail.unitname.IsNull())
                throw new WMSException(-2, "ERP中找不到商品编号:" + backDetail.skuNo + ",单位:[" + backDetail.unit + "]信息");
            buyAddDetail.comment = OrderImportUtil.SubOrderCommentLength("回写新增商品 " + backDetail.remark);
            buyAddDetail.pusercode = raldalinProduct.ErpProductNo;
            buyAddDetail.pfullname = raldalinProduct.ErpProductName;

            // An empty line storage number is filled from the bill-level param.storageNo, and the
            // value is written back to the callback detail.
            backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;

            buyAddDetail.kusercode = backDetail.storageNo;
            if (IWMS.GoodsIsCP(backDetail.goodsStatus) && cpktypeInfo != null)//正品直接取配置
            {
                buyAddDetail.kusercode = cpktypeInfo.KUserCode;
                buyAddDetail.kfullname = cpktypeInfo.KFullName;
            }
            var ParamConfig = new ParamConfig();

            ParamConfig.shopId = shopId;
            ParamConfig.storageNo = backDetail.storageNo;
            // GetErpConfig maps the storage number to an ERP warehouse. The kusercode and
            // kfullname assigned from it are the values the line keeps, and both are null when the
            // config or its KtypeInfo is missing.
            RaldalinConfigErp erpconfig = wMS.GetErpConfig(db, ParamConfig, param.RaldalinConfig);

            buyAddDetail.kusercode = erpconfig?.KtypeInfo?.KUserCode;
            buyAddDetail.kfullname = erpconfig?.KtypeInfo?.KFullName;


            buyAddDetail.qty = backDetail.qty.ToDecimalIfNull(0);
            buyAddDetail.price = 0;
            buyAddDetail.total = 0;
            // A discount of 1 with every money field at 0 gives a line that carries quantity but
            // no value, and the per-unit prices are copied from these zeros.
            buyAddDetail.discount = 1;
            buyAddDetail.discountprice = 0;
            buyAddDetail.discounttotal = 0;
            buyAddDetail.tax = 0;
            buyAddDetail.taxprice = 0;
            buyAddDetail.taxtotal = 0;
            buyAddDetail.tax_total = 0;
            buyAddDetail.price_unit = buyAddDetail.price;
            buyAddDetail.discountprice_unit = buyAddDetail.discountprice;
            buyAddDetail.taxprice_unit = buyAddDetail.taxprice;
            // Serial numbers are built from the converted quantity, the same way as for lines that
            // matched the bill.
            buyAddDetail.serialno = CMOrderIndexHelper.GetSerialNo(buyAddDetail.qty, backDetail.serialNo);//设置序列号
            return buyAddDetail;
        }

        /// <summary>
        /// Outbound counterpart for a SKU that is not on the ERP bill. It resolves the ERP
        /// warehouse once, asks GetGoodsBatchInfoList for batches and returns one zero-priced line
        /// per batch, so an empty batch list gives an empty list.
        /// </summary>
        protected virtual List<ParamOtherOutOrderDetail> GetParamOtherOutOrderDetail(IDataBase db, IWMS wMS, int shopId, RaldalinProductRelations raldalinProduct, ParamCallBack param, ParamCallBackDetail backDetail, KtypeInfo cpktypeInfo)
        {
            ParamConfig ParamConfig = new ParamConfig();

            ParamConfig.shopId = shopId;
            ParamConfig.storageNo = backDetail.storageNo;
            var erpconfig = wMS.GetErpConfig(db, ParamConfig, param.RaldalinConfig);

            // GetGoodsBatchInfoList takes a DataRow, so a detached row holding only bBlockNo,
            // PtypeId and ktypeid is built from the product record and the resolved warehouse; it
            // belongs to no table in orderInfo.
            var tmp = new DataTable()
            {
                Columns = { "bBlockNo", "PtypeId",
                "ktypeid"
                }
            }.NewRow();
            tmp["bBlockNo"] = raldalinProduct.IsJobNumber;
            tmp["PtypeId"] = raldalinProduct.ERPType;

            tmp["ktypeid"] = erpconfig?.KtypeInfo?.KtypeID;

            List<ParamOtherOutOrderDetail> buyAddDetails = new List<ParamOtherOutOrderDetail>();
            List<GoodsBatchQuery> goodsBatcheses = wMS.GetGoodsBatchInfoList(db, shopId, tmp, param.orderTypeCode, 141, backDetail);
            string detailNotes = "";
            foreach (var goodsBatchQuery in goodsBatcheses)
            {
                detailNotes = backDetail.remark;
                // As in GetOutDetialParam, batch-managed lines take the batch quantity and reset
                // the assist fields to the base unit when it differs. Their comment records the
                // third-party batch number, or the manufacture date when no batch number was sent,
                // plus the shortfall when notFoundQty is above 0. For example, batch "B7", a
                // shortfall of 2 and remark "r" give 第三方批次信息:B7, then 不足数量: with 2 formatted, then
                // a space and r.
                if (tmp["bBlockNo"].ToString() == "1")
                {
                    if (!goodsBatchQuery.qty.Equals(backDetail.qty.ToDecimalIfNull(0)))
                    {
                        backDetail.qty = goodsBatchQuery.qty.ToString();
                        backDetail.assQty = goodsBatchQuery.qty.ToString();
                        backDetail.assUnit = backDetail.unit;
                        backDetail.unitRate = "1";
                    }
                    backDetail.qty = goodsBatchQuery.qty.ToString();
                    detailNotes = "第三方批次信息:" + (backDetail.batchNumber.IsNullOrEmpty() ? backDetail.manufactureDate : backDetail.batchNumber) + (goodsBatchQuery.notFoundQty > 0 ? "不足数量:" + goodsBatchQuery.notFoundQty.ToFormattedDecimal() : "") + " " + backDetail.remark;
                }
                else
                {
                    goodsBatchQuery.JobNumber = "";
                    goodsBatchQuery.UsefulEndDate = "";
                }
                // Without factory dates enabled on the product, the batch's manufacture date is
                // cleared before it is copied into custom4.
                if (raldalinProduct.IsFactoryDate == 0)
                {
                    goodsBatchQuery.OutFactoryDate = "";
                }

                ParamOtherOutOrderDetail buyAddDetail = new ParamOtherOutOrderDetail
                {
                    qtyother = 0,
                    blockno = goodsBatchQuery.JobNumber,
                    custom4 = goodsBatchQuery.OutFactoryDate,  //商品有启用生产日期，生产日期等于商品的生产日期
                    prodate = goodsBatchQuery.UsefulEndDate,  //商品有启用有效期，日期等于商品的有效截至期
                    detailsign = IWMS.GoodsIsGift((backDetail.goodsStatus)) ? 1 : 0,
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
                // The unit is chosen per batch with the same first-match order as the inbound
                // builder. Because the batch step can set unitRate to "1", a batch whose quantity
                // differed resolves to the base unit.
                if (backDetail.assUnit == raldalinProduct.unit || backDetail.unitRate.ToDecimalIfNull(0) == 1)
                {
                    buyAddDetail.unitname = raldalinProduct.unit;
                }
                else if (backDetail.assUnit == raldalinProduct.bigUnit1 || backDetail.unitRate.ToDecimalIfNull(0) == raldalinProduct.UnitRate1)
                {
                    buyAddDetail.unitname = raldalinProduct.bigUnit1;
                }
                else if (backDetail.assUnit == raldalinProduct.bigUnit2 || backDetail.unitRate.ToDecimalIfNull(0) == raldalinProduct.UnitRate2)
                {
                    buyAddDetail.unitname = raldalinProduct.bigUnit2;
                }
                if (buyAddDetail.unitname.IsNull())
                    throw new WMSException(-2, "ERP中找不到商品编号:" + backDetail.skuNo + ",单位:[" + backDetail.unit + "]信息");

                buyAddDetail.comment= OrderImportUtil.SubOrderCommentLength(detailNotes);
                buyAddDetail.pusercode = raldalinProduct.ErpProductNo;
                buyAddDetail.pfullname = raldalinProduct.ErpProductName;

                // The storage default runs inside the loop, but it changes backDetail only the
                // first time.
                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;

                buyAddDetail.kusercode = backDetail.storageNo;
                if (IWMS.GoodsIsCP(backDetail.goodsStatus) && cpktypeInfo != null)//正品直接取配置
                {
                    buyAddDetail.kusercode = cpktypeInfo.KUserCode;
                    buyAddDetail.kfullname = cpktypeInfo.KFullName;
                }

                // The warehouse comes from the erpconfig resolved before the loop, so every batch
                // line gets the same warehouse.
                buyAddDetail.kusercode = erpconfig?.KtypeInfo?.KUserCode;
                buyAddDetail.kfullname = erpconfig?.KtypeInfo?.KFullName;

                buyAddDetail.qty = backDetail.qty.ToDecimalIfNull(0);
                buyAddDetail.price = 0;
                buyAddDetail.total = 0;
                buyAddDetail.discount = 1;
                buyAddDetail.discountprice = 0;
                buyAddDetail.discounttotal = 0;
                buyAddDetail.tax = 0;
                buyAddDetail.taxprice = 0;
                buyAddDetail.taxtotal = 0;
                buyAddDetail.tax_total = 0;
                buyAddDetail.price_unit = buyAddDetail.price;
                buyAddDetail.discountprice_unit = buyAddDetail.discountprice;
                buyAddDetail.taxprice_unit = buyAddDetail.taxprice;
                // Serial numbers are set only when IsEnableSerial is "1", and they are drawn for
                // each batch.
                if (raldalinProduct.IsEnableSerial == "1")
                {
                    buyAddDetail.serialno = CMOrderIndexHelper.GetSerialNo(db, 141, backDetail.serialNo, goodsBatchQuery); //设置序列号
                }
                buyAddDetails.Add(buyAddDetail);
            }
            return buyAddDetails;
        }

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a quoted DataTable.Select filter
        /// literal; for example, A'B becomes A''B. A null value returns null, which the string
        /// concatenation turns into an empty literal.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
