/*
 * Imports online-shop sales orders and return orders into the ERP as bills through the CMSQ SDK,
 * overriding the inherited T9V210 order handler. For a sale, addErpOrder resolves the ERP base
 * settings and the customer. It then has GetIndexParam build the header, GetDetialParam the goods
 * lines and GetDlyFeeDetialParam an optional freight line, and posts the bill. Afterwards it reads
 * the bill number back by its voucher code, stores the order-to-bill relation and logs the
 * outcome. Returns take the same path through GetReturnedIndexParam and GetReturnedDetialParam.
 * Each import answers "1" on success, "0" on a logged failure, and "" when a bill with the derived
 * number already exists in the ERP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA;
using System.Data;
using RALDALIN.SDK.RENMETRA.ModelResult;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215
{
    /// <summary>
    /// 订单处理逻辑
    /// </summary>
	public class Order : T9V210.Order
    {
        /// <summary>
        /// Convenience overload: passing an empty ERP order number makes GetIndexParam derive the
        /// bill number from the shop order ID and shop ID.
        /// </summary>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // The empty string is the trigger for deriving the number, not a bill number of its
            // own.
            return addErpOrder(cfg, JobbatchId, order, "");
        }

        /// <summary>
        /// 获取当前店铺数据库连接对象
        /// </summary>
        /// <param name="cfg">网店参数配置模型</param>
        /// <returns></returns>
        protected virtual IDataBase getCurrentDB(RaldalinConfig cfg)
        {
            if (cfg.currentDB != null)
                return (IDataBase)cfg.currentDB;
            return Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
        }
        /// <summary>
        /// 导入销售单到ERP系统
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // The log writer is created before the try block so the catch can still record
            // exceptions raised anywhere in the import.
            RALDALIN.RALDALINOrderLogDal theOrderLogDal = new RALDALIN.RALDALINOrderLogDal();
            // The same handle is passed to every lookup below, so all reads and the relation write
            // go to one shop database.
            IDataBase db = getCurrentDB(cfg);
            try
            {
                // This derived number is only needed when the ERP settings are missing, to check
                // whether the bill was already created in an earlier run.
                string orderErpNo = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);//网店订单号转ERP订单号
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);//获取该订单的ERP基本信息
                // Without ERP base settings no bill can be built. If a bill with this number
                // already exists, the order is treated as already imported and "" is returned
                // instead of logging a configuration error.
                if (erpcfg == null)
                {
                    //>防止在ERP系统中已经有发货单，但是QCT层的管理系统出现掉单
                    var orderExists = ExistsBill(db, orderErpNo, billtype);
                    // A null table and an empty table both count as "not present", so only a
                    // non-empty result suppresses the error log.
                    if (orderExists != null && orderExists.Rows.Count > 0)
                        return "";
                    // The trailing "0" is the ERP number recorded with the failed log entry,
                    // because no bill was created.
                    theOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }

                //匹配CMSQ基本资料中的业务类型
                RaldalinExtConfig extCfgAtype = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.WEBSITE_YWLX.ToString());
                if (extCfgAtype != null && !string.IsNullOrEmpty(extCfgAtype.KeyValue))
                {
                    SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, extCfgAtype.KeyValue);
                }
                // Customer resolution comes first from the shop user on the order. When no mapping
                // exists, it falls back to the customer ID configured in the ERP settings.
                var realbType = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                if (realbType == null)
                    realbType = CustomerMemberRouter.GetBtypeInfoByBTypeID(db, cfg, erpcfg.BTypeId);
                // Rebuilds the ERP settings around the resolved customer. The header and lines
                // below read customer, warehouse, staff and department codes from this returned
                // object, not from the original.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, realbType, cfg, order);//获取有当前关系的ERP基本档案信息
                ParamOutOrderAdd indexParam = GetIndexParam(db, cfg, erpcfg, order, ErpOrderNo);//表头参数
                // GetIndexParam returns null only when a bill with the same number already exists.
                // The order is then skipped silently with "" rather than logged as a failure.
                if (indexParam == null)
                    return "";
                string err = "";

                // The detail builder reports a missing product relation through err and a null
                // list. The error check must run before the list is touched, because adding the
                // freight line to a null list would throw.
                indexParam.detail = GetDetialParam(db, cfg, erpcfg, order.orderItems, out err);//表体参数
                if (!string.IsNullOrEmpty(err))
                {
                    theOrderLogDal.addLog(cfg.shopID, JobbatchId, order, err, 2, "0");
                    return "0";
                }
                // A null freight line with an empty err means no freight applies. A null line with
                // a non-empty err means the configured freight product cannot be found, and the
                // import stops.
                ParamOutOrderAddDetail dlyFeeParam = GetDlyFeeDetialParam(db, cfg, erpcfg, order, out err);//邮费表体参数
                if (!string.IsNullOrEmpty(err))
                {
                    theOrderLogDal.addLog(cfg.shopID, JobbatchId, order, err, 2, "0");
                    return "0";
                }
                if (dlyFeeParam != null)
                    indexParam.detail.Add(dlyFeeParam);//表体中添加邮费延伸行
                //差额
                if (indexParam.dtotal != indexParam.detail.Sum(i => i.tax_total))
                {
                    decimal subFee = order.pmtFee.ToDecimalIfNull() + order.couponFaceValue.ToDecimalIfNull();
                    indexParam.dtotal = indexParam.detail.Sum(i => i.tax_total);
                    indexParam.billtotal = indexParam.dtotal - subFee;
                }


                RENMETRAApiHelper helper = new RENMETRAApiHelper();
                CMSQAPI db_cmsqapi = helper.GetCMSQSDK(db, cfg);
                // Bill state 6 is sent unless isPassBill(cfg) holds, in which case state 0 is sent
                // instead.
                int billState = 6;
                if (isPassBill(cfg))
                    billState = 0;
                var addResult = db_cmsqapi.OutOrderAdd(indexParam, 0, billState);
                // A null result or a code of zero or below is a failure. Otherwise the code is the
                // ERP voucher ID of the new bill. The logged text joins the API message with every
                // per-row error message.
                if (addResult == null || addResult.code <= 0)
                {
                    theOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "销售单导入失败，单据过账消息:" + addResult?.message + ",API返回信息：" + addResult?.response?.Select(i => i.errormessage).ToJoinString(), 2, "0");
                    return "0";
                }
                int vchcode = addResult.code;

                // The bill number is read from the ERP by voucher ID, so the stored relation uses
                // the number the ERP actually kept.
                string erpOrderNo = GetErpOrderNoById(db, vchcode);//(erp类型 单据类型 erp唯一标志）

                RALDALIN.RaldalinOrderDal dal = new RALDALIN.RaldalinOrderDal();
                // The relation is recorded with the number read back from the ERP.
                if (!dal.addRelation(db, cfg, order, erpOrderNo))
                {
                    theOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "销售单导入失败", 2, "0");
                    return "0";
                }
                // The success entry carries the ERP bill number and the database handle, unlike
                // the failure entries, which pass "0".
                theOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入销售单成功，ERP单据编号：" + erpOrderNo, 1, erpOrderNo, db);
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception, including ones from lookups and the SDK, is logged at level 3.
                // The method then falls through to return "0".
                theOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入销售单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }

        /// <summary>
        /// 获取表头参数
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        protected virtual ParamOutOrderAdd GetIndexParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // An explicitly supplied ERP number takes precedence. Otherwise the same
            // shop-order-to-ERP mapping used by addErpOrder applies.
            string number = ErpOrderNo;
            if (string.IsNullOrEmpty(number))
                number = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            // This existence check is the duplicate guard for the whole import. Returning null
            // here tells the caller to skip the order.
            var orderExists = ExistsBill(db, number, billtype);
            if (orderExists != null && orderExists.Rows.Count > 0)
                return null;

            // The comment is first built with a 255 limit and then cut to 250 by the separate
            // length routine, which is the length the header summary receives.
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            comment = OrderImportUtil.SubOrderCommentLength(comment, 250);

            // The order creation time, or the current time when it is missing, is formatted as
            // yyyy-MM-dd. The same string fills both the bill date and LogOnDate.
            string LOGONDATE = index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");//转统一格式


            // The helper derives freight, goods total and bill total from the order and settings.
            // The header takes those values rather than computing them here.
            GMOrderIndexHelper gmOrderIndexHelper = new GMOrderIndexHelper(cfg, erpcfg, index);
            decimal dlyFee = gmOrderIndexHelper.fee;
            decimal dTotal = gmOrderIndexHelper.total;
            ParamOutOrderAdd indexParam = new ParamOutOrderAdd()
            {
                number = number,
                userdefined03 = number,
                date = LOGONDATE,
                summary = comment,
                busercode = erpcfg.BtypeInfo?.BUserCode,
                bfullname = erpcfg.BtypeInfo?.BFullName,
                settlebusercode = erpcfg.BtypeInfo2?.BUserCode,
                settlebfullname = erpcfg.BtypeInfo2?.BFullName,
                kusercode = erpcfg.KtypeInfo?.KUserCode,
                kfullname = erpcfg.KtypeInfo?.KFullName,
                efullname = erpcfg.EtypeInfo?.EFullName,
                eusercode = erpcfg.EtypeInfo?.EUserCode,
                dfullname = erpcfg.DtypeInfo?.DFullName ?? "",
                dusercode = erpcfg.DtypeInfo?.DUserCode ?? "",
                inputno = erpcfg.EtypeInfo?.EFullName,
                difatypename = gmOrderIndexHelper.difatype.Memo,
                billtype = 0,
                LogOnDate = LOGONDATE,
                musercode = "",
                mfullname = "",
                settle = GetPaySettle(db, cfg, erpcfg, index),
                dtotal = dTotal,
                gatheringdate = "",
                userdefined02 = "",
                userdefined04 = "",
                userdefined05 = "",
            };
            // The bill total comes from the helper and may differ from dtotal. addErpOrder later
            // recomputes both when the line sum disagrees with dtotal.
            indexParam.billtotal = gmOrderIndexHelper.BillTotal;
            // With no freight, the difference account name is cleared, so the bill names no
            // account for a zero freight amount.
            if (dlyFee == decimal.Zero)
                indexParam.difatypename = "";

            // The user-defined fields 01, 02, 04, 05 and 08 to 13 come from this helper. It
            // overwrites the empty values set in the initializer, while 03 keeps the bill number.
            GMOrderIndexUserdefinedHelper gmUDH = new GMOrderIndexUserdefinedHelper(db, index, cfg, erpcfg, billtype.ToInt32IfNull());
            // The address is the province, city, district, street and detail address joined with
            // no separators. It is capped at 50 characters, so a 63-character address keeps its
            // first 50.
            string address = index.addProvince + index.addCity + index.addDistrict + index.addStreet + index.addAddr;
            string payname = index.payName;
            indexParam.userdefined06 = address.Length > 50 ? address.Substring(0, 50) : address;
            indexParam.userdefined07 = payname;
            indexParam.userdefined01 = gmUDH.userdefined01;
            indexParam.userdefined02 = gmUDH.userdefined02;
            indexParam.userdefined04 = gmUDH.userdefined04;
            indexParam.userdefined05 = gmUDH.userdefined05;
            indexParam.userdefined08 = gmUDH.userdefined08;
            indexParam.userdefined09 = gmUDH.userdefined09;
            indexParam.userdefined10 = gmUDH.userdefined10;
            indexParam.userdefined11 = gmUDH.userdefined11;
            indexParam.userdefined12 = gmUDH.userdefined12;
            indexParam.userdefined13 = gmUDH.userdefined13;

            // Runs last so the WMS step sees the fully populated header and can amend it before it
            // is returned.
            ToAnNto(db, cfg, index, indexParam);
            return indexParam;
        }

        /// <summary>
        /// 安能通挂号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <param name="orderAdd"></param>
        private void ToAnNto(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, ParamOutOrderAdd orderAdd)
        {
            try
            {
                SyncFactory.GetWMS(cfg.shopID.ToString()).SetOrderAnNto(db, index, orderAdd, cfg, billtype);
            }
            catch (Exception)
            { }
        }


        /// <summary>
        /// 获取订单结算信息
        /// </summary>
        /// <param name="cfg">电商系统订单参数设置对象</param>
        /// <param name="erpcfg">ERP操作参数模型</param>
        /// <param name="index">电商系统订单对象</param>
        /// <returns></returns>
        protected virtual List<ParamSetle> GetPaySettle(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index)
        {
			List<ParamSetle> list = new List<ParamSetle>();
            // Orders that the biz validation rejects for down payment get no settlement line.
            if(!ABillImportUtil.ValidateIsDownPayByBiz(cfg, index))
            {
                return list;
            }
			// When the trimmed pay name equals the literal checked here and a receipt bill for
			// this order already exists, no settlement is added, so the payment is not settled
			// twice.
			if (index.payName.Trim() == "预存款支付" && new Client.Business.Sync.RALDALIN.RaldalinABillDal().existsByBizBillNo(db, cfg.shopID, index.orderID))
			{
				return list;
			}
			var atypeimpl = SyncFactory.GetAtype(cfg.shopID.ToString());
			// The shop's pay name is mapped to an ERP account first. The business-type account
			// from the extended config is the fallback when the name has no mapping.
			var payInfo = atypeimpl.GetAtypeByEcshopPayName(db, cfg.shopID, index.payName);
			//无法对应，取业务类型配置的结算账户
			if (payInfo == null)
			{
				RaldalinExtConfig extCfgAtype = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.WEBSITE_YWLX.ToString());
				if (extCfgAtype != null && !string.IsNullOrEmpty(extCfgAtype.KeyValue))
				{
					payInfo = atypeimpl.GetAtypeById(db, extCfgAtype.KeyValue);
				}
			}
			// A single settlement line settles the order's final fee against the resolved account.
			// Its user-defined text fields are sent as empty strings.
			list.Add(new ParamSetle()
			{
				ausercode = payInfo.aUserCode,
				afullname = payInfo.aFullname,
				total = index.finalFee.ToDecimalIfNull(),
				freedom01 = "", freedom02 = "", freedom03 = "", freedom04 = "", freedom05 = "", freedom06 = "",
				freedom07 = "", freedom08 = "", freedom09 = "", freedom10 = "", freedom11 = "", freedom12 = "", freedom13 = ""
			});
			return list;
		}

        /// <summary>
        /// 获取表体参数
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        protected virtual List<ParamOutOrderAddDetail> GetDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<OrderDetailResult> details, out string errInfo)
        {
            errInfo = "";
            var list = new List<ParamOutOrderAddDetail>();
            // Warehouses and product relations are loaded once for all lines before the loop, so
            // the loop only searches the in-memory lists.
            var ktypelist = OrderImportUtil.GetKTypeList(db, cfg, details);
			PtypeInfo ptypeInfo = null;
			var ptypelist = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<RaldalinProductRelations>();
            foreach (var detail in details)
            {
                // Relations are matched by comparing the shop SKU ID as a string with the line's
                // skuId.
                var qctpty = ptypelist.Find(x => x.EcShopSkuID.ToString() == detail.skuId);
                if (qctpty == null || string.IsNullOrEmpty(qctpty.ERPType))
                {
                    errInfo = "商品：【" + detail.skuName + "】未设置商品对应关系";
                    return null;
                }
                var unitID = GetUnitID(cfg, qctpty, detail.maxUnit, detail.maxUnitRate.ToDecimalIfNull());//获取单位ID在ERP中对应的主键

                //获取税率
                if (cfg.OrderTaxType > 0 && ptypeInfo == null)   //税种为0时代表不设置订单行的税率
                {
                    ptypeInfo = new PtypeInfo();
                    ptypeInfo.tax = GetOrderTax(db);
                }

                // The tax helper computes unit, quantity, plain, discounted and taxed prices and
                // amounts for the line. The money fields below are copied from it.
                GMOrderTaxHelper orderTaxHelper = new GMOrderTaxHelper(detail, ptypeInfo, cfg, qctpty);
                string tax = orderTaxHelper.tax.ToString();

                // Picks the line's warehouse from the configured and loaded warehouses. Its ID
                // drives the batch lookup and its codes fill the line.
                var matchktypeInfo = GMOrderImportUtil.GetMatchWarehouseInfo(cfg, erpcfg, qctpty, ktypelist, detail);

				// The batch lookup may return nothing. Every batch-derived field then falls back
				// to "", so lines without batch data are still sent.
				var goodsbatch = SyncFactory.GetStock(cfg.shopID.ToString())
						   .GetGoodsBatchInfo(db, new QueryGoodsBatchParam
						   {
							   cfg = cfg,
							   ptypeId = qctpty.ERPType,
							   ktypeId = matchktypeInfo.KtypeID
						   });
                var param = new ParamOutOrderAddDetail()
                {
                    qtyother = 0,
                    blockno = goodsbatch?.JobNumber ?? "",
                    prodate = goodsbatch?.UsefulEndDate ?? "",
                    comment = GMOrderImportUtil.SpecialCharactersFilter(orderTaxHelper.comment),
                    usedtype = 1,
                    pdetail = 0,
                    detailsign = detail.productType.ToInt32IfNull() == 1 ? 1 : 0,
                    serialno = new List<ParamSerialNo>(),
                    c1usercode = goodsbatch?.Custom1?.No ?? "",
                    c1fullname = goodsbatch?.Custom1?.Name ?? "",
                    c2usercode = goodsbatch?.Custom2?.No ?? "",
                    c2fullname = goodsbatch?.Custom2?.Name ?? "",
                    billunit = "",
                    custom3 = goodsbatch?.Custom3 ?? "",
                    custom4 = goodsbatch?.Custom4 ?? "",
                    freedom01 = "", freedom02 = "", freedom03 = "", freedom04 = "", freedom05 = "", freedom06 = "",
                    freedom07 = "", freedom08 = "", freedom09 = "", freedom10 = "", freedom11 = "", freedom12 = "", freedom13 = "",
                    btypeothercode = "",
                };
                param.pusercode = qctpty.ErpProductNo;
                param.pfullname = qctpty.ErpProductName;
                param.kusercode = matchktypeInfo.KUserCode;
                param.kfullname = matchktypeInfo.KFullName;
                param.nunit = orderTaxHelper.unitId;
                param.qty = orderTaxHelper.qty;
                param.price = orderTaxHelper.Price;
                param.total = orderTaxHelper.Money;
                param.discount = orderTaxHelper.disCount;
                param.discountprice = orderTaxHelper.disPrice;
                param.discounttotal = orderTaxHelper.disMoney;
                param.tax = tax.ToDecimalIfNull();
                param.taxprice = orderTaxHelper.TaxedPrice;
                param.taxtotal = orderTaxHelper.TaxMoney;
                // tax_total is the per-line value that addErpOrder sums when it checks the header
                // total against the lines.
                param.tax_total = orderTaxHelper.TaxedMoney;
                param.price_unit = orderTaxHelper.MPrice;
                param.discountprice_unit = orderTaxHelper.MdisPrice;
                param.taxprice_unit = orderTaxHelper.MTaxedPrice;
                param.pricetracesign = orderTaxHelper.pricetracesign;
                // This assignment replaces the comment set in the initializer, so the CM filter's
                // output is what is sent.
                param.comment = CM.CMOrderImportUtil.SpecialCharactersFilter(orderTaxHelper.comment);

                // Only freedom01 to freedom10 are taken from the helper. freedom11 to freedom13
                // keep the empty strings from the initializer.
                GMOrderFreeDomHelper gmOrderFreeDomHelper = new GMOrderFreeDomHelper(db, cfg, erpcfg, billtype.ToInt32IfNullOrEmpty(0), qctpty, orderTaxHelper, detail);
                param.freedom01 = gmOrderFreeDomHelper.FreeDom01;
                param.freedom02 = gmOrderFreeDomHelper.FreeDom02;
                param.freedom03 = gmOrderFreeDomHelper.FreeDom03;
                param.freedom04 = gmOrderFreeDomHelper.FreeDom04;
                param.freedom05 = gmOrderFreeDomHelper.FreeDom05;
                param.freedom06 = gmOrderFreeDomHelper.FreeDom06;
                param.freedom07 = gmOrderFreeDomHelper.FreeDom07;
                param.freedom08 = gmOrderFreeDomHelper.FreeDom08;
                param.freedom09 = gmOrderFreeDomHelper.FreeDom09;
                param.freedom10 = gmOrderFreeDomHelper.FreeDom10;

                list.Add(param);
            }
            return list;
        }

        /// <summary>
        /// Builds the optional freight line from the order's delivery fee. It returns null with no
        /// error when the extended config or freight product code is missing, or when the fee is
        /// zero or negative.
        /// </summary>
        protected virtual ParamOutOrderAddDetail GetDlyFeeDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, out string errInfo)
        {
            errInfo = "";
            var pmtFee = index.dlyFee.ToDecimalIfNull();

            // Negative fees are skipped along with zero.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || pmtFee <= 0)
                return null;
            // Looks up the configured freight product in the ERP. A null result means the product
            // no longer exists there, which is reported as an error rather than silently dropping
            // the freight.
            var ptypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);//获取运费商品信息

            if (ptypeInfo == null)
            {
                errInfo = "运费商品已在ERP中删除，请到单据设置中重新设置";
                return null;
            }
            // The freight line always uses unit 1, quantity 1, discount 1 and tax 0, so every
            // price and total equal the fee. Example: a fee of 8 gives price 8, total 8,
            // discounted total 8 and tax_total 8, with taxtotal 0.
            int UNIT = 1;
            string TAX = "0";
            // The warehouse comes from the ERP settings, not a per-line match, because freight has
            // no shop warehouse of its own.
            var param = new ParamOutOrderAddDetail()
            {
                qtyother = 0,
                blockno = "",
                prodate = "",
                comment = "运费",
                usedtype = 1,
                pdetail = 0,
                detailsign = 0,
                serialno = new List<ParamSerialNo>(),
                c1usercode = "",
                c1fullname = "",
                c2usercode = "",
                c2fullname = "",
                billunit = "",
                custom3 = "",
                custom4 = "",
                freedom01 = "", freedom02 = "", freedom03 = "", freedom04 = "", freedom05 = "", freedom06 = "",
                freedom07 = "", freedom08 = "", freedom09 = "", freedom10 = "", freedom11 = "", freedom12 = "", freedom13 = "",
                btypeothercode = "",
                pusercode = ptypeInfo.PUserCode,
                pfullname = ptypeInfo.PFullName,
                kusercode = erpcfg.KtypeInfo?.KUserCode,
                kfullname = erpcfg.KtypeInfo?.KFullName,
                nunit = UNIT,
                qty = 1,
                price = pmtFee,
                total = pmtFee,
                discount = 1,
                discountprice = pmtFee,
                discounttotal = pmtFee,
                tax = TAX.ToDecimalIfNull(),
                taxprice = pmtFee,
                taxtotal = 0,
                tax_total = pmtFee,
                price_unit = 0,
                discountprice_unit = 0,
                taxprice_unit = 0,
            };
            return param;
        }

        /// <summary>
        /// CMLED退货单导入
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="returnedOrder"></param>
        /// <returns></returns>
        public override string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            Client.Business.Sync.RALDALIN.RaldalinReturnedOrderDal raldalinRetOrderDal = new Client.Business.Sync.RALDALIN.RaldalinReturnedOrderDal();
            // The handle is looked up by shop ID directly, without getCurrentDB, so a handle
            // attached to the config is not used on this path.
            IDataBase db = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                // Return orders use their own number mapping, separate from sales order numbers.
                string orderErpNo = OrderImportUtil.getTH_ErpNumber(returnedOrder.returnedOrderID, raldalinConfig.shopID);//网店订单号转ERP订单号
                var erpcfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);//获取该订单的ERP基本信息
                if (erpcfg == null)
                {
                    //>防止在ERP系统中已经有发货单，但是QCT层的管理系统出现掉单
                    var orderExists = ExistsBill(db, orderErpNo, returnedBilltype);
                    if (orderExists != null && orderExists.Rows.Count > 0)
                        return "";
                    raldalinRetOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "");
                    return "0";
                }
                // The customer is resolved by the return's user ID. When there is no mapping or
                // its ID is empty, the configured customer ID is written back into the settings
                // before they are rebuilt.
                var btypeinfo = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
                var tobtypeid = (btypeinfo == null || string.IsNullOrEmpty(btypeinfo.BtypeID)) ? erpcfg.BTypeId : btypeinfo.BtypeID;
                erpcfg.BTypeId = tobtypeid;
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btypeinfo, raldalinConfig, returnedOrder);//获取有当前关系的ERP基本档案信息

                // Returns routed to a warehouse the settings mark as excepted are logged at level
                // 3 and reported as "0" without posting anything.
                if (OrderImportUtil.CheckReturnOrderExceptWarehouse(raldalinConfig, erpcfg, returnedOrder.warehouseId))
                {
                    raldalinRetOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "订单处于例外仓库中，已排除", 3, "");
                    return "0";
                }
                ParamSaleOrderReturn indexParam = GetReturnedIndexParam(db, raldalinConfig, erpcfg, returnedOrder);//表头参数
                if (indexParam == null)
                    return "";
                // Unlike the sales path, the return lines report no error through an out
                // parameter, so an unmatched SKU surfaces as an exception handled by the catch
                // blocks.
                indexParam.detail = GetReturnedDetialParam(db, raldalinConfig, erpcfg, returnedOrder.returnedItems);//表体参数

                var helper = new Client.Business.Sync.ERP.Version.CM.RENMETRAApiHelper();
                var db_cmsqapi = helper.GetCMSQSDK(db, raldalinConfig);
                int billState = 6;
                var addResult = db_cmsqapi.ReturnOrderAdd(indexParam, billState);
                // As with sales, a null result or non-positive code is a failure, and a positive
                // code is the voucher ID used to read back the bill number.
                if (addResult == null || addResult.code <= 0)
                {
                    raldalinRetOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败，错误消息:" + addResult?.message + ",API返回信息：" + addResult?.response?.Select(i => i.errormessage).ToJoinString(), 2, "");
                    return "0";
                }
                int vchcode = addResult.code;

                string erpOrderNo = GetErpOrderNoById(db, vchcode);//(erp类型 单据类型 erp唯一标志）
                // As in the sales path, the return is stored under the number read back from the
                // ERP.
                if (!raldalinRetOrderDal.AddReturned(db, raldalinConfig.shopID, returnedOrder, erpOrderNo))
                {
                    // A failure to store the return after the ERP bill was created is logged with
                    // level 6, distinct from the posting failure level 2.
                    raldalinRetOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "");
                    return "0";
                }
                raldalinRetOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1, "");
                return "1";
            }
            catch (CMSQAPIException ex)
            {
				raldalinRetOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "财贸API插件未配置正确:" + ex.Message, 3, "");
			}
			catch (Exception ex)
            {
                string errPix = "导入销售单引发异常:";
                // Other exceptions get level 7. The configuration prefix is used only when the
                // inner exception is exactly the SDK exception type, so subclasses of it keep the
                // generic prefix.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(CMSQAPIException))
                {
                    errPix = "财贸API插件未配置正确:";
                }

                raldalinRetOrderDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, errPix + ex.Message, 7, "");

				// Besides the return log, these exceptions are also written to the API error log
				// with a trace.
				ILog logger = LogHelper.GetLogger();
				logger.Caption = "CM下载订单异常";
				logger.Content.AppendNewLine(ex.Message);
				logger.WriteTraceLog(ex);
				logger.WriteLog(LogType.ApiError);
            }
            return "0";
        }
        /// <summary>
        /// 获取退货单表头参数
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual ParamSaleOrderReturn GetReturnedIndexParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            string number = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            var orderExists = ExistsBill(db, number, returnedBilltype);
            if (orderExists != null && orderExists.Rows.Count > 0)
                return null;
            // The header total sums the lines' returned totals, excluding lines whose
            // returnedItemID is "0". Example: lines ("5", 30), ("0", 10) and ("7", 20) give 50,
            // which fills both dtotal and billtotal.
            decimal total = index.returnedItems.Where(x => x.returnedItemID != "0").Sum(x => x.returnedTotal.ToDecimalIfNull());

            return new ParamSaleOrderReturn()
            {
                number = number,
                date = DateTime.Parse(index.createTime).ToString("yyyy-MM-dd"),
                summary = SubOrderCommentLength(SaleReturnUtil.GetCommentStr(index, cfg, 255), 250),
                busercode = erpcfg.BtypeInfo.BUserCode,
                bfullname = erpcfg.BtypeInfo.BFullName,
                settlebusercode = erpcfg.BtypeInfo2.BUserCode,
                settlebfullname = erpcfg.BtypeInfo2.BFullName,
                eusercode = erpcfg.EtypeInfo.EUserCode,
                efullname = erpcfg.EtypeInfo.EFullName,
                kusercode = erpcfg.KtypeInfo.KUserCode,
                kfullname = erpcfg.KtypeInfo.KFullName,
                dusercode = erpcfg.DtypeInfo?.DUserCode ?? "",
                dfullname = erpcfg.DtypeInfo?.DFullName ?? "",
                gatheringdate = "",
                inputno = erpcfg.EtypeInfo.EFullName,
                billtype = 0,
                dtotal = total,
                billtotal = total,
                musercode = "",
                mfullname = "",
                LogOnDate = DateTime.Parse(index.createTime).ToString("yyyy-MM-dd"),
                settle = new List<ParamSetle>(),
                userdefined01 = "",
                userdefined02 = "",
                userdefined03 = number,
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
                userdefined14 = 0,
                userdefined15 = 0,
                userdefined16 = 0,
            };
        }
        /// <summary>
        /// 获取退货单表体参数
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public virtual List<ParamSaleOrderReturnDetail> GetReturnedDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<returnedItemsResult> details)
        {
            var list = new List<ParamSaleOrderReturnDetail>();

            var ktypelist = OrderImportUtil.GetKTypeList(db, cfg, details);
            var ptypeQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db
                , new QueryPtypeParam() { shopID = cfg.shopID, skuIds = details.Select(x => x.skuId).ToList(), cfg = cfg });
            var ptypelist = ptypeQuery.ptype.ToEntitiyList<RaldalinProductRelations>();//商品关系表

            for (int i = 0, length = details.Count; i < length; i++)
            {
                // The relation is matched by SKU ID as a string. Its ERP type feeds the batch
                // lookup, and the warehouse is matched by the item's own warehouse ID.
                var qctpty = ptypelist.Find(x => x.EcShopSkuID.ToString() == details[i].skuId);
                // The sale-back helper supplies the product codes, unit, quantity, discount and
                // tax amounts. The plain price and unit price come straight from the item's
                // returned price.
                GMSaleBackDetailHelper saleBackDetailHelper = new GMSaleBackDetailHelper(cfg, erpcfg, details[i], ptypeQuery);
                var matchktypeInfo = GMOrderImportUtil.GetMatchWarehouseInfo(cfg, erpcfg, qctpty, ktypelist, details[i].warehouseId);
                // As on the sales side, missing batch data falls back to empty strings for the
                // batch, date and custom fields.
                var goodsbatch = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, new QueryGoodsBatchParam
                {
                    cfg = cfg,
                    ptypeId = qctpty.ERPType,
                    ktypeId = matchktypeInfo.KtypeID
                });
                var param = new ParamSaleOrderReturnDetail()
                {
                    pusercode = saleBackDetailHelper.ptypeInfo.ErpProductNo,
                    pfullname = saleBackDetailHelper.ptypeInfo.ErpProductName,
                    kusercode = matchktypeInfo.KUserCode,
                    kfullname = matchktypeInfo.KFullName,
                    unitname = "",
                    nunit = saleBackDetailHelper.unitId,
                    qty = saleBackDetailHelper.qty,
                    price = details[i].returnedPrice.ToDecimalIfNull(),
                    total = saleBackDetailHelper.Money,
                    discount = saleBackDetailHelper.disCount,
                    discountprice = saleBackDetailHelper.disPrice,
                    discounttotal = saleBackDetailHelper.disMoney,
                    tax = saleBackDetailHelper.tax,
                    taxprice = saleBackDetailHelper.TaxedPrice,
                    taxtotal = saleBackDetailHelper.TaxMoney,
                    tax_total = saleBackDetailHelper.TaxedMoney,
                    price_unit = details[i].returnedPrice.ToDecimalIfNull(),
                    discountprice_unit = saleBackDetailHelper.disPrice,
                    taxprice_unit = saleBackDetailHelper.TaxedPrice,
                    blockno = goodsbatch?.JobNumber ?? "",
                    prodate = goodsbatch?.UsefulEndDate ?? "",
                    c1usercode = goodsbatch?.Custom1?.No ?? "",
                    c1fullname = goodsbatch?.Custom1?.Name ?? "",
                    c2usercode = goodsbatch?.Custom2?.No ?? "",
                    c2fullname = goodsbatch?.Custom2?.Name ?? "",
                    billunit = "",
                    custom3 = goodsbatch?.Custom3 ?? "",
                    custom4 = goodsbatch?.Custom4 ?? "",
                    sourcevchcode = 0,
                    sourcevchtype = 0,
                    sourcedlyorder = 0,
                    qtyother = 0,
                    comment = "",
                    freedom01 = "", freedom02 = "", freedom03 = "", freedom04 = "", freedom05 = "", freedom06 = "", freedom07 = "", freedom08 = "", freedom09 = "", freedom10 = "",
                    freedom11 = "", freedom12 = "", freedom13 = "", freedom14 = 0, freedom15 = 0, freedom16 = 0,
                    freedomdatedif = 0,
                    btypeothercode = "",
                    usedtype = 1,
                    pdetail = 0,
                    detailsign = saleBackDetailHelper.DetailSign,
                    serialno = new List<ParamSerialNo>(),
                };
                list.Add(param);
            }
            return list;
        }
    }
}
