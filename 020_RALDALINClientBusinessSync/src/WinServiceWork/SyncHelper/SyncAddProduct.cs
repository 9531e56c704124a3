/*
 * Pushes ERP products that have no shop counterpart yet to the shop service, one shop per timer
 * callback, and records each outcome in the local relation store. TimeCallBack stops overlapping
 * runs per shop and checks the shop's switches. It then either hands the shop to the multi-account
 * variant or calls doSync, which pulls pending products with GetList and passes them to fastSync.
 * fastSync uploads them one by one through AddProduct, or in parallel chunks through AddProducts.
 * Each upload picks a request builder by product shape (color/size, attribute variants or single
 * SKU), and a matching set… method reads the shop's SKU data back and stores a success or failure
 * row. The shared isSendFailMsg flag collects failures across the run, so one failure notice is
 * pushed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Threading;
using System.Threading.Tasks;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 同步新增的商品
    /// </summary>
    public class SyncAddProduct : BaseServiceWork
    {
        /// <summary>
        /// Set to true by any set… method that rejects a product, including from worker threads in
        /// fast mode. Reset at the start of each TimeCallBack run and read in its finally block, so
        /// at most one failure notice is sent per run.
        /// </summary>
        protected bool isSendFailMsg = false;
        public SyncAddProduct(object _data)
            : base(_data)
        {

        }


        /// <summary>
        /// Timer entry point; obj is expected to be the shop's RaldalinConfig. The per-shop
        /// add-sync flag in SyncTag keeps two runs for the same shop from overlapping.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = obj as RaldalinConfig;
            if (SyncTag.getSyncProductAddState(raldalinConfig.shopID) == true)
            {
                // This return happens before the try block, so the finally block does not run and
                // the flag stays set for the run that is still active to clear.
                WriteLog(raldalinConfig, "商品同步新增", "正在同步中");
                return;
            }

            try
            {
                // The flag is raised before the configuration checks. The finally block lowers it
                // on every exit from the try, including the early returns below.
                SyncTag.setSyncProductAddState(true, raldalinConfig.shopID);
                isSendFailMsg = false;

                // Shops with multi-goods matching enabled are not handled by this job.
                if (raldalinConfig.IsOpenMatchMutiGoods)
                {
                    SyncTag.setSyncProductAddState(false, raldalinConfig.shopID);
                    return; //是否开启多货品匹配
                }
                // An isSyncProduct value of 0 or less means product sync is off for this shop.
                if (raldalinConfig.isSyncProduct <= 0)
                {
                    SyncTag.setSyncProductAddState(false, raldalinConfig.shopID);
                    return;//同步商品配置
                }

                // Multi-account shops are handed to SyncAddProductMulti with the same config. The
                // flag is still lowered by this method's finally block.
                if (MultiHelper.IsOpenMultiByShopId(raldalinConfig.shopID))
                {
                    new SyncAddProductMulti(raldalinConfig).TimeCallBack(raldalinConfig);
                    return;
                }

                // Single-account shops get one DB handle, keyed by shop ID, for the whole
                // sequential run. Fast mode opens more handles per worker in fastSync and
                // AddProducts.
                var db = MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                doSync(db, raldalinConfig);
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The finally block still sends any pending failure
                // notice and lowers the flag, so the next timer tick can run.
                WriteLog(raldalinConfig, "商品同步新增", ex.Message, ex);
            }
            finally
            {
                // isSendFailMsg may have been set by any product in this run. However many failed,
                // only one notice is pushed.
                if (isSendFailMsg)
                {
                    Utils.MsgPushHelper.instance(raldalinConfig).SendProductFail("");
                }
                SyncTag.setSyncProductAddState(false, raldalinConfig.shopID);
            }
        }

        /// <summary>
        /// Loops over pages of pending products until GetList comes back empty or the pass limit is
        /// reached. Fast-sync, read from the shop's settings, raises the page size from 100 to 3000
        /// and switches fastSync to parallel chunks.
        /// </summary>
        protected virtual bool doSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            var isOpenFastSync = Utils.RaldalinSettingHelper.IsOpen(raldalinConfig, EnumIdentification.FastSync);
            // GetList still caps this at 20 when ErpVersion.IsFZ holds for the shop.
            var pagesize = isOpenFastSync ? 3000 : 100; ;
            int time = 1;
            var productList = GetList(db, raldalinConfig, pagesize);
            bool isRun = true;
            // In normal mode one page is uploaded and productList is set to null, so the second
            // pass ends the loop. In fast mode each pass uploads a page, reads again, uploads
            // again and reads again. time starts at 1 and grows by one per pass, reaching 10 after
            // the ninth pass, so at most 9 passes (18 uploads) run.
            while (isRun)
            {
                if (productList != null && productList.Count > 0)
                {
                    //上传到商城表T_Sys_GoodsInfo
                    fastSync(db, raldalinConfig, productList, isOpenFastSync);

                    // GetList takes no page number, so each read asks again for the first page of
                    // pending products instead of moving an offset forward.
                    if (isOpenFastSync)
                    {
                        //上传之后重新读取数据
                        productList = GetList(db, raldalinConfig, pagesize);
                        fastSync(db, raldalinConfig, productList, isOpenFastSync);
                        productList = GetList(db, raldalinConfig, pagesize);
                    }
                    else
                    {
                        // Clearing the list makes the next pass take the else branch and stop, so
                        // normal mode handles a single page per timer run.
                        productList = null;
                    }

                    time++;
                    isRun = time < 10;//没有数据或循环10次结束
                }
                else
                {
                    isRun = false;
                }
            }

            return isRun;
        }

        /// <summary>
        /// With fast-sync off, the whole list goes through AddProduct on the caller's DB handle,
        /// with one API call per product. With it on, the list is cut into chunks of 5, and each
        /// chunk is uploaded by AddProducts on its own thread.
        /// </summary>
        protected void fastSync(IDataBase db, RaldalinConfig raldalinConfig, List<RaldalinProductRelations> productList, bool isOpenFastSync)
        {
            if (!isOpenFastSync)
            {
                AddProduct(db, productList, raldalinConfig);
                return;
            }
            #region 异步处理
            var taskList = new List<Task>();
            var pageSize = 5;
            int pageCount = pageHelper.getPageCount(productList.Count(), pageSize);
            for (int i = 1; i <= pageCount; i++)
            {
                int start = pageHelper.getStart(i, pageSize);
                var tmpList = productList.Skip(start).Take(pageSize).ToList();
                // Each chunk gets its own handle from GetDB, so worker threads do not use the
                // caller's db.
                var currdb = MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                // tmpList and currdb are declared inside the loop, so each closure captures its
                // own chunk and handle.
                var task = ThreadHelper.StartNew((o) =>
                {
                    WriteLog(raldalinConfig, "开启FastSync商品同步新增", "ThreadID" + Thread.CurrentThread.ManagedThreadId + ":" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    AddProducts(currdb, tmpList, raldalinConfig);
                }, currdb);
                taskList.Add(task);

                // Tasks are awaited in waves: after every fifth task and after the last chunk. At
                // most 5 chunks (25 products) run at once, and AddProducts fans each chunk out
                // further per product. A 10 ms pause follows each wave.
                if (taskList.Count % 5 == 0 || i >= pageCount)
                {
                    Task.WaitAll(taskList.ToArray());
                    Thread.Sleep(10);
                    taskList.Clear();
                }
            }
            #endregion
        }

        /// <summary>
        /// Reads one page of products waiting to be added and enriches it. The page size is 20 when
        /// ErpVersion.IsFZ holds for the shop; otherwise it is detautPageSize (100 by default, and
        /// doSync passes 100 or 3000).
        /// </summary>
        public List<RaldalinProductRelations> GetList(IDataBase db, RaldalinConfig raldalinConfig, int detautPageSize = 100)
        {
            var productList = new List<RaldalinProductRelations>();

            IProduct iProduct = null;
            //WMS一次最多同步20条
            var pageSize = ErpVersion.IsFZ(raldalinConfig.shopID.ToString()) ? 20 : detautPageSize;
            // An isSyncProduct of 2 uses the reader from SyncFactory.GetProduct2 and asks it for
            // page 1. Any other positive value uses the SyncFactory.GetProduct reader.
            if (raldalinConfig.isSyncProduct == 2)
            {
                productList = SyncFactory.GetProduct2(raldalinConfig.shopID.ToString()).GetAddProduct(db, raldalinConfig, 1, pageSize).list;
            }
            else
            {
                iProduct = SyncFactory.GetProduct(raldalinConfig.shopID.ToString());
                var shopId = raldalinConfig.shopID;
                productList = iProduct.GetAddProduct(db, raldalinConfig, shopId, pageSize);
            }
            // A null or empty page is returned as it is, skipping barcode and owner enrichment.
            // Callers check for both.
            if (productList == null || productList.Count == 0)
            {
                return productList;
            }

            // In mode 2 the GetProduct reader has not been created yet, but the barcode lookup
            // below needs it.
            if (iProduct == null)
            {
                iProduct = SyncFactory.GetProduct(raldalinConfig.shopID.ToString());
            }
            //是否开启同步商品条码
            var ext = raldalinConfig.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.SyncProductMultipleBarCodes.ToString());
            // Extra barcodes are fetched only when the SyncProductMultipleBarCodes extension entry
            // exists with the value "1". The reader's returned list replaces productList.
            if (productList != null && productList.Count > 0 && ext != null && !ext.KeyValue.IsNullOrEmpty() && ext.KeyValue == "1")//1为开启
            {
                productList = iProduct.GetMultipleBarCodes(db, productList);
            }

            #region 公共处理
            // SetBaseInfoOwner from the base class runs on every non-empty page, in both modes.
            SetBaseInfoOwner(db, raldalinConfig, productList);
            #endregion

            return productList;
        }

        /// <summary>
        /// Sequential path: one shop API call per product, with the request chosen by shape. A set
        /// ErpColorIds means a color/size product; otherwise a non-empty skuAttributes list means
        /// attribute variants; anything else is a single-SKU product. Returns how many products
        /// were saved as successes; failure rows are written by the set… methods, not by this loop.
        /// </summary>
        public int AddProduct(IDataBase db, List<RaldalinProductRelations> productList, RaldalinConfig qctconfig)
        {
            var successCount = 0;
            if (productList == null || productList.Count == 0)
            {
                return successCount;
            }
            foreach (var product in productList)
            {
                if (!string.IsNullOrEmpty(product.ErpColorIds))
                {
                    CoreAPIResult<MoreSpecUpdateProductResult> result = null;
                    // Shops where ErpVersion.IsFZDRP holds use the DRP builder, which marks a
                    // missing dimension with "0" instead of "1".
                    if (ErpVersion.IsFZDRP(qctconfig.shopID.ToString()))
                    {
                        result = EcPlusAddMoreSpecProductDRP(product, qctconfig);
                    }
                    else
                    {
                        result = EcPlusAddMoreSpecProduct(product, qctconfig);
                    }
                    if (setErpAddMoreSpecProduct(db, product, result, qctconfig))
                    {
                        successCount++;
                    }
                    continue;
                }
                else if (product.skuAttributes != null && product.skuAttributes.Any())
                {
                    // Attribute-variant products are sent through the same AddMoreSpecProduct API
                    // as color/size products, but with names and values taken from skuAttributes
                    // and each item's attr.
                    var result = EcPlusAddNormalSpecProduct(product, qctconfig);
                    if (setErpAddNormalSpecProduct(db, product, result, qctconfig))
                    {
                        successCount++;
                    }
                    continue;
                }

                {
                    // Single-SKU fallback. EcPlusAddProduct returns null when it throws, and
                    // setErpAddProduct counts null as a failure.
                    var result = EcPlusAddProduct(db, product, qctconfig);
                    if (setErpAddProduct(db, product, result, qctconfig))
                    {
                        successCount++;
                    }
                }
            }
            return successCount;
        }

        /// <summary>
        /// Fast path for one chunk: one batch API call for all products, then one thread per
        /// product to match its result and save it. Results are matched by outID, so getOutId must
        /// give the same value here and in EcPlusBatchAddProduct. If the batch call throws, this
        /// returns 0 without setting isSendFailMsg.
        /// </summary>
        public int AddProducts(IDataBase db, List<RaldalinProductRelations> productList, RaldalinConfig qctconfig)
        {
            var successCount = 0;
            if (productList == null || productList.Count == 0)
            {
                return successCount;
            }
            var dbid = "";
            // For a multi-account DB the DB ID is appended to every outID; see getOutId.
            if (db.MultiDb != null)
            {
                dbid = db.MultiDb.ID.ToString();
            }
            var results = EcPlusBatchAddProduct(productList, qctconfig, dbid);
            if (results == null)
            {
                return 0;
            }
            //异步多线程处理
            var taskList = new List<Task>();
            foreach (var product in productList)
            {
                // Each product's save runs on a handle of its own.
                var currdb = MyDBHelper.DataBaseHelper.GetDB(qctconfig.shopID.ToString());
                var task = ThreadHelper.StartNew((o) =>
                {
                    var result = new CoreAPIResult<UpdateProductResult>();
                    // A product with no matching entry, or a response with no result list, gets
                    // code 1, so setErpAddProduct treats it as a failure and sets isSendFailMsg.
                    result.result = results.result?.Find(x => x.outID == getOutId(product.ErpProductID, dbid));
                    result.code = result.result == null ? 1 : 0;// 未找到对应结果时，设置状态码1
                    if (setErpAddProduct(currdb, product, result, qctconfig))
                    {
                        successCount++;
                    }
                }, currdb);
                taskList.Add(task);
            }
            // Waits for every save in this chunk before returning, so each wave in fastSync covers
            // the whole chunk.
            Task.WaitAll(taskList.ToArray());
            return successCount;
        }

        /// <summary>
        /// Builds the outID shared by the requests and the result matching. With dbId "7", product
        /// "A100" becomes "A100_db_7"; with a null or empty dbId it stays "A100".
        /// </summary>
        private string getOutId(string ErpProductID, string dbId)
        {
            if (string.IsNullOrEmpty(dbId))
                return ErpProductID;
            else
                return ErpProductID + "_db_" + dbId;
        }

        /// <summary>
        /// Builds the single-SKU add request as form fields and sends it with the shop's app secret
        /// and access token. Returns the API result, or null if any step throws.
        /// </summary>
        private CoreAPIResult<UpdateProductResult> EcPlusAddProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            try
            {
                var result = new CoreAPIResult<UpdateProductResult>();
                // For Reason "1" under multi-account, a product that already has a mapping in
                // another account is not sent. The result carries state "0" and a message naming
                // that account, and setErpAddProduct treats it as a failure.
                if (product.Reason == "1" && Utils.MultiHelper.IsOpenMultiByShopId(qctconfig.shopID))
                {
                    var otherShopMulti = new RaldalinMultiProductRelationsFactory().ExistsOtherMultiSyncedAddProduct(db, qctconfig.shopID, product);
                    if (otherShopMulti != null)
                    {
                        result.result = new UpdateProductResult() { state = "0", message = "该商品已在其他账套【" + otherShopMulti.dbName + "】中设置对应关系" };
                        return result;
                    }
                }
                var paramaters = new Dictionary<string, string>();
                var dbid = "";
                if (db.MultiDb != null)
                {
                    dbid = db.MultiDb.ID.ToString();
                }
                // With the DB suffix, the same ERP product ID gives a different outID in each
                // account.
                paramaters["outID"] = getOutId(product.ErpProductID, dbid);
                paramaters["productNo"] = product.ErpProductNo;
                paramaters["productName"] = SyncTool.GetFormatProductName(product, qctconfig);
                paramaters["PackageSpec"] = product.package;
                paramaters["model"] = product.modelType;
                paramaters["barCode"] = product.barCode;
                if (product.barCodeList != null && product.barCodeList.Count > 0)
                {
                    paramaters["barCodeList"] = product.barCodeList.GetJsonByObj();
                }
                paramaters["unit"] = product.unit;
                // Each extra unit is sent as name:rate; for example bigUnit1 "box" with UnitRate1
                // 12 gives "box:12". Units, barcodes and barcode lists are only added when
                // present, so missing keys stay out of the request.
                if (!string.IsNullOrEmpty(product.bigUnit1))
                {
                    paramaters["bigUnit1"] = product.bigUnit1 + ":" + product.UnitRate1.ToString();
                }
                if (!string.IsNullOrEmpty(product.bigBarCode1))
                {
                    paramaters["bigBarCode1"] = product.bigBarCode1;
                }
                if (product.bigBarCode1List != null && product.bigBarCode1List.Count > 0)
                {
                    paramaters["bigBarCode1List"] = product.bigBarCode1List.GetJsonByObj();
                }
                if (!string.IsNullOrEmpty(product.bigUnit2))
                {
                    paramaters["bigUnit2"] = product.bigUnit2 + ":" + product.UnitRate2.ToString();
                }
                if (!string.IsNullOrEmpty(product.bigBarCode2))
                {
                    paramaters["bigBarCode2"] = product.bigBarCode2;
                }
                if (product.bigBarCode2List != null && product.bigBarCode2List.Count > 0)
                {
                    paramaters["bigBarCode2List"] = product.bigBarCode2List.GetJsonByObj();
                }
                if (!string.IsNullOrEmpty(product.bigUnit3))
                {
                    paramaters["bigUnit3"] = product.bigUnit3 + ":" + product.UnitRate3.ToString();
                }
                if (!string.IsNullOrEmpty(product.bigBarCode3))
                {
                    paramaters["bigBarCode3"] = product.bigBarCode3;
                }
                if (product.bigBarCode3List != null && product.bigBarCode3List.Count > 0)
                {
                    paramaters["bigBarCode3List"] = product.bigBarCode3List.GetJsonByObj();
                }
                // Prices use the default ToString, which formats with the current culture.
                paramaters["mktPrice"] = product.MktPrice.ToString();
                paramaters["price"] = product.Price.ToString();
                paramaters["cost"] = product.CostPrice.ToString();
                paramaters["MinSalePrice"] = product.MinSalePrice.ToString();//最低销售价
                paramaters["SupplierCode"] = product.SupplierCode;
                paramaters["SupplierName"] = product.SupplierName; paramaters["Volume"] = product.Volume; paramaters["Weight"] = product.Weight; paramaters["BrandName"] = product.BrandName;
                paramaters["ErpCategoryId"] = product.ErpCategoryId;
                paramaters["CategoryName"] = product.ErpCategoryName;
                // Products are created off sale ("0"). The color/size and attribute builders send
                // the same value.
                paramaters["isOnsale"] = "0";
                paramaters["IsEnableBatch"] = product.IsEnableBatch;
                paramaters["IsEnableSerial"] = product.IsEnableSerial;
                paramaters["ValidityDay"] = product.ValidityDay;
                paramaters["nearValidityDay"] = product.nearValidityDay;

                // OFullName is sent as a JSON list, or as an empty string when it is null or
                // empty.
                paramaters["OFullName"] = product.OFullName == null || product.OFullName.Count == 0 ? "" : product.OFullName.GetJsonByObj();
                var api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
                result = api.AddProduct(paramaters);
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds one batch request for a chunk and returns null on any exception. It sends fewer
        /// fields than EcPlusAddProduct; for example category, supplier and OFullName are not part
        /// of the batch entries.
        /// </summary>
        private CoreAPIResult<List<UpdateProductResult>> EcPlusBatchAddProduct(List<RaldalinProductRelations> products, RaldalinConfig qctconfig, string dbId)
        {
            try
            {
                var result = new CoreAPIResult<List<UpdateProductResult>>();
                var productsBatchAdd = new List<ParamProductsBatchAdd>();
                foreach (var p in products)
                {
                    var productBatchAdd = new ParamProductsBatchAdd();
                    // Uses the same outID rule that AddProducts uses to match results back to
                    // products.
                    productBatchAdd.outID = getOutId(p.ErpProductID, dbId);
                    productBatchAdd.productNo = p.ErpProductNo;
                    productBatchAdd.productName = SyncTool.GetFormatProductName(p, qctconfig);
                    productBatchAdd.PackageSpec = p.package;
                    productBatchAdd.barCode = p.barCode;
                    // The base unit is always first, with rate "1". Up to three larger units
                    // follow, each with its rate and barcode, and the barcode is an empty string
                    // when null.
                    productBatchAdd.units = new List<ProductsAddUnitParam>()
                    {
                        new ProductsAddUnitParam() {unitName=p.unit,unitRate="1"}
                    };

                    if (!string.IsNullOrEmpty(p.bigUnit1))
                    {
                        productBatchAdd.units.Add(new ProductsAddUnitParam() { unitName = p.bigUnit1, unitRate = p.UnitRate1.ToString(), barCode = p.bigBarCode1 ?? "" });
                    }
                    if (!string.IsNullOrEmpty(p.bigUnit2))
                    {
                        productBatchAdd.units.Add(new ProductsAddUnitParam() { unitName = p.bigUnit2, unitRate = p.UnitRate2.ToString(), barCode = p.bigBarCode2 ?? "" });
                    }
                    if (!string.IsNullOrEmpty(p.bigUnit3))
                    {
                        productBatchAdd.units.Add(new ProductsAddUnitParam() { unitName = p.bigUnit3, unitRate = p.UnitRate3.ToString(), barCode = p.bigBarCode3 ?? "" });
                    }

                    p.MktPrice = p.MktPrice;
                    p.Price = p.Price;
                    p.CostPrice = p.CostPrice;
                    productBatchAdd.IsEnableBatch = p.IsEnableBatch;
                    productBatchAdd.IsEnableSerial = p.IsEnableSerial;
                    productBatchAdd.validityDay = p.ValidityDay;
                    productBatchAdd.nearValidityDay = p.nearValidityDay;
                    productsBatchAdd.Add(productBatchAdd);
                }
                var api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
                result = api.BatchAddProduct(productsBatchAdd);
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Turns a single-SKU add result into a stored relation. A null or non-zero-code result
        /// only sets the failure flag and stores no row. A state other than "1" stores a failure
        /// row. On success the SKU is read back from the shop: a failed lookup returns false with
        /// no row, an empty SKU list stores a failure row, and otherwise dal.AddProduct saves the
        /// relation.
        /// </summary>
        private bool setErpAddProduct(IDataBase db, RaldalinProductRelations productList, CoreAPIResult<UpdateProductResult> result, RaldalinConfig qctconfig)
        {
            if (productList == null || result == null || result.code != 0)
            {
                isSendFailMsg = true;
                return false;
            }
            var dal = new RaldalinDal();
            // State "1" is the only success state.
            if (result.result.state != "1")
            {
                productList.state = result.result.state;
                productList.message = result.result.message;
                productList.state = "1";
                dal.AddProductFail(db, productList, qctconfig);
                isSendFailMsg = true;
                return false;
            }
            var skuResult = GetEcShopSkuList(result.result.skuID, qctconfig);
            if (skuResult.code == 0)
            {
                productList.EcShopSkuID = result.result.skuID;
                // An empty skuID from the shop counts as a failure: the flag is set, but no row is
                // stored.
                if (string.IsNullOrWhiteSpace(productList.EcShopSkuID))
                {
                    isSendFailMsg = true;
                    return false;
                }
                if (skuResult.result.skuList == null || skuResult.result.skuList.Count == 0)
                {
                    productList.message = "无法获取【" + productList.ErpProductName + "】的sku信息，请检查商城商品是否已存在或已删除";
                    productList.state = "1";
                    dal.AddProductFail(db, productList, qctconfig);
                    isSendFailMsg = true;
                    return false;
                }
                // The shop SKU number and name are copied from the ERP product, not from the SKU
                // the shop returned.
                productList.EcShopSkuNo = productList.ErpProductNo;
                productList.EcShopSkuName = productList.ErpProductName;
                productList.EcShopSpecification = SyncTool.GetEcShopSpecification(skuResult.result.skuList[0]);
                // The first returned SKU supplies the specification and owner. ownerID is
                // converted with 0 as the fallback passed to ToInt32IfNull.
                productList.OwnerID = skuResult.result.skuList[0].ownerID.ToInt32IfNull(0);
                productList.OwnerNo = skuResult.result.skuList[0].ownerNo;
                productList.OwnerName = skuResult.result.skuList[0].ownerName;
                productList.EcShopProductID = result.result.productID;
                productList.state = result.result.state;
                productList.message = result.result.message;
                var flag = dal.AddProduct(db, productList, qctconfig);
                if (flag)
                {
                    setTag(qctconfig, productList.EcShopProductID);
                }
                return flag;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Queries the shop's SKUs for one skuID and returns the API result. The result may be null
        /// or carry a non-zero code.
        /// </summary>
        private CoreAPIResult<SkuListResult> GetEcShopSkuList(string skuID, RaldalinConfig qctconfig)
        {
            var api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            var lparamaters = new Dictionary<string, string>();
            lparamaters["skuID"] = skuID;
            var SkuListResult = api.GetSkuList(lparamaters);
            if (SkuListResult != null
                && SkuListResult.result != null
                && SkuListResult.result.skuList != null)
            {
                // Each SKU's specification is rewritten with SyncTool.GetEcShopSpecification, and
                // SKUs with a null specification are left alone.
                foreach (var item in SkuListResult.result.skuList)
                {
                    if (item.specification != null)
                    {
                        item.specification = SyncTool.GetEcShopSpecification(item);
                    }
                }
            }
            return SkuListResult;
        }

        /// <summary>
        /// Builds the color/size request used when ErpColorIds is set and the ERP is not the DRP
        /// variant. "1" marks a missing dimension: an ErpColorIds or ErpSizeIds equal to "1" drops
        /// that spec. Item IDs of 0 are first rewritten to 1, so they count as missing too.
        /// </summary>
        private CoreAPIResult<MoreSpecUpdateProductResult> EcPlusAddMoreSpecProduct(RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            var result = new CoreAPIResult<MoreSpecUpdateProductResult>();
            var paramaters = new Dictionary<string, string>();

            var paramproduct = new ParamProducts();
            paramproduct.productNo = product.ErpProductNo;
            paramproduct.productName = product.ErpProductName;
            paramproduct.barCode = product.barCode;
            paramproduct.unit = product.unit;
            paramproduct.packageSpec = product.package;
            paramproduct.model = product.modelType;
            paramproduct.Factory = product.Factory;
            paramproduct.BrandName = product.BrandName;
            paramproduct.CategoryName = product.ErpCategoryName;
            paramproduct.SupplierCode = product.SupplierCode;
            paramproduct.SupplierName = product.SupplierName;

            //1.3.8 增加贸易通用的多计量单位字段bigUnit1,UnitRate1,bigBarCode1...

            if (!string.IsNullOrEmpty(product.bigUnit1))
            {
                // Rates are cast to int, so a rate of 12.5 gives "box:12". EcPlusAddProduct sends
                // the rate unchanged.
                paramproduct.bigUnit1 = product.bigUnit1 + ":" + ((int)product.UnitRate1).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit2))
            {
                paramproduct.bigUnit2 = product.bigUnit2 + ":" + ((int)product.UnitRate2).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit3))
            {
                paramproduct.bigUnit3 = product.bigUnit3 + ":" + ((int)product.UnitRate3).ToString();
            }
            paramproduct.mktPrice = product.MktPrice.ToString();
            paramproduct.price = product.Price.ToString();
            paramproduct.cost = product.CostPrice.ToString();
            paramproduct.isOnsale = "0";
            paramproduct.Remark = product.remark;
            //规格的顺序应该和货品中属性值的顺序一致
            var specifications = new List<ParamSpecification>();
            var specification = new ParamSpecification();
            if (product.ErpColorIds != "1")
            {
                specification.Name = "颜色";
                specifications.Add(specification);
            }
            specification = new ParamSpecification();
            if (product.ErpSizeIds != "1")
            {
                specification.Name = "尺码";
                specifications.Add(specification);
            }
            paramproduct.Specification = specifications;

            var goods = new List<ParamGoods>();
            if (product.items != null && product.items.Count > 0)
            {

                foreach (var g in product.items)
                {
                    // The rewrite changes the item itself before GetProductFZOutID runs.
                    // setErpAddMoreSpecProduct later computes outIDs from the same items, so both
                    // sides see the rewritten IDs.
                    g.ErpSizeId = g.ErpSizeId == 0 ? 1 : g.ErpSizeId;
                    g.ErpColorId = g.ErpColorId == 0 ? 1 : g.ErpColorId;

                    var param = new ParamGoods();
                    param.outID = SyncTool.GetProductFZOutID(g);
                    param.goodsNo = g.EcShopSkuNo;
                    param.goodsName = g.EcShopSkuName;
                    param.barCode = g.barCode.IsNullOrEmpty() ? product.barCode : g.barCode;//如果货品的条码是空使用商品主条码
                    param.mktPrice = product.MktPrice.ToString();
                    param.price = product.Price.ToString();
                    param.Cost = product.CostPrice.ToString();
                    param.isOnsale = "0";

                    var specValues = new List<ParamSpecValue>();
                    // A new ParamSpecValue is created between the size and color checks, so the
                    // two entries are separate objects. A missing dimension adds no entry.
                    var paramSpecValue = new ParamSpecValue();
                    if (g.ErpSizeId != 1)
                    {
                        paramSpecValue.Name = "尺码";
                        paramSpecValue.Value = g.ErpSizeName;
                        specValues.Add(paramSpecValue);
                    }
                    paramSpecValue = new ParamSpecValue();
                    if (g.ErpColorId != 1)
                    {
                        paramSpecValue.Name = "颜色";
                        paramSpecValue.Value = g.ErpColorName;
                        specValues.Add(paramSpecValue);
                    }
                    param.SpecValue = specValues;

                    goods.Add(param);

                }
            }
            paramproduct.goods = goods;
            // The product, its specs and its goods are sent as one JSON string in the Products
            // field.
            paramaters["Products"] = paramproduct.GetJsonByObj();
            var api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            return api.AddMoreSpecProduct(paramaters);
        }
        /// <summary>
        /// DRP variant of the color/size request. "0" marks a missing dimension, both in
        /// ErpColorIds/ErpSizeIds and in item IDs, and item IDs are not rewritten. It adds validity
        /// days and batch/serial flags, and leaves out model and factory.
        /// </summary>
        private CoreAPIResult<MoreSpecUpdateProductResult> EcPlusAddMoreSpecProductDRP(RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            var result = new CoreAPIResult<MoreSpecUpdateProductResult>();
            var paramaters = new Dictionary<string, string>();

            var paramproduct = new ParamProducts();
            paramproduct.productNo = product.ErpProductNo;
            paramproduct.productName = product.ErpProductName;
            paramproduct.barCode = product.barCode;
            paramproduct.unit = product.unit;
            paramproduct.packageSpec = product.package;
            if (!string.IsNullOrEmpty(product.bigUnit1))
            {
                paramproduct.bigUnit1 = product.bigUnit1 + ":" + ((int)product.UnitRate1).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit2))
            {
                paramproduct.bigUnit2 = product.bigUnit2 + ":" + ((int)product.UnitRate2).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit3))
            {
                paramproduct.bigUnit3 = product.bigUnit3 + ":" + ((int)product.UnitRate3).ToString();
            }
            paramproduct.mktPrice = product.MktPrice.ToString();
            paramproduct.price = product.Price.ToString();
            paramproduct.cost = product.CostPrice.ToString();
            paramproduct.BrandName = product.BrandName;
            paramproduct.CategoryName = product.ErpCategoryName;
            paramproduct.SupplierCode = product.SupplierCode;
            paramproduct.SupplierName = product.SupplierName;
            paramproduct.ValidityDay = product.ValidityDay;
            paramproduct.IsEnableBatch = product.IsEnableBatch;
            paramproduct.IsEnableSerial = product.IsEnableSerial;
            paramproduct.isOnsale = "0";
            paramproduct.Remark = product.remark;
            #region 规格
            var specifications = new List<ParamSpecification>();
            var specification = new ParamSpecification();
            if (product.ErpColorIds != "0")
            {
                specification.Name = "颜色";
                specifications.Add(specification);
            }
            specification = new ParamSpecification();
            if (product.ErpSizeIds != "0")
            {
                specification.Name = "尺码";
                specifications.Add(specification);
            }
            paramproduct.Specification = specifications;
            #endregion 规格
            #region product goods info
            var goods = new List<ParamGoods>();
            if (product.items != null && product.items.Count > 0)
            {

                foreach (var g in product.items)
                {
                    var param = new ParamGoods();
                    param.outID = SyncTool.GetProductFZOutID(g);
                    param.goodsNo = g.EcShopSkuNo;
                    param.goodsName = g.EcShopSkuName;
                    // Every SKU gets the product's main barcode, even when the item has a barcode
                    // of its own.
                    param.barCode = product.barCode;
                    param.mktPrice = product.MktPrice.ToString();
                    param.price = product.Price.ToString();
                    param.Cost = product.CostPrice.ToString();
                    param.isOnsale = "0";

                    var specValues = new List<ParamSpecValue>();
                    var paramSpecValue = new ParamSpecValue();
                    if (g.ErpSizeId != 0)
                    {
                        paramSpecValue.Name = "尺码";
                        paramSpecValue.Value = g.ErpSizeName;
                        specValues.Add(paramSpecValue);
                    }
                    paramSpecValue = new ParamSpecValue();
                    if (g.ErpColorId != 0)
                    {
                        paramSpecValue.Name = "颜色";
                        paramSpecValue.Value = g.ErpColorName;
                        specValues.Add(paramSpecValue);
                    }
                    param.SpecValue = specValues;

                    goods.Add(param);

                }
            }
            paramproduct.goods = goods;
            #endregion product goods info
            paramaters["Products"] = paramproduct.GetJsonByObj();
            var api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            return api.AddMoreSpecProduct(paramaters);
        }
        /// <summary>
        /// Stores the outcome of a color/size add. A failed call, or a response without goods,
        /// stores a failure row with the API message. A state other than "1" stores a failure row
        /// with the shop's message. Otherwise the first returned SKU is looked up for owner data,
        /// each ERP item gets the skuID whose outID matches its own, and dal.AddMoreSpecProduct
        /// saves the relation.
        /// </summary>
        private bool setErpAddMoreSpecProduct(IDataBase db, RaldalinProductRelations productList, CoreAPIResult<MoreSpecUpdateProductResult> result, RaldalinConfig qctconfig)
        {
            var dal = new RaldalinDal();
            if (productList == null || result == null || result.code != 0 || result.result == null || result.result.goods == null || result.result.goods.Count == 0)
            {
                productList.state = "1";
                productList.message = result?.message;
                dal.AddProductFail(db, productList, qctconfig);
                isSendFailMsg = true;
                return false;
            }
            // State and message are copied before the check, so a failure row carries the shop's
            // text.
            productList.state = result.result.state;
            productList.message = result.result.message;
            if (result.result.state != "1")
            {
                productList.state = "1";
                dal.AddProductFail(db, productList, qctconfig);
                isSendFailMsg = true;
                return false;
            }

            // Owner data is assumed to be the same for all SKUs of the product, so only the first
            // returned SKU is queried.
            var skuResult = GetEcShopSkuList(result.result.goods[0].skuID.ToString(), qctconfig);
            if (skuResult != null && skuResult.code == 0 && skuResult.result != null && skuResult.result.skuList != null && skuResult.result.skuList.Count > 0)
            {
                productList.OwnerID = skuResult.result.skuList[0].ownerID.ToInt32IfNull(0);
                productList.OwnerNo = skuResult.result.skuList[0].ownerNo;
                productList.OwnerName = skuResult.result.skuList[0].ownerName;
                productList.EcShopProductID = result.result.productID;
                foreach (var item in productList.items)
                {
                    // Items without a matching outID keep their existing EcShopSkuID.
                    var par = result.result.goods.Find(x => x.outID == SyncTool.GetProductFZOutID(item));
                    if (par != null)
                        item.EcShopSkuID = par.skuID.ToString();
                }

                var flag = dal.AddMoreSpecProduct(db, productList, qctconfig);
                if (flag)
                {
                    setTag(qctconfig, productList.EcShopProductID);
                }
                return flag;
            }
            else if (skuResult != null && skuResult.code == 0 && skuResult.result != null)
            {
                // If the SKU query succeeded but returned no SKUs, a failure row is stored. If the
                // query itself failed, nothing is stored and isSendFailMsg is not changed.
                if (skuResult.result.skuList == null || skuResult.result.skuList.Count == 0)
                {
                    productList.state = "1";
                    productList.message = "没有查询到商城sku信息";
                    dal.AddProductFail(db, productList, qctconfig);
                    isSendFailMsg = true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the attribute-variant request. There is one spec per entry in skuAttributes, in
        /// that order, and one goods entry per item, holding the item's attr name/value pairs.
        /// outIDs come from SyncTool.GetProductNormalOutID, the same call
        /// setErpAddNormalSpecProduct uses to match SKUs.
        /// </summary>
        private CoreAPIResult<MoreSpecUpdateProductResult> EcPlusAddNormalSpecProduct(RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            var result = new CoreAPIResult<MoreSpecUpdateProductResult>();
            var paramaters = new Dictionary<string, string>();

            var paramproduct = new ParamProducts();
            paramproduct.productNo = product.ErpProductNo;
            paramproduct.productName = product.ErpProductName;
            paramproduct.barCode = product.barCode;
            paramproduct.unit = product.unit;
            paramproduct.packageSpec = product.package;
            if (!string.IsNullOrEmpty(product.bigUnit1))
            {
                paramproduct.bigUnit1 = product.bigUnit1 + ":" + ((int)product.UnitRate1).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit2))
            {
                paramproduct.bigUnit2 = product.bigUnit2 + ":" + ((int)product.UnitRate2).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit3))
            {
                paramproduct.bigUnit3 = product.bigUnit3 + ":" + ((int)product.UnitRate3).ToString();
            }
            paramproduct.mktPrice = product.MktPrice.ToString();
            paramproduct.price = product.Price.ToString();
            paramproduct.cost = product.CostPrice.ToString();
            paramproduct.isOnsale = "0";

            var specifications = new List<ParamSpecification>();
            var specification = new ParamSpecification();
            // Spec names keep the order of skuAttributes, and each goods entry lists its values in
            // the order of the item's attr.
            foreach (var item in product.skuAttributes)
            {
                specification = new ParamSpecification();
                specification.Name = item.attrName;
                specifications.Add(specification);
            }
            paramproduct.Specification = specifications;

            var goods = new List<ParamGoods>();
            foreach (var item in product.items)
            {
                var param = new ParamGoods();
                param.outID = SyncTool.GetProductNormalOutID(item);
                param.goodsNo = item.EcShopSkuNo;
                param.goodsName = item.EcShopSkuName;
                // Only a null ErpKwBarCode falls back to the product barcode; an empty string is
                // sent as it is.
                param.barCode = item.ErpKwBarCode ?? product.barCode;
                param.mktPrice = product.MktPrice.ToString();
                param.price = product.Price.ToString();
                param.Cost = product.CostPrice.ToString();
                param.isOnsale = "0";

                var specValues = new List<ParamSpecValue>();
                foreach (var sku in item.attr)
                {
                    var paramSpecValue = new ParamSpecValue() { Name = sku.attrName, Value = sku.attrVal };
                    specValues.Add(paramSpecValue);
                }
                param.SpecValue = specValues;
                goods.Add(param);

            }
            paramproduct.goods = goods;
            paramaters["Products"] = paramproduct.GetJsonByObj();
            var api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            return api.AddMoreSpecProduct(paramaters);
        }
        /// <summary>
        /// Stores the outcome of an attribute-variant add. The failure rules match
        /// setErpAddMoreSpecProduct, except that a failed or empty SKU lookup returns false without
        /// storing anything.
        /// </summary>
        private bool setErpAddNormalSpecProduct(IDataBase db, RaldalinProductRelations product, CoreAPIResult<MoreSpecUpdateProductResult> result, RaldalinConfig qctconfig)
        {
            var dal = new RaldalinDal();
            if (product == null || result == null || result.code != 0 || result.result == null || result.result.goods == null || result.result.goods.Count == 0)
            {
                product.state = "1";
                product.message = result?.message;
                dal.AddProductFail(db, product, qctconfig);
                isSendFailMsg = true;
                return false;
            }
            product.state = result.result.state;
            product.message = result.result.message;
            // shopID is stamped on the product here, and on each item below, before the ERP
            // handler saves them.
            product.shopID = qctconfig.shopID;
            if (result.result.state != "1")
            {
                product.state = "1";
                dal.AddProductFail(db, product, qctconfig);
                isSendFailMsg = true;
                return false;
            }
            // Attribute-variant products are saved through the ERP product handler instead of
            // RaldalinDal.
            var erp_proc = SyncFactory.GetProduct(qctconfig.shopID.ToString());

            // Only the first returned SKU is queried; its owner data is copied to the product and
            // to every item.
            var skuResult = GetEcShopSkuList(result.result.goods[0].skuID.ToString(), qctconfig);
            if (skuResult.code != 0 || skuResult.result == null || skuResult.result.skuList == null || !skuResult.result.skuList.Any())
            {
                return false;
            }

            // The first SKU also fills the product-level shop fields: skuID, number, name and
            // specification.
            var skuList = skuResult.result.skuList[0];
            product.OwnerID = skuList.ownerID.ToInt32IfNull(0);
            product.OwnerNo = skuList.ownerNo;
            product.OwnerName = skuList.ownerName;
            product.EcShopProductID = result.result.productID;
            product.EcShopSkuID = skuList.skuID;
            product.EcShopSkuNo = skuList.skuNo;
            product.EcShopSkuName = skuList.skuName;
            product.EcShopSpecification = skuList.specification;
            if (product.items != null && product.items.Any())
            {
                product.items.ForEach(i =>
                {
                    i.shopID = qctconfig.shopID;
                    i.EcShopProductID = product.EcShopProductID;
                    var outId = SyncTool.GetProductNormalOutID(i);
                    // An item whose outID has no match in the returned goods gets an empty
                    // EcShopSkuID.
                    i.EcShopSkuID = result.result.goods.Find(j => j.outID.Equals(outId))?.skuID.ToString() ?? "";
                    i.OwnerID = product.OwnerID;
                    i.OwnerNo = product.OwnerNo;
                    i.OwnerName = product.OwnerName;
                });
            }
            var flag = erp_proc.AddMoreSpecProduct(db, product, qctconfig);
            if (flag)
            {
                setTag(qctconfig, product.EcShopProductID);
            }
            return flag;
        }
        private void setTag(RaldalinConfig cfg, string productId)
        {
        }
    }
}
