/*
 * Imports one purchase record into the ERP as a buy bill through the SDK's BuyAdd call, overriding
 * the CMSQIIV210 Buy. addErpBuy loads the ERP settings, requires a supplier mapping, applies an
 * optional warehouse mapping and picks the salesperson with GetBuyIndexEtype. It then builds the
 * header with GetIndexParam and the lines with GetDetialParam before saving and recording the
 * relation. All these steps share one RaldalinConfigErp object, which the lookups fill in and the
 * builders read. The result carries code 1 with the ERP id and number on success, code 2 when the
 * bill number already exists, and a message for logged validation and API failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;

//Ver 2.15
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    public class Buy : CMSQIIV210.Buy
    {

        /// <summary>
        /// 根据买家留言，追加的业务员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="btype"></param>
        /// <param name="buy"></param>
        protected void GetBuyIndexEtype(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BtypeInfo btype, BuyIndexResult buy)
        {
            //按照订单留言，查找对应的业务员
            var etype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopSalesManId(db, cfg.shopID, buy.employeeID);

            // A salesperson mapped from buy.employeeID wins; otherwise the supplier's own EtypeID
            // is used, and if that is empty erpcfg.EtypeInfo keeps whatever GetErpType supplied.
            if (etype != null)
            {
                erpcfg.EtypeInfo = etype;
            }
            else
            {
                //如果上面查找到业务员为空，则按照往来单位绑定的业务员进行赋值
                if (string.IsNullOrEmpty(btype.EtypeID))
                {
                    return;
                }
                // The EtypeInfo built from btype has no DUserCode or DFullName, so GetIndexParam
                // then falls back to erpcfg.DtypeInfo for the department fields.
                erpcfg.EtypeInfo = new EtypeInfo() { EtypeID = btype.EtypeID, EFullName = btype.EFullName, EUserCode = btype.EUserCode };
            }
        }


        /// <summary>
        /// Only the full success path sets erpBillId, erpBillNo and code 1; the duplicate case sets
        /// code 2 without writing a log entry.
        /// </summary>
        public override AddErpBuyBillResult addErpBuy(RaldalinConfig cfg, int JobbatchId, BuyIndexResult buy)
        {
            AddErpBuyBillResult erpResult = new AddErpBuyBillResult();
            var log = new RALDALIN.RALDALINBuyLogDal();
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                //获取erp配置
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                if (erpcfg == null)
                {
                    erpResult.message = "基础信息未配置,请前往“系统设置”中进行设置";
                    log.addLog(cfg.shopID, JobbatchId, buy, erpResult.message, 2, "0");
                    return erpResult;
                }

                //检查往来单位配置
                var btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                if (btype == null || string.IsNullOrEmpty(btype.BtypeID))
                {
                    erpResult.message = "往来单位【" + buy.ownerName + "】未找到对应关系";
                    log.addLog(cfg.shopID, JobbatchId, buy, erpResult.message, 2, "0");
                    return erpResult;
                }

                // The supplier fills both BtypeInfo and BtypeInfo2, so the header's partner and
                // settlement partner fields name the same unit.
                erpcfg.BtypeInfo = btype;
                erpcfg.BtypeInfo2 = btype;

                //检查仓库配置
                var ktype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);
                // An unmapped storage keeps the warehouse from GetErpType; GetDetialParam reads
                // KtypeInfo without a null check, so one of the two must supply it or the line
                // build throws into the catch below.
                if (ktype != null)
                {
                    erpcfg.KtypeInfo = ktype;
                }

                //处理业务员
                GetBuyIndexEtype(db, cfg, erpcfg, btype, buy);

                //业务单创建时间
                buy.createTime = buy.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");

                // 获取index数据
                ParamBuyAdd input = GetIndexParam(db, cfg, erpcfg, buy);
                // A null header means ExistsBill found the bill number; this path returns code 2
                // and writes no log entry.
                if (input == null)
                {
                    erpResult.message = "erp中已存在相同的订单号的订单";
                    erpResult.code = 2;
                    return erpResult;
                }

                // 获取DETAIL数据
                string errInfo = "";
                // GetDetialParam returns null together with errInfo when a line lacks a product
                // mapping, so errInfo rather than the list is checked.
                input.detail = GetDetialParam(db, cfg, erpcfg, buy.buyItems, buy.createTime.ToDateTimeIfNull(), out errInfo);
                if (!string.IsNullOrEmpty(errInfo))
                {
                    erpResult.message = errInfo;
                    log.addLog(cfg.shopID, JobbatchId, buy, erpResult.message, 2, "0");
                    return erpResult;
                }

                // 保存销售单
                RENMETRAApiHelper helper = new RENMETRAApiHelper();
                var input2 = helper.GetCMSQSDK(db, cfg).BuyAdd(input, 6);

                // 验证销售单保存成功与否
                if (input2 == null || input2.code <= 0)
                {
                    erpResult.message = "销售单导入失败，单据过账消息:" + input2?.message + ",API返回信息：" + input2?.response?.Select(i => i.errormessage).ToJoinString(',');
                    log.addLog(cfg.shopID, JobbatchId, buy, erpResult.message, 2, "0");
                    return erpResult;
                }

                // After the check above the response code is greater than zero and serves as the
                // new ERP bill id, which is then used to look up the ERP bill number.
                int erpBuyID = input2.code;
                var erporderid = GetErpOrderNoById(db, erpBuyID);

                // 添加对应表
                var result = new RALDALIN.RaldalinBuyDal().addRelation(db, cfg.shopID, buy, "");
                // A failed relation write returns without code 1 even though BuyAdd has already
                // saved the bill in the ERP.
                if (!result)
                {
                    erpResult.message = "订单导入失败";
                    log.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", 2, "0");
                    return erpResult;
                }

                // 加入成功日志
                log.addLog(cfg.shopID, JobbatchId, buy, "导入订单成功", 1, "", db);
                erpResult.erpBillId = erpBuyID.ToString();
                erpResult.erpBillNo = erporderid;
                erpResult.code = 1;

                return erpResult;
            }
            catch (CMSQAPIException ex)
            {

                // This catch only logs; erpResult.message is not set here, and the final return
                // hands back the result as it stood.
                log.addLog(cfg.shopID, JobbatchId, buy, "财贸API插件未配置正确:" + ex.Message, 3, "0");

            }
            catch (Exception ex)
            {
                string exMsg = "导入销售单引发异常:";
                // The comparison uses the exact runtime type, so only an inner exception of type
                // CMSQAPIException itself, not a subclass, switches the message.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(CMSQAPIException))
                {
                    exMsg = "财贸API插件未配置正确:";
                }

                log.addLog(cfg.shopID, JobbatchId, buy, exMsg + ex.Message, 3, "0");

                // Besides the shop log, generic exceptions are written to the application log at
                // Fatal level with their trace.
                var logger = LogHelper.GetLogger();
                logger.Caption = "CM下载订单异常";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteTraceLog(ex);
                logger.WriteLog(LogType.Fatal);
            }

            return erpResult;
        }


        /// <summary>
        /// Builds the bill header, or returns null when ExistsBill finds billno under buyBillType.
        /// A non-empty ErpOrderNo is used as the bill number as given; otherwise one is generated
        /// from buyID and shopID.
        /// </summary>
        public virtual ParamBuyAdd GetIndexParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index, string ErpOrderNo = "")
        {
            //用于检查数据库中是否已经存在该红冲单
            string billno = ErpOrderNo;

            if (string.IsNullOrEmpty(ErpOrderNo))
            {

                billno = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }

            var result = ExistsBill(db, billno, buyBillType);
            if (result != null && result.Rows.Count != 0)
                return null;

            // createTime falls back to the current time and is cut to yyyy-MM-dd for both date and
            // LogOnDate.
            var createtime = index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
            var remark = "供应商信息：" + index.ownerName + "  备注：" + index.memo; ;
            decimal cutoff = index.cutOffMoney.ToDecimalIfNull();
            // dtotal adds the cut-off amount back onto finalFee while billtotal stays at finalFee;
            // for example finalFee 90 and cutOffMoney 10 give dtotal 100 and billtotal 90.
            decimal tatal = index.finalFee.ToDecimalIfNull() + cutoff;
            // BtypeInfo and EtypeInfo are read without null checks, so callers must set both;
            // department codes come from the salesperson first, then DtypeInfo, then empty
            // strings.
            return new ParamBuyAdd()
            {
                userdefined03 = billno,
                date = createtime,
                number = billno,

                summary = remark,

                busercode = erpcfg.BtypeInfo.BUserCode,
                bfullname = erpcfg.BtypeInfo.BFullName,
                eusercode = erpcfg.EtypeInfo.EUserCode,
                efullname = erpcfg.EtypeInfo.EFullName,
                kusercode = erpcfg.KtypeInfo?.KUserCode,
                kfullname = erpcfg.KtypeInfo?.KFullName,
                dfullname = erpcfg.EtypeInfo.DFullName ?? erpcfg.DtypeInfo?.DFullName ?? "",
                dusercode = erpcfg.EtypeInfo.DUserCode ?? erpcfg.DtypeInfo?.DUserCode ?? "",
                inputno = erpcfg.EtypeInfo?.EFullName,
                settlebusercode = erpcfg.BtypeInfo2?.BUserCode,
                settlebfullname = erpcfg.BtypeInfo2?.BFullName,
                billtype = 0,
                LogOnDate = createtime,
                musercode = "",
                mfullname = "",
                settle = new List<ParamSetle>(),
                dtotal = tatal,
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
                billtotal = index.finalFee.ToDecimalIfNull()
            };
        }


        /// <summary>
        /// Maps each purchase line to an ERP detail line in input order; the first line without a
        /// usable product mapping sets errInfo and returns null, so no partial list is produced.
        /// </summary>
        public virtual List<ParamBuyAddDetail> GetDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<buyItemResult> details, DateTime BillDate, out string errInfo)
        {
            // All SKU ids are looked up in one query, and each line is then matched by comparing
            // EcShopSkuID as a string with its skuId.
            var speProductList = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db,
                new QueryPtypeParam()
                {
                    shopID = cfg.shopID,
                    skuIds = details.Select(a => a.skuId).ToList()
                }).ptype.ToEntitiyList<RaldalinProductRelations>();

            errInfo = "";
            var speDetails = new List<ParamBuyAddDetail>();
            ParamBuyAddDetail speDetailObj = null;
            for (int i = 0; i < details.Count; i++)
            {
                //检查商品对应关系
                var spro = speProductList.Find(x => x.EcShopSkuID.ToString() == details[i].skuId);
                // A relation with an empty ERPType counts as unmapped, the same as a missing one.
                if (spro == null || string.IsNullOrEmpty(spro.ERPType))
                {
                    errInfo = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                // CMBuyPriceHelper derives quantity, price, discount and tax figures from the
                // single line; its values are copied unchanged into the fields below.
                var priceHelper = new CMBuyPriceHelper(details[i]);
                // detailsign is 1 only when productType converts to 1; any other value gives 0.
                speDetailObj = new ParamBuyAddDetail()
                {
                    qtyother = 0,
                    blockno = "",
                    prodate = "",
                    comment = "",
                    usedtype = 1,//是否按批号出库
                    pdetail = 0,
                    detailsign = details[i].productType.ToInt32IfNull() == 1 ? 1 : 0,
                    serialno = new List<ParamSerialNo>(),
                    c1usercode = "",
                    c1fullname = "",
                    c2usercode = "",
                    c2fullname = "",
                    billunit = "",//单位名称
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
                    btypeothercode = "",
                };
                speDetailObj.pusercode = spro.ErpProductNo; //物料编号
                speDetailObj.pfullname = spro.ErpProductName;//物料名称
                speDetailObj.kusercode = erpcfg.KtypeInfo.KUserCode;//仓库编号
                speDetailObj.kfullname = erpcfg.KtypeInfo.KFullName;
                // With nunit fixed at 1, the sub-unit prices further down reuse the main-unit
                // values.
                speDetailObj.nunit = 1;//主副计量单位比
                speDetailObj.unitname = ""; // 单位系统会自动带出
                speDetailObj.qty = priceHelper.Qty;//主计量数量
                speDetailObj.price = priceHelper.Price;//单价(主计量)
                speDetailObj.total = priceHelper.Total;//金额（主计量）
                speDetailObj.discount = priceHelper.Discount; //折扣率
                speDetailObj.discountprice = priceHelper.DiscountPrice; //考虑折扣后单价（主计量）
                speDetailObj.discounttotal = priceHelper.DiscountTotal;//考虑折扣后金额（主计量）
                speDetailObj.tax = priceHelper.Tax;//税率
                speDetailObj.taxprice = priceHelper.TaxPrice; //税额
                speDetailObj.taxtotal = priceHelper.TaxTotal;
                speDetailObj.tax_total = priceHelper.Tax_total; //价税合计总额

                speDetailObj.price_unit = priceHelper.Price;//单价(副计量)
                speDetailObj.discountprice_unit = priceHelper.DiscountPrice;//考虑折扣后单价（副计量）
                speDetailObj.taxprice_unit = priceHelper.TaxPrice;//含税单价（副计量）

                speDetails.Add(speDetailObj);
            }
            return speDetails;
        }
    }
}
