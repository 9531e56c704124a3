/*
 * Turns warehouse callbacks into sales-return parameter objects for the ERP, using two separate
 * paths. For a bill already uploaded, GetParamReturnAdd reads the ERP header and detail rows
 * through GetReturnOrderInfo. It fills the header with GetIndexParam and then the lines with
 * GetDetialParam, which matches each callback line to an ERP row and falls back to
 * GetParamSaleOrderReturnDetail for products not on the bill. For a bill with no ERP source,
 * GetParamSaleReturnIndexParam and GetParamSaleReturnDetialParam build the header and lines purely
 * from the callback and its ERP configuration. The helper methods report most problems as message
 * strings, and the callers turn these into WMSException.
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
using RALDALIN.SDK.RENMETRA.ModelParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    /// <summary>
    /// 返回单对接类
    /// </summary>
    public class ReturnOrder
    {
        /// <summary>
        /// 获取添加回调时索引参数
        /// </summary>
        /// <param name="paramAdd"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual ParamSaleOrderReturn GetParamReturnAdd(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int shopId)
        {

            // The upload record for this bill and shop must exist, or the callback is refused with
            // code -2. Its ErpOrderNo, not the callback's ERPBillNo, is what the ERP query below
            // is keyed on.
            RaldalinUpOrderBase upOrder = new WMS().GetUpOrder(db, param.ERPBillNo, shopId, 45, 1);
            if (upOrder == null) throw new WMSException(-2, "单据没有上载或上载失败，不能进行回调写入！");
            // Uses the default draft value 1, so the header is read from Dlyndx draft rows and the
            // detail from BakDly, with the account-type name columns included.
            DataSet dsReturnOrderInfo = GetReturnOrderInfo(db, upOrder.ErpOrderNo);
            if (dsReturnOrderInfo == null) throw new WMSException(-2, "未找到销售退货订单相关信息或单据已过账！");
            DataTable dlyndxorder = dsReturnOrderInfo.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0) throw new WMSException(-2, "未找到销售退货单相关信息或单据已过账！");
            if (dlyndxorder.Rows[0]["draft"].ToString() == "2") throw new WMSException(-5, "该单据已过账！");
            // Tables[1] is the detail result because the SQL runs the header select first and the
            // detail select second. Reordering those statements would swap the tables.
            DataTable BakDlyOrder = dsReturnOrderInfo.Tables[1];

            // The data set is serialized before GetIndexParam rewrites the header row's Date. The
            // stored copy therefore keeps the ERP's own date, not the adjusted one.
            raldalinUpOrder.ErpBillOriginalInfo = dsReturnOrderInfo.GetJsonByObj();
            ParamSaleOrderReturn paramAdd = new ParamSaleOrderReturn();
            // Both builders return error text instead of throwing, and any non-empty text becomes
            // a WMSException with code -2 here. GetIndexParam also resets settle to an empty list,
            // so the settlement entry must be added after it.
            string msg = GetIndexParam(db, paramAdd, dlyndxorder, param.WMSBillNo, param, shopId);
            if (!string.IsNullOrEmpty(msg)) throw new WMSException(-2, msg);
            msg = GetDetialParam(db, paramAdd, dlyndxorder, BakDlyOrder, param, shopId);
            if (!string.IsNullOrEmpty(msg)) throw new WMSException(-2, msg);

            // A detail row that has an account type id, zero quantity and an empty product id is
            // treated as the settlement row. Only the first such row is used, and it becomes the
            // single settle entry. AFullName and AUserCode exist only because the query ran with
            // draft 1.
            DataRow extRow = BakDlyOrder.Select("atypeid<>'' and Qty=0 and PtypeId=''").FirstOrDefault();
            if (extRow != null)
            {
                paramAdd.settle = new List<ParamSetle>() { new ParamSetle() { ausercode = extRow["AUserCode"].ToString(), afullname = extRow["AFullName"].ToString(), total = extRow["total"].ToDecimalIfNull(0), freedom01 = "", freedom02 = "", freedom03 = "", freedom04 = "", freedom05 = "", freedom06 = "", freedom07 = "", freedom08 = "", freedom09 = "", freedom10 = "", freedom11 = "", freedom12 = "", freedom13 = "", } };
            }
            return paramAdd;
        }

        /// <summary>
        /// 根据单据编号获取销售退货订单信息
        /// </summary>
        /// <param name="ERPBillNo"></param>
        /// <returns></returns>
        public virtual DataSet GetReturnOrderInfo(IDataBase db, string ERPBillNo, int draft = 1)
        {
            // The draft flag picks the detail source. The default value 1 reads BakDly and adds
            // account-type names; any other value reads Dlysale without them. The filter on
            // a.PtypeId keeps rows with a matching product and rows with an empty product id,
            // such as the settlement row.
            string sql = $@"select  a.*,k.UserCode as KUserCode, k.FullName as KFullName,
                                              b.UserCode as BUserCode,b.FullName as BFullName,e.UserCode as EUserCode,e.FullName as EFullName,
                                              d.UserCode as DUserCode,d.FullName as DFullName,b1.UserCode as SettleUserCode,
                                              b1.FullName as SettleFullName,m.UserCode as MUserCode,m.FullName as MFullName
                                          from Dlyndx a  LEFT JOIN Stock k ON a.KTypeID= k.typeId
		                          left join Btype b on a.btypeid=b.typeId
                                          left join Btype b1 on a.SettleBtypeId=b1.typeId
                                          left join Mtype m on m.Typeid=a.mtypeid
		                          left join Employee e on a.etypeid=e.typeId
		                          left join Department d on a.ProjectID=d.typeid
                                          where a.Number=@ERPBillNo  and a.draft=@draft;

                                   SELECT a.RowNo,a.Vchcode,a.Vchtype,a.Date,a.Period,a.BTypeID,a.ETypeID,a.KTypeID,a.PTypeID,a.ProjectID,a.MTypeID,a.BlockNo,a.ProDate,
		                                    a.ProduceDate,a.SourceVchcode,a.SourceVchtype,a.SourceDlyorder,a.Unit,a.Qty,a.Price,a.Total,a.Discount,a.DiscountPrice,
		                                    a.DiscountTotal,a.Tax,a.TaxPrice, a.TaxTotal,a.Tax_Total,a.Comment,a.UsedType,a.QtyOther,a.Dlyorder,a.FreeDomDateDif,a.BtypeOtherCode,a.DetailSign,
                                            p.UserCode AS skuNo,p.FullName AS skuName,pu.nUnit as SaleUnitId,pu.UnitName as SaleUnitName,pu.UnitRate as SaleUnitRate,a.RowNo,k.UserCode as KUserCode,
		                                    k.FullName as KFullName,p.unit1 as baseUnitName,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1, p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,p.bBlockNo,p.manserialnum,a.atypeid{(draft == 1 ? ",at.FullName as AFullName,at.UserCode as AUserCode" : "")},a.Custom4 as ManufactureDate,p.bCustom4 as IsFactoryDate
                                            FROM  {(draft == 1 ? "BakDly" : "Dlysale")} a
                                            inner join Dlyndx b on a.Vchcode=b.Vchcode
                                            LEFT JOIN ptype p ON a.PtypeId= p.typeId
                                            LEFT JOIN Stock k ON a.KTypeID= k.typeId
		                                    left join T_Jxc_PtypeUnit pu on a.unit=pu.nUnit and a.PtypeId=pu.PtypeId
		                                    {(draft == 1 ? "left join atypecw at on at.typeId=a.atypeid" : "")}
		                                    where (a.PtypeId=p.typeId or a.PtypeId='') AND b.Number=@ERPBillNo and b.draft=@draft
		                                    order by a.Vchcode asc ";

            // Parameters left on the shared db object by an earlier query are cleared first. Both
            // statements in the batch reuse the same @ERPBillNo and @draft values.
            db.ClearParam();
            db.AddInParam("ERPBillNo", ERPBillNo);
            db.AddInParam("draft", draft);
            // One round trip returns both result sets in one DataSet, header table first and
            // detail table second.
            var dsReturnOrderInfo = db.GetDataSet(sql);
            return dsReturnOrderInfo;
        }

        /// <summary>
        /// 获取添加回调时索引参数
        /// </summary>
        /// <param name="paramAdd"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual string GetIndexParam(IDataBase db, ParamSaleOrderReturn buyAdd, DataTable dlyndxorder, string WMSBillNo, ParamCallBack param, int shopId)
        {
            // Returns a message rather than throwing, and the caller converts it. Only the first
            // header row is read.
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1) return "未找到销售退货单";
            DataRow dlyndxRow = dlyndxorder.Rows[0];
            IWMS wms = new WMS();
            // GetBillDate resolves the date from the config's extra info, the callback's billDate
            // and the ERP date, formatted yyyy-MM-dd. The result is written back into the row so
            // that date and LogOnDate below both read the adjusted value.
            dlyndxRow["Date"] = wms.GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, dlyndxRow["Date"].ToString(), "yyyy-MM-dd");
            buyAdd.sourcevchcode = dlyndxRow["SourceVchcode"].ToString();
            buyAdd.sourcevchtype = dlyndxRow["SourceVchType"].ToString();
            buyAdd.date = dlyndxRow["Date"].ToString();
            buyAdd.number = dlyndxRow["Number"].ToString();
            // The summary is a fixed prefix followed by the callback remark, cut to 255 by
            // SubOrderCommentLength.
            buyAdd.summary = OrderImportUtil.SubOrderCommentLength($"第三方回写生成 {param.remark}", 255);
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
            // Starts empty. GetParamReturnAdd may replace it with the settlement row once the
            // details are built.
            buyAdd.settle = new List<ParamSetle>();
            // The gathering date depends on the customer id and the resolved bill date, so it must
            // stay after the date assignment above.
            buyAdd.gatheringdate = CMOrderIndexHelper.GetGatheringDate(db, dlyndxRow["btypeId"].ToString(), buyAdd.date);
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
            // Fields 14 to 16 are read as decimals with 0 for null, and the earlier ones as
            // strings.
            buyAdd.userdefined14 = dlyndxRow["UserDefined14"].ToDecimalIfNull(0);
            buyAdd.userdefined15 = dlyndxRow["UserDefined15"].ToDecimalIfNull(0);
            buyAdd.userdefined16 = dlyndxRow["UserDefined16"].ToDecimalIfNull(0);
            return string.Empty;
        }

        /// <summary>
        /// 生成销售退货明细参数
        /// </summary>
        /// <param name="paramAdd"></param>
        /// <param name="dlyndxorder"></param>
        /// <param name="BakDlyOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual string GetDetialParam(IDataBase db, ParamSaleOrderReturn buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int shopId)
        {
            #region 校验参数

            // An empty detail list returns a message. The list itself is expected to be non-null
            // here.
            if (param.detail.Count <= 0) return "请传入销售退货单明细";

            // Without ERP detail rows no line can be matched, so the build stops before any
            // lookups.
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1) return "未找到销售退货明细";
            #endregion
            List<ParamCallBackDetail> paramDetails = param.detail;
            DataRow[] DetailRows = null;

            DataRow detailRow = null;

            ParamSaleOrderReturnDetail buyAddDetail = null;
            buyAdd.detail = new List<ParamSaleOrderReturnDetail>();
            //如果回传请求中有残品设置，那么去出在请求中的WMS出库单中的ptypeid
            KtypeInfo cpktypeInfo = null;
            // The stock config is read only when at least one callback line has goodsStatus cp,
            // compared case-insensitively. cpktypeInfo stays null otherwise, and also when the
            // config or its CpBackInStock is empty. In that case cp lines keep the stock from
            // their matched ERP row.
            if (paramDetails.Any(p => p.goodsStatus.ToLower() == "cp"))
            {
                var upOrder = new WMS().GetUpOrderConfig(db, shopId, "45", 1);
                if (upOrder != null && !upOrder.CpBackInStock.IsNullOrWhiteSpace())
                {
                    cpktypeInfo = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string>() { upOrder.CpBackInStock }).FirstOrDefault();
                }
            }


            // Takes the product id of every detail row, duplicates and the settlement row's empty
            // id included, so one unit query covers all lines.
            var ptypeids = bakDlyOrder.AsEnumerable().Select(p => p.Field<string>("ptypeid")).ToList();
            var dt_ptype_unit = new DataTable();
            //如果ptypeids ids长度大于100,就需要分批查
            if (ptypeids.Count > 100)
            {
                int pageIndex = 1;
                int pageSize = 100;
                DataTable temp_dt_ptype_unit = new DataTable();
                do
                {
                    var sqlParams = ptypeids.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (sqlParams == null || !sqlParams.Any()) break;
                    temp_dt_ptype_unit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, sqlParams.ToJoinSqlString());
                    if (temp_dt_ptype_unit != null && temp_dt_ptype_unit.Rows.Count > 0) { dt_ptype_unit.Merge(temp_dt_ptype_unit); }
                    pageIndex++;
                } while ((pageIndex - 1) * pageSize < ptypeids.Count);
            }
            else
            {
                dt_ptype_unit = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, ptypeids.ToJoinSqlString());
            }

            // No unit rows at all aborts the whole detail build with a message.
            if (dt_ptype_unit == null || dt_ptype_unit.Rows.Count == 0)
            {
                return "未找到商品的单位信息";
            }
            var wms = SyncFactory.GetWMS(shopId.ToString());
            // Each callback line adds exactly one detail entry, either built from a matched ERP
            // row or added as a new product line.
            foreach (var backDetail in paramDetails)
            {
                DetailRows = null;
                // Single quotes are doubled so the values can sit inside DataTable.Select string
                // literals. A null skuNo filters as an empty string.
                string skuNoFilter = (backDetail.skuNo ?? "").Replace("'", "''");
                // The first match requires both the ERP detail id (Dlyorder) and the sku. If
                // erpdetailId is blank or matches nothing, the sku alone is tried next.
                if (!backDetail.erpdetailId.IsNullOrWhiteSpace()) DetailRows = bakDlyOrder.Select("Dlyorder='" + backDetail.erpdetailId.Replace("'", "''") + "' and skuNo='" + skuNoFilter + "'");
                if (DetailRows == null || DetailRows.Count() <= 0) //优先根据毛销明细id回传，其次再根据销售退货单商品编号查
                {
                    DetailRows = bakDlyOrder.Select("skuNo='" + skuNoFilter + "'");
                }
                // When neither filter matches, the product is looked up by its external number. If
                // found, a new zero-priced line is added and productIsUpdate is set. If not found,
                // the whole build returns an error for that sku.
                if (DetailRows == null || DetailRows.Count() <= 0)
                {
                    var erpPtypes = SyncFactory.GetProduct(shopId.ToString()).GetErpProductByEcNo(db, shopId, new List<string> { backDetail.skuNo });
                    var erpPtype = erpPtypes?.FirstOrDefault();
                    if (erpPtype == null)
                    {
                        return "销售退货单中找不到商品编号:" + backDetail.skuNo;
                    }
                    var temp = GetParamSaleOrderReturnDetail(db, wms, shopId, erpPtype, param, backDetail, cpktypeInfo);
                    buyAdd.detail.Add(temp);
                    buyAdd.productIsUpdate = true;
                    continue;
                }
                // GetUnit picks the unit row for the first matched row's product from the batched
                // unit table, guided by this callback line.
                var unitRow = wms.GetUnit(DetailRows[0]["ptypeid"].ToString(), dt_ptype_unit, new List<ParamCallBackDetail>() { backDetail });

                // Among rows with the same sku, the one whose sale unit name equals the chosen
                // unit's name is preferred, otherwise the first row. For example, with one row in
                // pieces and one in boxes and the unit resolved to boxes, the box row is used.
                var detailRow2 = DetailRows.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                detailRow = detailRow2 == null ? DetailRows[0] : detailRow2;
                // Unit id, quantity, prices, discount and tax amounts all come from this helper,
                // fed by the callback line, the ERP row and the unit row.
                var taxHelper = CMOrderTaxHelper.GetBackTaxHelper(backDetail, detailRow, unitRow, false);

                #region 校验
                // The blanking writes to the callback object itself, so param.detail keeps the
                // cleared batch, validity and manufacture dates after this method returns.
                if (detailRow["bBlockNo"].ToString() != "1")
                {
                    backDetail.batchNumber = "";
                    backDetail.validityDate = "";
                }
                if (detailRow["IsFactoryDate"].ToString() == "0")
                {
                    backDetail.manufactureDate = "";
                }
                #endregion

                // A line is marked as a gift when the callback status says so or when the ERP
                // row's detailsign is 1. The source voucher fields are copied from the ERP row to
                // keep the line linked to its source.
                buyAddDetail = new ParamSaleOrderReturnDetail()
                {
                    qtyother = 0,
                    blockno = backDetail.batchNumber,
                    custom4 = backDetail.manufactureDate,
                    prodate = backDetail.validityDate,
                    detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? 1 : detailRow["detailsign"].ToInt32IfNull() == 1 ? 1 : 0,
                    sourcedlyorder = detailRow["SourceDlyOrder"].ToInt32IfNull(),
                    sourcevchcode = detailRow["SourceVchcode"].ToInt32IfNull(),
                    sourcevchtype = detailRow["SourceVchType"].ToInt32IfNull(),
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
                    btypeothercode = "",
                    comment = OrderImportUtil.SubOrderCommentLength(backDetail.remark, 255),
                    pusercode = detailRow["skuNo"].ToString(),
                    pfullname = detailRow["skuName"].ToString(),
                    kusercode = detailRow["KUserCode"].ToString(),
                    kfullname = detailRow["KFullName"].ToString(),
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
                    price_unit = taxHelper.MPrice,
                    discountprice_unit = taxHelper.MdisPrice,
                    taxprice_unit = taxHelper.MTaxedPrice
                };
                // cp lines are moved to the configured stock, overriding the stock of the matched
                // ERP row.
                if (cpktypeInfo != null && backDetail.goodsStatus.ToLower() == "cp")
                {
                    buyAddDetail.kusercode = cpktypeInfo.KUserCode;
                    buyAddDetail.kfullname = cpktypeInfo.KFullName;
                }
                // Gift lines keep their quantity, discount and tax rate, but every price and
                // amount field is set to 0.
                if (buyAddDetail.detailsign == 1)
                {
                    buyAddDetail.price = 0;
                    buyAddDetail.total = 0;
                    buyAddDetail.discountprice = 0;
                    buyAddDetail.discounttotal = 0;
                    buyAddDetail.taxprice = 0;
                    buyAddDetail.taxtotal = 0;
                    buyAddDetail.tax_total = 0;
                    buyAddDetail.price_unit = 0;
                    buyAddDetail.discountprice_unit = 0;
                    buyAddDetail.taxprice_unit = 0;
                }
                if (detailRow["manserialnum"].ToString() == "1")
                {
                    buyAddDetail.serialno = CMOrderIndexHelper.GetSerialNo(buyAddDetail.qty, backDetail.serialNo);
                }
                buyAddDetail.serialno = CMOrderIndexHelper.GetSerialNo(taxHelper.qty, backDetail.serialNo);
                buyAdd.detail.Add(buyAddDetail);
            }
            // Runs once over the finished list, so it sees both matched lines and lines added for
            // products not on the ERP bill, together with the ERP detail rows.
            WMS.RecalculateMoney(buyAdd.detail, bakDlyOrder, 0);
            return string.Empty;
        }

        /// <summary>
        /// 获取表体参数
        /// </summary>
        /// <param name="wMS"></param>
        /// <param name="raldalinProduct"></param>
        /// <param name="param"></param>
        /// <param name="backDetail"></param>
        /// <returns></returns>
        protected virtual ParamSaleOrderReturnDetail GetParamSaleOrderReturnDetail(IDataBase db, IWMS wMS, int shopId, RaldalinProductRelations raldalinProduct, ParamCallBack param, ParamCallBackDetail backDetail, KtypeInfo cpktypeInfo)
        {
            #region 校验
            // Uses the same blanking rule as matched lines, taken from the product record's
            // IsJobNumber and IsFactoryDate, and it also writes to the callback object.
            if (raldalinProduct.IsJobNumber != 1)
            {
                backDetail.batchNumber = "";
                backDetail.validityDate = "";
            }
            if (raldalinProduct.IsFactoryDate == 0)
            {
                backDetail.manufactureDate = "";
            }
            #endregion

            // With no ERP row to copy from, the gift flag comes only from the callback status and
            // the source voucher fields are left unset.
            var buyAddDetail = new ParamSaleOrderReturnDetail()
            {
                qtyother = 0,
                blockno = backDetail.batchNumber,
                custom4 = backDetail.manufactureDate,
                prodate = backDetail.validityDate,
                detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? 1 : 0,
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
                btypeothercode = "",
            };

            // Takes the first unit that matches, by name or by rate. The base unit wins when
            // assUnit equals it or the rate is 1, then bigUnit1 by name or UnitRate1, then
            // bigUnit2. For example, unitRate "12" with UnitRate1 = 12 picks bigUnit1. A rate that
            // cannot be parsed becomes 0 and then matches only by name or by a product rate of 0.
            if (backDetail.assUnit == raldalinProduct.unit
                || backDetail.unitRate.ToDecimalIfNull(0) == 1M) buyAddDetail.unitname = raldalinProduct.unit;
            else if (backDetail.assUnit == raldalinProduct.bigUnit1
                || backDetail.unitRate.ToDecimalIfNull(0) == raldalinProduct.UnitRate1) buyAddDetail.unitname = raldalinProduct.bigUnit1;
            else if (backDetail.assUnit == raldalinProduct.bigUnit2
                || backDetail.unitRate.ToDecimalIfNull(0) == raldalinProduct.UnitRate2) buyAddDetail.unitname = raldalinProduct.bigUnit2;

            // Unlike the string results elsewhere in this path, an unknown unit throws
            // WMSException -2 directly.
            if (buyAddDetail.unitname.IsNull())
                throw new WMSException(-2, "ERP中找不到商品编号:" + backDetail.skuNo + ",单位:[" + backDetail.unit + "]信息");

            buyAddDetail.comment = OrderImportUtil.SubOrderCommentLength("回写新增商品 " + backDetail.remark, 255);
            buyAddDetail.pusercode = raldalinProduct.ErpProductNo;
            buyAddDetail.pfullname = raldalinProduct.ErpProductName;
            // A blank line storage number falls back to the bill's storageNo, and the chosen value
            // is written back onto the callback line.
            backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
            buyAddDetail.kusercode = backDetail.storageNo;
            // cp lines use the configured stock when there is one. Other lines resolve their stock
            // through GetErpConfig for the storage number, and a missing config or stock leaves
            // both codes null.
            if (IWMS.GoodsIsCP(backDetail.goodsStatus) && cpktypeInfo != null)
            {
                buyAddDetail.kusercode = cpktypeInfo.KUserCode;
                buyAddDetail.kfullname = cpktypeInfo.KFullName;
            }
            else
            {
                var paramConfig = new ParamConfig()
                {
                    shopId = shopId,
                    storageNo = backDetail.storageNo
                };
                var raldalinErpConfig = wMS.GetErpConfig(db, paramConfig, param.RaldalinConfig);
                buyAddDetail.kusercode = raldalinErpConfig?.KtypeInfo?.KUserCode;
                buyAddDetail.kfullname = raldalinErpConfig?.KtypeInfo?.KFullName;
            }
            // Only the quantity comes from the callback. Every money field is 0 and discount is 1,
            // and the per-unit fields copy those zeros.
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

            // Serial numbers are built for every added line, whatever the product's serial
            // setting.
            buyAddDetail.serialno = CMOrderIndexHelper.GetSerialNo(buyAddDetail.qty, backDetail.serialNo);

            return buyAddDetail;
        }

        /// <summary>
        /// 获取添加回调时索引参数
        /// </summary>
        /// <param name="paramAdd"></param>
        /// <param name="param"></param>
        public virtual void GetParamSaleReturnIndexParam(IDataBase db, int shopId, ParamSaleOrderReturn paramAdd, ParamAddCallBack param)
        {
            // The callback billDate is used, with the current time when it is missing or invalid,
            // formatted yyyy-MM-dd. LogOnDate below uses default ToString on the same value, so it
            // carries the time in the current culture's format.
            paramAdd.date = param.billDate.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
            paramAdd.number = param.ERPBillNo;
            paramAdd.summary = OrderImportUtil.SubOrderCommentLength($"第三方添加 {param.remark}", 255);
            // All parties come from the ERP config on param, and any missing info object leaves
            // its codes null. BtypeInfo2 supplies the settlement customer, EtypeInfo supplies the
            // department, and inputno receives the employee's full name.
            paramAdd.busercode = param.raldalinConfigErp.BtypeInfo?.BUserCode;
            paramAdd.bfullname = param.raldalinConfigErp.BtypeInfo?.BFullName;
            paramAdd.settlebusercode = param.raldalinConfigErp.BtypeInfo2?.BUserCode;
            paramAdd.settlebfullname = param.raldalinConfigErp.BtypeInfo2?.BFullName;
            paramAdd.eusercode = param.raldalinConfigErp.EtypeInfo?.EUserCode;
            paramAdd.efullname = param.raldalinConfigErp.EtypeInfo?.EFullName;
            paramAdd.kusercode = param.raldalinConfigErp.KtypeInfo?.KUserCode;
            paramAdd.kfullname = param.raldalinConfigErp.KtypeInfo?.KFullName;
            paramAdd.dusercode = param.raldalinConfigErp.EtypeInfo?.DUserCode;
            paramAdd.dfullname = param.raldalinConfigErp.EtypeInfo?.DFullName;
            paramAdd.inputno = param.raldalinConfigErp.EtypeInfo?.EFullName;
            paramAdd.billtype = 0;
            paramAdd.LogOnDate = param.billDate.ToDateTimeIfNull(DateTime.Now).ToString();
            paramAdd.musercode = "";
            paramAdd.mfullname = "";
            // The gathering date is computed from the configured customer id and the formatted
            // bill date set above.
            paramAdd.gatheringdate = CMOrderIndexHelper.GetGatheringDate(db, param.raldalinConfigErp.BtypeInfo?.BtypeID, paramAdd.date);
        }

        /// <summary>
        /// 生成销售出库单明细参数
        /// </summary>
        /// <param name="paramAdd"></param>
        /// <param name="param"></param>
        public virtual void GetParamSaleReturnDetialParam(IDataBase db, int shopId, ParamSaleOrderReturn paramAdd, ParamAddCallBack param)
        {

            #region 校验参数
            // This path throws directly instead of returning message text.
            if (param.detail.Count <= 0) throw new WMSException(-2, "请传入单据明细");
            #endregion
            List<ParamCallBackDetail> paramDetails = param.detail;
            ParamSaleOrderReturnDetail paramAddDetail = null;
            paramAdd.detail = new List<ParamSaleOrderReturnDetail>();
            IProduct product = SyncFactory.GetProduct(shopId.ToString());
            ParamConfig paramConfig = new ParamConfig()
            {
                shopId = shopId,
            };
            var erpConfig = param.raldalinConfigErp;
            var wms = SyncFactory.GetWMS(shopId.ToString());
            var sale = new Order();
            foreach (var backDetail in paramDetails)
            {
                // Each line looks up its product by sku, and a missing product throws. The unit
                // table is then queried per line for that product's ERPType, wrapped in quotes.
                var tempRaldalinProducts = product.GetErpProductByEcNo(db, shopId, new List<string> { backDetail.skuNo });
                var raldalinProduct = tempRaldalinProducts?.FirstOrDefault();
                if (raldalinProduct == null)
                    throw new WMSException(-2, "ERP中找不到商品编号:" + backDetail.skuNo);
                var dt_ptype_unit = product.GetProductUnitByPtypeId(db, $"'{raldalinProduct.ERPType}'");
                // The nUnit of the returned row becomes the line's unit id further down.
                var unitRow = wms.GetUnit(raldalinProduct.ERPType, dt_ptype_unit, new List<ParamCallBackDetail>() { backDetail });
                #region 校验
                // The cleared batch, validity and manufacture dates are written back to the
                // callback line.
                if (raldalinProduct.IsJobNumber != 1)
                {
                    backDetail.batchNumber = "";
                    backDetail.validityDate = "";
                }
                if (raldalinProduct.IsFactoryDate == 0)
                {
                    backDetail.manufactureDate = "";
                }
                #endregion

                // There is no source bill on this path, so the source voucher fields are 0.
                paramAddDetail = new ParamSaleOrderReturnDetail()
                {
                    qtyother = 0,
                    blockno = backDetail.batchNumber,
                    custom4 = backDetail.manufactureDate,
                    prodate = backDetail.validityDate,
                    sourcedlyorder = 0,
                    sourcevchcode = 0,
                    sourcevchtype = 0,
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
                    btypeothercode = "",
                    comment = OrderImportUtil.SubOrderCommentLength(backDetail.remark, 255),
                    pusercode = raldalinProduct.ErpProductNo,
                    pfullname = raldalinProduct.ErpProductName,
                };
                // The stock config is fetched again only when a line's storage number differs from
                // the bill's. Lines with the bill's own storage number use the bill's config.
                var lineErpConfig = erpConfig;
                if (param.storageNo != backDetail.storageNo)
                {
                    paramConfig.shopId = shopId;
                    paramConfig.storageNo = backDetail.storageNo;
                    lineErpConfig = wms.GetErpConfig(db, paramConfig, param.RaldalinConfig);
                }
                // Stock codes come from the bill config or the per-line config above, and a
                // missing KtypeInfo leaves them null.
                paramAddDetail.kusercode = lineErpConfig.KtypeInfo?.KUserCode;
                paramAddDetail.kfullname = lineErpConfig.KtypeInfo?.KFullName;
                paramAddDetail.nunit = unitRow["nUnit"].ToInt32IfNull();
                // Amounts are taken from the callback as they are. Missing or unparsable values
                // become 0, except discount, which defaults to 1.
                paramAddDetail.qty = backDetail.qty.ToDecimalIfNull(0);
                paramAddDetail.price = backDetail.price.ToDecimalIfNull(0);
                paramAddDetail.total = backDetail.total.ToDecimalIfNull(0);
                paramAddDetail.discount = backDetail.discount.ToDecimalIfNull(1);
                paramAddDetail.discountprice = backDetail.disPrice.ToDecimalIfNull(0);
                paramAddDetail.discounttotal = backDetail.disMoney.ToDecimalIfNull(0);
                paramAddDetail.tax = backDetail.tax.ToDecimalIfNull(0);
                paramAddDetail.taxprice = backDetail.taxedPrice.ToDecimalIfNull(0);
                paramAddDetail.taxtotal = backDetail.taxMoney.ToDecimalIfNull(0);
                paramAddDetail.tax_total = backDetail.taxedMoney.ToDecimalIfNull(0);
                paramAddDetail.price_unit = backDetail.assPrice.ToDecimalIfNull(0);
                paramAddDetail.discountprice_unit = backDetail.mDisPrice.ToDecimalIfNull(0);
                paramAddDetail.taxprice_unit = backDetail.mTaxedPrice.ToDecimalIfNull(0);
                paramAddDetail.detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? 1 : 0;//得根据明细状态进行调整
                // Gift lines keep quantity, discount and tax rate but have every price and amount
                // zeroed.
                if (paramAddDetail.detailsign == 1)
                {
                    paramAddDetail.price = 0;
                    paramAddDetail.total = 0;
                    paramAddDetail.discountprice = 0;
                    paramAddDetail.discounttotal = 0;
                    paramAddDetail.taxprice = 0;
                    paramAddDetail.taxtotal = 0;
                    paramAddDetail.tax_total = 0;
                    paramAddDetail.price_unit = 0;
                    paramAddDetail.discountprice_unit = 0;
                    paramAddDetail.taxprice_unit = 0;
                }
                // Serial numbers are filled only when the product's IsEnableSerial is "1".
                // Otherwise the empty list from the initializer stays.
                if (raldalinProduct.IsEnableSerial == "1")
                {
                    paramAddDetail.serialno = CMOrderIndexHelper.GetSerialNo(paramAddDetail.qty, backDetail.serialNo);
                }
                paramAdd.detail.Add(paramAddDetail);
            }
        }
    }
}
