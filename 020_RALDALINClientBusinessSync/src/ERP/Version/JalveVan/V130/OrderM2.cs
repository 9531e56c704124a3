/*
 * Imports shop orders into the ERP as sale orders through the JalveVan REST SDK, and reads ERP
 * data back with SQL. ImportOrder runs AddErpOrder for each order through MutexHelper and counts
 * its "1", "" or other result. AddErpOrder resolves the ERP settings, builds and posts the sale
 * order via addOrderIndexByAPI, then looks up the created bill and stores the shop-to-ERP
 * relation. GetYYSDK builds the SDK once and caches it in _sdk for later calls on the same
 * instance. The other methods list unsynced orders, delete ERP orders, load order lines for
 * callbacks and retry an import from a log entry.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.SDK;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Param;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// Cached SDK client, filled by the first successful GetYYSDK call and reused by every
        /// later call on this instance, including the one in delErpOrder.
        /// </summary>
        private JalveVanSDK _sdk;
        /// <summary>
        /// Counting rule: "1" adds to successCount, "" (order already in the ERP) adds to
        /// existCount, and any other string adds to failCount. For three orders returning "1", ""
        /// and "0", each count ends at 1.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns zero counts without touching the ERP.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            for (int i = 0, length = orders.Count; i < length; i++)
            {
                // Each order gets its own clone of cfg, and that same clone is passed to
                // AddErpOrder and then to callEvent.
                RaldalinConfig orgCfg = (RaldalinConfig)cfg.Clone();
                MutexHelperAction executeClass = new MutexHelperAction(AddErpOrder);
                // AddErpOrder runs through MutexHelper keyed by the order id, with the clone, the
                // batch id and the order as its arguments; the returned string drives the switch
                // below.
                string res = MutexHelper.GetMutexExec(orders[i].orderID, executeClass, orgCfg, JobbatchId, orders[i]);

                switch (res)
                {
                    case "1":
                        result.successCount++;
                        break;
                    case "":
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                // An order that already exists in the ERP is reported to callEvent as a success,
                // the same as a fresh import.
                bool success = res == "1" || res == "";

                callEvent(orgCfg, orders[i], success);
            }
            return result;
        }
        /// <summary>
        /// 把商城订单导入erp系统
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param> 
        /// <returns>0:失败,1:成功,空字符串:已存在</returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            // Returns "1" for orders imported or skipped by warehouse exception, and "0" after
            // logging every failure, including exceptions caught below.
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            RaldalinOrderDal raldalinOrderdal = new RaldalinOrderDal();
            //ERP的数据库
            IDataBase edb;
            IConfig cHelper;
            int LengthMin;

            // The database, config helper and maximum bill-number length are resolved from the
            // shop id before the try block, so errors here are not logged by the catch below.
            edb = DataBaseHelper.GetDB(cfg.shopID.ToString());
            cHelper = SyncFactory.GetConfig(cfg.shopID.ToString());
            LengthMin = RaldalinConfigHelper.GetMaxBillNumberLength(cfg.ExtInfo);
            try
            {
                RaldalinConfigErp erpcfg = cHelper.GetErpType(edb, cfg);
                if (erpcfg == null)
                {
                    logDal.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);
                    return "0";
                }

                BtypeInfo erpUser = null;
                // Only userType "2" looks up a partner record by shop user; for any other type,
                // null is passed on to GetOrderErpCfg.
                if (order.userType == "2")
                {
                    erpUser = cHelper.GetErpBtypeByEcShopUserId(edb, cfg, cfg.shopID, order);
                }
                erpcfg = OrderImportUtil.GetOrderErpCfg(edb, erpcfg, erpUser, cfg, order);
                if (erpcfg.BtypeInfo != null)
                {
                    erpcfg.BTypeId = erpUser.BUserCode;
                }
                // Orders from an excluded warehouse are recorded as related and sync-tagged
                // without an ERP bill, then reported as success.
                if (OrderImportUtil.CheckExceptWarehouse(cfg, erpcfg, order.StorageId))
                {
                    raldalinOrderdal.addRelation(edb, cfg, order);
                    raldalinOrderdal.UpdateSyncTag(edb, order.orderID, cfg.shopID);
                    logDal.addLog(cfg.shopID, jobbatchId, order
                        , "订单处于例外仓库中，已排除", 1);
                    return "1";
                }
                //适应Tplus明细对应日期格式
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                /// 外部单号处理
                string ErpOrderNo = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                // A number longer than the configured maximum is dropped. An empty Code then goes
                // to the API, while the existence check still uses the store order id.
                if (ErpOrderNo.Length > LengthMin)
                {
                    ErpOrderNo = "";
                }
                string errorMsg = string.Empty;

                //主单
                int rirId = addOrderIndexByAPI(edb, cfg, erpcfg, order, ref errorMsg, ErpOrderNo);
                // The order of checks matters. A result of -1 means the bill already exists and
                // returns "" before errorMsg is looked at. A 0 with a message logs that message; a
                // 0 without one logs a generic failure.
                if (rirId == -1) return "";  //已存在
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    logDal.addLog(cfg.shopID, jobbatchId, order, errorMsg, 2, "0");
                    return "0";
                }
                if (rirId < 1)
                {
                    logDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }

                //收款单
                errorMsg = addOrderPayInfo(edb, cfg, erpcfg, rirId, order);
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    edb.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, errorMsg, 2, "0", edb);
                    return "0";
                }


                //获取erp单号
                DataTable dt = ExistsBill(edb, order.orderID, "");
                // The new bill is found by matching the shop order id against ExternalCode or
                // code. Anything other than exactly one row fails the import, for example when a
                // second bill's code equals the same id.
                if (dt == null || dt.Rows.Count != 1)
                {
                    logDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败,ERP生成单据异常", 2, "0");
                    return "0";
                }
                // addRelation stores the code assigned by the ERP, not ErpOrderNo, so the stored
                // code is right even when ErpOrderNo was emptied above.
                string billCode = dt.Rows[0]["code"].ToString();
                if (!new RaldalinOrderDal().addRelation(edb, cfg, order, billCode))
                {
                    logDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                logDal.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, billCode, edb);
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged with its message and returns "0",
                // which ImportOrder counts as a failure.
                logDal.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
                return "0";
            }
        }
        /// <returns> -1 表示导入单据已存在 </returns>
        public virtual int addOrderIndexByAPI(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, ref string errorMsg, string ErpOrderNo = "")
        {
            // Returns -1 when a bill already matches the order id, 0 when item validation or the
            // API call fails, and 1 after the create call succeeds.
            errorMsg = "";
            string billCode = ErpOrderNo;  //订单编号
            // Duplicate check: a bill whose ExternalCode or code equals the order id stops the
            // import before anything is sent.
            DataTable dt = ExistsBill(db, index.orderID, "");
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }
            // ExternalCode carries the shop order id that ExistsBill later matches. OrigAllowances
            // adds pmtFee and couponFaceValue, each defaulting to 0, so 5 and 10 give 15. Clerk
            // falls back to an empty code when no Etype is set.
            BaseParam<SaleOrderParam> param = new BaseParam<SaleOrderParam>
            {
                dto = new SaleOrderParam
                {
                    VoucherDate = index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"),
                    ExternalCode = index.orderID,
                    Code = billCode,
                    BusinessType = new BusiTypeDTO
                    {
                        Code = "15"
                    },
                    Address = index.addAddr,
                    ContactPhone = index.addMobile,
                    Memo = OrderImportUtil.GetCommentStr(index, cfg, 255),
                    LinkMan = index.addName,
                    Customer = new CodeReferenceDTO
                    {
                        Code = erpcfg.BTypeId
                    },
                    OrigAllowances = index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0),
                    SaleOrderDetails = new List<SaleOrderDetailsParam>(),
                    Clerk = new CodeDTO
                    {
                        Code = erpcfg?.EtypeInfo?.EUserCode ?? ""
                    },
                    Warehouse = new WarehouseDTO
                    {
                        Code = erpcfg.KtypeInfo.KUserCode
                    }
                }
            };
            // Department is sent only when a code is configured; otherwise the field stays unset.
            if (!string.IsNullOrEmpty(erpcfg.DtypeInfo?.DUserCode))
            {
                param.dto.Department = new CodeDTO
                {
                    Code = erpcfg.DtypeInfo?.DUserCode
                };
            }
            // erpEntityRaties holds the mapping rows for this order. Entries of type 1 give ERP
            // product ids, and the product rows for all of them are loaded once here rather than
            // once per item.
            var erpEntityRaties = JalveVanOrderIndexHelper.GetErpPidAndTaxRate(db, cfg.shopID.ToString(), erpcfg.BTypeId, index);

            var ptypeIds = erpEntityRaties.Where(n => n.type == 1).Select(n => n.keyId).ToList();
            var productList = JalveVanOrderIndexHelper.getPtype(db, ptypeIds, cfg);
            foreach (var item in index.orderItems)
            {
                // Items are matched on sku id, owner id and type 1, and a null owner id is matched
                // as "0".
                string OwnerID = item.skuOwnerID ?? "0";
                var tmpErpEntity2 = erpEntityRaties.FirstOrDefault(N => N.ecKeyId1 == item.skuId && N.ecKeyId2 == OwnerID && N.type == 1);
                string tmpPId = tmpErpEntity2?.keyId ?? "";
                // A missing, "-1" or "-2" product id stops at the first such item with an error
                // and returns 0. The API call comes after the loop, so no partial order is posted.
                if (string.IsNullOrEmpty(tmpPId) || tmpPId == "-1" || tmpPId == "-2")
                {
                    errorMsg = "商品：【" + item.skuName + "】未设置商品对应关系";
                    return 0;
                }
                DataRow productInfo = JalveVanOrderIndexHelper.getPtype(productList, tmpPId);
                if (productInfo == null)
                {
                    errorMsg = "商品：【" + item.skuName + "】在erp系统中不存在";
                    return 0;
                }
                // getPtypeUnit returns the ERP product code, the unit name and isQty. isQty picks
                // qty rather than maxQty as the line quantity. IsPresent is true only for
                // productType "1".
                JalveVanOrderIndexHelper.getPtypeUnit(productInfo, item.maxUnit, cfg, item.maxUnitRate.ToDecimalIfNull(), out string PcodeCode,
                    out string unitName, out bool isQty);

                SaleOrderDetailsParam detailParam = new SaleOrderDetailsParam
                {
                    Inventory = new CodeReferenceDTO
                    {
                        Code = PcodeCode
                    },
                    Unit = new UnitParam
                    {
                        Name = unitName
                    },
                    Quantity = isQty ? item.qty.ToDecimalIfNull() : item.maxQty.ToDecimalIfNull(),
                    OrigTaxAmount = item.total.ToDecimalIfNull(),
                    IsPresent = item.productType == "1"
                };
                // The line warehouse is derived from the item's StorageId and the mapping rows,
                // with the header warehouse code also passed in.
                detailParam.Warehouse = JalveVanOrderIndexHelper.GetErpWarehouseCode(cfg, erpEntityRaties, item.StorageId, erpcfg.KtypeInfo.KUserCode);
                // The product tax rate goes to GetLatestPrice, which fills the latest-price fields
                // on the line.
                decimal? productTaxRate = JalveVanOrderIndexHelper.getProductTaxRate(erpEntityRaties, tmpErpEntity2, erpcfg.BTypeId);
                GetLatestPrice(productTaxRate, productInfo, detailParam);
                param.dto.SaleOrderDetails.Add(detailParam);
            }

            //附加运费单
            SaleOrderDetailsParam dlyOrderDetailParam = addOrderDetailDlyFee(db, cfg, erpcfg, index);
            // The freight line, when one is built, is appended after all product lines.
            if (dlyOrderDetailParam != null)
            {
                param.dto.SaleOrderDetails.Add(dlyOrderDetailParam);
            }

            // The SDK is fetched only after all lines are built, and it may be the instance cached
            // by an earlier call.
            JalveVanSDK ysdk = GetYYSDK(db, cfg);
            try
            {
                // Only a RestException is turned into errorMsg; any other exception from the call
                // reaches the catch in AddErpOrder.
                ysdk.Call<string>("saleOrder/Create", param.GetJsonByObj());
                return 1;
            }
            catch (RestException ex)
            {
                // The response body is preferred over the exception message as the error text.
                if (ex.ResponseBody != null)
                {
                    errorMsg = ex.ResponseBody;
                }
                else
                {
                    errorMsg = ex.Message;
                }
                return 0;
            }
        }
        protected void GetLatestPrice(decimal? taxRate, DataRow dr, SaleOrderDetailsParam orderDetail)
        {
            // zeroDouble holds 1, so the purchase price is scaled by 1 + taxRate. At a rate of
            // 0.13, a price of 100 becomes 113.
            var zeroDouble = 1;
            // A DBNull column leaves the matching price field as it was.
            if (dr["LatestSalePrice"] != DBNull.Value)
            {
                orderDetail.LatestSaleOrigTaxPrice = dr["LatestSalePrice"].ToDecimalIfNull();
            }

            if (dr["LatestPPrice"] != DBNull.Value)
            {
                orderDetail.LatestPOrigTaxPrice = dr["LatestPPrice"].ToDecimalIfNull();
            }
            // A null or zero rate leaves the purchase price exactly as read.
            if (taxRate != null && taxRate != 0)
            {
                orderDetail.LatestPOrigTaxPrice = orderDetail.LatestPOrigTaxPrice * (taxRate + zeroDouble);
            }
        }
        /// <summary>
        /// Builds a single freight line or returns null; a null result means the order gets no
        /// freight line.
        /// </summary>
        public virtual SaleOrderDetailsParam addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index)
        {
            var dlyFeeOrigTaxValue = index.dlyFee.ToDecimalIfNull();
            // No freight line is built when extCfg is missing, dlyFeePrec is empty, or the fee is
            // 0 or less. Here dlyFeePrec is only tested for presence.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFeeOrigTaxValue <= 0)
            {
                return null;
            }
            DataRow prodRow = JalveVanOrderIndexHelper.getPtype(db, erpcfg.DlyFeePTypeId);
            // If the configured freight product is not found, the order is posted without a
            // freight line instead of failing.
            if (prodRow == null) return null;

            // Quantity is 1 and the whole fee goes into OrigTaxAmount, so a fee of 8 gives one
            // line of 8.
            return new SaleOrderDetailsParam
            {
                Inventory = new CodeReferenceDTO
                {
                    Code = prodRow["Code"].ToString()
                },
                Unit = new UnitParam
                {
                    Name = prodRow["Unit_Name"].ToString()
                },
                Quantity = 1,
                OrigTaxAmount = dlyFeeOrigTaxValue,
                IsPresent = false
            };
        }

        /// <summary>
        /// Returns _sdk as soon as it is set, so db and cfg are used only on the first call. Later
        /// calls keep the first credentials and login date.
        /// </summary>
        public JalveVanSDK GetYYSDK(IDataBase db, RaldalinConfig cfg)
        {
            if (_sdk != null)
            {
                return _sdk;
            }
            // ExtInfo keys are compared case-insensitively by lowering both sides. The account
            // number key may be absent, and an empty value falls back to GetAccountNumber.
            string TPlusAPIUrl = cfg.ExtInfo.Find(x => x.KeyWord.ToLower().Equals("TPlusAPIUrl".ToLower())).KeyValue;
            string TUserName = cfg.ExtInfo.Find(x => x.KeyWord.ToLower().Equals("TPlusUser".ToLower())).KeyValue;
            string TPsw = cfg.ExtInfo.Find(x => x.KeyWord.ToLower().Equals("TPlusPsw".ToLower())).KeyValue;
            string TPlusAccountNumber = cfg.ExtInfo.Find(x => x.KeyWord.ToLower().Equals("TPlusAccountNumber".ToLower()))?.KeyValue;
            if (TPlusAccountNumber.IsNullOrEmpty())
            {
                TPlusAccountNumber = GetAccountNumber(db, cfg.shopID.ToString());
            }
            Credentials credentials = new Credentials
            {
                UserName = TUserName,
                AccountNumber = TPlusAccountNumber,
                Password = TPsw,
                LoginDate = DateTime.Now.ToString("yyyy-MM-dd")
            };
            // LoginDate is the date on which the SDK is built, and GetToken is called once here
            // before the SDK is cached.
            JalveVanSDK ysdk = new JalveVanSDK(TPlusAPIUrl, credentials);
            try
            {
                ysdk.GetToken();
            }
            catch (RestException e)
            {
                // Only EXSM0004 triggers a re-login. Any other login error is rethrown, so the
                // SDK is not cached.
                if (e.Code == "EXSM0004")
                {
                    ysdk.ReLogin();
                }
                else
                {
                    throw;
                }
            }
            // The SDK is cached only after GetToken or ReLogin has finished without a rethrow.
            _sdk = ysdk;
            return _sdk;
        }
        public string GetAccountNumber(IDataBase db, string shopId)
        {
            string dbname = Infrastructure.WebConfigHelper.GetappSettings(shopId, "dbname");
            // Takes the first database, in name order, whose name starts with UFTSystem, or a
            // fixed default name when none is listed.
            DataTable drG = db.GetDataTable("SELECT Name FROM Master..SysDatabases  where name like 'UFTSystem%' ORDER BY Name");
            string uf = drG != null && drG.Rows.Count > 0 ? drG.Rows[0]["name"].ToString() : "UFTSystem1300Std";

            // The configured dbname, or an empty string when it is missing, selects the account
            // row by DsName.
            db.AddInParam("dsName", dbname ?? "");
            // A ] in the database name is doubled so it cannot close the bracketed identifier.
            string sql =
            @" 
            select  a.cAcc_Num,DsName
            from [" + uf.Replace("]", "]]") + @"].dbo.EAP_Account a where  DsName=@dsName  ";
            // Expects at least one matching row; with none, Rows[0] throws.
            return db.GetDataTable(sql).Rows[0]["cAcc_Num"].ToString();
        }
        /// <summary>
        /// Matches the value against both ExternalCode and code, so both a shop order id and an ERP
        /// bill code are found.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode);
            string sql = @"
             select id,code from SA_SaleOrder  where (ExternalCode=@billcode or code=@billcode)";
            return db.GetDataTable(sql);
        }

        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The current time, formatted to seconds, bounds NextSyncTime so that only orders due
            // for a retry are listed.
            string curdate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // Repeating the join condition in WHERE keeps only shop orders that already have a
            // matching ERP sale order. Orders with faileCount of 6 or more are left out, and the
            // newest ids come first. storageID is the ERP order's warehouse id as text.
            string condition = string.Format(@" select a.orderID,a.erpOrderNo,a.issync,CAST(b.idwarehouse as varchar) as storageID
                            from  {0}RaldalinNewOrder a 
                            left join SA_SaleOrder b on (a.erpOrderNo=b.ExternalCode or a.erpOrderNo=b.code)
                            where a.issync=0 and (a.erpOrderNo=b.ExternalCode or a.erpOrderNo=b.code) and a.shopId='{1}' 
                            and a.faileCount<6 and a.NextSyncTime<='{2}' 
                            order by a.id desc", "raldalin_sys_data..", shopId, curdate);
            return db.GetEntityList<RaldalinNewOrder>(condition);
        }
        /// <summary>
        /// 依据中台单号删除ERP订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order">中台订单</param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db,RaldalinConfig cfg, OrderIndexResult order)
        {
            // Reads only a non-cancelled relation row for this shop and order; when there is none,
            // there is nothing to delete and true is returned.
            string condition = string.Format(@"select a.orderID,a.erpOrderNo,issync
                            from {0}RaldalinNewOrder a
                            where a.isCancel = 0  and a.shopId = '{1}' and a.orderID = @a_orderID 
                            ", "raldalin_sys_data..", cfg.shopID);
            db.AddInParam("a_orderID", order.orderID);
            var ds = db.GetDataSet(condition);
            var row = ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;
            if (row == null)
            {
                return true;
            }
            // The delete request is keyed on the stored orderID. Any exception, whether from
            // building the SDK or from the call, returns false.
            var param = new DtoParam<cancel>(new cancel(row["orderID"].ToString()));
            try
            {
                JalveVanSDK ysdk = GetYYSDK(db, cfg);
                ysdk.Call("saleOrder/Delete", param);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Two statements run in one batch. The first reads the ERP lines of the audited sale
            // order whose code is erpOrder, limited to products mapped for this shop whose SKU
            // still has erpQty below qty. The second reads those shop order items, sorted by
            // itemID and goodsType.
            string condition1 = @"
                        select 
                        a.idinventory as PtypeId,a.quantity as Qty,a.idinventory as Pid,q.EcShopSkuID,a.IsPresent as IsGift,q.OwnerID,0 as itemID,
                        SaleOrder.code as ErpOrderId,
                        ' ' as Serial
                        from SA_SaleOrder_b a
                        inner JOIN SA_SaleOrder  SaleOrder on a.idSaleOrderDTO=SaleOrder.id 
                        left join AA_Inventory b on  a.idinventory=b.id
                        left join raldalin_sys_data..RaldalinProductRelations q on b.id=q.ErpProductID  and q.shopID=@shopID
                        where  b.id=q.ErpProductID  and  SaleOrder.code=@erpOrder
                        and  q.EcShopSkuID  in (select  goodsID  from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID)  and 
                        SaleOrder.auditeddate is not null ;";
            condition1 += "select * from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("orderId", orderId);
            db.AddInParam("erpOrder", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            // Tables[0] and Tables[1] follow the order of the statements above.
            DataSet ds = db.GetDataSet(condition1);
            OrderCallBackParam param = new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]

            };

            // ErpDt is copied before GetOrderItems runs and the copy is put back afterwards, so
            // the caller gets the ERP lines as loaded, whatever that call does to param.ErpDt.
            var newerpDr = param.ErpDt.Copy();

            param.ecdt = OrderCallBackUtil.GetOrderItems(param);

            param.ErpDt = newerpDr;

            return param;

        }
        /// <summary>
        /// Retries one logged import and returns "0" on success, which differs from AddErpOrder's
        /// "1".
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase edb = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal LogDal = new RALDALINOrderLogDal();
            RALDALINOrderLog logInfo = LogDal.GetModel(edb, logId, cfg.shopID);
            if (logInfo == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI qapi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> optionalFields = new Dictionary<string, string>();
            optionalFields["orderID"] = logInfo.OrderId;
            // Looks up the single shop order by its id through the service API, with timeType "2".
            optionalFields["timeType"] = "2";
            CoreAPIResult<OrdersListResult> ecorder = qapi.OrderGetAll(optionalFields);
            // A failed or empty lookup returns an error message. callEvent is raised as a failure
            // only when orders came back despite a non-zero code.
            if (ecorder == null || ecorder.code != 0 || ecorder.result.orders.Count == 0)
            {
                if (ecorder?.result?.orders?.Count > 0)
                {
                    callEvent(cfg, ecorder.result.orders[0], false);
                }
                return "商城订单已不存在";
            }
            // Runs with batch id 0 and without the MutexHelper path that ImportOrder uses. A ""
            // result (already exists) counts as success and sets the log state to 1.
            string ret = AddErpOrder(cfg, 0, ecorder.result.orders[0]);
            if (ret != "1" && ret!="")
            {
                callEvent(cfg, ecorder.result.orders[0], false);
                return "同步失败";
            }
            LogDal.UpdateState(edb, logId, 1, logInfo.OrderId, cfg.shopID.ToString());
            callEvent(cfg, ecorder.result.orders[0], true);
            return "0";
        }

        public virtual string addOrderPayInfo(IDataBase db, RaldalinConfig cfg,  RaldalinConfigErp erpcfg, int orderIndexId, OrderIndexResult order)
        {
            return null;
        }
    }
}
