/*
 * Imports one e-commerce order into the ERP as a sales order through an SDK call, and queries ERP
 * data used for order callbacks. AddErpOrder runs the flow: it resolves the database and ERP
 * config, picks the customer, skips excluded warehouses, builds the header with GetIndexParam
 * (which also rejects bills that already exist), builds item lines with GetDetialParam, adds an
 * optional freight line from GetDlyFeeDetialParam, and then calls SaleOrderAdd and records the
 * order relation. Build errors come back through out strings rather than exceptions, and nearly
 * every exit writes a log row through RALDALINOrderLogDal. GetOrderTax and GetEshopOrderDetailItem
 * query ERP tables directly, binding parameters on the shared IDataBase before each query runs.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    /// <summary>
    /// Replaces import and callback steps of the CMSQIIV210 OrderM2, and keeps the build steps
    /// virtual so a subclass can swap out any single step.
    /// </summary>
    public class OrderM2 : CMSQIIV210.OrderM2
    {
        /// <summary>
        /// Prefers a database object already attached to the config, so the whole import uses the
        /// same connection as the caller; otherwise one is obtained by the shop ID string.
        /// </summary>
        protected virtual IDataBase getCurrentDB(RaldalinConfig cfg)
        {
            if (cfg.currentDB != null)
            {
                return (IDataBase)cfg.currentDB;
            }
            return DataBaseHelper.GetDB(cfg.shopID.ToString());
        }

        /// <summary>
        /// Returns "1" when the order was imported or deliberately excluded, "0" after a failure
        /// has been logged, and "" when the ERP bill already exists, with nothing logged in that
        /// case. Each failing step logs and returns at once, so later steps can rely on earlier
        /// ones having succeeded.
        /// </summary>
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {

            RALDALINOrderLogDal logdal = new RALDALINOrderLogDal();
            RaldalinOrderDal orderdal = new RaldalinOrderDal();
            var db = getCurrentDB(cfg);
            try
            {
                // The ERP bill number derived from order ID and shop; here it is used only for the
                // duplicate check on the missing-config path.
                string number = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                var erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpCfg == null)
                {
                    // Even without ERP configuration, an order whose bill already exists counts as
                    // done, so the missing-config error is logged only for orders that are not yet
                    // imported.
                    var dtOrder = ExistsBill(db, number, billtype);
                    if (dtOrder != null && dtOrder.Rows.Count > 0)
                    {
                        return "";
                    }
                    logdal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", db);
                    return "0";
                }
                else
                {
                    // A customer matched to the shop's buyer overrides both BTypeId values taken
                    // from the config; without a match, the info is loaded for the configured
                    // BTypeId instead.
                    var btypeInfo = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                    if (btypeInfo != null)
                    {
                        erpCfg.BTypeId = btypeInfo.BtypeID;
                        erpCfg.BTypeId2 = btypeInfo.BtypeID2;
                    }
                    else
                    {
                        btypeInfo = CustomerMemberRouter.GetBtypeInfoByBTypeID(db, cfg, erpCfg.BTypeId);
                    }
                    var btypeInfo1 = CustomerMemberRouter.GetBtypeInfoByBTypeID(db, cfg, erpCfg.BTypeId2); // M2暂时不校验

                    // The customer info is folded into the ERP config, and the returned config is
                    // the one every later step uses.
                    erpCfg = OrderImportUtil.GetOrderErpCfg(db, erpCfg, btypeInfo, cfg, order);
                    // Orders in an excluded warehouse are still related and sync-tagged so they
                    // are not picked up again, and they report "1" like a success.
                    if (OrderImportUtil.CheckExceptWarehouse(cfg, erpCfg, order.StorageId))
                    {
                        orderdal.addRelation(db, cfg, order);
                        orderdal.UpdateSyncTag(db, order.orderID, cfg.shopID);
                        logdal.addLog(cfg.shopID, JobbatchId, order, "订单处于例外仓库中，已排除", 1, "", db);
                        return "1";
                    }
                    // A null header means a bill with this number already exists in the ERP, so
                    // this path returns "" without logging, like the earlier duplicate check.
                    var indexParam = GetIndexParam(db, cfg, erpCfg, order);
                    if (indexParam == null)
                    {
                        return "";
                    }
                    string errInfo = "";
                    // The header's userdefine map is passed in so the free fields of each line can
                    // draw on header values; a non-empty errInfo means the list is null and is not
                    // sent.
                    indexParam.detail = GetDetialParam(db, cfg, erpCfg, order.orderItems, indexParam.userdefine, out errInfo);
                    if (!string.IsNullOrEmpty(errInfo))
                    {
                        logdal.addLog(cfg.shopID, JobbatchId, order, errInfo, 2, "0", db);
                        return "0";
                    }
                    // errInfo is reused here and is known to be empty at this point. A null line
                    // with no error simply means there is no freight to add.
                    var feeItem = GetDlyFeeDetialParam(db, cfg, erpCfg, order, out errInfo);
                    if (!string.IsNullOrEmpty(errInfo))
                    {
                        logdal.addLog(cfg.shopID, JobbatchId, order, errInfo, 2, "0", db);
                        return "0";
                    }
                    if (feeItem != null)
                    {
                        indexParam.detail.Add(feeItem);
                    }

                    //单据过账
                    int vchtype = 6;
                    // vchtype stays 6 unless isPassBill is true for this config, in which case 0
                    // is passed to SaleOrderAdd.
                    if (new Order().isPassBill(cfg))
                    {
                        vchtype = 0;
                    }
                    var api = new RENMETRAApiHelper();
                    // On success, result.code carries the ID of the new ERP record. A null result
                    // or a code of 0 or below is a failure, and the log text joins the message
                    // with each response error message, separated by commas.
                    var result = api.GetCMSQSDK(db, cfg).SaleOrderAdd(indexParam, vchtype);
                    if (result == null || result.code <= 0)
                    {
                        logdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败，单据过账消息:" + result?.message + ",API返回信息：" + result?.response?.Select(i => i.errormessage).ToJoinString(','), 2, "0", db);
                        return "0";
                    }
                    string erpOrderNumber = result.code.ToString();
                    // The numeric ID is turned back into the ERP bill number so the success log
                    // shows a readable number.
                    var orderNumber = GetErpOrderNoById(db, Convert.ToInt32(erpOrderNumber));

                    // The relation is written only after the ERP call succeeds; if writing it
                    // fails, the ERP bill already exists but the order is still logged and
                    // returned as "0".
                    var res = orderdal.addRelation(db, cfg, order);
                    if (res == false)
                    {
                        logdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", db);
                        return "0";
                    }
                    logdal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功，ERP单据编号：" + orderNumber, 1, "", db);
                    return "1";
                }

            }
            catch (CMSQAPIException ex)
            {
                // API exceptions are logged at level 3 with a prefix pointing at the API plug-in
                // setup, then control falls through to return "0".
                logdal.addLog(cfg.shopID, JobbatchId, order, "财贸API插件未配置正确:" + ex.Message, 3, "0", db);
            }
            catch (Exception ex)
            {
                string preStr = "导入销售单引发异常:";
                // The same prefix is used when the API exception arrives wrapped as the inner
                // exception; only an exact type match counts, so subclasses of it get the generic
                // prefix.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(CMSQAPIException))
                {
                    preStr = "财贸API插件未配置正确:";
                }
                logdal.addLog(cfg.shopID, JobbatchId, order, preStr + ex.Message, 3, "0", db);
            }
            return "0";
        }

        /// <summary>
        /// Builds the sales order header, or returns null when a bill with the number already
        /// exists. An empty ErpOrderNo means the number is derived from the order ID and shop, as
        /// in AddErpOrder.
        /// </summary>
        protected virtual ParamSaleOrderAdd GetIndexParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {

            var number = ErpOrderNo;
            if (string.IsNullOrEmpty(number))
            {
                number = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            var dtOrder = ExistsBill(db, number, billtype);
            if (dtOrder != null && dtOrder.Rows.Count > 0)
            {
                return null;
            }

            // The comment is capped at 255 twice: GetCommentStr is given the limit, and
            // SubOrderCommentLength trims the result again.
            var summary = OrderImportUtil.GetCommentStr(index, cfg, 255);
            summary = OrderImportUtil.SubOrderCommentLength(summary, 255);
            //订单日期
            var date = index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");

            // The order date is createTime, or today when it is null, formatted yyyy-MM-dd; it is
            // also used as LogOnDate. The total computed by CMOrderIndexHelper from the config and
            // order becomes dtotal.
            var orderHelper = new CMOrderIndexHelper(cfg, erpcfg, index);
            var fee = orderHelper.fee;
            var total = orderHelper.total;

            // An optional ExtInfo entry keyed by orderDlyCropNo names the header field that
            // receives the carrier name; with no ExtInfo or no entry, the value is null and that
            // step is skipped.
            var erpFieldStr = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.orderDlyCropNo.ToString())?.KeyValue;

            #region 订单导入
            // Both number and userdefined03 carry the bill number, which lets
            // GetEshopOrderDetailItem find the bill by either Number or UserDefined03. Receiving
            // warehouse fields fall back to "", and inputno takes the salesperson's full name.
            ParamSaleOrderAdd param = new ParamSaleOrderAdd()
            {
                userdefined03 = number,
                number = number,
                date = date,
                summary = summary,
                //单位代码
                busercode = erpcfg.BtypeInfo?.BUserCode,
                //单位名称
                bfullname = erpcfg.BtypeInfo?.BFullName,
                //仓库代码
                kusercode = erpcfg.KtypeInfo?.KUserCode,
                //仓库名称
                kfullname = erpcfg.KtypeInfo?.KFullName,
                //业务员代码
                eusercode = erpcfg.EtypeInfo?.EUserCode,
                //业务员名称
                efullname = erpcfg.EtypeInfo?.EFullName,
                //收货仓库代码
                dusercode = erpcfg.DtypeInfo?.DUserCode ?? "",
                //收货仓库名称
                dfullname = erpcfg.DtypeInfo?.DFullName ?? "",
                //制单人代码
                inputno = erpcfg.EtypeInfo?.EFullName,

                //单据类型 卖货单
                billtype = 0,
                //价合计
                dtotal = total,
                //登录日期
                LogOnDate = date,
                //收款日期
                gatheringdate = OrderImportUtil.GetOrderDeTimeString(index),

                //主营业务收入
                musercode = "",
                //主营业务收入名称
                mfullname = "",

            };

            // The address is concatenated as province, city, district, street and detail, then cut
            // to its first 50 characters; a 62-character address keeps 50, while a 40-character
            // one is left unchanged.
            var userdefined06 = index.addProvince + index.addCity + index.addDistrict + index.addStreet + index.addAddr;
            param.userdefined06 = userdefined06.Length > 50 ? userdefined06.Substring(0, 50) : userdefined06;

            var payName = index.payName;
            param.userdefined07 = payName;
            // The helper computes the remaining user-defined header fields, with billtype
            // converted to an int.
            var orderHelperUserdefined = new CMOrderIndexUserdefinedHelper(db, index, cfg, erpcfg, billtype.ToInt32IfNull());
            param.userdefined01 = orderHelperUserdefined.userdefined01;
            param.userdefined02 = orderHelperUserdefined.userdefined02;
            param.userdefined04 = orderHelperUserdefined.userdefined04;
            param.userdefined05 = orderHelperUserdefined.userdefined05;
            param.userdefined08 = orderHelperUserdefined.userdefined08;
            param.userdefined09 = orderHelperUserdefined.userdefined09;
            param.userdefined10 = orderHelperUserdefined.userdefined10;
            param.userdefined11 = orderHelperUserdefined.userdefined11;
            param.userdefined12 = orderHelperUserdefined.userdefined12;
            param.userdefined13 = orderHelperUserdefined.userdefined13;

            // SetOrderAnNto and the carrier-name mapping run after the helper values are assigned,
            // so any field they write by name comes after those values.
            SetOrderAnNto(db, index, param, cfg);

            if (!string.IsNullOrWhiteSpace(erpFieldStr))
            {
                param.SetFiledValue(erpFieldStr, index.dlyCorpName);
            }

            // The userdefine snapshot is taken only after every header write, so the line free
            // fields see the final values of fields 1 to 10; fields 11 to 13 are not included in
            // it.
            param.userdefine = new Dictionary<int, string>
            {
                { 1, param.userdefined01 },
                { 2, param.userdefined02 },
                { 3, param.userdefined03 },
                { 4, param.userdefined04 },
                { 5, param.userdefined05 },
                { 6, param.userdefined06 },
                { 7, param.userdefined07 },
                { 8, param.userdefined08 },
                { 9, param.userdefined09 },
                { 10, param.userdefined10 },
            };
            return param;
            #endregion
        }

        /// <summary>
        /// Acts only for shops of type CloudAntNestOrder. It reads the up-order bill config for
        /// billtype or "11" with type Anxinniao, and its Condition JSON names the header fields
        /// that receive move mode, collection money, contact name, mobile and address; a blank name
        /// skips that value.
        /// </summary>
        protected virtual void SetOrderAnNto(IDataBase db, OrderIndexResult index, ParamSaleOrderAdd orderAdd, RaldalinConfig config)
        {
            if (config.ecshopType != (int)EnumShopType.CloudAntNestOrder)
            {
                return;
            }
            var bllDal = new RaldalinDal();
            var upCfgList = bllDal.GetRaldalinUpOrderBillConfig(db, config, new string[] { billtype, "11" }, (int)EnumUpOrderType.Anxinniao);
            if (upCfgList == null || upCfgList.Count == 0)
            {
                return;
            }
            // Only the first config returned is used, even when several match.
            var upCfg = upCfgList.FirstOrDefault();
            if (upCfg == null || upCfg.Condition.IsNullOrWhiteSpace())
            {
                return;
            }
            var upSetup = upCfg.Condition.ParseFormJson<UpOrderSetup>();
            if (!upSetup.MoveMode.IsNullOrWhiteSpace())
            {
                orderAdd.SetFiledValue(upSetup.MoveMode, index.MoveMode);
            }
            if (!upSetup.CollectionMoney.IsNullOrWhiteSpace())
            {
                // Collection money is converted with ToDecimalIfNull before it is written.
                orderAdd.SetFiledValue(upSetup.CollectionMoney, index.CollectionMoney.ToDecimalIfNull());
            }
            if (!upSetup.ContactsName.IsNullOrWhiteSpace())
            {
                orderAdd.SetFiledValue(upSetup.ContactsName, index.addName);
            }
            if (!upSetup.ContactsMobile.IsNullOrWhiteSpace())
            {
                orderAdd.SetFiledValue(upSetup.ContactsMobile, index.addMobile);
            }
            if (!upSetup.ContactsAdd.IsNullOrWhiteSpace())
            {
                // The contact address is built in the same order as userdefined06 but is not cut
                // to 50 characters here.
                orderAdd.SetFiledValue(upSetup.ContactsAdd, index.addProvince + index.addCity + index.addDistrict + index.addStreet + index.addAddr);
            }
        }

        /// <summary>
        /// 获取明细数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="details"></param>
        /// <param name="userdefine"></param>
        /// <param name="errInfo"></param>
        /// <returns></returns>
        protected virtual List<ParamSaleOrderAddDetail> GetDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<OrderDetailResult> details, Dictionary<int, string> userdefine, out string errInfo)
        {
            // The first item without a product relation or ERP type aborts the whole list,
            // returning null with errInfo set, so a partial list is never returned.
            errInfo = "";
            List<ParamSaleOrderAddDetail> checkinDetails = new List<ParamSaleOrderAddDetail>();
            // Warehouse relations and product relations are each loaded once for all items; inside
            // the loop, products are matched to items by comparing EcShopSkuID as a string with
            // skuId.
            List<RaldalinStorageRelations> raldalinStorages = OrderImportUtil.GetKTypeList(db, cfg, details);
            var raldalinProduct = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, new QueryPtypeParam()
            {
                BtypeId = erpcfg.BTypeId,
                shopID = cfg.shopID,
                skuIds = details.Select(x => x.skuId).ToList(),
                cfg = cfg
            }).ptype.ToEntitiyList<RaldalinProductRelations>();
            // ptypeInfo is created once and shared by all items, and its fields are overwritten
            // per item. When OrderTaxType is 0 or below, its tax is never set and keeps its
            // default.
            PtypeInfo ptypeInfo = null;
            ParamSaleOrderAddDetail param = null;
            var stockInfo = SyncFactory.GetStock(cfg.shopID.ToString());
            foreach (var c in details)
            {
                var proinfo = raldalinProduct.Find(x => x.EcShopSkuID.ToString() == c.skuId);
                if (proinfo == null || string.IsNullOrEmpty(proinfo.ERPType))
                {
                    errInfo = $"商品：【{c.skuName}】未设置商品对应关系";
                    return null;
                }

                if (cfg.OrderTaxType > 0 && ptypeInfo == null)
                {
                    ptypeInfo = new PtypeInfo();
                }
                if (ptypeInfo == null)
                {
                    ptypeInfo = new PtypeInfo();
                }
                if (cfg.OrderTaxType > 0)
                {
                    // With order tax enabled, each product's rate comes from GetOrderTax, which
                    // falls back to the global rate when the product has none.
                    ptypeInfo.tax = GetOrderTax(db, proinfo.ERPType);
                }

                ptypeInfo.traceSalePrice = proinfo.TraceSalePrice;
                // CMOrderTaxHelper derives the unit, quantity, prices, discounts and tax amounts
                // of the line from the item, ptypeInfo, config and product relation.
                var handler = new CMOrderTaxHelper(c, ptypeInfo, cfg, proinfo);
                string strTax = handler.tax.ToString();
                // The warehouse is matched per item, and its KtypeID drives the batch lookup that
                // follows.
                var k = CMOrderImportUtil.GetMatchWarehouseInfo(cfg, erpcfg, proinfo, raldalinStorages, c);

                //获取产品批次信息
                QueryGoodsBatchParam qgBParam = new QueryGoodsBatchParam();
                qgBParam.cfg = cfg;
                qgBParam.ptypeId = proinfo.ERPType;
                qgBParam.ktypeId = k.KtypeID;

                // Batch info for this product and warehouse fills the batch number, date and
                // custom fields of the line, with missing values written as "".
                var goodBatchInfo = stockInfo.GetGoodsBatchInfo(db, qgBParam);
                // detailsign is 1 only when productType converts to 1, and 0 otherwise. The free
                // fields start empty; 11 to 13 stay empty, while the rest are replaced below.
                param = new ParamSaleOrderAddDetail()
                {
                    qtyother = 0,
                    bomtype = "标准BOM",
                    comment = CMOrderImportUtil.SpecialCharactersFilter(handler.comment),
                    usedtype = 1,
                    //配件明细 品名商品
                    pdetail = 0,
                    shelflife = proinfo.ValidityDay ?? "",
                    //自定义1
                    c1usercode = goodBatchInfo.Custom1?.No ?? "",
                    c1fullname = goodBatchInfo.Custom1 ?.Name?? "",
                    //自定义2
                    c2usercode = goodBatchInfo.Custom2?.No ?? "",
                    c2fullname = goodBatchInfo.Custom2?.Name ?? "",
                    //批号
                    blockno = goodBatchInfo?.JobNumber ?? "",
                    ////生产日期
                    prodate = goodBatchInfo ?.UsefulEndDate?? "",
                    //行标志(1:赠送,0:正常) InvoiceType
                    detailsign = (c.productType.ToInt32IfNull() == 1) ? 1 : 0,
                    //自定义3
                    custom3 = goodBatchInfo.Custom3 ?? "",
                    //自定义4
                    custom4 = goodBatchInfo.Custom4 ?? "",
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

                    pusercode = proinfo.ErpProductNo,
                    pfullname = proinfo.ErpProductName,
                    kusercode = k.KUserCode,
                    kfullname = k.KFullName,
                    //单位内码 数量
                    nunit = handler.unitId,
                    //数量
                    qty = handler.qty.ToDecimalIfNull(),
                    //价 单价
                    price = handler.Price,
                    //金额
                    total = handler.Money,
                    //折扣率
                    discount = handler.disCount,
                    //折扣价
                    discountprice = handler.disPrice,
                    //折扣额
                    discounttotal = handler.disMoney,
                    //税率
                    tax = strTax.ToDecimalIfNull(),
                    //价税单价
                    taxprice = handler.TaxedPrice,
                    //价税合计
                    taxtotal = handler.TaxMoney,
                    //含税金额
                    tax_total = handler.TaxedMoney,
                    //核算单价
                    price_unit = handler.MPrice,
                    ////核算折扣单价
                    discountprice_unit = handler.MdisPrice,
                    ////核算含税单价
                    taxprice_unit = handler.MTaxedPrice,
                    //保留销售金额和核算金额
                    pricetracesign = handler.pricetracesign,
                };
                // CMOrderFreeDomHelper computes the line free fields from the config, product, tax
                // helper values, the header userdefine map and the item's custom fields.
                var paramFree = new CMOrderFreeDomHelper(db, cfg, erpcfg, billtype.ToInt32IfNullOrEmpty(), proinfo, handler, userdefine, c.customizeFields, c);
                param.freedom01 = paramFree.FreeDom01;
                param.freedom02 = paramFree.FreeDom02;
                param.freedom03 = paramFree.FreeDom03;
                param.freedom04 = paramFree.FreeDom04;
                param.freedom05 = paramFree.FreeDom05;
                param.freedom06 = paramFree.FreeDom06;
                param.freedom07 = paramFree.FreeDom07;
                param.freedom08 = paramFree.FreeDom08;
                param.freedom09 = paramFree.FreeDom09;
                param.freedom10 = paramFree.FreeDom10;               
                param.freedom14 = paramFree.FreeDom14;
                param.freedom15 = paramFree.FreeDom15;
                param.freedom16 = paramFree.FreeDom16;
                checkinDetails.Add(param);
            }
            return checkinDetails;
        }

        /// <summary>
        /// 生成运费明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="errInfo"></param>
        /// <returns></returns>
        protected virtual ParamSaleOrderAddDetail GetDlyFeeDetialParam(Client.Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg,
         RaldalinConfigErp erpcfg, OrderIndexResult index, out string errInfo)
        {
            // Returns null without an error when extCfg is missing, no freight product code is
            // set, or the freight is 0 or below. An error is raised only when the configured
            // product can no longer be found.
            errInfo = "";
            decimal dlyfee = index.dlyFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyfee <= 0)
            {
                return null;
            }
            var ptypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
            if (ptypeInfo == null)
            {
                errInfo = "运费商品已在ERP中删除，请到单据设置中重新设置";
                return null;
            }

            // The freight line is fixed at quantity 1, unit 1, discount 1 and tax 0, uses the
            // header warehouse, and repeats the fee in its amounts; a fee of 8.50 gives price,
            // total, discountprice, taxprice and tax_total all equal to 8.50.
            ParamSaleOrderAddDetail param = new ParamSaleOrderAddDetail()
            {
                qtyother = 0,
                bomtype = "标准BOM",
                comment = "运费",
                usedtype = 1,
                //配件明细 品名商品
                pdetail = 0,
                //自定义1
                c1usercode = "",
                c1fullname = "",
                //自定义2
                c2usercode = "",
                c2fullname = "",
                //批号
                blockno = "",
                ////生产日期
                prodate = "",
                //行标志(1:赠送,0:正常) InvoiceType
                detailsign = (0 == 1) ? 1 : 0,
                //自定义3
                custom3 = "",
                //自定义4
                custom4 = "",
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
                //货品代码
                pusercode = ptypeInfo.PUserCode,
                //货品名称
                pfullname = ptypeInfo.PFullName,
                //仓库代码
                kusercode = erpcfg.KtypeInfo?.KUserCode,
                //仓库名称
                kfullname = erpcfg.KtypeInfo?.KFullName,
                //单位内码 数量
                nunit = 1,
                //数量
                qty = 1,
                //价 单价
                price = dlyfee.ToDecimalIfNull(),
                //金额
                total = dlyfee.ToDecimalIfNull(),
                //折扣率
                discount = 1,
                //折扣价
                discountprice = dlyfee,
                //折扣额
                discounttotal = dlyfee,
                //税率
                tax = 0,
                //价税单价
                taxprice = dlyfee,
                //价税合计
                taxtotal = 0,
                //含税金额
                tax_total = dlyfee,
                //核算单价
                price_unit = 0,
                ////核算折扣单价
                discountprice_unit = 0,
                ////核算含税单价
                taxprice_unit = 0,
            };
            return param;
        }

        /// <summary>
        /// A product tax of 0 counts as not set and falls back to the allrate value in
        /// T_GBL_SysDataCW, or to 0 when that row is absent, so a product whose rate is truly 0
        /// also gets the global rate.
        /// </summary>
        public override decimal GetOrderTax(IDataBase db, string typeId)
        {
            // The parameter is bound on the shared database object before the query; both queries
            // below run on that same object.
            db.AddInParam("typeId", typeId);
            var tax = db.GetDecimal("select tax from ptype where typeid=@typeId");
            if (tax == 0)
            {
                return db.GetDecimal("select ISNULL((select top 1  subValue from T_GBL_SysDataCW where SubName='allrate'),0) as allrate");
            }
            else
            {
                return tax;
            }
        }

        /// <summary>
        /// Returns two tables. ErpDt holds the lines of the ERP bill with vchtype 151, grouped by
        /// product and gift sign, with the quantity already recorded on the e-shop side subtracted;
        /// ecdt holds the e-shop items whose erpQty is still below qty.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            #region ERP查询
            // Remaining quantity is toqty minus the summed erpQty; ERP qty 5 with 3 recorded gives
            // 2, while 5 recorded gives 0 and the row is dropped by qty>0. Recorded quantities are
            // matched on SKU, owner and gift sign.
            string sql = @"
                select * from (
                    select 
                        o.Number as ErpOrderId,
                        o.PtypeId,
                        (o.toqty-ISNULL(c.erpQty, 0)) as Qty,
                        b.rec as Pid,
                        q.EcShopSkuID,
                        o.IsGift,
                        q.OwnerID,
                        0 as itemID
                    from(
                        select a.PtypeId,a.DetailSign as IsGift,a.vchcode,b.Number,SUM(toqty) as toqty
                        from BakDlyOrder a
                        left JOIN DlyNdxOrder b on  a.vchcode=b.vchcode and b.vchtype='151'
                        where b.Number=@erpBillcode or b.UserDefined03=@erpBillcode
                        group by a.PtypeId,a.DetailSign,a.vchcode,b.Number
                    ) o
                    left join ptype b on  o.PtypeId=b.typeid
                    left join RaldalinProductRelations q on b.rec=q.ErpProductID  and q.shopID=@shopId
                    left join(
                        select goodsID, goodsOwnerID, goodsType, SUM(erpQty) as erpQty
                        from RaldalinNewOrderItems
                        where orderID = @orderId and shopID = @shopID
                        group by goodsID,goodsOwnerID,goodsType
                    ) c on c.goodsID = q.EcShopSkuID and c.goodsOwnerID = q.OwnerID and c.goodsType = o.IsGift
                ) y where qty>0;";

            #endregion 
            // The second statement is appended so a single GetDataSet returns both result sets,
            // and Tables[0] and Tables[1] rely on this order.
            sql = sql + " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var resultDs = db.GetDataSet(sql);
            OrderCallBackParam info = new OrderCallBackParam()
            {
                ErpDt = resultDs.Tables[0],
                ecdt = resultDs.Tables[1],
            };

            #region 整合赠品
            // ErpDt is reset to a copy taken before GetOrderItemsM2 runs, so the caller gets the
            // ERP rows as queried, whatever that helper does with info.
            var dt = resultDs.Tables[0].Copy();
            info.ecdt = OrderCallBackUtil.GetOrderItemsM2(info);
            info.ErpDt = dt;
            #endregion
            return info;
        }



    }
}
