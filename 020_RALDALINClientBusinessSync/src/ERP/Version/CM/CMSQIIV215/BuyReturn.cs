/*
 * Imports e-commerce purchase-return bills into the ERP as purchase-return vouchers and reports
 * per-bill counts. ImportBuyReturn walks the bills and hands each to AddErpBuyReturn, which
 * resolves the shop's ERP config and the supplier, warehouse and employee mappings into one shared
 * RaldalinConfigErp. It then builds the header with GetIndexParam and the lines with
 * GetDetialParam, and posts them through the SDK's BuyAdd. The order matters: the header and lines
 * read the mappings stored on erpcfg, so those must be resolved first. Every outcome except a
 * duplicate is recorded through AddBuyReturnRelation, with status 1 for success, 2 for a business
 * failure and 3 for an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.RENMETRA.ModelResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    public class BuyReturn : IBuyReturn
    {
        /// <summary>
        /// Picks the employee for the voucher. The mapping for the shop's salesman (employeeID)
        /// wins; otherwise the supplier's own employee fields are used; if the supplier has no
        /// EtypeID, erpcfg.EtypeInfo keeps whatever the config already held.
        /// </summary>
        protected void GetBuyIndexEtype(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BtypeInfo btype, BuyIndexResult buy)
        {
            var model = SyncFactory.GetConfig(cfg.shopID.ToString())
          .GetErpEtypeByEcShopSalesManId(db, cfg.shopID, buy.employeeID);
            if (model != null)
            {
                erpcfg.EtypeInfo = model;
                return;
            }

            if (string.IsNullOrEmpty(btype.EtypeID))
            {
                return;
            }
            erpcfg.EtypeInfo = new EtypeInfo() { EtypeID = btype.EtypeID, EFullName = btype.EFullName, EUserCode = btype.EUserCode };
        }


        /// <summary>
        /// 是否已经导入
        /// </summary>
        public  virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Matching UserDefined03 as well as Number also catches bills whose ERP number
            // differs, because GetIndexParam stores the import number in userdefined03. VchType
            // limits the check to the given bill type.
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            string sql_exists = "select Number from DlyNdx where (Number=@Number or UserDefined03=@Number) and VchType=@VchType";

            return db.GetDataTable(sql_exists);
        }



        /// <summary>
        /// Returns null when a voucher with this number already exists, and AddErpBuyReturn reads
        /// that as a duplicate (code 2). An ERP number passed in ErpOrderNo replaces the number
        /// generated from the returnID and shop.
        /// </summary>
        public virtual ParamBuyAdd GetIndexParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyReturnIndexResult index, string ErpOrderNo = "")
        {
            var number = ErpOrderNo;
            if (string.IsNullOrEmpty(number))
            {
                number = OrderImportUtil.getBuyReturnNumber(index.returnID, cfg.shopID);    
            }
            
            var dtBill=   ExistsBill(db, number, buyBillType);
            if (dtBill != null && dtBill.Rows.Count> 0)
            {
                return null;
            }
            // The voucher date is date-only. DateTime.Now is passed as the fallback for a missing
            // createTime.
            string  date = index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");//转换成日期格式
            var memo = "供应商信息：" + index.ownerName + "  备注：" + index.memo; //备注

            var cutOffMoney = index.cutOffMoney.ToDecimalIfNull(0);//抹去零头
            // The cut-off (rounded-away) amount is added back to get the gross total, while
            // billtotal stays the amount actually due. For example, finalFee 99.50 and cutOffMoney
            // 0.50 give dtotal 100.00 and billtotal 99.50.
            var dtotal = index.finalFee.ToDecimalIfNull(0) + cutOffMoney;

            return new ParamBuyAdd()
            {
                userdefined03 = number,
                date = date,
                number = number,
                summary = memo,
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

                LogOnDate = date,//发生日期
                musercode = "",
                mfullname = "",
                settle = new List<ParamSetle>(),
                dtotal = dtotal, //总金额
                gatheringdate = "",//收款日期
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
                billtotal = index.finalFee.ToDecimalIfNull(0)//单据总金额
            };
        }

        /// <summary>
        /// Reads back the voucher number for the vchcode that BuyAdd returned.
        /// </summary>
        public virtual string GetErpOrderNoById(IDataBase db, int vchcode)
        {
            db.AddInParam("Vchcode", vchcode);
            string sql = "select Number from DlyNdx where Vchcode=@Vchcode";
            return db.GetString(sql);
        }

        /// <summary>
        /// Fetches the product relations for all SKUs in one query, then matches each line by
        /// comparing EcShopSkuID as a string with skuId.
        /// </summary>
        public virtual List<ParamBuyAddDetail> GetDetialParam(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<buyItemResult> details, DateTime BillDate, out string errInfo)
        {
            var pModels =
                            SyncFactory.GetProduct(cfg.shopID + "").GetProductByEcshopSkuIds(db, new QueryPtypeParam()
                            {
                                shopID = cfg.shopID,
                                skuIds = details.Select(a => a.skuId).ToList()
                            }).ptype.ToEntitiyList<RaldalinProductRelations>();

            errInfo = "";
            var _list = new List<ParamBuyAddDetail>();
            ParamBuyAddDetail _detail = null;
            for (int i = 0; i < details.Count; i++)
            {
                var pinfo = pModels.Find(x => x.EcShopSkuID.ToString() == details[i].skuId);
                // The first line without a mapped ERP product aborts the whole bill. It returns
                // null and puts that product's name in errInfo, which the caller checks instead of
                // the list.
                if (pinfo == null || string.IsNullOrEmpty(pinfo.ERPType))
                {
                    errInfo = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                // CMBuyPriceHelper derives every quantity, price, discount and tax figure from the
                // line. The *_unit fields below reuse the same prices.
                var priceRule = new CMBuyPriceHelper(details[i]);
                _detail = new ParamBuyAddDetail
                {
                    qtyother = 0,
                    blockno = "",
                    prodate = "",
                    comment = "",
                    usedtype = 1,
                    pdetail = 0,
                    detailsign= details[i].productType.ToInt32IfNull(0)==1?1:0,
                    serialno = new List<ParamSerialNo>(),

                    //自定义类别，导入模式下不赋值
                    c1usercode = "",
                    c1fullname = "",
                    c2usercode = "",
                    c2fullname = "",

                    //自定义项
                    billunit = "",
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
                    btypeothercode = ""
                };

                _detail.pusercode = pinfo.ErpProductNo;
                _detail.pfullname = pinfo.ErpProductName;
                // Every line uses the single warehouse chosen in AddErpBuyReturn.
                _detail.kusercode = erpcfg.KtypeInfo.KUserCode;//仓库编码
                _detail.kfullname = erpcfg.KtypeInfo.KFullName;//仓库名称
                _detail.nunit = 1;//辅单位
                _detail.unitname = "";
                _detail.qty = priceRule.Qty;
                _detail.price = priceRule.Price;
                _detail.total = priceRule.Total;//金额
                _detail.discount = priceRule.Discount;
                _detail.discountprice = priceRule.DiscountPrice;
                _detail.discounttotal = priceRule.DiscountTotal;

                _detail.tax = priceRule.Tax;
                _detail.taxprice = priceRule.TaxPrice;
                _detail.taxtotal = priceRule.TaxTotal;//含税金额

                _detail.tax_total = priceRule.Tax_total;//单位税额
                _detail.price_unit = priceRule.Price;//未税单价
                _detail.discountprice_unit = priceRule.DiscountPrice;//折扣价
                _detail.taxprice_unit = priceRule.TaxPrice;//含税单价
                _list.Add(_detail);
            }
            return _list;
        }


        /// <summary>
        /// Used by the duplicate check, and matches the 6 passed to BuyAdd.
        /// </summary>
        public string buyBillType = "6";//进货类型


        /// <summary>
        /// A null or empty list returns zero counts. Otherwise each bill is counted as success
        /// (code 1), existing (code 2) or failed (any other code), and callEvent is then called
        /// with that bill's success flag.
        /// </summary>
        public override ImportOrderResult ImportBuyReturn(RaldalinConfig cfg, int JobbatchId, List<BuyReturnIndexResult> bills)
        {
            var result = new ImportOrderResult();
            result.successCount = 0; result.failCount = 0;
            if (bills == null || bills.Count == 0)
            {
                return result;
            }
            for (int i = 0; i < bills.Count; i++)
            {
                var code = AddErpBuyReturn(cfg, JobbatchId, bills[i]);
                switch (code.code)
                {
                    case 1:
                        result.successCount++;
                        break;
                    case 2:
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                
                callEvent(cfg,bills[i],code.success);
            }
            return result;
        }

        /// <summary>
        /// Every early exit after a failed lookup records status 2 with the message, except the
        /// duplicate case, which returns code 2 without writing a relation.
        /// </summary>
        public virtual AddErpBuyReturnResult AddErpBuyReturn(RaldalinConfig cfg, int JobbatchId, BuyReturnIndexResult buy)
        {
            var rmodel = new AddErpBuyReturnResult();

            var rdal = new RaldalinOtherBillDal();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID + "");
            try
            {
                var erpcfg = SyncFactory.GetConfig(cfg.shopID + "").GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    rmodel.message = "基础信息未配置,请前往“系统设置”中进行设置";
                    rdal.AddBuyReturnRelation(db, cfg.shopID, buy, 2, rmodel.message, "0"); return rmodel;
                }

                // A supplier mapping is required. The same supplier is also used as the settlement
                // unit (BtypeInfo2).
                var btype = SyncFactory.GetConfig(cfg.shopID + "").GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                if (btype == null || string.IsNullOrEmpty(btype.BtypeID))
                {
                    rmodel.message = "往来单位【" + buy.ownerName + "】未找到对应关系";
                    rdal.AddBuyReturnRelation(db, cfg.shopID, buy, 2, rmodel.message, "0"); return rmodel;
                }
                erpcfg.BtypeInfo = btype;
                erpcfg.BtypeInfo2 = erpcfg.BtypeInfo;

                // The storage mapping is optional. Without it, the warehouse from the ERP config
                // stays in place.
                var ktype = SyncFactory.GetConfig(cfg.shopID + "").GetErpKtypeByEcShopStorageId(db, cfg.shopID,buy.storageID);
                if (ktype != null)
                {
                    erpcfg.KtypeInfo = ktype;
                }

                GetBuyIndexEtype(db, cfg, erpcfg, btype, buy);

                //格式化日期
                buy.createTime = buy.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                //主表数据
                var CMissionOrderMain = GetIndexParam(db, cfg, erpcfg, buy);//获取订单表头
                if (CMissionOrderMain == null)
                {
                    rmodel.message = "erp中已存在相同的订单号的订单";
                    rmodel.code = 2;
                    return rmodel;
                }
                //子表数据
                var _errInfo = "";
                CMissionOrderMain.detail = GetDetialParam( db,cfg, erpcfg, buy.buyItems, buy.createTime.ToDateTimeIfNull(), out _errInfo);
                if (!string.IsNullOrEmpty(_errInfo))
                {
                    rmodel.message = _errInfo;
                    rdal.AddBuyReturnRelation(db, cfg.shopID, buy, 2, rmodel.message, "0"); return rmodel;
                }

                //调用接口入库
                var apiHelper = new RENMETRAApiHelper();
                // The SDK returns the new voucher's vchcode in code, so zero or less, or a null
                // result, means the posting failed. The message joins the SDK message with every
                // error message from the API response.
                var result1 = apiHelper.GetCMSQSDK(db, cfg).BuyAdd(CMissionOrderMain, 6);
                if (result1 == null || result1.code <= 0)
                {
                    rmodel.message = "采购退货单导入失败，单据过账消息:" + result1?.message + ",API返回信息：" + result1?.response?.Select(i=>i.errormessage).ToJoinString(',');
                    rdal.AddBuyReturnRelation(db, cfg.shopID, buy, 2, rmodel.message, "0"); return rmodel;
                }
                var vchcode = result1.code;
                var erpNo = GetErpOrderNoById(db,vchcode);

                // After a successful posting, the relation is recorded as status 1 and the ERP id
                // and number are returned with code 1.
                if (!rdal.AddBuyReturnRelation(db, cfg.shopID, buy, 1, "", ""))
                {
                    rmodel.message = "订单导入失败"; rdal.AddBuyReturnRelation(db, cfg.shopID, buy, 2, rmodel.message, "0"); return rmodel;
                }
                {
                    rdal.AddBuyReturnRelation(db, cfg.shopID, buy, 1, "", "");
                    rmodel.erpBillId = vchcode.ToString();
                    rmodel.erpBillNo = erpNo;
                    rmodel.code = 1;
                }
                return rmodel;
            }
            catch (CMSQAPIException ex)
            {
                rdal.AddBuyReturnRelation(db, cfg.shopID, buy, 3, "财贸API插件未配置正确:" + ex.Message, "0");
            }
            catch (Exception ex)
            {
                var prefixMsg = "导入采购退货单引发异常:";
                // An SDK configuration error wrapped inside another exception gets the same prefix
                // as a direct one. Other exceptions are also written to the error log.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(CMSQAPIException))
                {
                    prefixMsg = "财贸API插件未配置正确:";
                }
                rdal.AddBuyReturnRelation(db, cfg.shopID, buy, 3, prefixMsg + ex.Message, "0");
                var Logger = LogHelper.GetLogger();
                Logger.Caption = "CM下载订单异常";
                Logger.Content.AppendNewLine(ex.Message);
                Logger.WriteTraceLog(ex);
                Logger.WriteLog(LogType.error);
            }

            return rmodel;


        }
    }
}
