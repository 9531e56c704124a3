/*
 * Rebuilds production issue, return and finished-goods receipt bills from an original ERP order
 * plus the warehouse system's callback detail, and pushes them to the ERP through the RENMETRA
 * bill API. Each callback entry method calls GetParamLLDAdd. That method loads the order's header
 * and detail tables and resolves a warehouse, then fills detail lines through GetDetialParam and
 * header fields through GetLLDIndexParam, in that order. Callback lines that match no order row
 * are built by GetParamNewAddDetail at zero price and set productIsUpdate, which stops the bill
 * from being pushed for automatic verification. The bill number is marked before the push and, on
 * a WMSException, marked again under the number suffixed with "-Delete".
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.PROV210
{
    /// <summary>
    /// Write-back for production issue/return and finished-goods receipt bills. It overrides the
    /// T9V210 implementation: it rebuilds the bill from the original ERP order plus the warehouse
    /// detail, then pushes it through the RENMETRA API.
    /// </summary>
    public class WMS : T9V210.WMS
    {
        /// <summary>
        /// 领料退料单回写
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string LLDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Initialised here so the catch block always has an object to read number from; if
            // GetParamLLDAdd throws, it is still this empty instance.
            ParamLLDAdd lldAdd = new ParamLLDAdd();
            try
            {
                // 组装领料退料结构
                lldAdd = GetParamLLDAdd(db, param, raldalinUpOrder, ProLLD, shopID);
                // Clears the parameters left on the shared db object by the lookups above, so the
                // draft-number and API calls below start without them.
                db.ClearParam();
                //创建API对象
                RENMETRAApiHelper apiHelper = new RENMETRAApiHelper();
                // The API client is built from the shop's RaldalinConfig through the same db
                // object.
                CMSQAPI renmeTraApi = apiHelper.GetCMSQSDK(db, param.RaldalinConfig);
                //单据是否审核0：自动审核 6：不自动审核
                int IsVerify = IsBackToPass(db, param.isDraft, shopID, ProLLD, 2) && !lldAdd.productIsUpdate ? 0 : 6;
                // Marks the bill number with an empty second argument before the push; the catch
                // block calls the same method with the number suffixed by "-Delete" and the plain
                // number as the second argument.
                UpdateOrderNumerIsDraft(db, lldAdd.number, "");
                // The whole bill is serialised to JSON and pushed with ProLLD as its type and the
                // verify flag chosen above.
                RENMETRAResutBase<RENMETRAResultResponse> renmeTraResutBase = renmeTraApi.PushBIll(ProLLD, IsVerify, lldAdd.GetJsonByObj());
                // A null result or a code of zero or below counts as failure; the message joins
                // every response entry's errormessage with commas.
                if (renmeTraResutBase == null || renmeTraResutBase.code <= 0)
                {
                    string errorMessage = "领料单成失败，错误消息:" + renmeTraResutBase?.message + ",API返回信息:" + renmeTraResutBase?.response?.Select(i => i.errormessage)?.ToJoinString(',');
                    throw new WMSException(-1, errorMessage);
                }
                // The callback numbers are recorded only after a successful push, and the value
                // returned is the ERP bill number from param, not anything from the API response.
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                // Passes 2 when the bill was pushed for automatic verification and 1 otherwise.
                DelOrderNumerIsDraft(db, ProLLD, lldAdd.number, IsVerify == 0 ? 2 : 1);
            }
            catch (WMSException exc)
            {
                // Only WMSException is caught, so any other exception leaves without this call;
                // the rethrow creates a new exception with the same code and message, so the
                // original stack trace is not carried.
                UpdateOrderNumerIsDraft(db, lldAdd.number + "-Delete", lldAdd.number);
                throw new WMSException(exc.ErrorCode, exc.Message);
            }
            return param.ERPBillNo;
        }

        /// <summary>
        /// 获取领料退料的实体
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ParamLLDAdd GetParamLLDAdd(IDataBase db, ParamCallBack param, RaldalinUpOrderBase raldalinUpOrder, int vchtype, int shopId)
        {
            // The order is looked up by its ERP bill number with 1 as the second argument; a null
            // data set gets the same message as an empty header table.
            var dataSet = GetErpOrderInfo(db, param.ERPBillNo, 1);
            if (dataSet is null)
                throw new WMSException(-2, "未找到单据相关信息或单据已过账！");

            // Table 0 holds the header row and table 1 the detail rows that GetDetialParam matches
            // callback lines against.
            var dlyndxorder = dataSet.Tables[0];
            if (dlyndxorder == null || dlyndxorder.Rows.Count <= 0)
                throw new WMSException(-2, "未找到单据相关信息或单据已过账！");

            // A draft value of "2" is rejected with code -5, distinct from the -2 used for a
            // missing order.
            if (dlyndxorder.Rows[0]["draft"].ToString() == "2")//单据已过账
                throw new WMSException(-5, "该单据已过账！");

            var dlyOrder = dataSet.Tables[1];
            // Serialised before GetDetialParam and GetLLDIndexParam write into these rows, so the
            // stored snapshot keeps the order's original number, date and warehouses.
            raldalinUpOrder.ErpBillOriginalInfo = dataSet.GetJsonByObj();
            ParamLLDAdd lldAdd = new ParamLLDAdd();
            #region 配置信息重新赋值 处理有组织方案
            // Header warehouse lookup input: the callback's storageNo plus the order's first
            // warehouse id.
            ParamConfig config = new ParamConfig()
            {
                shopId = shopId,
                storageNo = param.storageNo,
                erpBillKtypeId = dlyndxorder.Rows[0]["KTypeID"].ToString()
            };
            //退料单子单仓库使用KTypeID2
            EnumUpOrderType enumUpOrderType = param.orderTypeCode.ToEnum<EnumUpOrderType>(default(EnumUpOrderType));
            // Return bills take the header's KTypeID2 instead; an order type code that does not
            // parse falls to the enum default and keeps KTypeID.
            if (enumUpOrderType == EnumUpOrderType.领料退货单 || enumUpOrderType == EnumUpOrderType.完工入库退货单)
            {
                config.erpBillKtypeId = dlyndxorder.Rows[0]["KTypeID2"].ToString();
            }
            // A fresh instance of this class is used only to reach GetErpConfig.
            var upWmSapi = new WMS();
            // This resolves the warehouse for the configured storageNo. GetLLDIndexParam later
            // reads param.raldalinConfigErp.KtypeInfo from it.
            param.raldalinConfigErp = upWmSapi.GetErpConfig(db, config, param.RaldalinConfig);

            #endregion
            // Details are filled before the header; either step returning a non-empty message
            // aborts with code -2, and nothing is pushed.
            string msg = GetDetialParam(db, lldAdd, dlyndxorder, dlyOrder, param, vchtype, shopId);
            if (!string.IsNullOrEmpty(msg))
                throw new WMSException(-2, msg);
            // ERPBillNo is passed as the bill number, so the pushed bill reuses the original
            // order's number.
            msg = GetLLDIndexParam(db, lldAdd, dlyndxorder, param.WMSBillNo, param, param.ERPBillNo, shopId);
            if (!string.IsNullOrEmpty(msg))
                throw new WMSException(-2, msg);
            return lldAdd;
        }

        /// <summary>
        /// 填充主表(用于领料退料单)
        /// </summary>
        /// <param name="buyAdd"></param>
        /// <param name="dlyndxorder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual string GetLLDIndexParam(IDataBase db, ParamLLDAdd buyAdd, DataTable dlyndxorder, string WMSBillNo, ParamCallBack param, string biiNumber, int shopId)
        {
            // An empty header table returns a message instead of throwing; GetParamLLDAdd turns it
            // into code -2.
            if (dlyndxorder == null || dlyndxorder.Rows.Count < 1)
                return "未找到单据";
            // Every header field below is read from this first row, after the writes that follow
            // change it in place.
            DataRow kwindndx = dlyndxorder.Rows[0];
            // 重新给单号赋值
            kwindndx["Number"] = biiNumber;
            //领料退货单 要根据策略取仓库
            if (param.orderTypeCode.ToEnum<EnumUpOrderType>(default(EnumUpOrderType)) == EnumUpOrderType.领料退货单)
            {
                // Only issue-return bills take the warehouse resolved in GetParamLLDAdd as their
                // second warehouse. DataRow column lookup ignores case, so these writes reach the
                // KUserCode2 and KFullName2 values read below; with no resolved warehouse the
                // order's own values stay.
                KtypeInfo ktype = param?.raldalinConfigErp?.KtypeInfo;
                if (ktype != null)
                {
                    kwindndx["kusercode2"] = ktype.KUserCode;
                    kwindndx["kfullname2"] = ktype.KFullName;
                }
            }
            IWMS upSrsl = new WMS();
            // GetBillDate receives the configuration ext info, the callback's billDate and the
            // order's current date; its yyyy-MM-dd result replaces the row's Date, so date and
            // LogOnDate below share it.
            kwindndx["Date"] = upSrsl.GetBillDate(param.RaldalinConfig.ExtInfo, param.billDate, kwindndx["Date"].ToString(), "yyyy-MM-dd");

            // The source voucher code and type tie the pushed bill back to the original order.
            buyAdd.sourcevchcode = kwindndx["Vchcode"].ToString();
            buyAdd.sourcevchtype = kwindndx["VchType"].ToString();
            buyAdd.date = kwindndx["Date"].ToString();// 单据日期
            buyAdd.number = kwindndx["Number"].ToString();// 单据号
            // The inherited strBackRemark prefix is joined with the callback remark and the result
            // is cut to 255 characters.
            buyAdd.summary = OrderImportUtil.SubOrderCommentLength(strBackRemark + param.remark, 255);// 备注
            buyAdd.busercode = kwindndx["BUserCode"].ToString();
            buyAdd.bfullname = kwindndx["BFullName"].ToString();
            buyAdd.eusercode = kwindndx["EUserCode"].ToString();
            buyAdd.efullname = kwindndx["EFullName"].ToString();
            buyAdd.kusercode = kwindndx["KUserCode"].ToString();
            buyAdd.kfullname = kwindndx["KFullName"].ToString();
            buyAdd.kusercode2 = kwindndx["KUserCode2"].ToString();
            buyAdd.kfullname2 = kwindndx["KFullName2"].ToString();
            buyAdd.dfullname = kwindndx["DFullName"].ToString();
            buyAdd.dusercode = kwindndx["DUserCode"].ToString();
            // A null Appoint value becomes 0.
            buyAdd.nsetcost = kwindndx["Appoint"].ToInt32IfNull(0);// （值为1，则必须手工指定单价与总价）
            buyAdd.inputno = kwindndx["InputNo"].ToString();
            // The settlement unit is filled from the same BUserCode and BFullName columns as the
            // bill's own unit.
            buyAdd.settlebusercode = kwindndx["BUserCode"].ToString();
            buyAdd.settlebfullname = kwindndx["BFullName"].ToString();
            // Fixed at 0 for every bill built here, as are dtotal and the empty gatheringdate
            // below.
            buyAdd.billtype = 0;// 0应付应收1代发代收
            buyAdd.LogOnDate = kwindndx["Date"].ToString();//4.1记账日期
            buyAdd.musercode = kwindndx["MUserCode"].ToString() ?? "";//4.2.负责人编号
            buyAdd.mfullname = kwindndx["MFullName"].ToString() ?? "";//4.2.负责人
            buyAdd.dtotal = 0;//4.3.优惠金额
            buyAdd.gatheringdate = "";//4.4.实际交货日期
            buyAdd.userdefined01 = kwindndx["UserDefined01"].ToString();//6. F_101自定义项01
            buyAdd.userdefined02 = kwindndx["UserDefined02"].ToString();// F_102 自定义项02
            buyAdd.userdefined03 = kwindndx["UserDefined03"].ToString();// F_103 自定义项03
            buyAdd.userdefined04 = kwindndx["UserDefined04"].ToString();// F_104 自定义项04
            buyAdd.userdefined05 = kwindndx["UserDefined05"].ToString();// F_105 自定义项05
            buyAdd.userdefined06 = kwindndx["UserDefined06"].ToString();// F_106 自定义项06
            buyAdd.userdefined07 = kwindndx["UserDefined07"].ToString();// F_107 自定义项07
            buyAdd.userdefined08 = kwindndx["UserDefined08"].ToString();// F_108 自定义项08
            buyAdd.userdefined09 = kwindndx["UserDefined09"].ToString();// F_109 自定义项09
            buyAdd.userdefined10 = kwindndx["UserDefined10"].ToString();// F_110 自定义项10
            buyAdd.userdefined11 = kwindndx["UserDefined11"].ToString();// F_111 自定义项11
            buyAdd.userdefined12 = kwindndx["UserDefined12"].ToString();// F_112 自定义项12
            buyAdd.userdefined13 = kwindndx["UserDefined13"].ToString();// F_113 自定义项13
            // User-defined fields 14 to 16 are decimals, and a null value becomes 0.
            buyAdd.userdefined14 = kwindndx["UserDefined14"].ToDecimalIfNull(0);// F_114 自定义项14
            buyAdd.userdefined15 = kwindndx["UserDefined15"].ToDecimalIfNull(0);// F_115 自定义项15
            buyAdd.userdefined16 = kwindndx["UserDefined16"].ToDecimalIfNull(0);//  F_116 自定义项16
            // Null or empty difatypename is sent as an empty string.
            buyAdd.difatypename = kwindndx["difatypename"].ToString().IsNullOrEmpty() ? "" : kwindndx["difatypename"].ToString();
            return string.Empty;
        }

        /// <summary>
        /// 领料退料入库单的明细
        /// </summary>
        /// <param name="buyAdd"></param>
        /// <param name="bakDlyOrder"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual string GetDetialParam(IDataBase db, ParamLLDAdd buyAdd, DataTable dlyndxorder, DataTable bakDlyOrder, ParamCallBack param, int vchtype, int shopId)
        {
            // An empty callback detail and an order without detail rows are both reported as
            // messages, before any lookups run.
            if (param.detail.Count <= 0)
                return "请传入单据明细";
            if (bakDlyOrder == null || bakDlyOrder.Rows.Count < 1)
                return "未找到单据明细";

            List<ParamCallBackDetail> lldlist = param.detail;
            DataRow[] drs = null;
            DataRow drp = null;
            ParamLLDAddDetail lldAddDetail = null;

            // The detail list is replaced, so the bill holds only lines built in this call.
            buyAdd.detail = new List<ParamLLDAddDetail>();
            // 填充明细
            var Ptypeids = bakDlyOrder.AsEnumerable().Select(p => p.Field<string>("ptypeid")).ToList();
            // Stays null unless some callback line has goodsStatus cp in any letter case and the
            // upload config for this vchtype names a CpBackInStock warehouse code; only
            // GetParamNewAddDetail reads it.
            KtypeInfo cpKtypeInfo = null;

            if (lldlist.Any(p => p.goodsStatus.ToLower() == "cp"))
            {
                var upOrderConfig = new WMS().GetUpOrderConfig(db, shopId, vchtype.ToString(), 2);
                if (upOrderConfig != null && !upOrderConfig.CpBackInStock.IsNullOrWhiteSpace())
                {
                    cpKtypeInfo = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string> { upOrderConfig.CpBackInStock }).FirstOrDefault();
                }
            }

            var productUnits = new DataTable();
            var pageIndex = 1;
            var pageSize = 100;
            var pageUnits = new DataTable();
            // Unit rows are fetched 100 product ids per query and merged. For example, 250 detail
            // rows give pages of 100, 100 and 50; page 4 is empty and ends the loop. Ids are taken
            // once per detail row, so a repeated product is sent again.
            while (true)
            {
                var pagePtypeIds = Ptypeids.Skip((pageIndex - 1) * pageSize).Take(pageSize);
                var pagePtypeIdList = pagePtypeIds?.ToList();
                if (!(pagePtypeIdList != null && pagePtypeIdList.Any()))
                    break;
                pageUnits = SyncFactory.GetProduct(shopId.ToString()).GetProductUnitByPtypeId(db, pagePtypeIdList.ToJoinSqlString());
                if (pageUnits != null && pageUnits.Rows.Count > 0)
                {
                    productUnits.Merge(pageUnits);
                }
                pageIndex++;
            }
            // With no unit rows at all the whole bill fails, even when every callback line would
            // match an order row.
            if (productUnits == null || productUnits.Rows.Count == 0)
                return "未找到商品的单位信息";

            // One config object serves every per-line warehouse lookup below, and each lookup
            // overwrites its storageNo and erpBillKtypeId.
            var config = new ParamConfig() { shopId = shopId };
            IWMS purchase = SyncFactory.GetWMS(shopId.ToString());
            List<GoodsBatchQuery> goods = new List<GoodsBatchQuery>();
            string comment = "";
            // The fallback match below only considers order rows with this detailsign.
            int DetailSign = 0;//子单类型（0实发数量 1赠品数量 2促销搭赠 4附加费用
            string usedTypeStr = "";
            int assAndBackordQty = 0;
            //退料判断是否填写了合格数量和不良数量 如果填写了）
            if (vchtype == ProWGYSD)
            {
                // For finished-goods receipts every match is limited to usedtype 2 rows; usedtype
                // 1 rows are copied unchanged after the loop instead.
                usedTypeStr = " and usedtype=2";
                // assAndBackordQty becomes 1 only when the receipt upload config has UploadQtySet
                // 1; a missing config or any other value leaves 0, so the whole quantity counts as
                // qualified.
                var upOrderBillConfig = param.RaldalinConfig.UpOrderBillConfig.Where(p => p.OrderCode == ProWGYSD.ToString()).FirstOrDefault()?.Condition?.ParseFormJson<UpOrderSetup>();
                if (upOrderBillConfig != null)
                {
                    if (upOrderBillConfig.UploadQtySet == 1)
                        assAndBackordQty = upOrderBillConfig.UploadQtySet;
                }
            }
            #region 明细集合处理部分

            foreach (ParamCallBackDetail backordd in lldlist)
            {
                DataRow unitRow = null;
                drs = null;
                // Matching tries the ERP detail id together with the SKU first, then any
                // detailsign 0 row of that SKU; drs is reset per line so an earlier line's rows
                // are never reused.
                if (!backordd.erpdetailId.IsNullOrWhiteSpace())
                    drs = bakDlyOrder.Select("Dlyorder='" + backordd.erpdetailId + "' and skuNo='" + backordd.skuNo + "'" + usedTypeStr);
                if (drs == null || drs.Count() <= 0)
                    drs = bakDlyOrder.Select(string.Format("skuNo='{0}'  and detailsign={1}{2}", backordd.skuNo, DetailSign, usedTypeStr));
                // No order row carries this SKU, so the line is built from the product mapping
                // instead.
                if (drs == null || drs.Count() <= 0)
                {
                    //增加原子单回写新增子单的设置
                    RaldalinProductRelations qctpro = SyncFactory.GetProduct(shopId.ToString()).GetErpProductByEcNo(db, shopId, new List<string>() { backordd.skuNo })?.FirstOrDefault();
                    if (qctpro == null)
                    {
                        // A SKU without a product mapping aborts the whole bill with this message
                        // rather than skipping the line.
                        return "明细中找不到商品编号:" + backordd.skuNo;
                    }
                    var newAdd = GetParamNewAddDetail(db, purchase, shopId, vchtype, qctpro, param, backordd, cpKtypeInfo);
                    buyAdd.detail.AddRange(newAdd);
                    // Setting this forces the verify flag to 6 in the callback methods.
                    buyAdd.productIsUpdate = true;
                }
                else
                {
                    // The callback line's unit is resolved against the merged unit rows for the
                    // matched product.
                    unitRow = purchase.GetUnit(drs[0]["ptypeid"].ToString(), productUnits, new List<ParamCallBackDetail> { backordd });
                    // Example: if the order holds the SKU in a box row and a piece row and GetUnit
                    // resolves piece, the piece row is used; when no row's SaleUnitName matches,
                    // the first match is used.
                    drp = drs.Where(p => p["SaleUnitName"].ToString() == unitRow["UnitName"].ToString()).FirstOrDefault();
                    if (drp == null)
                        drp = drs[0];

                    #region 仓库
                    // Issue and receipt bills compare the line's storageNo with the row's second
                    // warehouse, other types with the first. Because the condition requires a
                    // non-blank storageNo that differs, the ternary always takes
                    // backordd.storageNo. The resolved warehouse is written into drp, so the
                    // detail fields below use it; a null lookup writes nulls.
                    if (vchtype == ProLLD || vchtype == ProWGYSD)
                    {
                        if (drp["KUserCode2"].ToString() != backordd.storageNo && !backordd.storageNo.IsNullOrWhiteSpace())
                        {
                            config.storageNo = string.IsNullOrWhiteSpace(backordd.storageNo) ? drp["KUserCode2"].ToString() : backordd.storageNo;
                            config.erpBillKtypeId = drp["KTypeID2"].ToString();
                            var configInfo = purchase.GetErpConfig(db, config, param.RaldalinConfig);
                            drp["ktypeid2"] = configInfo?.KtypeInfo?.KtypeID;
                            drp["KUserCode2"] = configInfo?.KtypeInfo?.KUserCode;
                            drp["KFullName2"] = configInfo?.KtypeInfo?.KFullName;
                        }
                    }
                    else
                    {
                        if (drp["KUserCode"].ToString() != backordd.storageNo && !backordd.storageNo.IsNullOrWhiteSpace())
                        {
                            config.storageNo = string.IsNullOrWhiteSpace(backordd.storageNo) ? drp["KUserCode"].ToString() : backordd.storageNo;
                            config.erpBillKtypeId = drp["KTypeID"].ToString();
                            var configInfo = purchase.GetErpConfig(db, config, param.RaldalinConfig);
                            drp["ktypeid"] = configInfo?.KtypeInfo?.KtypeID;
                            drp["KUserCode"] = configInfo?.KtypeInfo?.KUserCode;
                            drp["KFullName"] = configInfo?.KtypeInfo?.KFullName;
                        }
                    }
                    #endregion
                    // 批次处理
                    goods = purchase.GetGoodsBatchInfoList(db, shopId, drp, param.orderTypeCode, vchtype, backordd);
                    // One bill line is built per batch item returned for this row and callback
                    // line, so a line spread over several batches becomes several bill lines.
                    foreach (GoodsBatchQuery item in goods)
                    {
                        comment = backordd.remark;
                        // For batch-managed rows, a batch quantity that differs from the line's is
                        // written back as a base-unit quantity with rate 1, and the unit row is
                        // resolved again. For example, a line of 10 returned as batches of 6 and 4
                        // becomes qty "6", then "4".
                        if (drp["bBlockNo"].ToString() == "1")
                        {
                            if (!item.qty.Equals(backordd.qty.ToDecimalIfNull(0)))
                            {
                                backordd.qty = item.qty.ToString();
                                backordd.assQty = item.qty.ToString();
                                backordd.assUnit = backordd.unit;
                                backordd.unitRate = "1";
                                unitRow = purchase.GetUnit(drs[0]["ptypeid"].ToString(), productUnits, new List<ParamCallBackDetail> { backordd });
                            }
                            // productIsUpdate only ever turns on here; a batch item that reports a
                            // change keeps it set for the whole bill.
                            buyAdd.productIsUpdate = buyAdd.productIsUpdate || item.productIsUpdate;
                            comment = backordd.remark;
                        }
                        else
                        {
                            // Non-batch rows send no batch number or expiry date, whatever the
                            // batch item holds.
                            item.JobNumber = "";
                            item.UsefulEndDate = "";
                        }
                        // Rows whose IsFactoryDate is "0" send no factory date.
                        if (drp["IsFactoryDate"].ToString() == "0")
                        {
                            item.OutFactoryDate = "";
                        }
                        decimal supplierCheck = 0;
                        // Example: an order row Qty of 100 and a callback qty of 95 give
                        // supplierCheck 95 and backordd.qty "100"; below, handqualityqty is 95 and
                        // handdefectiveeqty is the computed qty minus 95. The change to
                        // backordd.qty persists for later batch items of the same line.
                        if (vchtype == ProWGYSD && assAndBackordQty == 1)
                        {
                            supplierCheck = backordd.qty.ToDecimalIfNull(0).Copy();
                            backordd.qty = drp["Qty"].ToString();
                        }
                        // The helper derives the unit id, quantity, prices, discount and tax from
                        // the callback line, the order row and the chosen unit row; the line below
                        // copies its results.
                        GMOrderTaxHelper iHelper = GMOrderTaxHelper.GetBackTaxHelper(backordd, drp, unitRow);
                        {
                            // Fixed defaults for every matched line; only usedtype comes from the
                            // order row, with null read as 0.
                            lldAddDetail = new ParamLLDAddDetail
                            {
                                qtyother = 0,
                                blockno = item.JobNumber,
                                custom4 = item.OutFactoryDate,
                                prodate = item.UsefulEndDate,
                                detailsign = DetailSign,//子单类型（0实发数量 1赠品数量 2促销搭赠 4附加费用
                                usedtype = drp["usedtype"].ToInt32IfNull(0),//子单类型（领料退货单 1常规耗用 2计划耗用 //4 加工核销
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
                        }
                        //领料单明细//退料单明细
                        lldAddDetail.comment = OrderImportUtil.SubOrderCommentLength(comment, 255);// 备注
                        // Source voucher code, type and detail row are copied from the matched
                        // order row, with null read as 0.
                        lldAddDetail.sourcevchcode = drp["SourceVchcode"].ToInt32IfNull(0);// F_104
                        lldAddDetail.sourcevchtype = drp["SourceVchtype"].ToInt32IfNull(0);//F_105
                        lldAddDetail.sourcedlyorder = drp["SourceDlyorder"].ToInt32IfNull(0);// F_106
                        lldAddDetail.pusercode = drp["skuNo"].ToString();
                        lldAddDetail.pfullname = drp["skuName"].ToString();
                        // Warehouse fields come from drp, so they include any override written in
                        // the warehouse step above.
                        lldAddDetail.kusercode = drp["KUserCode"].ToString();
                        lldAddDetail.kfullname = drp["KFullName"].ToString();
                        lldAddDetail.kusercode2 = drp["KUserCode2"].ToString();
                        lldAddDetail.kfullname2 = drp["KFullName2"].ToString();
                        // Unit and quantity come from the tax helper, not straight from the
                        // callback line.
                        lldAddDetail.nunit = iHelper.unitId;
                        lldAddDetail.qty = iHelper.qty;
                        //完工入库单的合格数量的写入

                        if (vchtype == ProWGYSD)
                        {
                            if (assAndBackordQty == 1)//合格自动填写
                            {
                                lldAddDetail.handqualityqty = supplierCheck;//合格
                                lldAddDetail.handdefectiveeqty = lldAddDetail.qty - supplierCheck;//不良品
                            }
                            else
                            {
                                // Without the automatic split, the whole computed quantity is
                                // reported as qualified.
                                lldAddDetail.handqualityqty = lldAddDetail.qty;//合格
                            }
                        }
                        // All amounts are taken from the tax helper as computed for this batch
                        // item's quantity.
                        lldAddDetail.price = iHelper.Price;
                        lldAddDetail.total = iHelper.Money;
                        lldAddDetail.discount = iHelper.disCount;
                        lldAddDetail.discountprice = iHelper.disPrice;
                        lldAddDetail.discounttotal = iHelper.disMoney;
                        lldAddDetail.tax = iHelper.tax;
                        lldAddDetail.taxprice = iHelper.TaxedPrice;
                        lldAddDetail.taxtotal = iHelper.TaxTotal;
                        lldAddDetail.tax_total = iHelper.TaxedMoney;
                        // The per-unit price fields mirror the prices just set.
                        lldAddDetail.price_unit = lldAddDetail.price;
                        lldAddDetail.discountprice_unit = lldAddDetail.discountprice;
                        lldAddDetail.taxprice_unit = lldAddDetail.taxprice;
                        // Serial-managed rows take serials from the callback line's serialNo and
                        // the batch item. The vchtype is passed only for issue bills, otherwise 0.
                        if (drp["manserialnum"].ToString() == "1")
                        {
                            //领料退料SN号从批号串值取
                            lldAddDetail.serialno = CMOrderIndexHelper.GetSerialNo(db, vchtype == ProLLD ? vchtype : 0, backordd.serialNo, item);
                            buyAdd.productIsUpdate = buyAdd.productIsUpdate || item.productIsUpdate;
                        }
                        buyAdd.detail.Add(lldAddDetail);
                    }
                }
            }
            #endregion
            //完工入库单常规耗用明细
            if (vchtype == ProWGYSD)
            {
                // Receipt bills also carry every usedtype 1 row of the original order, none of
                // which matched a callback line above.
                foreach (DataRow bakdr in bakDlyOrder.Select("usedtype=1"))
                {
                    lldAddDetail = new ParamLLDAddDetail
                    {
                        qtyother = 0,
                        blockno = bakdr["BlockNo"].ToString(),
                        custom4 = bakdr["ManufactureDate"].ToString(),
                        prodate = bakdr["ProDate"].ToString(),
                        detailsign = 0,//子单类型（0实发数量 1赠品数量 2促销搭赠 4附加费用
                        usedtype = 1,//子单类型（领料退货单 1常规耗用 2计划耗用 //4 加工核销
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
                    // The comment is copied from the order row without the 255-character cut used
                    // for matched lines.
                    lldAddDetail.comment = bakdr["comment"].ToString();// 备注
                    lldAddDetail.sourcevchcode = bakdr["SourceVchcode"].ToInt32IfNull(0);// F_104
                    lldAddDetail.sourcevchtype = bakdr["SourceVchtype"].ToInt32IfNull(0);//F_105
                    lldAddDetail.sourcedlyorder = bakdr["SourceDlyorder"].ToInt32IfNull(0);// F_106
                    lldAddDetail.pusercode = bakdr["skuNo"].ToString();
                    lldAddDetail.pfullname = bakdr["skuName"].ToString();
                    lldAddDetail.kusercode = bakdr["KUserCode"].ToString();
                    lldAddDetail.kfullname = bakdr["KFullName"].ToString();
                    lldAddDetail.kusercode2 = bakdr["KUserCode2"].ToString();
                    lldAddDetail.kfullname2 = bakdr["KFullName2"].ToString();
                    // Unit, quantity, price and total are taken as on the order. Discount 1 and
                    // tax 0 make the discounted and taxed figures equal the plain ones.
                    lldAddDetail.nunit = bakdr["unit"].ToInt32IfNull(0);
                    lldAddDetail.qty = bakdr["qty"].ToDecimalIfNull(0);
                    lldAddDetail.price = bakdr["Price"].ToDecimalIfNull(0);
                    lldAddDetail.total = bakdr["Total"].ToDecimalIfNull(0);
                    lldAddDetail.discount = 1;
                    lldAddDetail.discountprice = lldAddDetail.price;
                    lldAddDetail.discounttotal = lldAddDetail.total;
                    lldAddDetail.tax = 0;
                    lldAddDetail.taxprice = lldAddDetail.price;
                    lldAddDetail.taxtotal = 0;
                    lldAddDetail.tax_total = lldAddDetail.total;
                    if (bakdr["manserialnum"].ToString() == "1")
                    {
                        // Serial numbers are looked up by the order's vchcode and this bill type,
                        // keyed by detail row.
                        Dictionary<string, List<string>> snList = GetSerialNoDic(db, bakdr["vchcode"].ToString(), vchtype.ToString(), null);
                        List<string> snNoList = new List<string>();
                        // If the row's dlyorder key exists but its list is empty, continue skips
                        // the row, so it is never added. If the key is absent, the row is added
                        // with no serials.
                        if (snList != null && snList.Count > 0 && snList.ContainsKey(bakdr["dlyorder"].ToString()))
                        {
                            snNoList = snList[bakdr["dlyorder"].ToString()];
                            if (snNoList == null || snNoList.Count == 0)
                            {
                                continue;
                            }
                            foreach (var sn in snNoList)
                            {
                                lldAddDetail.serialno.Add(new ParamSerialNo() { sn = sn, comment = "" });
                            }
                        }
                    }
                    buyAdd.detail.Add(lldAddDetail);
                }
            }
            //重新计算数量和金额
            RecalculateMoney(buyAdd.detail, bakDlyOrder, 0);
            return string.Empty;
        }

        /// <summary>
        /// 构建新增商品的集合
        /// </summary>
        /// <param name="db"></param>
        /// <param name="wMS"></param>
        /// <param name="shopId"></param>
        /// <param name="vchtype"></param>
        /// <param name="raldalinProduct"></param>
        /// <param name="param"></param>
        /// <param name="backDetail"></param>
        /// <returns></returns>
        protected virtual List<ParamLLDAddDetail> GetParamNewAddDetail(IDataBase db, IWMS wMS, int shopId, int vchtype, RaldalinProductRelations raldalinProduct, ParamCallBack param, ParamCallBackDetail backDetail, KtypeInfo cpktypeInfo)
        {
            // Builds bill lines for a SKU that is not on the original order. Lines are priced at
            // zero and placed in the warehouse resolved from the line's storageNo, or the
            // header's when the line has none.
            List<ParamLLDAddDetail> lldAddDetails = new List<ParamLLDAddDetail>();
            #region 处理仓库策略
            // The line's own storageNo wins; the callback header's storageNo is used when the line
            // has none.
            ParamConfig config = new ParamConfig()
            {
                shopId = shopId,
                storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo
            };
            // A null result leaves the warehouse id and the non-cp warehouse fields below as null.
            var erpConfig = wMS.GetErpConfig(db, config, param.RaldalinConfig);

            #endregion
            // GetGoodsBatchInfoList gets a detached row built from the product mapping, with the
            // batch flag, product id and resolved warehouse id, since no order row exists; NewRow
            // does not add it to the table.
            DataRow drp = new DataTable() { Columns = { "bBlockNo", "PtypeId", "ktypeid" } }.NewRow();
            drp["bBlockNo"] = raldalinProduct.IsJobNumber;
            drp["PtypeId"] = raldalinProduct.ERPType;
            drp["ktypeid"] = erpConfig?.KtypeInfo?.KtypeID;
            #region 批次
            // One bill line is built per returned batch item.
            List<GoodsBatchQuery> goods = wMS.GetGoodsBatchInfoList(db, shopId, drp, param.orderTypeCode, vchtype, backDetail);
            string comment = "";
            foreach (var item in goods)
            {
                comment = backDetail.remark;
                // Same batch-quantity rewrite as for matched lines, but the unit is not resolved
                // again afterwards.
                if (drp["bBlockNo"].ToString() == "1")
                {
                    if (!item.qty.Equals(backDetail.qty.ToDecimalIfNull(0)))
                    {
                        backDetail.qty = item.qty.ToString();
                        backDetail.assQty = item.qty.ToString();
                        backDetail.assUnit = backDetail.unit;
                        backDetail.unitRate = "1";
                    }
                }
                else
                {
                    item.JobNumber = "";
                    item.UsefulEndDate = "";
                }
                // The factory-date flag is compared as a number here, not as the string "0" used
                // for order rows.
                if (raldalinProduct.IsFactoryDate == 0)
                {
                    item.OutFactoryDate = "";
                }
                // detailsign is 1 for lines GoodsIsGift recognises and 0 otherwise; usedtype is
                // fixed at 1.
                ParamLLDAddDetail lldAddDetail = new ParamLLDAddDetail
                {
                    qtyother = 0,
                    blockno = item.JobNumber,
                    custom4 = item.OutFactoryDate,
                    prodate = item.UsefulEndDate,
                    detailsign = IWMS.GoodsIsGift(backDetail.goodsStatus) ? 1 : 0,//子单类型（0实发数量 1赠品数量 2促销搭赠 4附加费用
                    usedtype = 1,//子单类型（领料退货单 1常规耗用 2计划耗用 //4 加工核销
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
                // A unit check passes on a matching name or a matching rate. Rate 1 is checked
                // first, so a line with unitRate "1" takes the first branch whatever its assUnit
                // says.
                if (backDetail.assUnit == raldalinProduct.unit || backDetail.unitRate.ToDecimalIfNull(0) == 1)
                {
                    lldAddDetail.nunit = raldalinProduct.unitId;
                }
                else if (backDetail.assUnit == raldalinProduct.bigUnit1 || backDetail.unitRate.ToDecimalIfNull(0) == raldalinProduct.UnitRate1)
                {
                    lldAddDetail.nunit = raldalinProduct.unitId;
                }
                else if (backDetail.assUnit == raldalinProduct.bigUnit2 || backDetail.unitRate.ToDecimalIfNull(0) == raldalinProduct.UnitRate2)
                {
                    lldAddDetail.nunit = raldalinProduct.unitId;
                }
                // When no check matched, nunit keeps its initial value, and IsNull decides whether
                // the whole bill fails with code -2.
                if (lldAddDetail.nunit.IsNull())
                {
                    throw new WMSException(-2, "ERP中找不到商品编号:" + backDetail.skuNo + ",单位:[" + backDetail.unit + "]信息");
                }
                // The comment is prefixed with a fixed marker before the 255-character cut.
                lldAddDetail.comment = OrderImportUtil.SubOrderCommentLength("回写新增商品 " + comment, 255);// 备注
                lldAddDetail.pusercode = raldalinProduct.ErpProductNo;
                lldAddDetail.pfullname = raldalinProduct.ErpProductName;
                // The callback line keeps the header storageNo when it had none, so the caller's
                // object is changed.
                backDetail.storageNo = backDetail.storageNo.IsNullOrEmpty() ? param.storageNo : backDetail.storageNo;
                lldAddDetail.kusercode = backDetail.storageNo;
                // Cp goods take the returned-goods warehouse when one is configured; other
                // lines take the policy warehouse.
                if (IWMS.GoodsIsCP(backDetail.goodsStatus) && cpktypeInfo != null)
                {
                    lldAddDetail.kusercode = cpktypeInfo.KUserCode;
                    lldAddDetail.kfullname = cpktypeInfo.KFullName;
                }
                else
                {
                    lldAddDetail.kusercode = erpConfig?.KtypeInfo?.KUserCode;
                    lldAddDetail.kfullname = erpConfig?.KtypeInfo?.KFullName;
                }
                // The quantity comes from the callback line, possibly rewritten by the batch step,
                // with null read as 0; every price and amount is 0.
                lldAddDetail.qty = backDetail.qty.ToDecimalIfNull(0);
                lldAddDetail.price = 0;
                lldAddDetail.total = 0;
                lldAddDetail.discount = 1;
                lldAddDetail.discountprice = 0;
                lldAddDetail.discounttotal = 0;
                lldAddDetail.tax = 0;
                lldAddDetail.taxprice = 0;
                lldAddDetail.taxtotal = 0;
                lldAddDetail.tax_total = 0;
                lldAddDetail.price_unit = lldAddDetail.price;
                lldAddDetail.discountprice_unit = lldAddDetail.discountprice;
                lldAddDetail.taxprice_unit = lldAddDetail.taxprice;
                // IsEnableSerial is compared as the string "1"; here the real vchtype is passed
                // for every bill type, unlike matched lines.
                if (raldalinProduct.IsEnableSerial == "1")
                {
                    lldAddDetail.serialno = CMOrderIndexHelper.GetSerialNo(db, vchtype, backDetail.serialNo, item);
                }
                lldAddDetails.Add(lldAddDetail);
            }
            #endregion
            return lldAddDetails;
        }


        /// <summary>
        /// 退料单回写
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string TLDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Same sequence as LLDCallBack, with ProTLD as the bill type passed to GetParamLLDAdd,
            // IsBackToPass, PushBIll and DelOrderNumerIsDraft.
            ParamLLDAdd lldAdd = new ParamLLDAdd();
            try
            {
                // 组装领料退料结构
                lldAdd = GetParamLLDAdd(db, param, raldalinUpOrder, ProTLD, shopID);
                db.ClearParam();
                //创建API对象
                RENMETRAApiHelper apiHelper = new RENMETRAApiHelper();
                CMSQAPI renmeTraApi = apiHelper.GetCMSQSDK(db, param.RaldalinConfig);
                //单据是否审核0：自动审核 6：不自动审核
                int IsVerify = IsBackToPass(db, param.isDraft, shopID, ProTLD, 1) && !lldAdd.productIsUpdate ? 0 : 6;
                UpdateOrderNumerIsDraft(db, lldAdd.number, "");
                RENMETRAResutBase<RENMETRAResultResponse> renmeTraResutBase = renmeTraApi.PushBIll(ProTLD, IsVerify, lldAdd.GetJsonByObj());
                if (renmeTraResutBase == null || renmeTraResutBase.code <= 0)
                {
                    string errorMessage = "退料单失败，错误消息:" + renmeTraResutBase?.message + ",API返回信息:" + renmeTraResutBase?.response?.Select(i => i.errormessage)?.ToJoinString(',');
                    throw new WMSException(-1, errorMessage);
                }
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                // Passes 2 after an automatic-verify push and 1 otherwise, as in the other
                // callbacks.
                DelOrderNumerIsDraft(db, ProTLD, lldAdd.number, IsVerify == 0 ? 2 : 1);
            }
            catch (WMSException exc)
            {
                // Only WMSException triggers the "-Delete" marking before the rethrow.
                UpdateOrderNumerIsDraft(db, lldAdd.number + "-Delete", lldAdd.number);
                throw new WMSException(exc.ErrorCode, exc.Message);
            }
            return param.ERPBillNo;
        }

        /// <summary>
        /// 完工入库单回写
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="raldalinUpOrder"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override string WGRKDCallBack(IDataBase db, int shopID, RaldalinUpOrderBase raldalinUpOrder, ParamCallBack param)
        {
            // Same sequence with ProWGYSD. With that type, GetDetialParam limits matches to
            // usedtype 2, can split qualified and defective quantities, and appends the order's
            // usedtype 1 rows.
            ParamLLDAdd lldAdd = new ParamLLDAdd();
            try
            {
                // 组装领料退料结构
                lldAdd = GetParamLLDAdd(db, param, raldalinUpOrder, ProWGYSD, shopID);
                db.ClearParam();
                //创建API对象
                RENMETRAApiHelper apiHelper = new RENMETRAApiHelper();
                CMSQAPI renmeTraApi = apiHelper.GetCMSQSDK(db, param.RaldalinConfig);
                //单据是否审核0：自动审核 6：不自动审核
                int IsVerify = IsBackToPass(db, param.isDraft, shopID, ProWGYSD, 1) && !lldAdd.productIsUpdate ? 0 : 6;
                UpdateOrderNumerIsDraft(db, lldAdd.number, "");
                RENMETRAResutBase<RENMETRAResultResponse> renmeTraResutBase = renmeTraApi.PushBIll(ProWGYSD, IsVerify, lldAdd.GetJsonByObj());
                if (renmeTraResutBase == null || renmeTraResutBase.code <= 0)
                {
                    string errorMessage = "完工入库单失败，错误消息:" + renmeTraResutBase?.message + ",API返回信息:" + renmeTraResutBase?.response?.Select(i => i.errormessage)?.ToJoinString(',');
                    throw new WMSException(-1, errorMessage);
                }
                raldalinUpOrder.CallBackOrderNo = param.WMSBillNo;
                raldalinUpOrder.CallBackErpNewOrderNo = param.ERPBillNo;
                // Passes 2 after an automatic-verify push and 1 otherwise.
                DelOrderNumerIsDraft(db, ProWGYSD, lldAdd.number, IsVerify == 0 ? 2 : 1);
            }
            catch (WMSException exc)
            {
                UpdateOrderNumerIsDraft(db, lldAdd.number + "-Delete", lldAdd.number);
                throw new WMSException(exc.ErrorCode, exc.Message);
            }
            return param.ERPBillNo;
        }
        /// <summary>
        /// 获取对应类型的ERP订单类型
        /// </summary>
        /// <param name="upOrderType"></param>
        /// <returns></returns>
        public override string GetErpBillType(EnumUpOrderType upOrderType)
        {
            // Three upload types get fixed ERP type codes here; every other type takes the code
            // from GMOrderIndexHelper.GetErpVchType.
            string returnStr = "";
            switch (upOrderType)
            {
                case EnumUpOrderType.领料退货单:
                    returnStr = "210000";
                    break;
                case EnumUpOrderType.领料入库单:
                    returnStr = "210001";
                    break;
                case EnumUpOrderType.完工入库退货单:
                    returnStr = "160001";
                    break;
                default:
                    returnStr = GMOrderIndexHelper.GetErpVchType(upOrderType);
                    break;
            }
            return returnStr;
        }
    }
}
