/*
 * Imports an e-shop order into the ERP as a sales order, and reads back how the ERP order's
 * product lines compare with the e-shop items. AddErpOrder drives the import. It resolves the shop
 * database and ERP settings and picks the customer. It then builds the header with GetIndexParam,
 * the product lines with GetDetialParam and an optional freight line with GetDlyFeeDetialParam,
 * and sends them through SaleOrderAdd. It returns "1" on success, "0" after logging a failure, and
 * "" when a bill with the same number already exists. GetEshopOrderDetailItem reads back the ERP
 * lines still to be matched against the e-shop items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215
{
    /// <summary>
    /// Inherits from the T9V210 OrderM2 and reuses its ExistsBill, billtype, GetUnitID and
    /// GetOrderTax. It overrides the import entry point and the detail read-back, and adds virtual
    /// builders for the header, the product lines and the freight line.
    /// </summary>
    public class OrderM2 : ERP.Version.GM.T9V210.OrderM2
    {
        /// <summary>
        /// 添加ERP单据
        /// </summary>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // The log helper is created before the try block so that the catch block can still
            // write an entry when any later step throws.
            RALDALINOrderLogDal orderlogDal = new RALDALINOrderLogDal();

            // Every later query and API call uses this per-shop database handle, so it must be
            // obtained before anything else.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                //订单匹配
                string indexNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);

                // A null ERP config normally ends the import with a configuration message. The
                // bill-number check below runs first, so an order that was already imported does
                // not log that message again.
                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpCfg == null)
                {
                    DataTable dt_exists_ = ExistsBill(db, indexNumber, billtype);
                    if (dt_exists_ != null && dt_exists_.Rows.Count > 0)
                    {
                        // An existing bill yields "" rather than "0" or "1", and no log entry is
                        // written for it.
                        return "";
                    }

                    // Log level 2 marks a handled failure in this method, 1 marks success and 3
                    // marks an exception.
                    orderlogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }

                // A customer mapped from the e-shop buyer replaces the configured BTypeId and
                // BTypeId2. Without such a mapping, the customer details are loaded for the
                // BTypeId already in the config, so erpBtype is filled in both branches before
                // GetOrderErpCfg uses it.
                var erpBtype = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);

                if (erpBtype != null)
                {
                    erpCfg.BTypeId = erpBtype.BtypeID;
                    erpCfg.BTypeId2 = erpBtype.BtypeID2;
                }
                else
                {
                    erpBtype = CustomerMemberRouter.GetBtypeInfoByBTypeID(db, cfg, erpCfg.BTypeId);
                }

                BtypeInfo erpBtype2 =
                    CustomerMemberRouter.GetBtypeInfoByBTypeID(db, cfg, erpCfg.BTypeId2);
                // GetOrderErpCfg combines the chosen customer with the shop config and the order.
                // Its result supplies the BtypeInfo, KtypeInfo, EtypeInfo and DtypeInfo that
                // GetIndexParam copies into the header.
                erpCfg = OrderImportUtil.GetOrderErpCfg(db, erpCfg, erpBtype, cfg, order);
                var param = GetIndexParam(db, cfg, erpCfg, order);



                // GetIndexParam as written here returns null only when ExistsBill finds the ERP
                // number, so this path has the same silent "" result as the earlier existing-bill
                // check.
                if (param == null)
                {
                    return "";
                }

                string errInfo = "";
                // On an unmatched SKU, GetDetialParam returns null together with a message. The
                // errInfo check that follows stops the import before the null detail list can be
                // used.
                param.detail = GetDetialParam(db, cfg, erpCfg, order.orderItems, out errInfo);

                if (!string.IsNullOrEmpty(errInfo))
                {
                    orderlogDal.addLog(cfg.shopID, JobbatchId, order, errInfo, 2);
                    return "0";
                }

                // errInfo is reused as the out variable. GetDlyFeeDetialParam resets it to ""
                // first, so no message from the product-line step carries over.
                var dlyitem = GetDlyFeeDetialParam(db, cfg, erpCfg, order, out errInfo);

                if (!string.IsNullOrEmpty(errInfo))
                {
                    orderlogDal.addLog(cfg.shopID, JobbatchId, order, errInfo, 2);
                    return "0";
                }

                // A null freight line without a message means there is no freight to post, so the
                // order is sent with product lines only. Otherwise freight becomes the last detail
                // line.
                if (dlyitem != null)
                {
                    param.detail.Add(dlyitem);
                }

                // isPass starts at 6 and is set to 0 when isPassBill returns true for this shop
                // config. The value is passed unchanged to SaleOrderAdd.
                int isPass = 6;
                if (new Order().isPassBill(cfg))
                {
                    isPass = 0;
                }

                var renmetraApi = new RENMETRAApiHelper();
                RENMETRAResutBase<RENMETRAResultResponse> result = renmetraApi.GetCMSQSDK(db, cfg).SaleOrderAdd(param, isPass);

                // A null result or a code of zero or below counts as failure. The null-conditional
                // operators keep the log text buildable when the result or its response list is
                // null, leaving those parts of the message empty.
                if (result == null || result.code <= 0)
                {
                    orderlogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败，单据过账消息:" +
                        result?.message + ",API返回信息：" + result?.response?.Select(i => i.errormessage).ToJoinString(','),
                        2);
                    return "0";
                }

                // The relation is recorded only after the API reports success. A false return is
                // logged as a failure and the method returns "0".
                if (!new RaldalinOrderDal().addRelation(db, cfg, order))
                {
                    orderlogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2);
                    return "0";
                }

                // Only the success entry passes db to the log helper.
                orderlogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "", db);
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged at level 3, and control falls
                // through to the final return of "0".
                orderlogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3);
            }
            return "0";
        }

        /// <summary>
        /// 生成销售订单表头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        protected virtual ParamSaleOrderAdd GetIndexParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // An empty ErpOrderNo, the default, makes the method derive the bill number from the
            // order ID and shop, in the same way as AddErpOrder.
            string erpNumber = ErpOrderNo;
            if (string.IsNullOrEmpty(erpNumber))
            {
                erpNumber = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            // Returning null here is the duplicate guard. AddErpOrder treats it as "already
            // imported" and returns "" without sending anything.
            DataTable dt_exists = ExistsBill(db, erpNumber, billtype);
            if (dt_exists != null && dt_exists.Rows.Count > 0)
            {
                return null;
            }

            // The comment text is limited to 255 characters twice: once when GetCommentStr builds
            // it and again through SubOrderCommentLength.
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            comment = OrderImportUtil.SubOrderCommentLength(comment, 255);
            // A null creation time falls back to the current time. Only the date part, in
            // yyyy-MM-dd form, is used for both date and LogOnDate.
            string billDate = index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
            decimal preferential = index.pmtFee.ToDecimalIfNull() + index.couponFaceValue.ToDecimalIfNull();
            // The bill total adds the discounts back onto the paid amount. For example, finalFee
            // 90 with pmtFee 8 and couponFaceValue 2 gives preferential 10 and dtotal 100.
            decimal dtotal = index.finalFee.ToDecimalIfNull() + preferential;

            var param = new ParamSaleOrderAdd()
            {
                number = erpNumber,
                userdefined03 = erpNumber,
                date = billDate,
                summary = comment,
                busercode = erpcfg.BtypeInfo?.BUserCode,
                bfullname = erpcfg.BtypeInfo?.BFullName,
                kusercode = erpcfg.KtypeInfo?.KUserCode,
                kfullname = erpcfg.KtypeInfo?.KFullName,
                eusercode = erpcfg.EtypeInfo?.EUserCode,
                efullname = erpcfg.EtypeInfo?.EFullName,
                dusercode = erpcfg.DtypeInfo?.DUserCode ?? "",
                dfullname = erpcfg.DtypeInfo?.DFullName ?? "",
                inputno = erpcfg.EtypeInfo?.EFullName,
                billtype = 0,
                dtotal = dtotal,
                LogOnDate = billDate,
                gatheringdate = OrderImportUtil.GetOrderDeTimeString(index),
                musercode = "",
                mfullname = ""
            };

            // The helper receives billtype converted to int and supplies every userdefined field
            // except 03, 06 and 07, which are set directly in this method.
            GMOrderIndexUserdefinedHelper userdefined =
                new GMOrderIndexUserdefinedHelper(db, index, cfg, erpcfg, billtype.ToInt32IfNull());

            // String concatenation in C# treats null parts as empty, so missing address fields
            // leave Length valid here.
            string address = index.addProvince + index.addCity + index.addDistrict + index.addStreet + index.addAddr;
            string payName = index.payName;

            // The address is cut to its first 50 characters. A 62-character address therefore
            // keeps characters 0 to 49.
            param.userdefined06 = address.Length > 50 ? address.Substring(0, 50) : address;
            param.userdefined07 = payName;
            param.userdefined01 = userdefined.userdefined01;
            param.userdefined02 = userdefined.userdefined02;
            param.userdefined04 = userdefined.userdefined04;
            param.userdefined05 = userdefined.userdefined05;
            param.userdefined08 = userdefined.userdefined08;
            param.userdefined09 = userdefined.userdefined09;
            param.userdefined10 = userdefined.userdefined10;
            param.userdefined11 = userdefined.userdefined11;
            param.userdefined12 = userdefined.userdefined12;
            param.userdefined13 = userdefined.userdefined13;

            return param;
        }

        /// <summary>
        /// 生成销售订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="details"></param>
        /// <param name="errInfo"></param>
        /// <returns></returns>
        protected virtual List<ParamSaleOrderAddDetail> GetDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<OrderDetailResult> details, out string errInfo)
        {
            // The method fails fast: the first item without a product mapping sets errInfo and
            // returns null, and no partial list is returned.
            errInfo = "";
            List<ParamSaleOrderAddDetail> out_param = new List<ParamSaleOrderAddDetail>();

            // Warehouse mappings and product relations are loaded once for all items before the
            // loop, rather than once per item.
            List<RaldalinStorageRelations> ktypeList = OrderImportUtil.GetKTypeList(db, cfg, details);

            var prolist = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            List<RaldalinProductRelations> productlist = prolist.ptype.ToEntitiyList<RaldalinProductRelations>();

            PtypeInfo orderPtypeInfo = null;

            var stock = SyncFactory.GetStock(cfg.shopID.ToString());

            foreach (var item in details)
            {
                // The match compares EcShopSkuID, converted to a string, with the item's string
                // skuId, so the two must have identical text.
                var erp = productlist.Find(x => x.EcShopSkuID.ToString() == item.skuId);

                if (erp == null || string.IsNullOrEmpty(erp.ERPType))
                {
                    errInfo = "商品：【" + item.skuName + "】未设置商品对应关系";
                    return null;
                }

                //获取单位
                int unitid = GetUnitID(cfg, erp, item.maxUnit, item.maxUnitRate.ToDecimalIfNull());

                // The order-level tax object is created lazily at most once, and only when
                // OrderTaxType is above zero. Every item then shares it, and when OrderTaxType is
                // zero or below, null is passed to the tax helper instead.
                if (cfg.OrderTaxType > 0 && orderPtypeInfo == null)
                {
                    orderPtypeInfo = new PtypeInfo();
                    orderPtypeInfo.tax = GetOrderTax(db);
                }

                // GMOrderTaxHelper computes each amount on the line from the item, the shared tax
                // info and the mapped product: unit, quantity, prices, discount, tax and totals.
                GMOrderTaxHelper taxresult = new GMOrderTaxHelper(item, orderPtypeInfo, cfg, erp);
                var taxtotal = taxresult.tax;
                KtypeInfo ktypeinfo =
                    GMOrderImportUtil.GetMatchWarehouseInfo(cfg, erpcfg, erp, ktypeList, item);

                // The batch lookup is keyed by the mapped ERP product and by the warehouse matched
                // for this item. Its results fill the custom, batch-number and date fields of the
                // line.
                var goodsparam = new QueryGoodsBatchParam();
                goodsparam.cfg = cfg;
                goodsparam.ptypeId = erp.ERPType;
                goodsparam.ktypeId = ktypeinfo.KtypeID;

                GoodsBatchQuery goodsBatch = stock.GetGoodsBatchInfo(db, goodsparam);

                // detailsign becomes 1 only when productType converts to 1, and 0 in every other
                // case.
                var detailparam = new ParamSaleOrderAddDetail()
                {
                    qtyother = 0.0m,
                    bomtype = "标准BOM",
                    comment = GMOrderImportUtil.SpecialCharactersFilter(taxresult.comment),
                    usedtype = 1,
                    pdetail = 0,
                    c1usercode = goodsBatch.Custom1?.No ?? "",
                    c1fullname = goodsBatch.Custom1?.Name ?? "",
                    c2usercode = goodsBatch.Custom2?.No ?? "",
                    c2fullname = goodsBatch.Custom2?.Name ?? "",
                    blockno = goodsBatch?.JobNumber ?? "",
                    prodate = goodsBatch?.UsefulEndDate ?? "",
                    detailsign = item.productType.ToInt32IfNull() == 1 ? 1 : 0,
                    custom3 = goodsBatch.Custom3 ?? "",
                    custom4 = goodsBatch.Custom4 ?? "",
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

                    pusercode = erp.ErpProductNo,
                    pfullname = erp.ErpProductName,
                    kusercode = ktypeinfo.KUserCode,
                    kfullname = ktypeinfo.KFullName,
                    nunit = taxresult.unitId,
                    qty = taxresult.qty,
                    price = taxresult.Price,
                    total = taxresult.Money,
                    discount = taxresult.disCount,
                    discountprice = taxresult.disPrice,
                    discounttotal = taxresult.disMoney,
                    tax = taxresult.tax,
                    taxprice = taxresult.TaxedPrice,
                    taxtotal = taxresult.TaxMoney,
                    tax_total = taxresult.TaxedMoney,
                    price_unit = taxresult.MPrice,
                    discountprice_unit = taxresult.MdisPrice,
                    taxprice_unit = taxresult.MTaxedPrice,
                    pricetracesign = taxresult.pricetracesign
                };
                // This assignment replaces the comment set in the initializer, so the comment
                // filtered by CMOrderImportUtil is the one sent.
                detailparam.comment = CMOrderImportUtil.SpecialCharactersFilter(taxresult.comment);

                // The helper fills freedom01 to freedom10. freedom11 to freedom13 keep the empty
                // strings from the initializer.
                GMOrderFreeDomHelper domhelper =
                    new GMOrderFreeDomHelper(db, cfg, erpcfg, billtype.ToInt32IfNullOrEmpty(), erp, taxresult, item);

                detailparam.freedom01 = domhelper.FreeDom01;
                detailparam.freedom02 = domhelper.FreeDom02;
                detailparam.freedom03 = domhelper.FreeDom03;
                detailparam.freedom04 = domhelper.FreeDom04;
                detailparam.freedom05 = domhelper.FreeDom05;
                detailparam.freedom06 = domhelper.FreeDom06;
                detailparam.freedom07 = domhelper.FreeDom07;
                detailparam.freedom08 = domhelper.FreeDom08;
                detailparam.freedom09 = domhelper.FreeDom09;
                detailparam.freedom10 = domhelper.FreeDom10;

                out_param.Add(detailparam);
            }


            return out_param;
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
        protected virtual ParamSaleOrderAddDetail GetDlyFeeDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, out string errInfo)
        {
            // A null return with an empty errInfo means "no freight line". A null return with a
            // message is an error that AddErpOrder logs.
            errInfo = "";
            decimal dlyFee = index.dlyFee.ToDecimalIfNull();

            // A missing extended config, a blank freight product code or a fee of zero or below
            // all skip the freight line without an error.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return null;
            }

            // The freight product is looked up by its configured code each time, so a product
            // removed from the ERP is caught here.
            PtypeInfo dlyPtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
            if (dlyPtype == null)
            {
                errInfo = "运费商品已在ERP中删除，请到单据设置中重新设置";
                return null;
            }

            // The freight line is one unit at the full fee, with no discount and no tax. A fee of
            // 12.5 gives price, total, discountprice, discounttotal, taxprice and tax_total of
            // 12.5, with taxtotal 0. Its warehouse is the default from erpcfg rather than a
            // per-item match.
            var detailparam = new ParamSaleOrderAddDetail()
            {
                qtyother = 0.0m,
                bomtype = "标准BOM",
                comment = "运费",
                usedtype = 1,
                pdetail = 0,
                c1usercode = "",
                c1fullname = "",
                c2usercode = "",
                c2fullname = "",
                blockno = "",
                prodate = "",
                detailsign = 0,
                custom3 = "",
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

                pusercode = dlyPtype.PUserCode,
                pfullname = dlyPtype.PFullName,
                kusercode = erpcfg.KtypeInfo?.KUserCode,
                kfullname = erpcfg.KtypeInfo?.KFullName,
                nunit = 1,
                qty = 1m,
                price = dlyFee,
                total = dlyFee,
                discount = 1m,
                discountprice = dlyFee,
                discounttotal = dlyFee,
                tax = 0m,
                taxprice = dlyFee,
                taxtotal = 0m,
                tax_total = dlyFee,
                price_unit = 0m,
                discountprice_unit = 0m,
                taxprice_unit = 0m
            };

            return detailparam;
        }

        /// <summary>
        /// 获取ERP订单明细与电商订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId,
            string erpOrder)
        {
            // The first result set lists each ERP product line of the sales order matched by
            // Number or UserDefined03, minus the quantity already recorded in RaldalinNewOrderItems
            // for the same sku, owner and gift flag. Only lines with quantity still left (qty > 0)
            // are kept. For example, toqty 5 with erpQty 3 yields Qty 2, and toqty 5 with erpQty 5
            // drops the row.
            string sql = $@"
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

            // The second result set lists the e-shop items of the order that still have quantity
            // not yet matched to the ERP (erpQty < qty). Its order, by itemID and then goodsType,
            // fixes the order in which GetOrderItemsM2 sees them.
            sql += $@" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            // The three parameters are added before GetDataSet runs both queries in one batch, so
            // both result sets share them.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            DataSet ds = db.GetDataSet(sql);
            OrderCallBackParam result = new OrderCallBackParam() { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] };



            // The ERP table is copied before GetOrderItemsM2 receives result. The copy is put back
            // into ErpDt afterward, so callers get the ERP rows as they were read, whatever that
            // call does to the table it was given.
            DataTable erpdt = ds.Tables[0].Copy();

            // ecdt is replaced by the item table that GetOrderItemsM2 builds from the two raw
            // result sets.
            result.ecdt = OrderCallBackUtil.GetOrderItemsM2(result);

            result.ErpDt = erpdt;
            return result;
        }
    }
}
