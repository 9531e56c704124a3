/*
 * Imports web-store sales orders and returns into the ERP by building bill parameter objects and
 * passing them to an ERP SDK client, and cancels or closes sales bills through the same client.
 * addErpOrder and addErpReturnedOrder follow the same sequence: load the shop's ERP settings,
 * resolve the customer, build a bill header, attach detail rows, save through the SDK, write a
 * local record, then log. A failure along the way becomes a log entry and the string "0"; success
 * returns "1". VchType, returnedBilltype, saleDraft, ExistsBill, isPassBill and GetPtypeCostPrice
 * are not declared here and come from the base order class. The database handle from getCurrentDB
 * is passed through every step.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.CodeHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.ErpAPI;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.SymeVia.Result;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SymeVia.H3V166
{
    /// <summary>
    /// Sales-order and return import for this ERP edition. Orders and returns are sent through the
    /// SymeVia SDK, not by writing bill tables directly, and every result path is logged to the
    /// order or return log.
    /// </summary>
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Order
    {
        /// <summary>
        /// 导入订单到ERP
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // Created before the try block so both catch handlers can write a failure entry with
            // the same log object.
            var log = new RALDALINOrderLogDal();
            var db = getCurrentDB(cfg);
            try
            {
                // A null result means the shop's basic ERP settings are missing. The order is then
                // rejected unless it already exists in the ERP.
                var erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                if (erpCfg == null)
                {
                    // With no settings, the bill number is generated from the order ID and shop to
                    // check whether an earlier run already imported the order.
                    string hmErpNo = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    //查询ERP是否存在
                    var tb = ExistsBill(db, hmErpNo, VchType);
                    if ((tb != null && tb.Rows.Count > 0))
                    {
                        // An already-imported order returns an empty string. That is neither "1"
                        // nor "0", and no log entry is written on this path.
                        return "";
                    }
                    throw new BusinessException("基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置");
                }

                //散户
                var BTypeInfo = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                // Uses the configured default customer when no member customer is mapped, or when
                // the mapped BtypeID is empty.
                string btypeId = BTypeInfo == null || String.IsNullOrEmpty(BTypeInfo.BtypeID)
                    ? erpCfg.BTypeId
                    : BTypeInfo.BtypeID;
                erpCfg.BTypeId = btypeId;
                // A VIP card ID of 0 is used when no customer record was found.
                erpCfg.VipCardID = BTypeInfo == null ? 0 : BTypeInfo.VipCardID.ToInt32IfNull(0);

                // Runs after BTypeId and VipCardID are set, so the helper sees the resolved
                // customer. Its result replaces erpCfg for all later steps.
                erpCfg = OrderImportUtil.GetOrderErpCfg(db, erpCfg, BTypeInfo, cfg, order);

                var orderIndex = GetOrderIndex(db, cfg, erpCfg, order, ErpOrderNo);
                // Passes 0 as the row offset, so detail colrowno values start at 0.
                orderIndex.details = GetOrderDetail(db, cfg, erpCfg, order.orderItems, order.createTime.ToDateTimeIfNull(), 0);

                // Whether the saved bill is posted automatically depends on isPassBill(cfg). The
                // same flag controls whether cost prices are looked up in GetOrderDetail.
                orderIndex.IsAutoPass = isPassBill(cfg);

                SymeViaBaseResult<List<SymeViaBillAddResult>> result = new SymeViaSDKHelper().GetSymeViaSDK(db, cfg).SaveSaleBill(orderIndex);
                // Failure is checked at two levels: the response envelope (null, unsuccessful or
                // empty data), and then the first bill result inside it.
                if (result == null || !result.success || result.data == null || result.data.FirstOrDefault() == null)
                {
                    throw new BusinessException(result?.message ?? "辉煌星河专版保存销售单失败");
                }
                SymeViaBillAddResult dataResult = result.data.FirstOrDefault();
                if (!dataResult.Success)
                {
                    throw new BusinessException(dataResult?.Message ?? "辉煌星河专版保存销售单失败");
                }
                //写入关系关系
                var raldalinOrderDal = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinOrderDal();
                // The order-to-bill relation is written only after the SDK save succeeded. If it
                // fails, the bill already exists in the ERP, but the order is still logged as
                // failed.
                if (!raldalinOrderDal.addRelation(db, cfg.shopID, order, ErpOrderNo))
                {
                    throw new BusinessException("订单导入失败", -1);
                }
                // Code -999 marks a bill that was saved but failed review or posting. It is still
                // logged with the Success number, and the ERP message is appended.
                if (dataResult.Code == -999)
                {
                    //保存单据正常，单审核单过账异常（6246327），订单导入异常，但英雄版ERP会把订单保存成功
                    log.addLog(cfg.shopID, JobbatchId, order, "导入订单成功，但过账失败：" + dataResult.Message, (int)EnumPullOrderErrorNumber.Success, ErpOrderNo, db);
                }
                else
                {
                    //写入操作日志 导单成功
                    log.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", (int)EnumPullOrderErrorNumber.Success, ErpOrderNo, db);
                }

                return "1";
            }
            catch (BusinessException ex)
            {
                // Every BusinessException is logged with NormalOperateFail and ERP number "0",
                // whatever code the exception carries.
                log.addLog(cfg.shopID, JobbatchId, order, ex.Message, (int)EnumPullOrderErrorNumber.NormalOperateFail, "0", db);
                return "0";
            }
            catch (Exception ex)
            {
                // Other exceptions are logged with the Exception number and a prefix in front of
                // their message.
                log.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, (int)EnumPullOrderErrorNumber.Exception, "0", db);
                return "0";
            }
        }

        /// <summary>
        /// Builds the sales bill header from the order and the resolved ERP settings. Detail rows
        /// are attached separately by the caller.
        /// </summary>
        private SymeViaBillAddParam GetOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            var info = new SymeViaBillAddParam();
            string orderNo = ErpOrderNo;
            // An empty ErpOrderNo falls back to the number generated from the order ID and shop.
            // addErpOrder uses the same rule for its duplicate check.
            if (String.IsNullOrEmpty(ErpOrderNo))
            {
                orderNo = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // When a bill with this number and type already exists, its Vchcode is copied onto the
            // parameter. Otherwise Vchcode keeps its default value.
            DataTable dt = ExistsBill(db, orderNo, VchType);
            if (dt != null && dt.Rows.Count > 0)
            {
                info.Vchcode = dt.Rows[0]["Vchcode"].ToInt32IfNull();
            }
            // The summary comes from the configured order comment, cut to 255 characters. The
            // buyer's memo goes into Comment, also limited to 255.
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            info.Date = index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd");
            info.Number = orderNo;
            info.VchType = VchType;
            info.Summary = comment;
            info.Comment = OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255); //备注
            info.BTypeId = erpcfg.BTypeId;
            // The gathering customer comes from BTypeId2 here. The return header uses BTypeId for
            // both fields.
            info.gatherbtypeid = erpcfg.BTypeId2;
            info.zctypeid = "";
            info.ETypeId = erpcfg.ETypeId;
            info.KTypeId = erpcfg.KTypeId;
            info.KTypeId2 = "";
            info.Atypeid = "";
            info.ifcheck = "";
            info.checke = "";
            info.Period = "0";
            info.accounte = "";
            info.inputno = erpcfg.ETypeId;
            info.szPostNo = "00000";
            info.draft = saleDraft;
            info.redword = "F";
            info.nAttach = 0;
            info.nBillType = 0;
            // Uses the delivery time as the gathering date, or the current date when the delivery
            // time is null or empty.
            info.szGatheringDate = index.DeliveryTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd");
            info.DeptID = erpcfg.DTypeId;
            info.PRTypeid = "";
            info.VchtypeState = 2;
            info.VIPCardID = erpcfg.VipCardID; //会员卡
            // Sales bills send a VIP discount of 100. Return bills send 0.
            info.VIPDisCount = 100; //会员卡折扣
            info.DefDiscount = 0; //优惠金额
            // The bill total is computed by HHOrderIndexHelper from the order and settings, not
            // summed from the detail rows here.
            var orderIndexHelper = new HHOrderIndexHelper(cfg, erpcfg, index);
            decimal total = orderIndexHelper.total;
            info.nTotal = total;
            info.SaveCardID = erpcfg.VipCardID;
            info.guid = Guid.NewGuid().ToString();
            info.fctypeid = "00001";
            info.fcrate = 1;
            // Null address parts become empty strings, so the province and city fields and the
            // joined address never contain null.
            string province = index.addProvince ?? "";
            string city = index.addCity ?? "";
            string district = index.addDistrict ?? "";
            string street = index.addStreet ?? "";
            string addr = index.addAddr ?? "";
            info.province = province;
            info.city = city;
            // The district is cut to 50 characters for the region field.
            info.region = OrderImportUtil.SubOrderCommentLength(district, 50);
            // Parts are joined with two spaces. For example, province "A", city "B" and the other
            // three parts empty give "A  B" followed by six spaces; the result is then cut to 255
            // characters.
            string fullAddress = province + "  " + city + "  " + district + "  " + street + "  " + addr;
            info.address = OrderImportUtil.SubOrderCommentLength(fullAddress, 255);
            // The receiver's name and mobile are sent as the customer contact, or as empty strings
            // when missing.
            info.btypeholder = index.addName ?? "";
            info.btypetel = index.addMobile ?? "";
            return info;
        }

        /// <summary>
        /// Builds one ERP detail row per order line. lastTimeColRowNum offsets colrowno so rows can
        /// continue numbering after an earlier batch.
        /// </summary>
        private List<SymeViaBillAddParamDetail> GetOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<OrderDetailResult> details, DateTime BillDate, int lastTimeColRowNum = 0)
        {
            // An order without lines is rejected before any lookups run.
            if (details == null || !details.Any())
            {
                throw new BusinessException("订单明细不能为空");
            }
            bool IsPassBill = isPassBill(cfg);
            // Warehouse and product mappings are loaded once for all lines before the loop, not
            // once per line.
            var KTypeList = OrderImportUtil.GetKTypeList(db, cfg, details);
            var Ptypes = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var stock = SyncFactory.GetStock(cfg.shopID.ToString());
            var detailList = new List<SymeViaBillAddParamDetail>();
            for (var i = 0; i < details.Count; i++)
            {
                var info = new SymeViaBillAddParamDetail();
                // Looks up the product row by the line's SKU ID. When several rows match, the
                // first one is used.
                var ptypeFilterRow = Ptypes.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                string ptypeId = ptypeFilterRow == null || ptypeFilterRow.Rows.Count == 0 ? "" : ptypeFilterRow.Rows[0]["ptypeid"].ToString();
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" ||
                    ptypeId == "-2"/*-1是此编码找不到ERP产品，-2是此编码在ERP中有相应的多个编码，无法确认，因此终止转单*/)
                {
                    // A line with no usable product mapping stops the whole order, because the
                    // exception leaves the loop and no rows are returned.
                    throw new BusinessException("商品：【" + details[i].skuName + "】未设置商品对应关系");
                }
                // The product row also supplies the cost mode for the cost-price lookup and the
                // tax rate that HHOrderTaxHelper uses.
                var costPriceMode = ptypeFilterRow.Rows[0]["costMode"].ToString().ToInt32IfNull();
                decimal ptypeTax = ptypeFilterRow.Rows[0]["tax"].ToString().ToDecimalIfNull();
                // HHOrderTaxHelper supplies quantities, prices, discounts, taxes, unit data and
                // the line comment for this row.
                var detailHelper = new HHOrderTaxHelper(ptypeId, details[i], ptypeTax, cfg, Ptypes.ptypeUnits);

                info.szrowid = i;
                // Example: with lastTimeColRowNum 3, the first line gets colrowno 3 and the second
                // gets 4, while szrowid stays 0 and 1.
                info.colrowno = (lastTimeColRowNum + i);
                info.AtypeId = "0000100001";
                info.BTypeId = erpcfg.BTypeId;
                info.ETypeId = erpcfg.ETypeId;

                // The warehouse is chosen per line from its StorageId, using the preloaded
                // warehouse list and the settings.
                string ktypeId = OrderImportUtil.GetKType(cfg, erpcfg, KTypeList, details[i].StorageId);

                info.KtypeId = ktypeId;
                info.KtypeId2 = "";
                info.kwtypeid = "";
                info.PtypeId = ptypeId;

                info.qty = detailHelper.qty;
                info.discount = detailHelper.disCount; //单笔折扣
                info.discountprice = detailHelper.disPrice; //折后价格

                decimal num = detailHelper.qty.ToDecimalIfNull();
                //成本价  分散注释功能开启时，按商品参数来决定获取方式，需要即时获取时就按商品价格来算,否则直接赋0
                decimal costPrice = IsPassBill ? GetPtypeCostPrice(db, ptypeId, num, ktypeId, costPriceMode) : decimal.Zero;
                //成本金额
                decimal costTotal = (costPrice * num).ToKeepDecimalPlaces(2);

                info.costtotal = costTotal;
                info.costprice = costPrice;

                var gbp = new QueryGoodsBatchParam() { cfg = cfg, ptypeId = ptypeId, ktypeId = ktypeId };
                // Batch data (job number, batch ID, production and expiry dates) is fetched per
                // product and warehouse pair, using the row's warehouse.
                var GoodsResult = stock.GetGoodsBatchInfo(db, gbp);
                info.blockno = GoodsResult.JobNumber;
                info.goodsorderid = String.IsNullOrEmpty(GoodsResult.GoodsOrderID) ? "0" : GoodsResult.GoodsOrderID;  //GoodsOrderID为空会导致审核报错
                info.price = detailHelper.Price;
                info.total = detailHelper.Money;
                info.prodate = GoodsResult.OutFactoryDate;
                info.taxprice = detailHelper.TaxedPrice;
                info.taxtotal = detailHelper.TaxMoney;
                info.tax = detailHelper.tax;
                info.date = BillDate.ToString("yyyy-MM-dd");
                info.usedtype = "1";
                info.period = "0";
                info.tax_total = detailHelper.TaxedMoney;
                info.discounttotal = detailHelper.disMoney;
                info.dassqty = detailHelper.MQty;
                info.dassprice = detailHelper.MPrice;
                info.dassdiscountprice = detailHelper.MdisPrice;
                info.dasstaxprice = detailHelper.MTaxedPrice;
                info.dunitrate = detailHelper.unitRate;
                info.ncostmode = "0";
                info.unit = detailHelper.unitId;
                info.OrderCode = "";
                info.OrderVchtype = "0";
                info.dInvoceTotal = "0";
                info.DeptID = "00001";
                info.RetailPrice = detailHelper.RetailPrice;
                info.nPstatus = detailHelper.nPstatus;
                // The staff and salesperson codes are taken from the mapped product row, not from
                // the settings.
                info.pgManCode = ptypeFilterRow.Rows[0]["pgManCode"].ToString(); //员工ID
                info.PjobManCode = ptypeFilterRow.Rows[0]["PjobManCode"].ToString(); //业务员编码
                info.ndlyorder = i.ToString();
                info.UsefulEndDate = GoodsResult.UsefulEndDate;
                info.GoodsBatchID = GoodsResult.GoodsBatchID;
                // The helper's unit barcode is used when it is present. Otherwise the product
                // row's barCode is used.
                string barcode = detailHelper.UBarCode.ToStringIfNull(ptypeFilterRow.Rows[0]["barCode"].ToString());
                info.szUbarcode = barcode;  //销售退货单明细传送主条码不成功问题
                info.fctypeid = "00001";
                info.fcrate = 1;
                // The foreign-currency total on sales rows is the pre-tax Money. Return rows use
                // TaxedMoney instead.
                info.fctotal = detailHelper.Money;
                info.Comment = OrderImportUtil.SubOrderCommentLength(detailHelper.comment, 255);
                detailList.Add(info);
            }
            return detailList;
        }

        /// <summary>
        /// 导入退货单到ERP
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="returnedOrder"></param>
        /// <returns></returns>
        public override string addErpReturnedOrder(RaldalinConfig cfg, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // Created before the try block so both catch handlers can log against the return.
            var log = new RaldalinReturnedOrderDal();
            var db = getCurrentDB(cfg);
            try
            {
                var erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                if (erpCfg == null)
                {
                    // Unlike addErpOrder, missing settings are always an error here, even if the
                    // return was already imported. The error code GetErpConfigFail is kept when it
                    // is logged.
                    throw new BusinessException("基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)EnumPullReturnedOrderErrorNumber.GetErpConfigFail);
                }

                // The customer is resolved from the return's user ID through CustomerMemberRouter,
                // falling back to the default customer in the same way as orders.
                var BTypeInfo = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, cfg, returnedOrder.userID);
                string btypeId = BTypeInfo == null || String.IsNullOrEmpty(BTypeInfo.BtypeID)
                    ? erpCfg.BTypeId
                    : BTypeInfo.BtypeID;
                erpCfg.BTypeId = btypeId;
                erpCfg.VipCardID = BTypeInfo == null ? 0 : BTypeInfo.VipCardID.ToInt32IfNull(0);

                erpCfg = OrderImportUtil.GetOrderErpCfg(db, erpCfg, BTypeInfo, cfg, returnedOrder);
                var orderIndex = GetReturnedOrderIndex(db, cfg, erpCfg, returnedOrder);
                // Detail rows are numbered from 0, and each row gets the bill's creation date.
                orderIndex.details = GetReturnedOrderDetail(db, cfg, erpCfg, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull());
                //退货单需要退款成功审核才能过账
                orderIndex.IsAutoPass = false;

                SymeViaBaseResult<List<SymeViaBillAddResult>> result = new SymeViaSDKHelper().GetSymeViaSDK(db, cfg).SaveReturnBill(orderIndex);
                if (result == null || !result.success || result.data == null || result.data.FirstOrDefault() == null)
                {
                    throw new BusinessException(result?.message ?? "辉煌星河专版保存退货单失败");
                }
                SymeViaBillAddResult dataResult = result.data.FirstOrDefault();
                if (!dataResult.Success)
                {
                    throw new BusinessException(dataResult?.Message ?? "辉煌星河专版保存退货单失败");
                }
                //写入记录临时表
                if (!log.AddReturned(db, cfg.shopID, returnedOrder, ""))
                {
                    throw new BusinessException("导入退货单记录临时表出错", (int)EnumPullReturnedOrderErrorNumber.NormalOperateFail);
                }

                // Code -999 has the same meaning as for orders: the bill was saved but not posted.
                // It is still logged as Success.
                if (dataResult.Code == -999)
                {
                    //保存单据正常，单审核单过账异常（6246327），订单导入异常，但英雄版ERP会把订单保存成功
                    log.AddReturnedLog(cfg.shopID, JobbatchId, returnedOrder, "导入退货单成功，但过账失败：" + dataResult.Message, (int)EnumPullReturnedOrderErrorNumber.Success);
                }
                else
                {
                    //写入操作日志 导单成功
                    log.AddReturnedLog(cfg.shopID, JobbatchId, returnedOrder, "导入退货单成功", (int)EnumPullReturnedOrderErrorNumber.Success);
                }

                return "1";
            }
            catch (BusinessException ex)
            {
                // Positive exception codes, such as GetErpConfigFail, are logged as given. Zero or
                // negative codes fall back to the Exception number.
                log.AddReturnedLog(cfg.shopID, JobbatchId, returnedOrder, ex.Message, ex.Code > 0 ? ex.Code : (int)EnumPullReturnedOrderErrorNumber.Exception);
                return "0";
            }
            catch (Exception ex)
            {
                log.AddReturnedLog(cfg.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, (int)EnumPullReturnedOrderErrorNumber.Exception);
                return "0";
            }
        }

        /// <summary>
        /// 组装退货单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private SymeViaBillAddParam GetReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // Return bills are numbered with getTH_ErpNumber from the return ID. The existing-bill
            // lookup uses returnedBilltype instead of VchType.
            var info = new SymeViaBillAddParam();
            string orderNo = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            DataTable dt = ExistsBill(db, orderNo, returnedBilltype);
            if (dt != null && dt.Rows.Count > 0)
            {
                info.Vchcode = dt.Rows[0]["Vchcode"].ToInt32IfNull();
            }
            info.Date = index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd");
            info.Number = orderNo;
            info.VchType = returnedBilltype;
            // The summary and comment are built by SaleReturnUtil, each limited to 255 characters.
            info.Summary = SaleReturnUtil.GetSummaryByConfig(index, cfg, 255);
            string comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            info.Comment = comment;
            info.BTypeId = erpcfg.BTypeId;
            info.gatherbtypeid = erpcfg.BTypeId;  //客户id和收取客户对方单位相同
            info.zctypeid = "";
            info.ETypeId = erpcfg.ETypeId;
            info.KTypeId = erpcfg.KTypeId;
            info.KTypeId2 = "";
            info.Atypeid = "";
            info.ifcheck = "";
            info.checke = "";
            info.Period = "0";
            info.accounte = "";
            info.inputno = erpcfg.ETypeId;
            info.szPostNo = "00000";
            info.draft = saleDraft;
            info.redword = "F";
            info.nAttach = 0;
            info.nBillType = 0;
            // The gathering date is the current date, not a date taken from the return.
            info.szGatheringDate = DateTime.Now.ToString("yyyy-MM-dd");
            info.DeptID = erpcfg.DTypeId;
            info.PRTypeid = "";
            info.VchtypeState = 2;
            info.VIPCardID = erpcfg.VipCardID; //会员卡
            info.VIPDisCount = 0; //会员卡折扣
            info.DefDiscount = 0; //优惠金额            
            // The total is summed from the items' returned totals. For example, 10.5 and 4.5 give
            // 15.0. A missing sum falls back to 0.
            decimal? total = index.returnedItems.Sum(e => e.returnedTotal.ToDecimal());
            info.nTotal = total.HasValue ? total.Value : 0M;
            // Return bills send no saved card, while sales bills send the resolved VIP card ID.
            info.SaveCardID = 0;
            info.guid = Guid.NewGuid().ToString();
            info.fctypeid = "00001";
            info.fcrate = 1;
            return info;
        }

        /// <summary>
        /// 组装退货单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        private List<SymeViaBillAddParamDetail> GetReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<returnedItemsResult> details, DateTime BillDate)
        {
            if (details == null || !details.Any())
            {
                throw new BusinessException("退货单明细不能为空", (int)EnumPullReturnedOrderErrorNumber.GetShopSkuFail);
            }
            // Products are fetched by the list of returned SKU IDs in a single query, and the
            // result is passed to every row's helper.
            var Ptypes = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, new QueryPtypeParam
            {
                shopID = cfg.shopID,
                skuIds = details.Select(i => i.skuId).ToList()
            });
            var stock = SyncFactory.GetStock(cfg.shopID.ToString());
            var detailList = new List<SymeViaBillAddParamDetail>();
            for (var i = 0; i < details.Count; i++)
            {
                var info = new SymeViaBillAddParamDetail();
                // HHSaleBackDetailHelper resolves the product ID, quantities, prices, taxes, unit
                // data and the salesperson code for each returned item.
                var detailHelper = new HHSaleBackDetailHelper(cfg, erpcfg, details[i], Ptypes);

                info.szrowid = i;
                info.colrowno = i;
                info.AtypeId = "0000100001";
                info.BTypeId = erpcfg.BTypeId;
                info.ETypeId = erpcfg.ETypeId;
                // Every return row uses the warehouse from the settings, not a per-line warehouse
                // as sales rows do.
                info.KtypeId = erpcfg.KTypeId;
                info.KtypeId2 = "";
                info.kwtypeid = "";
                info.PtypeId = detailHelper.ptypeId;
                info.qty = detailHelper.qty;
                info.discount = detailHelper.disCount; //单笔折扣
                info.discountprice = detailHelper.disPrice; //折后价格
                // Return rows always send zero cost, so no cost-price lookup happens here.
                info.costtotal = 0;
                info.costprice = 0;
                var gbp = new QueryGoodsBatchParam() { cfg = cfg, ptypeId = detailHelper.ptypeId, ktypeId = erpcfg.KTypeId };
                var GoodsResult = stock.GetGoodsBatchInfo(db, gbp);
                info.blockno = GoodsResult.JobNumber;
                info.goodsorderid = String.IsNullOrEmpty(GoodsResult.GoodsOrderID) ? "0" : GoodsResult.GoodsOrderID;
                info.price = detailHelper.Price;
                info.total = detailHelper.Money;
                info.prodate = GoodsResult.OutFactoryDate;
                info.taxprice = detailHelper.TaxedPrice;
                info.taxtotal = 0;
                info.date = BillDate.ToString("yyyy-MM-dd");
                info.usedtype = "1";
                info.period = "0";
                info.tax_total = detailHelper.TaxedMoney;
                info.tax = detailHelper.tax;
                info.discounttotal = detailHelper.disMoney;
                info.dassqty = detailHelper.MQty;
                info.dassprice = detailHelper.MPrice;
                info.dassdiscountprice = detailHelper.MdisPrice;
                info.dasstaxprice = detailHelper.MTaxedPrice;
                info.dunitrate = detailHelper.unitRate;
                info.ncostmode = "0";
                info.unit = detailHelper.unitId;
                info.OrderCode = "";
                info.OrderVchtype = "0";
                info.dInvoceTotal = "0";
                info.DeptID = "00001";
                // Retail price, tax amount, staff code and barcode are sent as zero or empty on
                // return rows.
                info.RetailPrice = decimal.Zero;
                info.nPstatus = detailHelper.nPstatus;
                info.pgManCode = "0"; //员工ID
                info.PjobManCode = detailHelper.PjobManCode; //业务员编码
                info.ndlyorder = "0";
                info.UsefulEndDate = GoodsResult.UsefulEndDate;
                info.GoodsBatchID = GoodsResult.GoodsBatchID;
                info.szUbarcode = "";//销售退货单明细传送主条码不成功问题
                info.fctypeid = "00001";
                info.fcrate = 1;
                info.fctotal = detailHelper.TaxedMoney;
                info.Comment = OrderImportUtil.SubOrderCommentLength(detailHelper.comment, 255);
                detailList.Add(info);
            }
            return detailList;
        }

        /// <summary>
        /// Cancels the ERP sales bill linked to an order. It returns true when there is nothing to
        /// cancel or the SDK cancel succeeds, and false otherwise.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Joins the order's stored ERP number to the bill index. Only uncancelled orders of
            // this shop whose bill is a draft of VchType match; shopID is an int and is written
            // into the SQL text.
            string delSql = $@"select a.orderID,a.erpOrderNo,issync,b.draft,b.vchcode
                            from RaldalinNewOrder a
                            left join dlyndx b on a.erpOrderNo = b.Number
                            where a.isCancel = 0  and b.draft=1  and b.Vchtype=@b_Vchtype and a.shopId={cfg.shopID} and a.orderID=@a_orderID";
            db.AddInParam("a_orderID", order.orderID);
            db.AddInWhere("b_Vchtype", VchType);
            var delRow = db.GetDataRow(delSql);               //是否为草稿单
            // Because the WHERE clause requires b.draft=1, an existing bill that is not a draft
            // also yields no row and returns true here.
            if (delRow == null)                               //链路中存在，ERP中不存在
            {
                return true;
            }
            if (delRow["draft"].ToInt32IfNull() != 1)                              //草稿单为"1"
            {
                return false;
            }
            var VchCode = delRow["vchcode"].ToInt32IfNull();
            var Number = delRow["erpOrderNo"].ToString();
            // The bill is cancelled through the SDK by its number and voucher code, not by
            // deleting rows directly.
            var result = new SymeViaSDKHelper().GetSymeViaSDK(db, cfg).CancelSaleBill(new SymeViaBillCancelParam { Number = Number, Vchcode = VchCode });
            // The same two-level result check as the save path is applied. Any failure falls
            // through and returns false.
            if (result != null && result.success && result.data != null && result.data.FirstOrDefault() != null)
            {
                SymeViaBillAddResult dataResult = result.data.FirstOrDefault();
                if (dataResult.Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 结案终止订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchCode"></param>
        /// <param name="vchType"></param>
        /// <param name="comment"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override bool StopErpDlnNdxOrder(IDataBase db, int vchCode, string vchType, string comment, StopBillParam param)
        {
           
            // Closes the order bill through the SDK, using the bill number from param and the
            // given voucher code.
            var result = new SymeViaSDKHelper().GetSymeViaSDK(db, param.cfg).UserFinishOrderBill(new SymeViaBillCancelParam { Number = param.billNo, Vchcode = vchCode });
            if (result != null && result.success && result.data != null && result.data.FirstOrDefault() != null)
            {
                SymeViaBillAddResult dataResult = result.data.FirstOrDefault();
                if (dataResult.Success)
                {
                    // Example: remark "R" and comment "C" produce the fixed prefix followed by
                    // "RC", cut to 255 characters.
                    comment = OrderImportUtil.SubOrderCommentLength("第三方终止" + param.remark + comment, 255);
                    db.AddInParam("Comment", comment);
                    db.AddInParam("vchType", vchType);
                    // The local comment is updated only after the SDK reports success, and only on
                    // rows with this voucher code and type.
                    db.ExecSQL($"Update DlyNdxorder set Comment=@Comment Where vchcode={vchCode}  and vchType=@vchType");

                    return true;
                }

            }
            // Any failed or empty SDK result throws instead of returning false. The message is
            // taken from the first bill result when one exists.
            throw new Exception("终止单据错误:" + result?.data?.FirstOrDefault()?.Message);
        }
    }
}
