/*
 * Imports purchase-return bills into the ERP as negative purchase-arrival vouchers through a
 * JalveVan SDK call, with each bill handled in its own database transaction. ImportBuyReturn walks
 * the bills and tallies outcomes. AddErpBuyReturn resolves the ERP configuration and the partner
 * mapping, calls addBuyIndexByApi, and records a relation row carrying the status.
 * addBuyIndexByApi uses ExistsBill to detect duplicates, builds and posts the voucher, and then
 * queries again to learn the new bill's id and code. GetYYSDK builds the SDK once per instance and
 * keeps it in _sdk, so later bills reuse the first login.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System.Data;
using RALDALIN.Client.Model.RALDALINClientResult;
using System.Linq;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Param;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    public class BuyReturn :IBuyReturn
    {
        /// <summary>
        /// Filled by GetYYSDK only after a token has been obtained, and reused for every later call
        /// on this instance.
        /// </summary>
        private JalveVanSDK _sdk = null;

        /// <summary>
        /// Each bill is imported independently, so one failure does not stop the rest; codes 1 and
        /// 2 count as success and existing, and any other code counts as a failure.
        /// </summary>
        public override ImportOrderResult ImportBuyReturn(RaldalinConfig cfg, int JobbatchId, List<BuyReturnIndexResult> bills)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (bills == null || bills.Count == 0)
            {
                return result;
            }
            AddErpBuyReturnResult ret;
            for (int i = 0, l = bills.Count; i < l; i++)
            {
                ret = this.AddErpBuyReturn(cfg, JobbatchId, bills[i]);
                switch (ret.code)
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
                // The event receives ret.success for every bill, whatever its outcome.
                this.callEvent(cfg, bills[i], ret.success);
            }
            return result;
        }

        /// <summary>
        /// 创建单据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="buy"></param>
        /// <returns></returns>
        public virtual AddErpBuyReturnResult AddErpBuyReturn(RaldalinConfig cfg, int JobbatchId, BuyReturnIndexResult buy)
        {
            // Relation rows record each bill's outcome: status 1 on success, 2 on a handled
            // failure, 3 on an exception.
            Sync.RALDALIN.RaldalinOtherBillDal human = new Sync.RALDALIN.RaldalinOtherBillDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            AddErpBuyReturnResult ret = new AddErpBuyReturnResult();
            // Maximum bill-number length read from the extended config and applied to trades_num
            // below.
            int ShortSkuNameLenth = RaldalinConfigHelper.GetMaxBillNumberLength(cfg.ExtInfo);
            try
            {
                db.BeginTransaction();
                var cfs = SyncFactory.GetConfig(cfg.shopID.ToString());
                string delerycode = string.Empty;
                RaldalinConfigErp erpcfg = cfs.GetErpType(db, cfg);
                // Without a base ERP configuration nothing can be mapped, so the bill is recorded
                // as failed before any partner lookup.
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    ret.message = "基础信息未配置,请前往“系统设置”中进行设置";
                    human.AddBuyReturnRelation(db, cfg.shopID, buy, 2, ret.message, "0");
                    return ret;
                }

                //1.BtypeId 往来单位
                var BtypeInfo = cfs.GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                if ((BtypeInfo != null) && !string.IsNullOrEmpty(BtypeInfo.BtypeID))
                {
                    delerycode = BtypeInfo.BtypeID;
                }
                else
                {
                    delerycode = erpcfg.BTypeId;
                }
                // erpcfg is replaced by a configuration resolved for this partner and storage, and
                // a storageID of "0" is passed as an empty string. addBuyIndexByApi reads its
                // KtypeInfo, BtypeInfo, EtypeInfo and DtypeInfo codes.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, BtypeInfo, cfg, "0", buy.storageID == "0" ? "" : buy.storageID);
                // This check runs after GetOrderErpCfg, so a missing partner mapping still ends
                // the import with a failure even though delerycode fell back to the default
                // partner id.
                if (BtypeInfo == null || string.IsNullOrEmpty(BtypeInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    ret.message = "往来单位【" + buy.ownerName + "】未找到对应关系";
                    human.AddBuyReturnRelation(db, cfg.shopID, buy, 2, ret.message, "0");
                    return ret;
                }
                // Only the date part is kept, so the time portion is always written as midnight.
                buy.createTime = buy.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");//Erp兼容，可能存在的.0
                string trades_num = OrderImportUtil.getBuyReturnNumber(buy.returnID, cfg.shopID);
                // A bill number longer than the configured maximum length is replaced by an empty
                // string rather than shortened, so the ERP bill then carries no bill code.
                if (trades_num.Length > ShortSkuNameLenth)
                    trades_num = "";
                AddErpBuyBillResult addorderret = addBuyIndexByApi(db, cfg, erpcfg, buy, trades_num);

                // addBuyIndexByApi returns "-1" for an existing bill and leaves the id unset when
                // the follow-up query finds nothing, and that unset case falls to the failure
                // branch through the 0 fallback.
                int orderid = addorderret.erpBillId.ToInt32IfNull(0);
                if (orderid == -1)
                {
                    // A duplicate returns code 2 without writing a relation row, so
                    // ImportBuyReturn counts it in existCount.
                    db.RollbackTransaction();
                    ret.message = "erp中已存在相同的订单号的订单";
                    ret.code = 2;
                    return ret;
                }
                else if (orderid < 1)
                {
                    db.RollbackTransaction();
                    ret.message = "订单导入失败";
                    human.AddBuyReturnRelation(db, cfg.shopID, buy, 2, ret.message, "0");
                    return ret;
                }
                // The relation stores the ERP bill code, and the commit happens only after this
                // write succeeds.
                if (!human.AddBuyReturnRelation(db, cfg.shopID, buy, 1, "", addorderret.erpBillNo))
                {
                    db.RollbackTransaction();
                    ret.message = "订单导入失败";
                    human.AddBuyReturnRelation(db, cfg.shopID, buy, 2, "订单导入失败", "0");
                    return ret;
                }
                db.CommitTransaction();
                ret.code = 1;
                ret.message = "导入订单成功";
                ret.erpBillId = addorderret.erpBillId;
                ret.erpBillNo = addorderret.erpBillNo;
                ret.code = 1;
                return ret;
            }
            catch (Exception exp)
            {
                db.RollbackTransaction();
                ret.message = "导入订单引发异常:" + exp.Message;
                human.AddBuyReturnRelation(db, cfg.shopID, buy, 3, ret.message, "0");
            }
            // Only the catch path reaches this line; ret.code is not set there, so ImportBuyReturn
            // counts the bill as a failure unless the code is 1 or 2.
            return ret;
        }

        /// <summary>
        /// 创建单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public virtual AddErpBuyBillResult addBuyIndexByApi(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyReturnIndexResult index, string ErpOrderNo = "")
        {
            AddErpBuyBillResult ret = new AddErpBuyBillResult();
            // The number is computed the same way as trades_num in AddErpBuyReturn, but without
            // the length limit. It serves both as the voucher's ExternalCode and as the key for
            // the duplicate check.
            string returnNumber = OrderImportUtil.getBuyReturnNumber(index.returnID, cfg.shopID);

            DataTable erpOrderIsExists = ExistsBill(db, returnNumber);
            if (erpOrderIsExists != null && erpOrderIsExists.Rows.Count > 0)
            {
                ret.erpBillId = "-1";
                return ret;
            }

            #region 添加单据
            var purchase = new DtoParam<PurchaseArrivalCreateParam>(new PurchaseArrivalCreateParam()
            {
                BusinessType = new PurchaseArrivalBusinesstype()
                {
                    Code = "02"
                },  //业务类型编码
                InvoiceType = new CodeReferenceDTO()
                {
                    Code = "09"
                }, //单据类型编码
                Warehouse = new PurchaseArrivalWarehouse()
                {
                    Code = erpcfg.KtypeInfo?.KUserCode
                }, //仓库编码
                VoucherDate = index.billDate,  //日期
                ExternalCode = returnNumber,  //外部单据编码
                Code = ErpOrderNo, //原始单据编号
                Partner = new PurchaseArrivalPartner()
                {
                    Code = erpcfg.BtypeInfo?.BUserCode
                }, //往来单位编码
                Memo = index.memo,  //摘要
                VoucherDetails = new List<PurchaseArrivalVoucherdetail>(),
                Clerk = new CodeDTO
                {
                    Code = erpcfg.EtypeInfo?.EUserCode ?? ""
                }
            });
            // A department is attached only when a department code is configured, so otherwise the
            // property stays unset.
            if (!string.IsNullOrEmpty(erpcfg.DtypeInfo?.DUserCode))
            {
                purchase.dto.Department = new CodeDTO
                {
                    Code = erpcfg.DtypeInfo?.DUserCode
                };
            }
            // tax_list maps e-commerce keys to ERP ids, and type 1 entries are products keyed by
            // skuId and owner. "00" stands in as the partner code when no partner is resolved.
            var tax_list = JalveVanOrderIndexHelper.GetErpPidAndTaxRate(db, cfg.shopID.ToString(), erpcfg.BtypeInfo?.BUserCode ?? "00", index);
            var pTypeDt = JalveVanOrderIndexHelper.getPtype(db, tax_list.Where(n => n.type == 1).Select(n => n.keyId).ToList(), cfg);
            foreach (var item in index.buyItems)
            {
                // A null owner is matched as "0", so unowned items still find their mapping.
                string ownerId = item.skuOwnerID ?? "0";
                string stype_erpcode = tax_list.FirstOrDefault(N => N.ecKeyId1 == item.skuId && N.ecKeyId2 == ownerId && N.type == 1)?.keyId ?? "";
                // Empty, "-1" and "-2" are all treated as unmapped, and the exception aborts the
                // whole bill.
                if (stype_erpcode.IsNullOrEmpty() || stype_erpcode == "-1" || stype_erpcode == "-2")
                {
                    throw new System.Exception("商品：【" + item.skuName + "】未设置商品对应关系");
                }
                DataRow erpPtype_row = JalveVanOrderIndexHelper.getPtype(pTypeDt, stype_erpcode);

                if (erpPtype_row == null)
                {
                    throw new System.Exception("商品：【" + item.skuName + "】在erp系统中不存在");
                }

                // The helper supplies the ERP product code and unit name for the item's unit, and
                // add_count_order decides whether qty or maxQty becomes the quantity.
                JalveVanOrderIndexHelper.getPtypeUnit(erpPtype_row, item.skuUnit, cfg, null,
                    out string py_UserCode, out string py_UnitName, out bool add_count_order);

                // Quantity and amount are negated so the arrival voucher records a return; for
                // example, qty 3 and taxedMoney 30 become Quantity -3 and OrigTaxAmount -30.
                PurchaseArrivalVoucherdetail item2 = new PurchaseArrivalVoucherdetail
                {
                    Inventory = new PurchaseArrivalInventory()
                    {
                        Code = py_UserCode
                    },   //商品编码
                    Unit = new PurchaseArrivalUnit()
                    {
                        Name = py_UnitName
                    },  //商品单位 
                    Quantity = -(add_count_order ? item.qty.ToDecimalIfNull(0) : item.maxQty.ToDecimalIfNull(0)),       // 同步对账单，按“对账数量”同步（有，原始商品数*对账数量）
                    OrigTaxAmount = -item.taxedMoney.ToDecimalIfNull(0),  //同步对账单，按“对账金额”同步	（有，原始商品含税总金额*对账数量）
                };
                // The line warehouse is resolved from the item's storageID, with the header
                // warehouse code passed to the helper.
                item2.Warehouse = JalveVanOrderIndexHelper.GetErpWarehouseCode(cfg, tax_list, item.storageID, erpcfg.KtypeInfo?.KUserCode);
                purchase.dto.VoucherDetails.Add(item2);
            }
            string jsonstr = purchase.GetJsonByObj();
            var json = GetYYSDK(db, cfg).Call<string>("purchaseArrival/Create", jsonstr);
            // Any response containing the word "message" is treated as an error and thrown with
            // the raw response text.
            if (json.Contains("message"))
            {
                throw new System.Exception("添加采购退货单失败！" + json);
            }
            #endregion
            // The id is not taken from the API response; the new bill is located by querying again
            // on its code or ExternalCode.
            erpOrderIsExists = ExistsBill(db, returnNumber);
            if (erpOrderIsExists != null && erpOrderIsExists.Rows.Count > 0)
            {
                ret.erpBillId = erpOrderIsExists.Rows[0]["id"].ToString();
                ret.erpBillNo = erpOrderIsExists.Rows[0]["code"].ToString();
            }
            return ret;
        }

        /// <summary>
        /// Returns at most one row with id and code, matching billCode against either the bill code
        /// or the external code.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode)
        {
            db.AddInParam("Number", billCode);
            return db.GetDataTable("select top 1 id,code from PU_PurchaseArrival where (code=@Number or ExternalCode=@Number) ");

        }

        public JalveVanSDK GetYYSDK(IDataBase db, RaldalinConfig cfg)
        {
            if (this._sdk != null)
            {
                return this._sdk;
            }
            // The URL, user and password settings are looked up by case-insensitive key, while the
            // account number below is optional.
            string TPlusAPIUrl = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusAPIUrl".ToLower()).KeyValue;
            string TPlusUser = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusUser".ToLower()).KeyValue;
            string TPlusPsw = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusPsw".ToLower()).KeyValue;

            string TPlusAccountNumber = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusAccountNumber".ToLower())?.KeyValue;

            if (TPlusAccountNumber.IsNullOrEmpty())
            {
                // When no account number is configured, it is read from the system database that
                // holds the shop's account list.
                TPlusAccountNumber = GetAccountNumber(db, cfg.shopID.ToString());
            }

            JalveVanSDK sdk = new JalveVanSDK(TPlusAPIUrl, new Credentials()
            {
                UserName = TPlusUser,
                Password = TPlusPsw,
                AccountNumber = TPlusAccountNumber,
                LoginDate = DateTime.Now.ToString("yyyy-MM-dd")
            });
            try
            {
                sdk.GetToken();
            }
            catch (RestException exp)
            {
                // Only error code EXSM0004 triggers a relogin. Any other RestException is
                // rethrown, so the SDK is not cached.
                if (exp.Code == "EXSM0004")
                {
                    sdk.ReLogin();
                }
                else
                {
                    throw;
                }
            }
            // Caching happens only after GetToken succeeds or ReLogin runs, so a failed login is
            // attempted again on the next call.
            this._sdk = sdk;
            return this._sdk;
        }


        public string GetAccountNumber(IDataBase db, string shopId)
        {
            var dbName = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");

            // Takes the alphabetically first database whose name starts with UFTSystem, and uses
            // UFTSystem1300Std when none is found.
            var dt_db = db.GetDataTable("SELECT Name FROM Master..SysDatabases  where name like 'UFTSystem%' ORDER BY Name");
            string uftSystem1300 = dt_db != null && dt_db.Rows.Count > 0 ? dt_db.Rows[0]["name"].ToString() : "UFTSystem1300Std";
            string sql = $@" 
            select  a.cAcc_Num,DsName
            from {uftSystem1300}.dbo.EAP_Account a where  DsName=@DsName  ";

            db.AddInParam("DsName", dbName);
            // The account is matched on the shop's configured dbname; if no row matches, Rows[0]
            // throws.
            var cacc_value = db.GetDataTable(sql).Rows[0]["cAcc_Num"].ToString();

            return cacc_value;
        }


    }
}
