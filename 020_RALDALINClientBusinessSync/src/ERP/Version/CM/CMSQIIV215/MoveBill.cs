/*
 * Imports a RALDALIN move bill into the CM ERP as a transfer order, then records the outcome as a
 * move-bill relation. AddErpMoveBill drives the flow. It resolves the ERP settings and the
 * customer's btype, builds the header with GetIndexParam and the lines with GetDetialParam, then
 * posts through the CMSQ API. GetIndexParam calls ExistsBill to refuse a number the ERP already
 * has. One IDataBase handle is passed through every step. Every outcome except a duplicate is
 * written through AddMoveBillRelation: status 1 for success, 2 for a rejected bill, 3 for an
 * exception.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    /// <summary>
    /// Description: <see cref="IMoveBill"/>
    /// </summary>
    public class MoveBill : IMoveBill
    {
        /// <summary>
        /// 单据类型编号
        /// </summary>
        public const string billType = "21";

        /// <summary>
        /// 查询单据是否已经导入，（根据云网订单单号进行比对）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"> 21表示其他入库单</param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode,string billType)
        {
            // A row matches when Number or UserDefined03 equals billCode and VchType equals the
            // passed type; the billType parameter hides the class constant. GetIndexParam also
            // writes the number into userdefined03, so a bill posted through this class is found
            // by either column.
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            return db.GetDataTable(
                "select Number from DlyNdx where (Number=@Number or UserDefined03=@Number) and VchType=@VchType");
        }

        /// <summary>
        /// Sets code 1 only at the end of a full success and code 2 only for a duplicate number.
        /// Every other failure leaves code as constructed and puts the reason in message.
        /// </summary>
        public override AddErpMoveBillResult AddErpMoveBill(RaldalinConfig cfg,int JobbatchId,MoveBillIndexResult bill)
        {
            AddErpMoveBillResult result = new AddErpMoveBillResult();
            global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinOtherBillDal ctd = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinOtherBillDal();
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                OrderImportUtil.getErpMoveBillNumber(bill.moveBillNo, cfg.shopID);
                #region 获得ERP配置信息
                // A null config throws a BusinessException. The general catch below turns it into
                // a status-3 relation whose message carries the generic prefix.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    throw new BusinessException("基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", -1);
                }
                // The btype is looked up by the bill's customerID. When none is mapped, the btype
                // configured as erpcfg.BTypeId is used instead.
                BtypeInfo btype = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, bill.customerID);
                if (btype == null)
                {
                    btype = CustomerMemberRouter.GetBtypeInfoByBTypeID(db, cfg, erpcfg.BTypeId);
                }
                // erpcfg is replaced by a per-bill config derived from the btype and the bill. The
                // header and line builders read their warehouse, employee and department values
                // from this result.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, bill);
                #endregion
                ParamTransferOrderAdd index = GetIndexParam(db, cfg, erpcfg, bill);
                // A null header means ExistsBill found the number. The method returns code 2
                // without writing any relation row.
                if (index == null)
                {
                    result.message = "erp中已存在相同的订单号的订单";
                    result.code = 2;

                    return result;
                }
                string errInfo = "";
                // GetDetialParam stops at the first line it cannot map and returns null with
                // errInfo set. Because of the check below, a partial line list never reaches the
                // API.
                index.detail = GetDetialParam(db, cfg, erpcfg, bill.moveBillItems,index.userdefine, out errInfo);

                if (!string.IsNullOrEmpty(errInfo))
                {
                    result.message = errInfo;
                    ctd.AddMoveBillRelation(db, cfg.shopID, bill, 2, result.message, "0");
                    return result;
                }

                RENMETRAApiHelper apiHelper = new RENMETRAApiHelper();
                CMSQAPI api = apiHelper.GetCMSQSDK(db, cfg);

                int action = 6;
                var apiResult = api.BuyTransferOrderAdd(index, action);
                // A positive code is taken as the new ERP bill id. A null result, zero or a
                // negative code is a failure whose message joins the API message with each
                // response errormessage, separated by commas.
                if (apiResult == null || apiResult.code <= 0)
                {
                    result.message = $"调拨单导入失败，失败信息:{apiResult?.message},API返回信息：{apiResult?.response?.Select(i => i.errormessage).ToJoinString(',')}";
                    ctd.AddMoveBillRelation(db, cfg.shopID, bill, 2, result.message, "0");
                    return result;
                }
                int orderId = apiResult.code;
                // The id returned by the API is used to read back the ERP bill number stored in
                // erpBillNo.
                string errorOrderNo = new Order().GetErpOrderNoById(db, orderId);

                // The success relation is written only after the ERP accepted the bill. If the
                // write fails, the ERP bill already exists, yet the result returns without code 1
                // or erpBillId.
                if (!ctd.AddMoveBillRelation(db, cfg.shopID, bill, 1, "", ""))
                {
                    result.message = "添加关联关系失败";
                    return result;
                }
                result.erpBillId = orderId.ToString();
                result.erpBillNo = errorOrderNo;
            }
            catch (CMSQAPIException ex)
            {
                result.message = $"财贸API插件未配置正确,异常原因：{ex.Message}";
                ctd.AddMoveBillRelation(db, cfg.shopID, bill, 3, result.message, "0");
                return result;
            }
            catch (Exception ex)
            {
                string errordesc = "导入销售单引发异常:";
                // Only a direct InnerException of exactly CMSQAPIException changes the prefix,
                // because the type comparison does not match subclasses.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(CMSQAPIException))
                {
                    errordesc = "财贸API插件未配置正确:";
                }
                result.message = errordesc + ex.Message;
                ctd.AddMoveBillRelation(db, cfg.shopID, bill, 3, result.message, "0");
                // Only this general path writes a log; a CMSQAPIException caught above returns
                // without logging.
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "CM下载调拨单异常";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteTraceLog(ex);
                logger.WriteLog();
                return result;
            }
            // Reached only after a successful post; every failure returns earlier with its own
            // message.
            result.code = 1;
            result.message = "导入订单成功";

            return result;
        }

        #region 生成接口

        /// <summary>
        /// 组合主单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        protected virtual ParamTransferOrderAdd GetIndexParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, MoveBillIndexResult index,string ErpOrderNo = "")
        {

            // 订单编号
            string number = ErpOrderNo;
            // An explicit ErpOrderNo takes precedence. AddErpMoveBill never passes one, so on that
            // path the number is always generated from moveBillNo and the shop.
            if (string.IsNullOrEmpty(number)) { number = OrderImportUtil.getErpMoveBillNumber(index.moveBillNo, cfg.shopID); }
            DataTable dt = ExistsBill(db, number, billType);
            // Any matching row marks the bill as already imported. The caller treats the null as a
            // duplicate.
            if (dt != null && dt.Rows.Count > 0)
            {
                return null;
            }


            #region 订单信息
            // The remark is cut to 250 characters before special characters are filtered out for
            // the summary.
            string remark = OrderImportUtil.SubOrderCommentLength(index.remark, 250);
            // A missing createTime falls back to the current time. The same yyyy-MM-dd string
            // fills both date and LogOnDate.
            string date = index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
            // The header carries no money: totals, settlements and the btype fields stay zero or
            // empty. The source warehouse goes in kusercode2/kfullname2 from KtypeInfo and the
            // target in kusercode/kfullname from KtypeInfo2, matching the line fields.
            ParamTransferOrderAdd order = new ParamTransferOrderAdd()
            {
                //订单跟踪号
                userdefined03 = $"{number}",
                date = date,
                number = number,
                summary = CMOrderImportUtil.SpecialCharactersFilter(remark),
                busercode = "",
                bfullname = "",
                settlebusercode = "",
                settlebfullname = "",
                kusercode2 = erpcfg.KtypeInfo?.KUserCode,
                kfullname2 = erpcfg.KtypeInfo?.KFullName,
                kusercode = erpcfg.KtypeInfo2?.KUserCode,
                kfullname = erpcfg.KtypeInfo2?.KFullName,
                efullname = erpcfg.EtypeInfo?.EFullName,
                eusercode = erpcfg.EtypeInfo?.EUserCode,
                dfullname = erpcfg.DtypeInfo?.DFullName ?? "",
                dusercode = erpcfg.DtypeInfo?.DUserCode ?? "",
                settle = new List<ParamSetle>(),
                dtotal = 0,
                inputno = erpcfg.EtypeInfo?.EFullName,
                difatypename = "",
                billtype = 0,
                LogOnDate = date,
                musercode = "",
                mfullname = "",
                billtotal = 0,
                gatheringdate = "",
                userdefined01 = "",
                userdefined02 = "",
                userdefined04 = "",
                userdefined05 = "",
                userdefined06 = "",
                userdefined07 = "",
                userdefined08 = "",
                userdefined09 = "",
                userdefined10 = "",
                userdefined11 = "",
                userdefined12 = "",
                userdefined13 = "",
                nsetcost = 0
            };
            // The map takes the values of userdefined01 to userdefined10 as they are at this
            // moment; slots 11 to 13 are left out. Reassigning a field later does not change the
            // map, which is passed on to GetDetialParam.
            order.userdefine = new Dictionary<int, string>
            {
                {1,order.userdefined01 },{2,order.userdefined02},{3,order.userdefined03},{4,order.userdefined04},{5,order.userdefined05},{6,order.userdefined06},{7,order.userdefined07},{8,order.userdefined08},{9,order.userdefined09},{10,order.userdefined10}
            };
            #endregion

            return order;
        }

        /// <summary>
        /// 组合详单数据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <param name="errInfo"></param>
        /// <returns></returns>
        protected virtual List<ParamTransferOrderAddDetail> GetDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<MoveBillDetailResult> details, Dictionary<int, string> userdefine, out string errInfo)
        {
            // An empty errInfo is how the caller recognises success, so it is cleared before any
            // lookup.
            errInfo = "";
            List<ParamTransferOrderAddDetail> list = new List<ParamTransferOrderAddDetail>();

            #region 查询商品对应关系
            // Source and target warehouse ids are collected per line, duplicates included, and
            // resolved in two batch lookups rather than once per line.
            List<string> outskuIDs = details.Select(s => s.outWareHouseID).ToList();
            List<string> inskuIDs = details.Select(s => s.inWareHouseID).ToList();
            List<RaldalinStorageRelations> outkTypeList = OrderImportUtil.GetKTypeList(db, cfg, outskuIDs);
            List<RaldalinStorageRelations> inkTypeList = OrderImportUtil.GetKTypeList(db, cfg, inskuIDs);
            // Product relations for all lines are fetched at once. Each line is matched below by
            // comparing EcShopSkuID as a string with skuID.
            var relations = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            List<RaldalinProductRelations> ProductRelations = relations.ptype.ToEntitiyList<RaldalinProductRelations>();
            #endregion

            #region 获取CM商品明细
            PtypeInfo productInfo = null;
            ParamTransferOrderAddDetail Item = null;
            IStock stock = SyncFactory.GetStock(cfg.shopID.ToString());
            #endregion

            foreach (var detailsItem in details)
            {


                // 商品
                RaldalinProductRelations goodsRelation = ProductRelations.Find(x => x.EcShopSkuID.ToString() == detailsItem.skuID);
                // The first line with no relation or an empty ERPType aborts the whole bill. Null
                // is returned and the product name is reported, so no partial list is built.
                if (goodsRelation == null || string.IsNullOrEmpty(goodsRelation.ERPType))
                {
                    errInfo = $"商品：【{detailsItem.skuName}】未设置商品对应关系";
                    return null;
                }

                #region 商品税率处理
                // One PtypeInfo instance is created on the first line and reused for every later
                // line. Its tax is refreshed per line only when OrderTaxType is positive.
                bool isNeedTax = cfg.OrderTaxType > 0;
                if (isNeedTax)
                {
                    if (productInfo == null || productInfo == null) { productInfo = new PtypeInfo(); }
                }
                else
                {
                    // 不使用商品信息表中的销项税率
                    if (productInfo == null) { productInfo = new PtypeInfo(); }
                }
                if (cfg.OrderTaxType > 0)
                {
                    productInfo.tax = new Order().GetOrderTax(db, goodsRelation.ERPType);
                }
                productInfo.traceSalePrice = goodsRelation.TraceSalePrice;
                #endregion

                //仓库对应：CM调拨单中 仓库和仓位不能相同；否则会导致其他的问题
                if (!OrderImportUtil.isMatchWarehouse(cfg)) { errInfo = "移库单同步必须开启自动匹配仓库"; return null; }
                // The check above reads only cfg, so it gives the same result on every line. The
                // source warehouse is resolved from outkTypeList by outWareHouseID and the target
                // from inkTypeList by inWareHouseID.
                RaldalinStorageRelations kTypeInfo = OrderImportUtil.GetKTypeInfo(cfg, erpcfg, outkTypeList, detailsItem.outWareHouseID);

                RaldalinStorageRelations kTypeInfoIn = OrderImportUtil.GetKTypeInfoIn(cfg, erpcfg, inkTypeList, detailsItem.inWareHouseID);
                #region 批次情况
                // Batch data is queried by ERP product and source warehouse. When no batch comes
                // back, every batch-derived field below falls back to an empty string.
                QueryGoodsBatchParam queryParam = new QueryGoodsBatchParam() { cfg = cfg, ptypeId = goodsRelation.ERPType, ktypeId = kTypeInfo.ERPType };
                GoodsBatchQuery batch = stock.GetGoodsBatchInfo(db, queryParam);
                #endregion
                // A line carries quantity only: prices, totals and taxes are zero and discount is
                // 1. A missing qty becomes 0. For example, a line with qty 5 becomes qty 5 with
                // price 0 and total 0.
                Item = new ParamTransferOrderAddDetail()
                {
                    qtyother = 0,
                    blockno = batch?.JobNumber ?? "",// 批次号
                    prodate = batch?.UsefulEndDate ?? "",//生产日期
                    comment = CMOrderImportUtil.SpecialCharactersFilter(detailsItem.remark), //备注
                    usedtype = 1,//使用类型
                    pdetail = 0, //是否组合赠品
                    detailsign = 0, //是否买赠，0为非赠品
                    serialno = new List<ParamSerialNo>(),
                    c1usercode = batch?.Custom1?.No ?? "",
                    c1fullname = batch?.Custom1?.Name ?? "",
                    c2usercode = batch?.Custom2?.No ?? "",
                    c2fullname = batch?.Custom2?.Name ?? "",
                    billunit = "",
                    custom3 = batch?.Custom3 ?? "",
                    custom4 = batch?.Custom4 ?? "",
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
                    pusercode = goodsRelation.ErpProductNo,
                    pfullname = goodsRelation.ErpProductName,
                    kusercode2 = kTypeInfo.ErpStorageNo,
                    kfullname2 = kTypeInfo.ErpStorageName,
                    kusercode = kTypeInfoIn.ErpStorageNo,
                    kfullname = kTypeInfoIn.ErpStorageName,
                    nunit = 1,
                    qty = detailsItem.qty.ToDecimalIfNull(0),
                    price = 0,
                    total = 0,
                    discount = 1,
                    discountprice = 0,
                    discounttotal = 0,
                    tax = 0,
                    taxprice = 0,
                    taxtotal = 0,
                    tax_total = 0,
                    price_unit = 0,
                    discountprice_unit = 0,
                    taxprice_unit = 0,
                };
                list.Add(Item);
            }

            // An empty details list yields an empty list with errInfo still empty, so the caller
            // posts a header with no lines.
            return list;
        }
        #endregion

    }
}
