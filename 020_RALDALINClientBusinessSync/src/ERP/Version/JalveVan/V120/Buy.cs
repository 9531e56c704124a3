/*
 * Imports purchase orders from the mall service into the ERP as purchase arrival vouchers.
 * ImportBuy runs a batch and ImportBuyByLog re-imports the single buy named by a log record. Both
 * go through addErpBuy, which wraps each import in one database transaction. addErpBuy checks the
 * ERP configuration and the supplier mapping, builds the bill number, and calls addBuyIndexByApi.
 * That method maps each item to ERP inventory, posts the voucher through the SDK, and reads the
 * stored bill back from PU_PurchaseArrival. The SDK client is built once per instance and kept in
 * _sdk.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.JalveVan;
using Param = RALDALIN.SDK.JalveVan.Param;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    public class Buy : global::RALDALIN.Client.Business.Sync.ERP.Interface.IBuy
    {
        public const string buyBillType = "34";
        /// <summary>
        /// Set by GetYYSDK only after a login attempt succeeds, so later calls on the same instance
        /// reuse that client.
        /// </summary>
        private JalveVanSDK _sdk;
        /// <summary>
        /// Returns "0" on success and a message text otherwise; the buy is fetched again from the
        /// mall API by the log's OrderId and imported with batch id 0.
        /// </summary>
        public override string ImportBuyByLog(RaldalinConfig cfg, int logId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINBuyLogDal raldalinLogDal = new RALDALINBuyLogDal();
            var log = raldalinLogDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI ApiHelper = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var APIPar = new Dictionary<string, string>();
            APIPar.Add("buyId", log.OrderId);
            var buyResult = ApiHelper.BuyGetList(APIPar);
            // A null response, a nonzero code or an empty buys list all mean the buy is gone; only
            // buys[0] is imported.
            if (buyResult == null || buyResult.code != 0 || buyResult.result.buys.Count == 0)
            {
                return "商城采购单已不存在";
            }
            var result = addErpBuy(cfg,0,buyResult.result.buys[0]);
            if (!result.success)
            {
                return result.message;
            }
            // The log moves to state 1 only after addErpBuy reports success; duplicates (code 2)
            // also carry success false and return their message instead.
            raldalinLogDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            return "0";
        }
        /// <summary>
        /// Null or empty input returns all counts at zero; otherwise each buy is imported on its
        /// own, so one failure does not stop the rest.
        /// </summary>
        public override ImportOrderResult ImportBuy(RaldalinConfig cfg, int JobbatchId, List<BuyIndexResult> buys)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (buys == null || buys.Count == 0)
            {
                return result;
            }
            for (int i = 0; i < buys.Count; i++)
            {
                AddErpBuyBillResult addResult = addErpBuy(cfg,JobbatchId, buys[i]);
                // addErpBuy returns code 1 for imported, 2 for an ERP bill that already exists,
                // and leaves the default for every failure.
                switch (addResult.code)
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
                // Runs for every buy, including failures and duplicates, after the counters are
                // updated.
                callEvent(cfg, buys[i], addResult); 
            }
            return result;
        }

        /// <summary>
        /// Every early exit rolls back first. Failures are logged with state 2, exceptions with
        /// state 3, and duplicates are not logged. The commit happens only after the relation row
        /// and the success log are both written.
        /// </summary>
        public virtual AddErpBuyBillResult addErpBuy(RaldalinConfig cfg,int JobbatchId, BuyIndexResult buy)
        {
            AddErpBuyBillResult result = new AddErpBuyBillResult();
            RALDALINBuyLogDal raldalinLogDal = new RALDALINBuyLogDal();
            IDataBase db;
            global::RALDALIN.Client.Business.Sync.ERP.Interface.IConfig iConfig;
            db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            iConfig = SyncFactory.GetConfig(cfg.shopID.ToString());
            // Upper bound for the generated ERP bill number, read from the shop's extended
            // settings.
            int moxBillLength = RaldalinConfigHelper.GetMaxBillNumberLength(cfg.ExtInfo);
            try
            {
                db.BeginTransaction();
                #region 基础信息核对
                var erpcfg = iConfig.GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    result.message = "基础信息未配置,请前往“系统设置”中进行设置";
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 2, "0");
                    return result;
                }
                #endregion
                #region 客户、部门、业务员
                var btypeInfo = iConfig.GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                // Storage id "0" is passed as an empty string. This runs before the supplier
                // check, so btypeInfo may still be null here.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btypeInfo, cfg, "0",buy.storageID == "0" ? "":buy.storageID);
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    result.message = "往来单位【" + buy.ownerName + "】未找到对应关系";
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 2, "0");
                    return result;
                }
                #endregion
                string ErpOrderNo = OrderImportUtil.getBuyNumber(buy.buyID, cfg.shopID);
                // When the generated number is too long, an empty Code is sent. Example: limit 30
                // and a 35-character number give "".
                if (ErpOrderNo.Length > moxBillLength)
                {
                    ErpOrderNo = "";//商城订单号加网店标识字符长度过长，不以商城订单号生成
                }
                #region 订单时间格式转换  （单据日期默认为当前日期）
                DateTime defaultDate = default(DateTime); //订单时间格式转换
                // Reduces the creation time to a date-only string, with default(DateTime) as the
                // fallback handed to ToDateTimeIfNull.
                buy.createTime = buy.createTime.ToDateTimeIfNull(defaultDate).ToString("yyyy-MM-dd 00:00:00.000");
                #endregion
                     
                AddErpBuyBillResult addResult = this.addBuyIndexByApi(db, cfg, erpcfg, buy, ErpOrderNo);
                // "-1" marks an existing bill; a missing id is converted with fallback 0.
                int erpBillId = addResult.erpBillId.ToInt32IfNull(0);
                  
                // Duplicates roll back without a log entry and return code 2, which ImportBuy
                // counts in existCount.
                if (erpBillId == -1)
                {
                    db.RollbackTransaction();
                    result.message = "erp中已存在相同的订单号的订单";
                    result.code = 2;

                    return result;
                }
                // Below 1 means the bill could not be read back after creation.
                if (erpBillId < 1)
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 2, "0");
                   
                    return result;
                }

                RaldalinBuyDal raldalinOrderDal = new RaldalinBuyDal();
                // Links the mall buy to the ERP bill number inside the same transaction, so a
                // failed link undoes the whole import.
                if (!raldalinOrderDal.addRelation(db, cfg.shopID, buy, addResult.erpBillNo))
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", 2, "0");
                    return result;
                }
                // Written through db, so the success log is committed or rolled back together with
                // the relation.
                raldalinLogDal.addLog(cfg.shopID, JobbatchId, buy, "导入订单成功", 1,"",db);
                db.CommitTransaction();
                result.erpBillId = addResult.erpBillId;
                result.erpBillNo = addResult.erpBillNo;
                result.code = 1;
                return result; 
            }
            catch (Exception ex)
            {
                // Any exception from the helpers or the SDK lands here; the log gets state 3 with
                // the exception text.
                db.RollbackTransaction();
                result.message ="导入订单引发异常:"+ ex.Message;
                raldalinLogDal.addLog(cfg.shopID, JobbatchId, buy, result.message, 3, "0");
              
            }

            return result;
        }
        /// <summary>
        /// Mapping gaps and API errors are thrown as exceptions and reach the catch in addErpBuy. A
        /// duplicate returns erpBillId "-1" before any API call.
        /// </summary>
        public virtual AddErpBuyBillResult addBuyIndexByApi(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index,
    string ErpOrderNo = "")
        {
            var result = new AddErpBuyBillResult();

            #region 转单处理
            string billNo = ErpOrderNo;
            string raldalinOrderid = index.buyID; 
            #endregion
            DataTable order = ExistsBill(db, raldalinOrderid);
            if (order != null && order.Rows.Count > 0)
            {
                result.erpBillId = "-1";
                return result;
            }
            // The SDK login happens before the warehouse check, so a missing warehouse mapping
            // still costs a login on the first call.
            var APISDK = GetYYSDK(db, cfg);
            if (erpcfg.KtypeInfo == null || erpcfg.KtypeInfo.KUserCode.IsNullOrWhiteSpace())
            {
                throw new Exception("仓库未做对应：【" + index.storageName + "】未设置对应关系");
            }


            // The anonymous wrapper nests the voucher under a "dto" property in the JSON. Clerk
            // falls back to an empty code, while Partner may carry null.
            var param = new
            {
                dto = new global::RALDALIN.SDK.JalveVan.Param.PurchaseArrivalCreateParam
                {
                    BusinessType = new global::RALDALIN.SDK.JalveVan.Param.PurchaseArrivalBusinesstype { Code = "01" }, 
                    InvoiceType = new global::RALDALIN.SDK.JalveVan.Param.CodeReferenceDTO { Code = "09" },
                    Warehouse = new global::RALDALIN.SDK.JalveVan.Param.PurchaseArrivalWarehouse { Code = erpcfg.KtypeInfo?.KUserCode },
                    VoucherDate = index.billDate,
                    ExternalCode = raldalinOrderid,
                    Code = billNo,
                    Partner = new global::RALDALIN.SDK.JalveVan.Param.PurchaseArrivalPartner { Code = erpcfg.BtypeInfo?.BUserCode },
                    Memo = index.memo,
                    VoucherDetails = new List<global::RALDALIN.SDK.JalveVan.Param.PurchaseArrivalVoucherdetail>(),
                    Clerk = new global::RALDALIN.SDK.JalveVan.Param.CodeDTO { Code = erpcfg.EtypeInfo?.EUserCode ??"" }
                }
            };
            // Department is sent only when a non-empty department code is mapped.
            if (!string.IsNullOrEmpty(erpcfg.DtypeInfo?.DUserCode))//判断部门code是否为null
            {
                param.dto.Department = new global::RALDALIN.SDK.JalveVan.Param.CodeDTO { Code = erpcfg.DtypeInfo?.DUserCode };
            }


            // Mappings for all items are loaded once. Entries of type 1 map a mall SKU and owner
            // to an ERP product key in keyId.
            var ErpPidAndTaxRates = JalveVanOrderIndexHelper.GetErpPidAndTaxRate(db, cfg.shopID.ToString(), erpcfg.BTypeId, index);//获取商品对应关系

            // ERP product rows for all mapped keys are fetched in one query and then searched per
            // item.
            var dt_ptype = JalveVanOrderIndexHelper.getPtype(db, ErpPidAndTaxRates.Where(n => n.type == 1).Select(n => n.keyId).ToList(), cfg);


            foreach (var item in index.buyItems)
            {
                // A null owner is matched as "0" against ecKeyId2.
                string skuOwnerId = item.skuOwnerID ?? "0";
                string productCode = null;
                var productRateModel = ErpPidAndTaxRates.FirstOrDefault(N => N.ecKeyId1 == item.skuId && N.ecKeyId2 == skuOwnerId && N.type == 1);
                if (productRateModel != null)
                {
                    productCode = productRateModel.keyId;
                }
                // keyId values "-1" and "-2" are rejected the same way as a missing mapping.
                if (string.IsNullOrEmpty(productCode) || productCode == "-1" || productCode == "-2")
                {
                    throw new Exception("商品：【" + item.skuName + "】未设置商品对应关系");
                }
                var row = JalveVanOrderIndexHelper.getPtype(dt_ptype, productCode);
                if (row == null)
                {
                    throw new Exception("商品：【" + item.skuName + "】在erp系统中不存在");
                }
                string invCode, unitName;
                bool isCu;
                // Resolves the inventory code, unit name and isCu flag from the product row and
                // the item's unit.
                JalveVanOrderIndexHelper.getPtypeUnit(row, item.skuUnit, cfg, null,
                    out invCode, out unitName, out isCu);

                var d = new global::RALDALIN.SDK.JalveVan.Param.PurchaseArrivalVoucherdetail
                {
                    //*存货对象
                    Inventory = new global::RALDALIN.SDK.JalveVan.Param.PurchaseArrivalInventory { Code = invCode },
                    //计量单位
                    Unit = new global::RALDALIN.SDK.JalveVan.Param.PurchaseArrivalUnit { Name = unitName },
                    //辅数量
                    Quantity = isCu? item.qty.ToDecimalIfNull(0) :item.maxQty.ToDecimalIfNull(0),
                    //价税合计
                    OrigTaxAmount = item.taxedMoney.ToDecimalIfNull(0),
                    Warehouse = JalveVanOrderIndexHelper.GetErpWarehouseCode(cfg, ErpPidAndTaxRates, item.storageID, erpcfg.KtypeInfo?.KUserCode)
                    };
                  
                
                param.dto.VoucherDetails.Add(d);
            }
            string json = param.GetJsonByObj();
            string response = APISDK.Call<string>("purchaseArrival/Create", json);
            // Any response text containing "message" counts as a failure; anything else is taken
            // as created.
            if (response.Contains("message"))
            {
                throw new Exception("添加采购单失败！" + response);
            }
            // Reads the bill back by the buy id stored in ExternalCode. If no row is found,
            // erpBillId stays unset and addErpBuy treats the import as failed.
            order = ExistsBill(db, raldalinOrderid);
            if (order != null && order.Rows.Count > 0)
            {
                result.erpBillId = order.Rows[0]["id"].ToString();
                result.erpBillNo = order.Rows[0]["code"].ToString();
            }

            return result;
        }
        /// <summary>
        /// Matches the value against both code and ExternalCode and returns at most one row, with
        /// columns id and code.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode)
        {
            db.AddInParam("Number",billCode);
            return db.GetDataTable("select top 1 id,code from PU_PurchaseArrival where (code=@Number or ExternalCode=@Number) ");
        }
        /// <summary>
        /// The URL, user and password are found by case-insensitive keyword in ExtInfo. The account
        /// number is optional there and otherwise read from the database. The login date is today.
        /// </summary>
        public JalveVanSDK GetYYSDK(IDataBase db, RaldalinConfig cfg)
        {
            if (_sdk != null) return _sdk;
            string url = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusAPIUrl".ToLower()).KeyValue;
            string userName = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusUser".ToLower()).KeyValue;
            string password = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusPsw".ToLower()).KeyValue;
            string accountNumber = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusAccountNumber".ToLower())?.KeyValue;
            if (accountNumber.IsNullOrEmpty())
            {
                accountNumber = GetAccountNumber(db,cfg.shopID.ToString());
            }
            JalveVanSDK sdk = new JalveVanSDK(url, new Credentials
            {
                UserName = userName,
                Password = password,
                AccountNumber = accountNumber,
                LoginDate = DateTime.Now.ToString("yyyy-MM-dd")
            });
            try
            {
                sdk.GetToken();
            }
            catch (RestException ex)
            {
                // EXSM0004 triggers a fresh login. Other RestException codes are rethrown, so
                // the SDK is not cached.
                if (ex.Code == "EXSM0004")
                {
                    sdk.ReLogin();
                }
                else
                {
                    throw;
                }
            }
            // Cached only once GetToken or ReLogin has returned without throwing.
            _sdk = sdk;
            return _sdk;
        }

        /// <summary>
        /// 获取账套
        /// </summary>
        /// <returns></returns>
        public string GetAccountNumber(IDataBase db, string shopId)
        {
            // The shop's configured database name is matched against DsName below.
            string dbname= WebConfigHelper.GetappSettings(shopId, "dbname") ;
            DataTable dt = db.GetDataTable("SELECT Name FROM Master..SysDatabases  where name like 'UFTSystem%' ORDER BY Name");
            // Takes the first system database, by name, that matches the LIKE pattern, and falls
            // back to a fixed name when none exists.
            string dbName=  dt != null && dt.Rows.Count>0? dt.Rows[0]["name"].ToString() : "UFTSystem1300Std";
            // The database name is inserted into the SQL text, while DsName goes in as a
            // parameter.
            string sql = $" \r\n            select  a.cAcc_Num,DsName\r\n            from {dbName}.dbo.EAP_Account a where  DsName=@DsName  ";
            db.AddInParam("DsName", dbname);

            // Returns cAcc_Num from the first matching account row.
            return db.GetDataTable(sql).Rows[0]["cAcc_Num"].ToString();
        }
    }
}
