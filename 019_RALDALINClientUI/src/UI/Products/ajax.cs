/*
 * Serves the product-matching pages over HTTP. handler reads the mth request parameter and routes
 * to one private action; the public methods are further actions of the same shape. Each action
 * reads request parameters through WebHelper, opens the logged-in shop's database and product DAL,
 * and answers with JSON. Matching, closing and auto-matching link ERP products to mall SKUs, and
 * each relation change queues a thread-pool job that pushes zero stock for the affected SKU.
 * Exports and error sheets share per-shop ExportResult entries keyed by the constants below, so a
 * page-1 listing must create an entry before later match or shelve calls append failures to its
 * file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ExportResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.ShopProduct;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Models.Product;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using RALDALIN.SDK.HH;

namespace RALDALIN.Client.UI.UI.Products
{
    /// <summary>
    /// An instance answers a request through handler. The raldalinToEcShop property is instance
    /// state shared between RemoveGoodsBatchNo and SetProductExtAttr, so every custom-field pass
    /// clears it first.
    /// </summary>
    public class ajax : BaseHandler
    {
        /// <summary>
        /// 导出商品信息到excel的缓存key
        /// </summary>
        private const string _exportProductCacheKey = "export_product_cache_key";

        /// <summary>
        /// 导出未同步到excel的缓存key
        /// </summary>
        private const string _exportProductCanNotCacheKey = "export_product_can_not_cache_key";

        /// <summary>
        /// 导出设置商城商品关系结果缓存的key
        /// </summary>
        private const string _exportSetShopProductRelationsCacheKey = "export_setshopproductrelations_cache_key";

        /// <summary>
        /// 导出导入商品资料结果缓存的key
        /// </summary>
        private const string _exportResultUploadErpCacheKey = "export_result_uploaderp";

        /// <summary>
        /// 导出匹配商品下架结果缓存的key
        /// </summary>
        private const string _exportSetShopProductShelvedCacheKey = "export_setshopproductshelved_cache_key";

        /// <summary>
        /// SQLite cache key under which GetAllEcShopSkuId stores the shop's full list of matched
        /// mall SKU ids. GetDeletedSkuIdList then reads that list page by page, so the first call
        /// has to run before the paging calls.
        /// </summary>
        private const string ALLECSHOPSKUIDCACHEKEY = "all_ecshop_skuid_cache_key";

        /// <summary>
        /// SQLite cache key that collects deleted SKU ids across GetDeletedSkuIdList pages. Once
        /// the last page has been checked, the collected ids go into one logical delete and the key
        /// is removed.
        /// </summary>
        private const string ECSHOPDELETEDSKUIDCACHEKEY = "ecshop_deleted_skuid_cache_key";

        /// <summary>
        /// 从API获取店铺的商品列表并返回
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private CoreAPIResult<ProductListResult> GetEcShopProductList(QueryPageParam query)
        {
            // Paging comes straight from the query. The product id filter is optional and reaches
            // the API only when it is not blank.
            var pageIndex = query.pageIndex;
            var pageSize = query.pageSize;
            string productId = null;
            if (query.dicWhere != null) query.dicWhere.TryGetValue("productId", out productId);
            // Shop id is resolved in this order: a positive query.shopId, then a shopId entry in
            // dicWhere, then the logged-in shop. For example, shopId 0 with no dicWhere entry
            // falls back to LoginUser.getLoginShopId.
            var shopId = query.shopId > 0 ? query.shopId.ToString() : null;


            //appSecret和Token为空时，取当前登录账号的
            string appSecret;
            // Credentials found in dicWhere override the logged-in account's, which is how
            // GetEcShopProductByApi passes them in. A missing dicWhere or a missing key falls back
            // to the login value, separately for each credential.
            if (query.dicWhere == null || !query.dicWhere.TryGetValue("appSecret", out appSecret))
                appSecret = LoginUser.getInfo.appsercet;
            string accessToken;
            if (query.dicWhere == null || !query.dicWhere.TryGetValue("accessToken", out accessToken))
                accessToken = LoginUser.AccessToken;

            //查询参数没有传入店铺Id，用当前登录检查账号的登录店铺Id
            if (string.IsNullOrWhiteSpace(shopId))
            {
                if (query.dicWhere == null || !query.dicWhere.TryGetValue("shopId", out shopId))
                    shopId = LoginUser.getLoginShopId.ToString();
            }

            CoreAPIResult<ProductListResult> result = null;
            try
            {
                var dic = new Dictionary<string, string>();
                // The API client is bound to the resolved shop. A null or empty shop id string
                // becomes 0 through ToInt32IfNullOrEmpty.
                var raldalinServiceApi = new RaldalinServiceAPI(appSecret, accessToken, shopId.ToInt32IfNullOrEmpty(0));
                if (!string.IsNullOrWhiteSpace(productId))
                {
                    dic["productID"] = productId;
                }

                dic["page"] = pageIndex.ToString();
                dic["pageSize"] = pageSize.ToString();

                // Any exception while building the client or calling GetAllProduct is logged and
                // swallowed. Callers then receive null and must treat null as failure.
                result = raldalinServiceApi.GetAllProduct(dic);

            }
            catch (Exception ex)
            {
                ILog onlineLogDal = new LogHelper();
                onlineLogDal.WriteTraceLog(ex);
            }
            return result;
        }

        /// <summary>
        /// http处理类
        /// </summary>
        /// <param name="context"></param>
        public override void handler(HttpContext context)
        {
            // The method name is compared in lower case, so GetErpProduct and geterpproduct reach
            // the same action. Unknown names, and reaminuniqueproductrelation, do nothing in this
            // switch.
            string mth = WebHelper.GetRequestParam("mth").ToLower();

            switch (mth)
            {
                case "closeproductrelations":
                    CloseProductRelations();
                    break;
                case "getecshopproduct":
                    GetEcShopProduct();
                    break;
                case "checkecshopproduct":
                    CheckEcShopProduct();
                    break;
                case "getecshopproductauto":
                    GetEcShopProductAuto();
                    break;
                case "geterpproduct":
                    GetErpProduct();
                    break;
                case "setproductrelations":
                    SetProductRelations();
                    break;
                case "getproductcan":
                    GetProductCan();
                    break;
                case "getproductcannot":
                    GetProductCanNot();
                    break;
                case "deletefail":
                    deleteFail();
                    break;
                case "setshopproductrelations":
                    SetShopProductRelations();
                    break;
                case "reaminuniqueproductrelation":
                    break;
                default:
                    break;
            }
        }

        private void GetErpProduct()
        {
            // The database handle and the product DAL are both chosen by the logged-in shop id.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IProduct productDal = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());

            string ecShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            string selectType = WebHelper.GetRequestParam("selectType");
            string ecShopState = WebHelper.GetRequestParam("ecShopState");

            string parID = WebHelper.GetRequestParam("parID");
            string standard = WebHelper.GetRequestParam("Standard");
            string modelType = WebHelper.GetRequestParam("ModelType");
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();
            // A missing page size defaults to 15. pageCurrent goes through ToInt with no default,
            // and isShowStop goes through ToBool.
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(15);
            bool isShowStop = WebHelper.GetRequestParam("isShowStop").ToBool();
            int shopId = LoginUser.getLoginShopId;

            int? multiDbId =
                WebHelper.GetRequestParam("multiDbId").ToInt32();
            // Every filter key is added even when its request value is empty, so the DAL receives
            // the same set of keys on each call.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", ecShopSkuNo);
            dicWhere.Add("RelationsType", selectType);
            dicWhere.Add("EcShopState", ecShopState);
            dicWhere.Add("ParID", parID);
            dicWhere.Add("Standard", standard);
            dicWhere.Add("ModelType", modelType);
            dicWhere.Add("isShowStop", isShowStop.ToString());
            QueryPageParam query = new QueryPageParam
            {
                shopId = shopId,
                MultiDbId = multiDbId,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            // The DAL call fills query.rowCount, and the response reads total and page count from
            // it. Read rowCount only after this call.
            List<RaldalinProductRelations> result = productDal.GetRaldalinProductRelations(db, query);
            RaldalinConfig cfg = GetRaldalinConfig();
            // pageCount comes from pageHelper.getPageCount using rowCount and pageSize. The two
            // config flags tell the page whether product sync and multi-goods matching are on.
            WebHelper.ResponseWrite(new { pageSize, total = query.rowCount, pageCount = pageHelper.getPageCount(query.rowCount, pageSize), RaldalinProductRelationsList = result, isSyncProduct = cfg.isSyncProduct > 0, isOpenMatchtMutiGood = cfg.IsOpenMatchMutiGoods }.GetJsonByObj(),
                 true);
        }

        private void SetProductRelations()
        {
            // The model takes EcShopSkuID from OldEcShopSkuID. The stock reset queued below
            // therefore targets the SKU being replaced, not the new one.
            RaldalinProductRelations model = new RaldalinProductRelations();
            model.ErpProductID = WebHelper.GetRequestParam("ErpProductID");
            model.ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            model.ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            model.EcShopProductID = WebHelper.GetRequestParam("EcShopProductID");
            model.EcShopSkuID = WebHelper.GetRequestParam("OldEcShopSkuID");
            model.EcShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            model.EcShopSkuName = WebHelper.GetRequestParam("EcShopSkuName");
            model.EcShopSpecification = WebHelper.GetRequestParam("EcShopSpecification");
            model.OwnerID = WebHelper.GetRequestParam("OwnerID").ToInt32IfNull(0);
            model.OwnerNo = WebHelper.GetRequestParam("OwnerNo");
            model.OwnerName = WebHelper.GetRequestParam("OwnerName");
            model.ErpColorIds = WebHelper.GetRequestParam("ErpColorIds");
            string type = WebHelper.GetRequestParam("Type");
            model.shopID = LoginUser.getLoginShopId;
            // The job is queued before the new relation is saved and runs on a thread-pool thread,
            // so the JSON response does not wait for the stock push. The worker sees only this
            // model, including the shopID set just above.
            System.Threading.ThreadPool.QueueUserWorkItem(restStock, model);
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig cfg = GetRaldalinConfig();
            // The copy receives the new EcShopSkuID and the multi-relation flag from config, while
            // the queued model keeps the old SKU id. Type is passed to the DAL unchanged.
            RaldalinProductRelations newModle = model.copy();
            newModle.EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID");
            newModle.IsMutiRelation = cfg.IsOpenMatchMutiGoods;

            bool result = false;
            RaldalinDal raldalinDal = new RaldalinDal();
            result = raldalinDal.SetProductRelations(db, newModle, type);
            // The response carries only the DAL's boolean; the outcome of the stock reset is not
            // reported.
            WebHelper.ResponseWrite(new { result }.GetJsonByObj(), false);
        }
        public void SetProductRelationsByList()
        {


            // list is a JSON array of relations used as parsed. Each item keeps its own
            // EcShopSkuID, so here the stock reset and the saved relation use the same SKU id,
            // unlike SetProductRelations.
            var list = WebHelper.GetRequestParam("list");
            var type = WebHelper.GetRequestParam("Type");
            var model = list.ParseFormJson<List<RaldalinProductRelations>>();

            foreach (var item in model)
            {
                item.shopID = LoginUser.getLoginShopId;
                // One thread-pool job is queued per item, so N items start N independent stock
                // pushes alongside the save loop.
                System.Threading.ThreadPool.QueueUserWorkItem(restStock, item);
                IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                RaldalinProductRelations newModle = item.copy();
                RaldalinDal raldalinDal = new RaldalinDal();
                // Each save result is discarded, and the response reports result 1 whatever the
                // DAL returned.
                raldalinDal.SetProductRelations(db, newModle, type);
            }


            WebHelper.ResponseWrite(new
            {
                result = 1
            }.GetJsonByObj(), false);
        }

        private void SetShopProductRelations()
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            // ShopSkus is a JSON list of mall SKUs to match. MatchProducts does the matching and
            // returns the success count, fail count and error rows.
            List<ShopProductInfoDto> shopSkus = WebHelper.GetRequestParam("ShopSkus").ParseFormJson<List<ShopProductInfoDto>>();
            ProductMatchResult result = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString()).MatchProducts(db, new ProductMatchParam
            {
                shopId = LoginUser.getLoginShopId,
                ShopSkus = shopSkus
            });
            List<ShopProductViewModelResult> errorList = result.ErrorList;
            int successNum = result.SuccessNum;
            int failNum = result.FailNum;
            // Failures are appended to the Excel file whose PhysicsPath GetEcShopProduct stored
            // under the same key when it loaded page 1. Pages matched later keep adding rows to
            // that one sheet.
            if (errorList.Any())
            {
                var shopId = LoginUser.getLoginShopId;
                var cache = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, _exportSetShopProductRelationsCacheKey);
                try
                {
                    // The list-first overload of _buildErrorExcel builds six columns per failure.
                    // This branch runs only when errors exist, so the path is always set.
                    var excelData = _buildErrorExcel(errorList, cache.PhysicsPath);
                    var exportResult = ExcelHelper.Instance.AppendData(excelData);
                    if (!exportResult.isSuccess)
                    {
                        // A failed append is turned into an exception so the catch below records
                        // it on the cache entry.
                        throw new Exception(exportResult.msg);
                    }
                }
                catch (Exception ex)
                {
                    ILog onlineLogDal = new LogHelper();
                    //发生异常，把任务状态设置为导出失败
                    if (cache != null)
                    {
                        // On an append failure the entry takes ExceptinonState and the message,
                        // and GetSetShopProductRelationsExportResult returns that to the page. The
                        // match counts are still written to the response. With no entry, the path
                        // read above throws inside the try and the error is only logged.
                        cache.State = ExportStateType.ExceptinonState;
                        cache.ErrorMsg = ex.Message;
                        ExportHelper.Instance.SetExportResult(shopId, _exportSetShopProductRelationsCacheKey, cache);
                    }
                    onlineLogDal.WriteTraceLog(ex);
                }
            }
            WebHelper.ResponseWrite(new
            {
                successNum = successNum,
                failNum = failNum
            }.GetJsonByObj(), true);
        }

        /// <summary>
        ///     构造错误数据excel的数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filePath">excel导出 文件物理路径</param>
        /// <returns></returns>
        private ExcelData _buildErrorExcel(List<ShopProductViewModelResult> list, string filePath)
        {
            ExcelData returnData = new ExcelData();
            // Null or empty input returns a blank ExcelData with no file path, header or rows.
            if (list == null || !list.Any())
            {
                return returnData;
            }

            returnData.filePath = filePath;
            returnData.sheetName = "匹配失败商品信息";
            returnData.RowHead = new List<string> { "对应商城货品编号", "对应商城货品名称", "规格", "商品拥有者编号", "商品拥有者名称", "失败原因" };
            // Each row follows the header order: SKU number, SKU name, specification, owner
            // number, owner name, failure message.
            returnData.RowData = list.Select(i => new List<string>
            {
                i.EcShopSkuNo,
                i.EcShopSkuName,
                i.EcShopSpecification,
                i.OwnerNo,
                i.OwnerName,
                i.Message
            }).ToList();
            return returnData;
        }

        /// <summary>
        ///     获取商城商品货品信息导出匹配结果
        /// </summary>
        public void GetSetShopProductRelationsExportResult()
        {
            WebHelper.ResponseWrite(ExportHelper.Instance.GetExportResult<ExportResult>(LoginUser.getLoginShopId, _exportSetShopProductRelationsCacheKey).GetJsonByObj(), true);
        }

        /// <summary>
        ///     删除导出商城商品货品信息匹配结果导出的excel文件
        /// </summary>
        public void DeleteSetShopProductRelationsExportFile()
        {
            var shopId = LoginUser.getLoginShopId;
            var cache = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, _exportSetShopProductRelationsCacheKey);
            // Deleting the file and clearing path, URL and state to NoneState leaves nothing
            // behind until the next page-1 load writes a new entry. With no entry nothing happens,
            // and no response is written either way.
            if (cache != null)
            {
                //删除原先的文件
                ExportHelper.Instance.DeleteExportFile(cache.PhysicsPath);
                cache.PhysicsPath = null;
                cache.DownLoadFileUrl = null;
                cache.State = ExportStateType.NoneState;
                ExportHelper.Instance.SetExportResult(shopId, _exportSetShopProductRelationsCacheKey, cache);
            }
        }

        /// <summary>
        ///     在商城商品中内存中多规格
        /// </summary>
        public void SetProductRelationsFZ()
        {
            // Builds one multi-spec relation. The header model holds ERP and SKU identity, while
            // the detail item carries colour, size and the EcShopSkuID taken from the request.
            RaldalinProductRelations model = new RaldalinProductRelations();
            model.ErpProductID = WebHelper.GetRequestParam("ErpProductID");
            model.ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            model.ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            model.EcShopProductID = WebHelper.GetRequestParam("EcShopProductID");
            // The header's EcShopSkuID is read from the ErpProductID parameter. The detail's
            // EcShopSkuID is read from the EcShopSkuID parameter.
            model.EcShopSkuID = WebHelper.GetRequestParam("ErpProductID");
            model.EcShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            model.EcShopSkuName = WebHelper.GetRequestParam("EcShopSkuName");
            model.EcShopSpecification = WebHelper.GetRequestParam("EcShopSpecification");
            model.OwnerID = WebHelper.GetRequestParam("OwnerID").ToInt32IfNull(0);
            model.OwnerNo = WebHelper.GetRequestParam("OwnerNo");
            model.OwnerName = WebHelper.GetRequestParam("OwnerName");
            model.shopID = LoginUser.getLoginShopId;
            string type = WebHelper.GetRequestParam("Type");

            // Missing or zero ids become 1 in the detail item, and the value 1 then triggers a
            // lookup by name and code below.
            int erpColorId = WebHelper.GetRequestParam("ErpColorId").ToInt(0);
            int erpSizeId = WebHelper.GetRequestParam("ErpSizeId").ToInt(0);

            RaldalinProductRelationsDetail item = new RaldalinProductRelationsDetail()
            {
                ErpProductID = model.ErpProductID,
                ErpProductNo = model.ErpProductNo,
                ErpProductName = model.ErpProductName,
                ErpColorId = erpColorId == 0 ? 1 : erpColorId,
                ErpColorCode = WebHelper.GetRequestParam("ErpColorCode"),
                ErpColorName = WebHelper.GetRequestParam("ErpColor"),
                ErpSizeId = erpSizeId == 0 ? 1 : erpSizeId,
                ErpSizeCode = WebHelper.GetRequestParam("ErpSizeCode"),
                ErpSizeName = WebHelper.GetRequestParam("ErpSize"),
                EcShopProductID = WebHelper.GetRequestParam("EcShopProductID"),
                EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID"),
                EcShopSkuName = model.EcShopSkuName,
                EcShopSkuNo = model.EcShopSkuNo,
                OwnerID = model.OwnerID,
                OwnerNo = model.OwnerNo,
                OwnerName = model.OwnerName,
                CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                shopID = model.shopID
            };
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IProduct productDal = SyncFactory.GetProduct(model.shopID.ToString());
            // When ErpColorId is 1, the product's ERP colour list is searched for an entry
            // matching both name and code. A match replaces the id; with no match, or a null list,
            // the id stays 1. For example, ErpColorId 0 with name Red and code R takes the Id of
            // that colour in GetColorList.
            if (item.ErpColorId == 1)
            {
                var v = productDal.GetColorList(db, model.ErpProductID);
                var c = v?.Find(p => p.Name == item.ErpColorName && p.Code == item.ErpColorCode);
                item.ErpColorId = c?.Id ?? item.ErpColorId;
            }

            // Size is resolved the same way, against GetSizeList, matching both name and code.
            if (item.ErpSizeId == 1)
            {
                var v = productDal.GetSizeList(db, model.ErpProductID);
                var c = v?.Find(p => p.Name == item.ErpSizeName && p.Code == item.ErpSizeCode);
                item.ErpSizeId = c?.Id ?? item.ErpSizeId;
            }

            // For mall type 17, colour and size codes are appended to the SKU number with hyphens,
            // and empty codes are skipped. SKU1 with colour RD and no size becomes SKU1-RD; with
            // size L as well it becomes SKU1-RD-L.
            if (LoginUser.GetLoginShop.EcshopType == 17)
            {
                item.EcShopSkuNo += (item.ErpColorCode.IsNullOrEmpty() ? "" : "-" +
                    item.ErpColorCode) + (item.ErpSizeCode.IsNullOrEmpty() ? "" : "-" +
                    item.ErpSizeCode);
            }

            model.items = new List<RaldalinProductRelationsDetail> { item };
            // SetMoreSpecProduct receives the header with its single detail plus the current
            // config, and its result is written back unchanged.
            var result = new RaldalinDal().SetMoreSpecProduct(db, model, GetRaldalinConfig());
            WebHelper.ResponseWrite(new
            {
                result
            }.GetJsonByObj(), false);
        }

        /// <summary>
        /// Thread-pool worker that pushes quantity 0 for the relation's SKU to every storage mapped
        /// to the shop, one StockInfo per storage relation. It opens its own database from
        /// item.shopID, not from the login. Exceptions are swallowed here, so a failed reset shows
        /// in neither the response nor the log.
        /// </summary>
        private void restStock(object param)
        {
            try
            {
                RaldalinProductRelations item = (RaldalinProductRelations)param;
                int shopID = item.shopID;
                IDataBase db = MyDBHelper.DataBaseHelper.GetDB(item.shopID.ToString());
                RaldalinDal dal = new RaldalinDal();
                List<RaldalinStorageRelations> storList = dal.GetStoreage(db, item.shopID);
                RaldalinConfig cfg = dal.GetRaldalinConfig(db, shopID.ToString());
                List<StockInfo> list = new List<StockInfo>();
                // With three storage relations, three StockInfo rows are sent. Each has Qty "0",
                // the item's owner, and colour and size ids of 0.
                foreach (RaldalinStorageRelations s in storList)
                {
                    StockInfo info = new StockInfo();
                    info.EcShopSkuID = item.EcShopSkuID;
                    info.EcShopStorageID = s.EcShopStorageID;
                    info.Qty = "0";
                    info.OwnerID = item.OwnerID;
                    info.ErpSizeId = 0;
                    info.ErpColorId = 0;
                    list.Add(info);
                }
                // SyncStorage is built from the config this worker just read, and SetStock sends
                // the whole list in one call.
                SyncStorage stock = new SyncStorage(cfg);
                stock.SetStock(db, list, cfg, shopID);
            }
            catch { }
        }

        /// <summary>
        /// The relation is loaded before it is closed, so the worker still has its SKU, ERP product
        /// and owner afterwards. The stock reset is queued only when the close succeeded.
        /// </summary>
        private void CloseProductRelations()
        {
            string ID = WebHelper.GetRequestParam("ID");
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            RaldalinProductRelations item = dal.GetProductRelations(db, ID, LoginUser.getLoginShopId);
            bool IsSuccess = dal.CloseProductRelations(db, ID, LoginUser.getLoginShopId);
            if (IsSuccess)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(resetStockByProductRelation, item);
            }
            WebHelper.ResponseWrite(new { result = IsSuccess }.GetJsonByObj(), false);
        }

        /// <summary>
        /// Does the same zero-stock push as restStock, but also sets ErpProductID on each StockInfo
        /// and returns early when the relation lookup returned null. Exceptions are swallowed.
        /// </summary>
        private void resetStockByProductRelation(object param)
        {
            try
            {
                RaldalinProductRelations item = (RaldalinProductRelations)param;
                if (item == null) return;
                int shopID = item.shopID;
                IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopID.ToString());
                RaldalinDal dal = new RaldalinDal();
                List<RaldalinStorageRelations> storList = dal.GetStoreage(db, shopID);
                RaldalinConfig cfg = dal.GetRaldalinConfig(db, shopID.ToString());
                List<StockInfo> list = new List<StockInfo>();
                foreach (RaldalinStorageRelations s in storList)
                {
                    StockInfo info = new StockInfo();
                    info.ErpProductID = item.ErpProductID;
                    info.EcShopSkuID = item.EcShopSkuID;
                    info.EcShopStorageID = s.EcShopStorageID;
                    info.Qty = "0";
                    info.OwnerID = item.OwnerID;
                    info.ErpSizeId = 0;
                    info.ErpColorId = 0;
                    list.Add(info);
                }
                SyncStorage stock = new SyncStorage(cfg);
                stock.SetStock(db, list, cfg, shopID);
            }
            catch { }
        }

        private void GetEcShopProduct()
        {
            string EcShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            string EcShopSkuName = WebHelper.GetRequestParam("EcShopSkuName");
            string pageCurrent = WebHelper.GetRequestParam("pageCurrent");
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);

            // Only page 1 starts a new error-export entry. A fresh file name, physical path and
            // download URL are written under the relation cache key with ExportSuccessState, which
            // gives SetShopProductRelations a file to append to.
            if (pageCurrent == "1")
            {
                var downloadFileName = ExportHelper.Instance.GetExportFileName();
                var physicsPath = ExportHelper.Instance.GetFilePhysicsPath(HttpContext.Current, downloadFileName);
                var downLoadUrl = ExportHelper.Instance.GetFileRelativeUrl(HttpContext.Current, downloadFileName);
                var cache = new ExportResult { DownLoadFileUrl = downLoadUrl, PhysicsPath = physicsPath, State = ExportStateType.ExportSuccessState };
                ExportHelper.Instance.SetExportResult(LoginUser.getLoginShopId, _exportSetShopProductRelationsCacheKey, cache);
            }

            // pageCurrent is passed as the raw string, so the page number reaches the API exactly
            // as the page sent it.
            var result = GetEcShopSkuList(EcShopSkuNo, EcShopSkuName, pageCurrent, pageSize.ToString());
            // A null result or a non-zero code throws ApiException with the API message or a
            // default text. With code 0 but a null inner result, the response falls back to "0"
            // counts and an empty list.
            if (result == null || result.code != 0)
            {
                throw new ApiException(result?.message ?? "获取商城sku信息失败");
            }

            WebHelper.ResponseWrite(new
            {
                pageSize = result?.result == null ? "0" : result.result.pageSize,
                total = result?.result == null ? "0" : result.result.total,
                pageCount = result?.result == null ? "0" : result.result.pageCount,
                EcShopProductList = result?.result?.skuList ?? new List<SkuModel>()
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 从API获取商城的SKU列表
        /// </summary>
        /// <param name="EcShopSkuNo"></param>
        /// <param name="EcShopSkuName"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize">每次取数量</param>
        /// <param name="skuID"></param>
        /// <returns></returns>
        private CoreAPIResult<SkuListResult> GetEcShopSkuList(string EcShopSkuNo, string EcShopSkuName, string pageCurrent, string pageSize, string skuID = "")
        {
            // The query uses the logged-in credentials and shop. Number and name filters are
            // always sent, skuID only when it is non-empty; the check actions use that with page 1
            // and size 2 to fetch one SKU.
            CoreAPIResult<SkuListResult> result = null;
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                RaldalinServiceAPI raldalinApi = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
                dic["number"] = EcShopSkuNo;
                dic["skuNmae"] = EcShopSkuName;
                dic["page"] = pageCurrent;
                dic["pageSize"] = pageSize.ToString();
                if (!string.IsNullOrEmpty(skuID))
                {
                    dic["skuID"] = skuID;
                }
                // Exceptions are logged and leave result null.
                result = raldalinApi.GetSkuList(dic);
            }
            catch (Exception aex)
            {
                ILog dal = new LogHelper();
                dal.WriteTraceLog(aex);
                result = null;
            }

            // A missing result, inner result or skuList all return null, so callers cannot tell a
            // failed call from an empty page.
            if (result == null || result.result == null || result.result.skuList == null)
            {
                return null;
            }
            else
            {
                foreach (var item in result.result.skuList)
                {
                    // Specifications are rewritten in place. Each ';' segment is split on ':', and
                    // a segment with at least four parts contributes parts 2 and 3. For example,
                    // 1:10:Colour:White;2:20:Size:M becomes (Colour:White,Size:M). Shorter
                    // segments are dropped, and if none qualify the specification becomes an empty
                    // string rather than null.
                    if (item.specification != null)
                    {
                        var str = item.specification.Split(new char[] { ';' });
                        string r = string.Empty;
                        foreach (var item1 in str)
                        {
                            var str1 = item1.Split(new char[] { ':' });
                            if (str1.Length >= 4)
                            {
                                r += str1[2] + ":" + str1[3] + ",";
                            }
                        }
                        if (r != "") //颜色:白色,尺码:cm,
                        {
                            r = "(" + r.TrimEnd(new char[] { ',' }) + ")";
                        }
                        item.specification = r;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 检查ERP商品在商城商品中是否已匹配
        /// </summary>
        public void CheckErpProduct()
        {
            // Checks whether the ERP product and owner already have a relation. A returned row
            // means matched, and it supplies names and numbers.
            string ErpPId = WebHelper.GetRequestParam("ErpPId");
            string ownerID = WebHelper.GetRequestParam("ownerID");
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            int shopid = LoginUser.getLoginShopId;
            DataRow dr = dal.CheckErpProduct(db, ErpPId, ownerID, shopid);
            int showSkuInfo = WebHelper.GetRequestParam("showSkuInfo").ToInt32IfNull(0);
            var result = new CoreAPIResult<SkuListResult>();
            // With showSkuInfo=1 the mall SKU record is fetched by id. Otherwise EcShopSkuList is
            // an empty CoreAPIResult rather than null, unlike the other check actions.
            if (showSkuInfo == 1)
            {
                string EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID");
                result = GetEcShopSkuList("", "", "1", "2", EcShopSkuID);
            }
            object obj = new { result = 0, ErpPName = "", ErpPNo = "", EcSkuNo = "", EcSkuName = "", EcShopSkuList = result };
            if (dr != null)
            {
                obj = new { result = 1, ErpPName = dr["ErpProductName"].ToString(), ErpPNo = dr["ErpProductNo"].ToString(), EcSkuNo = dr["EcShopSkuNo"].ToString(), EcSkuName = dr["EcShopSkuName"].ToString(), EcShopSkuList = result };
            }
            WebHelper.ResponseWrite(obj.GetJsonByObj(), true);
        }

        public void CheckErpProductFZ()
        {
            // Multi-spec variant that matches by product, colour id, size id and owner, and also
            // reads colour and size names from the matched row. EcShopSkuList stays null unless
            // showSkuInfo is 1.
            string ErpPId = WebHelper.GetRequestParam("ErpPId");
            string ErpColorId = WebHelper.GetRequestParam("ErpColorId");
            string ErpSizeId = WebHelper.GetRequestParam("ErpSizeId");
            string ownerID = WebHelper.GetRequestParam("ownerID");
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            int shopid = LoginUser.getLoginShopId;
            DataRow dr = dal.CheckErpProductFZ(db, ErpPId, ErpColorId, ErpSizeId, ownerID, shopid);
            int showSkuInfo = WebHelper.GetRequestParam("showSkuInfo").ToInt32IfNull(0);
            CoreAPIResult<SkuListResult> result = null;
            if (showSkuInfo == 1)
            {
                string EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID");
                result = GetEcShopSkuList("", "", "1", "2", EcShopSkuID);
            }
            var obj = new
            {
                result = 0,
                ErpPName = "",
                ErpPNo = "",
                ErpSizeName = "",
                ErpColorName = "",
                EcSkuNo = "",
                EcSkuName = "",
                EcShopSkuList = result
            };
            if (dr != null)
            {
                obj = new { result = 1, ErpPName = dr["ErpProductName"].ToString(), ErpPNo = dr["ErpProductNo"].ToString(), ErpSizeName = dr["ErpSizeName"].ToString(), ErpColorName = dr["ErpColorName"].ToString(), EcSkuNo = dr["EcShopSkuNo"].ToString(), EcSkuName = dr["EcShopSkuName"].ToString(), EcShopSkuList = result };
            }
            WebHelper.ResponseWrite(obj.GetJsonByObj(), true);
        }

        /// <summary>
        /// 在商城商品中检查是否已匹配ERP
        /// </summary>
        private void CheckEcShopProduct()
        {
            // When multi-goods matching is on, the check short-circuits and reports result 0 (not
            // matched) without reading the database.
            if (GetRaldalinConfig().IsOpenMatchMutiGoods)
            {
                WebHelper.ResponseWrite(new
                {
                    result = 0,
                }.GetJsonByObj(), true);
                return;
            }
            string EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID");
            string ownerID = WebHelper.GetRequestParam("ownerID");
            // Calls the private overload below. A non-null row means the SKU and owner already
            // have a relation, and its ID, name and number are returned.
            DataRow dr = CheckEcShopProduct(EcShopSkuID, ownerID);
            int showSkuInfo = WebHelper.GetRequestParam("showSkuInfo").ToInt32IfNull(0);
            CoreAPIResult<SkuListResult> result = null;
            if (showSkuInfo == 1)
            {
                result = GetEcShopSkuList("", "", "1", "2", EcShopSkuID);
            }
            WebHelper.ResponseWrite(new
            {
                result = dr == null ? 0 : 1,
                ErpPName = dr == null ? "" : dr["ErpProductName"].ToString(),
                ErpPNo = dr == null ? "" : dr["ErpProductNo"].ToString(),
                ErpPId = dr == null ? "" : dr["ID"].ToString(),
                EcShopSkuList = result
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// Shared by the check action and the auto-match loop, and scoped to the logged-in shop.
        /// </summary>
        private DataRow CheckEcShopProduct(string EcShopSkuID, string ownerID)
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            int shopID = LoginUser.getLoginShopId;
            return dal.CheckEcShopProduct(db, EcShopSkuID, ownerID, shopID);
        }

        /// <summary>
        /// 在商城货品中检查是否已匹配ERP
        /// </summary>
        public void CheckEcShopProductFz()
        {
            // Multi-spec variant. It queries the database without consulting IsOpenMatchMutiGoods,
            // unlike CheckEcShopProduct.
            string EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID");
            string ownerID = WebHelper.GetRequestParam("ownerID");
            DataRow dr = CheckEcShopProductFz(EcShopSkuID, ownerID);
            int showSkuInfo = WebHelper.GetRequestParam("showSkuInfo").ToInt32IfNull(0);
            CoreAPIResult<SkuListResult> result = null;
            if (showSkuInfo == 1)
            {
                result = GetEcShopSkuList("", "", "1", "2", EcShopSkuID);
            }

            var obj = new
            {
                result = 0,
                ErpPName = "",
                ErpPNo = "",
                ErpSizeName = "",
                ErpColorName = "",
                EcShopSkuList = result,
                ErpPId = ""
            };
            if (dr != null)
            {
                obj = new
                {
                    result = 1,
                    ErpPName = dr["ErpProductName"].ToString(),
                    ErpPNo = dr["ErpProductNo"].ToString(),
                    ErpSizeName = dr["ErpSizeName"].ToString(),
                    ErpColorName = dr["ErpColorName"].ToString(),
                    EcShopSkuList = result,
                    ErpPId = dr["ID"].ToString()
                };
            }
            WebHelper.ResponseWrite(obj.GetJsonByObj(), true);
        }

        private DataRow CheckEcShopProductFz(string EcShopSkuID, string ownerID)
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            int shopid = LoginUser.getLoginShopId;
            return dal.CheckEcShopProductFz(db, EcShopSkuID, ownerID, shopid);
        }

        public void CloseProductRelationsFz()
        {
            // Same flow as CloseProductRelations, but the close goes through
            // CloseProductRelationsFz. The relation is still loaded with GetProductRelations
            // before the close.
            string ID = WebHelper.GetRequestParam("ID");
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            RaldalinProductRelations item = dal.GetProductRelations(db, ID, LoginUser.getLoginShopId);
            bool IsSuccess = dal.CloseProductRelationsFz(db, ID, LoginUser.getLoginShopId);
            if (IsSuccess)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(resetStockByProductRelation, item);
            }
            WebHelper.ResponseWrite(new { result = IsSuccess }.GetJsonByObj(), false);
        }

        /// <summary>
        /// 自动匹配商品
        /// </summary>
        private void GetEcShopProductAuto()
        {
            // Requests are serialised on _lock, so concurrent auto-match calls through this method
            // run one at a time.
            lock (_lock)
            {
                string ErpProductIDs = WebHelper.GetRequestParam("ErpProductIDs");
                string ErpProductNos = WebHelper.GetRequestParam("ErpProductNos");
                string ErpProductNames = WebHelper.GetRequestParam("ErpProductNames");
                string ErpColorIds = WebHelper.GetRequestParam("ErpColorIds");
                string pageCurrent = WebHelper.GetRequestParam("pageCurrent");
                int pageSize = 15;
                // Ids, numbers and names are parallel comma lists indexed by the same position.
                // The loop runs over the numbers, so the other two lists need at least as many
                // entries. Colour ids are optional, and a missing position yields null.
                string[] erpIdarray = ErpProductIDs.Split(',');
                string[] erpNoarray = ErpProductNos.Split(',');
                string[] erpNamearray = ErpProductNames.Split(',');

                string[] erpcolorarray = ErpColorIds.IsNullOrWhiteSpace() ? null : ErpColorIds.Split(',');
                List<RaldalinProductRelations> skulist = new List<RaldalinProductRelations>();
                for (int i = 0; i < erpNoarray.Count(); i++)
                {
                    RaldalinProductRelations ErpProductRelations = new RaldalinProductRelations();
                    // Each ERP number is searched as a mall SKU number on the requested page with
                    // a fixed page size of 15. Every ERP product produces one output row, matched
                    // or not.
                    CoreAPIResult<SkuListResult> result = GetEcShopSkuList(erpNoarray[i], "", pageCurrent, pageSize.ToString());
                    ErpProductRelations.ErpProductID = erpIdarray[i];
                    ErpProductRelations.ErpProductNo = erpNoarray[i];
                    ErpProductRelations.ErpProductName = erpNamearray[i];
                    ErpProductRelations.ErpColorIds = erpcolorarray != null && erpcolorarray.Length > i ? erpcolorarray[i] : null;
                    // A row is filled automatically only when the search returns exactly one SKU
                    // and that SKU with its owner has no relation yet. Two hits, or one hit
                    // already matched, leave the mall fields empty for manual matching.
                    if (result != null && result.result.skuList != null && result.result.skuList.Count == 1 &&
                        CheckEcShopProduct(result.result.skuList[0].skuID, result.result.skuList[0].ownerID) == null)
                    {
                        ErpProductRelations.EcShopProductID = result.result.skuList[0].productID;
                        ErpProductRelations.EcShopSkuID = result.result.skuList[0].skuID;
                        ErpProductRelations.EcShopSkuNo = result.result.skuList[0].skuNo;
                        ErpProductRelations.EcShopSkuName = result.result.skuList[0].skuName;
                        ErpProductRelations.EcShopSpecification = result.result.skuList[0].specification;
                        ErpProductRelations.OwnerID = result.result.skuList[0].ownerID.ToInt32IfNull(0);
                        ErpProductRelations.OwnerNo = result.result.skuList[0].ownerNo;
                        ErpProductRelations.OwnerName = result.result.skuList[0].ownerName;
                    }
                    skulist.Add(ErpProductRelations);
                }
                // total is the number of ERP products submitted, not a count of mall SKUs.
                WebHelper.ResponseWrite(new
                {
                    pageSize = pageSize,
                    total = skulist.Count,
                    RaldalinProductRelationsList = skulist,

                }.GetJsonByObj(), true);
            }
        }

        public void GetAutoEcShopProduct()
        {
            var files = ProductHelper.GetAutoEcShopProduct(GetRaldalinConfig());
            write(files);
        }

        public void GetEcShopProductPageSize()
        {
            // Same SKU search as GetEcShopProduct, but with no export setup and no throw. A failed
            // call yields count 0, page count 0 and an empty list through the null-conditional
            // chain.
            string EcShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            string EcShopSkuName = WebHelper.GetRequestParam("EcShopSkuName");
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(15);

            var result = GetEcShopSkuList(EcShopSkuNo, EcShopSkuName, pageIndex.ToString(), pageSize.ToString());
            var model = new QueryListResult<SkuModel>()
            {
                pageindex = pageIndex,
                pagesize = pageSize,
                count = result?.result?.total?.ToInt32IfNullOrEmpty(0) ?? 0,
                pagecount = result?.result?.pageCount.ToInt32IfNullOrEmpty(0) ?? 0,
                list = result?.result?.skuList ?? new List<SkuModel>()
            };
            write(model);
        }

        public void GetMutiProductRelations()
        {
            string erpProductId = WebHelper.GetRequestParam("erpProductId");
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // Lists the relations of one ERP product, using the DAL that FactoryQCTDB returns for
            // this shop.
            var product = FactoryQCTDB.GetRaldalinDal(shopId);
            var list = product.GetMutiProductRelations(db, shopId, erpProductId);
            write(list);
        }

        public void GetMutiProductRelationsPageList()
        {
            string erpProductId = WebHelper.GetRequestParam("erpProductId");
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(15);
            string keyword = WebHelper.GetRequestParam("keyword");

            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var product = FactoryQCTDB.GetRaldalinDal(shopId);
            // Paged variant: keyword and paging go on the query, and the ERP product id goes in
            // dicWhere.
            var query = new QueryPageParam()
            {
                keyword = keyword,
                pageIndex = pageIndex,
                pageSize = pageSize,
                shopId = shopId,
                dicWhere = new Dictionary<string, string>()
                {
                    {"erpProductId", erpProductId}
                }
            };
            var list = product.GetMutiProductRelationsPageList(db, query);
            write(list);
        }

        /// <summary>
        /// 获取可同步商品
        /// </summary>
        private void GetProductCan()
        {
            string erpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string erpProductName = WebHelper.GetRequestParam("ErpProductName");
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();
            int pageSize = 15;
            int total = 1;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            RaldalinConfig cfg = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            IProduct productDal = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            int shopID = LoginUser.getLoginShopId;
            // Products are listed only when isSyncProduct is above 0; the DAL then fills total
            // through its out parameter. Otherwise the list is null and total keeps its starting
            // value 1.
            var result = cfg.isSyncProduct > 0 ?
                productDal.GetProductCan(db, erpProductNo, erpProductName, shopID, pageCurrent, pageSize, out total) : null;
            // The response's isSyncProduct is true when any of the four sync switches is on, a
            // wider test than the one that gates the query.
            WebHelper.ResponseWrite(new
            {
                pageSize,
                total,
                ErpProductList = result,
                isSyncProduct = cfg.isSyncProduct > 0 || cfg.isSyncUpdateProduct || cfg.isSyncDeleteProduct || cfg.isSyncProductStatus
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取无法同步商品
        /// </summary>
        private void GetProductCanNot()
        {
            string erpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string erpProductName = WebHelper.GetRequestParam("ErpProductName");
            string reasonType = WebHelper.GetRequestParam("ReasonType");
            var pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();
            int pageSize = 15;
            int total = 1;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var cfg = GetRaldalinConfig();
            int shopID = LoginUser.getLoginShopId;
            List<RaldalinProductRelations> result = new List<RaldalinProductRelations>();

            //reason增加“状态不同步”
            var r = "4,5,9,";
            // Builds the reason codes to show: 4, 5 and 9 always, plus 1 and 6 for adding, 2 and 7
            // for updating, 3 and 8 for deleting, and 10 and 11 for status sync. With adding and
            // status on, r is 4,5,9,1,6,10,11 once the trailing comma is trimmed.
            if (cfg.isSyncProduct > 0)
            {
                r = r + "1,6,";
            }
            if (cfg.isSyncUpdateProduct)
            {
                r = r + "2,7,";
            }
            if (cfg.isSyncDeleteProduct)
            {
                r = r + "3,8,";
            }
            if (cfg.isSyncProductStatus)
            {
                r = r + "10,11,";
            }
            r = r.TrimEnd(',');

            // An empty reason type or 0 means every code in r. Any other value is kept only if it
            // occurs within r as a substring; otherwise it becomes 999 so the query returns
            // nothing. With r equal to 4,5,9, a request for 2 becomes 999.
            if (string.IsNullOrEmpty(reasonType))
            {
                reasonType = r;
            }
            else
            {
                if (reasonType == "0") reasonType = r;//按照原来的查
                if (!r.Contains(reasonType)) reasonType = "999";//走全程通同步都不在该范围内，返回空数据
            }
            // isSyncProduct 2 uses the second product DAL, which returns list and count in one
            // object. Other values use the first DAL, which takes the shop id and fills total
            // through an out parameter.
            if (cfg.isSyncProduct == 2)
            {
                var temp = SyncFactory.GetProduct2(LoginUser.getLoginShopId.ToString()).GetProductCanNot(db, cfg,
                        erpProductNo, erpProductName,
                       reasonType, pageCurrent, pageSize);
                result = temp.list;
                total = temp.count;
            }
            else
            {
                result = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString()).GetProductCanNot(db, cfg,
                        erpProductNo, erpProductName,
                       reasonType, shopID, pageCurrent, pageSize, out total);
            }

            // Reason codes are replaced with display text, and some codes also get a message.
            // Codes 6, 7, 8 and 11 keep the message the DAL set, code 10 shows the stop state from
            // IsStop, and unknown codes pass through unchanged.
            foreach (RaldalinProductRelations item in result)
            {
                switch (item.Reason)
                {
                    #region 错误原因

                    case "1":
                        item.Reason = "新增";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;

                    case "2":
                        item.Reason = "修改";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;

                    case "3":
                        item.Reason = "删除";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;

                    case "4":
                        item.Reason = "编号重复";
                        item.message = "该条信息在ERP中编号重复,同步系统将自动排除,请在ERP中修改重复的信息!";
                        break;

                    case "5":
                        item.Reason = "名称重复";
                        item.message = "该条信息在ERP中名称重复,同步系统将自动排除,请在ERP中修改重复的信息!";
                        break;

                    case "6":
                        item.Reason = "新增失败";
                        break;

                    case "7":
                        item.Reason = "修改失败";
                        break;

                    case "8":
                        item.Reason = "删除失败";
                        break;

                    case "9":
                        item.Reason = "该条信息编号为空,全程通同步时不允许编号为空,请在ERP中为该商品添加编号信息!";
                        break;
                    case "10":
                        item.Reason = "状态(" + (item.IsStop == 1 ? "停用" : "启用") + ")";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;
                    case "11":
                        item.Reason = "状态同步失败";
                        break;
                        #endregion
                }
            }
            WebHelper.ResponseWrite(new
            {
                pageSize,
                total,
                ErpProductList = result,
                isSyncProduct = cfg.isSyncProduct > 0 || cfg.isSyncUpdateProduct || cfg.isSyncDeleteProduct || cfg.isSyncProductStatus
            }.GetJsonByObj(), true);
        }

        private void deleteFail()
        {
            // Both the database and the delete use the shop id from the stored config, not the
            // login.
            string ErpProductID = WebHelper.GetRequestParam("ErpProductID");
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinDal dal = new RaldalinDal();
            bool result = dal.DeleteProductFail(db, ErpProductID, cfg.shopID);
            WebHelper.ResponseWrite(new
            {
                result = result
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 点击同步商品按钮调用此方法
        /// </summary>
        public void syncProduct()
        {
            #region 同步商品
            // Runs each enabled sync job synchronously, in the order add, update, delete, status,
            // each through TimeCallBack with the current config. The first exception stops the
            // remaining jobs and returns result -1 with its message; otherwise the result is 0.
            RaldalinConfig cfg = GetRaldalinConfig();
            object ojb = null;
            try
            {
                if (cfg.isSyncProduct > 0)
                {
                    new SyncAddProduct(cfg).TimeCallBack(cfg);
                }
                if (cfg.isSyncUpdateProduct)
                {
                    new SyncUpdateProduct(cfg).TimeCallBack(cfg);
                }
                if (cfg.isSyncDeleteProduct)
                {
                    new SyncDeleteProduct(cfg).TimeCallBack(cfg);
                }
                if (cfg.isSyncProductStatus)
                {
                    new SyncProductStatus(cfg).TimeCallBack(cfg);
                }
                ojb = new { result = 0 };
            }
            catch (Exception ex)
            {
                ojb = new { result = -1, msg = ex.Message };
            }
            #endregion
            WebHelper.ResponseWrite(ojb.GetJsonByObj(), true);
        }

        public void resetProduct()
        {
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = new RaldalinDal();
            // Calls the DeleteProductFail overload that takes only the shop id, and reports 1
            // whatever it returns.
            dal.DeleteProductFail(db, cfg.shopID);
            WebHelper.ResponseWrite(new
            {
                result = 1
            }.GetJsonByObj(), true);
        }
        public void TriggerUpdateProduct()
        {
            var ErpProductID = WebHelper.GetRequestParam("ErpProductID");
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = new RaldalinDal();
            // Hands the ERP product id to TriggerProductUpdate for the config's shop and reports 1
            // whatever the call did.
            dal.TriggerProductUpdate(db, cfg.shopID, ErpProductID);
            WebHelper.ResponseWrite(new
            {
                result = 1
            }.GetJsonByObj(), true);
        }

        public void GetSelectProductList()
        {
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            // Lists ERP product types from the second product DAL, paged, filtered by parentId and
            // by the keywrod parameter, which is read under exactly that name.
            var product = SyncFactory.GetProduct2(LoginUser.getLoginShopId.ToString());

            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            var parentId = WebHelper.GetRequestParam("parentId");
            var keywrod = WebHelper.GetRequestParam("keywrod");
            WebHelper.ResponseWrite(product.GetPtypeList(db, cfg.shopID, pageIndex, pageSize, parentId, keywrod).GetJsonByObj(), true);
        }

        public void GetSelectProductListChecked()
        {
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());

            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            var parentId = WebHelper.GetRequestParam("parentId");
            var keywrod = WebHelper.GetRequestParam("keywrod");
            // The checked list comes from RaldalinDal.GetRaldalinSyncProductList, paged and
            // filtered by keyword for the config's shop.
            WebHelper.ResponseWrite(new RaldalinDal().GetRaldalinSyncProductList(db, cfg.shopID, pageIndex, pageSize, keywrod).GetJsonByObj(), true);
        }

        public void AddRaldalinSyncProduct()
        {
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var pId = WebHelper.GetRequestParam("pId");

            // Adds one product id to the sync selection through the second product DAL and returns
            // its result as is.
            WebHelper.ResponseWrite(new
            {
                result =
                    SyncFactory.GetProduct2(LoginUser.getLoginShopId.ToString()).AddRaldalinSyncProduct(db, LoginUser.getLoginShopId, pId)
            }.GetJsonByObj(), true);
        }

        public void DeleteRaldalinSyncProduct()
        {
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var pId = WebHelper.GetRequestParam("pId");

            WebHelper.ResponseWrite(new
            {
                result =
                    new RaldalinDal().DeleteRaldalinSyncProduct(db, cfg.shopID, pId)
            }.GetJsonByObj(), true);
        }

        public void SetProductSort()
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // An unrecognised ProductSortType falls back to the enum default through ToEnum.
            var sortType = WebHelper.GetRequestParam("ProductSortType").ToEnum(default(EProductSortType));
            var iProduct = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            var dal = new RaldalinDal();
            var cfg = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            var erpProductIds = iProduct.GetEcShopProductIdBySortType(db, sortType);
            var data = new List<string>();
            // Each id is tagged with its position, so ids 57 and 31 become 57_0 and 31_1, and the
            // API receives the order together with the ids.
            for (int i = 0; i < erpProductIds.Count; i++)
            {
                data.Add($"{erpProductIds[i]}_{i}");
            }

            int current = 1;
            int pageSize = 100;
            var tasks = new List<Task<string>>();
            while (true)
            {
                // Slices of 100 entries are sent in parallel tasks. 250 entries give slices of
                // 100, 100 and 50; the fourth slice is empty and ends the loop.
                var temp = data.Skip((current - 1) * pageSize).Take(pageSize)?.ToList();
                if (temp == null || !temp.Any())
                {
                    break;
                }
                var task = ThreadHelper.StartNew<string>(o =>
                {
                    var items = o as List<string>;
                    var dic = new Dictionary<string, string>();
                    dic.Add("data", items.ToJoinString(','));
                    // Each task uses the shop's stored credentials and yields null on any failed
                    // response; the task results are not read afterwards.
                    var res = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).SetProductSort(dic);
                    if (res == null || res.code != 0 || res.result == null)
                    {
                        return null;
                    }
                    return res.result;
                }, temp);
                tasks.Add(task);
                current++;
            }
            // Waits for every batch before answering true, so the response is held until the
            // slowest batch finishes.
            Task.WaitAll(tasks.ToArray());
            WebHelper.ResponseWrite("true", true);
        }

        public void ExportErpProdect()
        {
            var shopId = LoginUser.getLoginShopId;
            var pageType = WebHelper.GetRequestParam("pageType");
            var multiDbId =
                WebHelper.GetRequestParam("multiDbId").ToInt32();
            // pageType picks both the cache entry and the kind of export.
            var cacheKey = _getCacheKeyByPageType(pageType);

            var cache = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, cacheKey);
            // A running export is not restarted: the current entry is returned, and the caller
            // keeps polling GetExportResult.
            if (cache.State == ExportStateType.DoingState)
            {
                //正在执行，只返回当前状态
                WebHelper.ResponseWrite(cache.GetJsonByObj(), true);
                return;
            }
            // The entry is set to DoingState before the background task starts, so a second
            // request during the export sees it and returns early.
            cache.State = ExportStateType.DoingState;
            ExportHelper.Instance.SetExportResult(shopId, cacheKey, cache);

            string erpProductNo = WebHelper.GetRequestParam("erpProductNo");
            string erpProductName = WebHelper.GetRequestParam("erpProductName");
            string relationsType = WebHelper.GetRequestParam("selectType");
            // File name, physical path and URL are computed here because HttpContext.Current is
            // not available on the background task; the task uses only these captured values.
            var downloadFileName = ExportHelper.Instance.GetExportFileName();
            var physicsPath = ExportHelper.Instance.GetFilePhysicsPath(HttpContext.Current, downloadFileName);
            var downLoadUrl = ExportHelper.Instance.GetFileRelativeUrl(HttpContext.Current, downloadFileName);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ExcelData excelData = null;
                    // SetProducts exports matched relations and ProductCanNot exports
                    // unsynchronised products. Each reads all rows in pages of 1000 before the
                    // sheet is built.
                    switch (pageType)
                    {
                        case "SetProducts":
                            var shpoProducts = _getExportProduct(shopId, erpProductNo, relationsType, multiDbId);
                            excelData = _buildExcel(shpoProducts, physicsPath);
                            break;
                        case "ProductCanNot":
                            var shopProductsCanNot = _getExportProductCanNot(shopId, erpProductNo, erpProductName, relationsType, multiDbId);
                            excelData = _buildCanNotExcel(shopProductsCanNot, physicsPath);
                            break;
                    }


                    var exportResult = ExcelHelper.Instance.ExportData(excelData);
                    if (!exportResult.isSuccess)
                    {
                        throw new Exception(exportResult.msg);
                    }
                    //成功，则返回下载地址
                    var successCache = new ExportResult
                    {
                        PhysicsPath = physicsPath,
                        DownLoadFileUrl = downLoadUrl,
                        State = ExportStateType.ExportSuccessState
                    };
                    // On success the entry is replaced by a new one holding path, URL and
                    // ExportSuccessState. On failure the new entry holds only the exception state
                    // and message, with no path.
                    ExportHelper.Instance.SetExportResult(shopId, cacheKey, successCache);
                }
                catch (Exception ex)
                {
                    ILog onlineLogDal = new LogHelper();
                    //发生异常，把任务状态设置为导出失败
                    var exRsult = new ExportResult
                    {
                        State = ExportStateType.ExceptinonState,
                        ErrorMsg = ex.Message
                    };
                    ExportHelper.Instance.SetExportResult(shopId, cacheKey, exRsult);
                    onlineLogDal.WriteTraceLog(ex);
                }
            });
            // Responds immediately with the entry in DoingState; the finished result is read later
            // through GetExportResult.
            WebHelper.ResponseWrite(cache.GetJsonByObj(), true);
        }
        public void GetExportResult()
        {
            var pageType = WebHelper.GetRequestParam("pageType");
            // Any pageType other than ProductCanNot reads the matched-products entry.
            var cacheKey = _getCacheKeyByPageType(pageType);
            WebHelper.ResponseWrite(ExportHelper.Instance.GetExportResult<ExportResult>(LoginUser.getLoginShopId, cacheKey).GetJsonByObj(), true);
        }

        public void DeleteExportFile()
        {
            var shopId = LoginUser.getLoginShopId;
            var pageType = WebHelper.GetRequestParam("pageType");
            var cacheKey = _getCacheKeyByPageType(pageType);
            // Deletes the exported file and resets the entry to NoneState with no path or URL.
            // With no entry nothing changes, and no response is written.
            var cache = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, cacheKey);
            if (cache != null)
            {
                //删除原先的文件
                ExportHelper.Instance.DeleteExportFile(cache.PhysicsPath);
                cache.PhysicsPath = null;
                cache.DownLoadFileUrl = null;
                cache.State = ExportStateType.NoneState;
                ExportHelper.Instance.SetExportResult(shopId, cacheKey, cache);
            }
        }

        /// <summary>
        /// 获取到ERP关系已经匹配的所有记录
        /// </summary>
        /// <returns></returns>
        private List<RaldalinProductRelations> _getExportProduct(int shopId, string ecShopSkuNo, string relationsType, int? multiDbId)
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // A multiDbId switches the connection to that sub-database before any read.
            if (multiDbId != null)
            {
                db.MultiDb = db.GetMultiDb(multiDbId.Value);
            }
            var productDal = SyncFactory.GetProduct(shopId.ToString());
            var returnData = new List<RaldalinProductRelations>();
            //每次取1000条数据
            int startIndex = 1;
            int perPageCount = 1000;
            int total;
            // Reads 1000 rows per page until the pages cover total. With total 2500 it reads pages
            // 1, 2 and 3, then stops because 3000 is not below 2500. With total 0 it reads one
            // empty page.
            do
            {
                var resultData = productDal.GetRaldalinProductRelations(db, ecShopSkuNo, relationsType, shopId, startIndex, perPageCount, out total);
                if (resultData != null && resultData.Any())
                {
                    returnData.AddRange(resultData);
                }
                startIndex++;
            } while (total > (startIndex - 1) * perPageCount);
            return returnData;
        }
        /// <summary>
        /// 获取未匹配商品的所有记录
        /// </summary>
        /// <returns></returns>
        private List<RaldalinProductRelations> _getExportProductCanNot(int shopId, string erpProductNo, string erpProductName, string reasonType, int? multiDbId)
        {
            string _reasonType = reasonType;
            int startIndex = 1;
            int perPageCount = 1000;
            int total;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            if (multiDbId != null)
            {
                db.MultiDb = db.GetMultiDb(multiDbId.Value);
            }
            // Reason filtering repeats GetProductCanNot's rules using the config of the given
            // shop, so the export uses the same code set as the list on screen.
            var cfg = GetRaldalinConfig(shopId);

            var returnData = new List<RaldalinProductRelations>();
            //reason增加“状态不同步”
            var r = "4,5,9,";
            if (cfg.isSyncProduct > 0)
            {
                r = r + "1,6,";
            }
            if (cfg.isSyncUpdateProduct)
            {
                r = r + "2,7,";
            }
            if (cfg.isSyncDeleteProduct)
            {
                r = r + "3,8,";
            }
            if (cfg.isSyncProductStatus)
            {
                r = r + "10,11,";
            }
            r = r.TrimEnd(',');

            if (string.IsNullOrEmpty(_reasonType))
            {
                _reasonType = r;
            }
            else
            {
                if (_reasonType == "0") _reasonType = r;//按照原来的查
                if (!r.Contains(_reasonType)) _reasonType = "999";//走全程通同步都不在该范围内，返回空数据
            }

            // Same 1000-row paging as _getExportProduct, choosing the DAL by isSyncProduct on
            // every page.
            do
            {
                List<RaldalinProductRelations> result;
                if (cfg.isSyncProduct == 2)
                {
                    var temp = SyncFactory.GetProduct2(shopId.ToString()).GetProductCanNot(db, cfg,
                            erpProductNo, erpProductName,
                           _reasonType, startIndex, perPageCount);
                    result = temp.list;
                    total = temp.count;
                }
                else
                {
                    result = SyncFactory.GetProduct(shopId.ToString()).GetProductCanNot(db, cfg,
                            erpProductNo, erpProductName,
                           _reasonType, shopId, startIndex, perPageCount, out total);
                }
                if (result != null && result.Any())
                {
                    returnData.AddRange(result);
                }
                startIndex++;
            } while (total > (startIndex - 1) * perPageCount);


            // Reason codes map to the same text as in the list view, except that code 10 becomes
            // plain status text without the stop state and gets no message.
            foreach (var item in returnData)
            {
                switch (item.Reason)
                {
                    #region 错误原因

                    case "1":
                        item.Reason = "新增";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;
                    case "2":
                        item.Reason = "修改";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;

                    case "3":
                        item.Reason = "删除";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;

                    case "4":
                        item.Reason = "编号重复";
                        item.message = "该条信息在ERP中编号重复,同步系统将自动排除,请在ERP中修改重复的信息!";
                        break;

                    case "5":
                        item.Reason = "名称重复";
                        item.message = "该条信息在ERP中名称重复,同步系统将自动排除,请在ERP中修改重复的信息!";
                        break;

                    case "6":
                        item.Reason = "新增失败";
                        break;

                    case "7":
                        item.Reason = "修改失败";
                        break;

                    case "8":
                        item.Reason = "删除失败";
                        break;

                    case "9":
                        item.Reason = "该条信息编号为空,全程通同步时不允许编号为空,请在ERP中为该商品添加编号信息!";
                        break;
                    case "10":
                        item.Reason = "状态";
                        break;
                    case "11":
                        item.Reason = "状态同步失败";
                        break;
                        #endregion
                }
            }
            return returnData;
        }

        /// <summary>
        ///     构造erp关系导出的excel数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filePath">excel导出 文件物理路径</param>
        /// <returns></returns>
        private ExcelData _buildExcel(List<RaldalinProductRelations> list, string filePath)
        {
            ExcelData returnData = new ExcelData();
            // Empty input yields a blank ExcelData, so ExportData receives no path, header or
            // rows.
            if (list == null || !list.Any())
            {
                return returnData;
            }

            returnData.filePath = filePath;
            returnData.sheetName = "商品信息";
            returnData.RowHead = new List<string> { "ERP商品编号", "ERP商品名称", "对应商城货品编号", "对应商城货品名称", "规格", "商品拥有者编号", "商品拥有者名称" };
            // Seven columns per relation, in header order.
            returnData.RowData = list.Select(i => new List<string>
            {
                i.ErpProductNo,
                i.ErpProductName,
                i.EcShopSkuNo,
                i.EcShopSkuName,
                i.EcShopSpecification,
                i.OwnerNo,
                i.OwnerName
            }).ToList();
            return returnData;
        }

        /// <summary>
        /// 构造未匹配商品数据excel的数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filePath">excel导出 文件物理路径</param>
        /// <returns></returns>
        private ExcelData _buildCanNotExcel(List<RaldalinProductRelations> list, string filePath)
        {
            ExcelData returnData = new ExcelData();
            if (list == null || !list.Any())
            {
                return returnData;
            }

            returnData.filePath = filePath;
            returnData.sheetName = "未同步商品";
            returnData.RowHead = new List<string> { "ERP商品编号", "ERP商品名称", "未同步类型", "未同步原因" };
            // The reason and message columns hold the text already produced by the reason mapping.
            returnData.RowData = list.Select(i => new List<string>
            {
                i.ErpProductNo,
                i.ErpProductName,
                i.Reason,
                i.message
            }).ToList();
            return returnData;
        }

        /// <summary>
        ///     根据页面传输过来的pagetype返回对应的缓存key
        /// </summary>
        /// <param name="pageType"></param>
        /// <returns></returns>
        private string _getCacheKeyByPageType(string pageType)
        {
            // Only ProductCanNot selects its own key. Every other value, including empty, maps to
            // the matched-products key, so ExportErpProdect, GetExportResult and DeleteExportFile
            // all use the same entry.
            var cacheKey = _exportProductCacheKey;
            switch (pageType)
            {
                case "ProductCanNot":
                    cacheKey = _exportProductCanNotCacheKey;
                    break;
            }
            return cacheKey;
        }

        public void GetSelectCustomerList()
        {
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            var parentId = WebHelper.GetRequestParam("parentId");
            var keywrod = WebHelper.GetRequestParam("keywrod");
            // Config, paging, keyword and parent id go into one QueryPageParam, which is handed to
            // CustomerMemberRouter.
            var param = new QueryPageParam()
            {
                shopId = LoginUser.getLoginShopId,
                cfg = cfg,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keywrod,
                dicWhere = new Dictionary<string, string>()
                 {
                     {"ParentId", parentId}
                 }
            };
            WebHelper.ResponseWrite(CustomerMemberRouter.GetSelectCustomerList(db, param).GetJsonByObj(), true);
        }

        public void GetSelectCustomerListChecked()
        {
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var customerDal = SyncFactory.GetCustomer2(LoginUser.getLoginShopId.ToString());

            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            var parentId = WebHelper.GetRequestParam("parentId");
            var keywrod = WebHelper.GetRequestParam("keywrod");
            // The checked customer list comes from RaldalinDal, paged and filtered by keyword for
            // the config's shop.
            WebHelper.ResponseWrite(new RaldalinDal().GetRaldalinSyncCustomerList(db, cfg.shopID, pageIndex, pageSize, keywrod).GetJsonByObj(), true);
        }

        public void AddRaldalinSyncCustomer()
        {
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var pId = WebHelper.GetRequestParam("pId");
            // Adds one customer id to the sync selection through CustomerMemberRouter with the
            // current config and returns its result.
            WebHelper.ResponseWrite(new
            {
                result =
                    CustomerMemberRouter.AddRaldalinSyncCustomer(db, cfg, pId)
            }.GetJsonByObj(), true);
        }

        public void DeleteRaldalinSyncCustomer()
        {
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var pId = WebHelper.GetRequestParam("pId");
            WebHelper.ResponseWrite(new
            {
                result =
                    new RaldalinDal().DeleteRaldalinSyncCustomer(db, cfg.shopID, pId)
            }.GetJsonByObj(), true);
        }

        public void DownloadBatchNo()
        {
            var erpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var wmsDal = SyncFactory.GetWMS(shopId.ToString());
            var dal = new RaldalinDal();
            var cfg = dal.GetRaldalinConfig(db, shopId.ToString());
            // Sends batch numbers for one ERP product number through the shop's WMS DAL with the
            // stored config. The response is true once the call returns.
            wmsDal.ToEcShopGoodsBatchNo(db, shopId, cfg, new List<string>() { erpProductNo });
            write(true);
        }

        /// <summary>
        /// 商品字段生成列表
        /// </summary>
        public void GetSyncedProductCustomField()
        {
            // Lists custom-field log rows for products, with their sync state and the configured
            // custom fields.
            var keyword = WebHelper.GetRequestParam("keyword");
            var relationsType = WebHelper.GetRequestParam("selectType");
            var erpProductId = WebHelper.GetRequestParam("erpProductId");
            var parID = WebHelper.GetRequestParam("parID");
            var syncState = WebHelper.GetRequestParam("syncState");
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(15);
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var productDal = SyncFactory.GetProduct(shopId.ToString());
            var param = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    { "keyword",keyword },
                    {"erpProductId", erpProductId},
                    {"selectType", relationsType},
                    {"parID", parID },
                    {"syncState", syncState },
                }
            };
            // The DAL fills param.rowCount, which the response uses for total and page count.
            var list = productDal.GetProductCustomFieldLogList(db, param);
            // GetSettingCustomFieldList throws when no custom fields are configured, so this
            // action fails instead of returning an empty list.
            var customFieldItems = GetSettingCustomFieldList();
            bool isSyncGoodsBatchNo = false;
            // Cleared before RemoveGoodsBatchNo so the property reflects only this call's
            // batch-number setting.
            raldalinToEcShop = null;
            RemoveGoodsBatchNo(shopId, db, customFieldItems, out isSyncGoodsBatchNo);
            write(new
            {
                pageSize,
                total = param.rowCount,
                pageCount = pageHelper.getPageCount(param.rowCount, pageSize),
                ErpProductList = list,
                isSyncProduct = (GetRaldalinConfig().isSyncProduct > 0),
                isSyncGoodsBatchNo,
                customFieldItems
            }
            );
        }

        /// <summary>
        /// Holds the parsed batch-number setting that RemoveGoodsBatchNo found. SetProductExtAttr
        /// uses it to carry the batch-number field forward from the existing log.
        /// </summary>
        RaldalinToEcShopGoodsBatchNo raldalinToEcShop { get; set; }
        /// <summary>
        /// Only mall type 17 is affected. The goods batch-number extension config names a product
        /// custom field; that field is removed from customFieldItems in place, and
        /// isSyncGoodsBatchNo becomes true. A missing config, an empty value or JSON that parses to
        /// null leaves the list untouched and the flag false.
        /// </summary>
        private void RemoveGoodsBatchNo(int shopId, IDataBase db,
            List<CustomFieldItem> customFieldItems, out bool isSyncGoodsBatchNo)
        {
            isSyncGoodsBatchNo = false;
            if (LoginUser.GetLoginShop.EcshopType == 17)
            {
                var dal = new RaldalinDal();
                var config = dal.GetRaldalinConfig(db, shopId.ToString());
                // 默认查出的自定义字段中要移除上传批次号的字段
                var goodsBatchNo = $"{EnumIdentification.GoodsBatchNo}";
                var raldalinExtConfig = config.ExtInfo.Find(p => p.KeyWord == goodsBatchNo);
                if (raldalinExtConfig == null || raldalinExtConfig.KeyValue.IsNullOrEmpty()) return;
                raldalinToEcShop = raldalinExtConfig.KeyValue.ParseFormJson<RaldalinToEcShopGoodsBatchNo>();
                if (raldalinToEcShop == null) return;
                var removeField =
                    customFieldItems.Find(p => p.Name == raldalinToEcShop.ProductCustomField);
                if (removeField != null && !removeField.Name.IsNullOrEmpty())
                {
                    customFieldItems.Remove(removeField);
                    isSyncGoodsBatchNo = true;
                }
            }
        }

        /// <summary>
        /// 同步单条商品自定义字段
        /// </summary>
        public void SyncSingleProductCustomField()
        {
            // model is one custom-field log row sent as JSON. A failed set throws; success writes
            // true.
            var model = WebHelper.GetRequestParam("model").ParseFormJson<RaldalinProductCustomFieldLog>();
            if (model == null) throw new Exception("未选择同步商品");
            var selectList = GetSettingCustomFieldList();
            if (!SetSyncSingleProductCustomField(model, selectList))
                throw new Exception("商品的自定义字段设置失败");
            write(true);
        }

        /// <summary>
        /// 批量设置商品自定义字段
        /// </summary>
        public void SyncBatchProductCustomField()
        {
            // Processes every row independently and counts successes and failures.
            var list = WebHelper.GetRequestParam("list").ParseFormJson<List<RaldalinProductCustomFieldLog>>();
            if (list == null || !list.Any()) throw new Exception("没有可同步商品");
            var selectList = GetSettingCustomFieldList();
            int sucess = 0, fail = 0;
            foreach (var item in list)
            {
                try
                {
                    // Rows already set from mall data count as failures and are skipped without
                    // any API call.
                    if (item.SyncState == (int)EnumProductCustomFiledAction.SetByEcShopData)
                    {
                        fail++;
                        continue;
                    }
                    // A false result throws into the catch, so it counts once as a failure. A true
                    // result counts as success only when the row's ErrorMsg is blank. For three
                    // rows (one mall-data, one failing, one clean), the response is sucess 1 and
                    // fail 2.
                    if (!SetSyncSingleProductCustomField(item, selectList))
                        throw new Exception("商品的自定义字段设置失败");
                    if (string.IsNullOrWhiteSpace(item.ErrorMsg))
                        sucess++;
                    else
                        fail++;
                }
                catch (Exception)
                {
                    fail++;
                }
            }
            var result = new { sucess, fail };
            write(result);
        }

        /// <summary>
        /// 重置商品设置为未设置的商品
        /// </summary>
        public void ResetAllProdcutCustomField()
        {
            // syncState is nullable and passed through to the delete as its filter.
            int? syncState = WebHelper.GetRequestParam("syncState").ToInt32();
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var dal = new RaldalinProductCustomFieldLogDal();
            var result = dal.DeleteProductCustomFieldLog(db, shopId,syncState);
            write(result);
        }

        /// <summary>
        /// 获取设置的自定义字段
        /// </summary>
        private List<CustomFieldItem> GetSettingCustomFieldList()
        {
            // The configured fields are a string under the CustomFields extension key. Fields
            // defined by RaldalinModuleXMLHelper are kept when their Code occurs in that string,
            // and either side being empty throws.
            var customFields = GetRaldalinConfig().ExtInfo?.Find(i => i.KeyWord == "CustomFields")?.KeyValue;
            //获取设置的自定义字段
            var settingCustomFieldItems = RaldalinModuleXMLHelper.Instance().customFieldList;
            if (string.IsNullOrWhiteSpace(customFields) || settingCustomFieldItems == null || !settingCustomFieldItems.Any())
                throw new Exception("自定义字段配置为空");
            var selectList = settingCustomFieldItems.Where(i => customFields.Contains(i.Code))?.ToList();
            return selectList;
        }

        /// <summary>
        /// 设置商品自定义字段，并记录设置日志，返回设置结果
        /// </summary>
        /// <param name="model"></param>
        /// <param name="selectList"></param>
        private bool SetSyncSingleProductCustomField(RaldalinProductCustomFieldLog model, List<CustomFieldItem> selectList)
        {
            // The relation carries only ERP identity and is used for the log row.
            var relation = new RaldalinProductRelations()
            {
                ErpProductID = model.ErpProductId,
                ErpProductNo = model.ErpProductNo,
                ErpProductName = model.ErpProductName
            };
            List<NameValue> item = null;
            // With no selected fields, item stays null and the API receives null attrs.
            if (selectList != null && selectList.Any())
            {
                item = new List<NameValue>();
                var shopid = LoginUser.getLoginShopId;
                var db = MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());

                // For type 17, the batch-number field is removed from the selected fields here,
                // before any values are read, and raldalinToEcShop is refreshed for
                // SetProductExtAttr.
                raldalinToEcShop = null;
                bool isSyncGoodsBatchNo;
                RemoveGoodsBatchNo(shopid, db, selectList, out isSyncGoodsBatchNo);

                var productDal = SyncFactory.GetProduct(shopid.ToString());
                // Reads the ERP values for this one product; if no row has its id, the method
                // throws.
                var erpProductList = productDal.GetERPCustomFieldList(db, new List<string>
                    {
                        model.ErpProductId
                    }, shopid)
                    ?.FirstOrDefault(i => i.ErpProductId == model.ErpProductId);
                if (erpProductList == null)
                    throw new Exception("ERP商品不存在");
                // Reflection over ERPCustomField picks the properties whose names equal a selected
                // Code. Each becomes a pair of the field's display Name and the property value as
                // text, with null staying null.
                var typeProperty = typeof(ERPCustomField).GetProperties();
                var selectCustomField = selectList.Select(i => i.Code)?.ToList();
                foreach (var propInfo in typeProperty)
                {
                    if (selectCustomField.Contains(propInfo.Name))
                    {
                        var val = propInfo.GetValue(erpProductList, null)?.ToString();
                        var name = selectList.FirstOrDefault(i => i.Code == propInfo.Name)?.Name;
                        item.Add(new NameValue() { name = name, value = val });
                    }
                }
                // Extra columns outside the fixed properties are added by GetOtherColumnInfo.
                var otherColumn = erpProductList.OtherColumn;
                if (otherColumn != null && otherColumn.Any())
                    GetOtherColumnInfo(db, productDal, item, selectList, otherColumn);
            }
            // For rows previously set from ERP data, the stored names and values are compared with
            // the fresh ones. When the joined distinct names match exactly and every stored value
            // is unchanged, nothing is sent and true is returned.
            if (model.SyncState == (int)EnumProductCustomFiledAction.SetByErpData)
            {
                var blackData = model.CustomFields.ParseFormJson<List<NameValue>>() ?? new List<NameValue>();
                //二次校验是否真正需要取消重置,用于重置过滤之后，再点单个同步的情况
                var customNot = blackData?.Select(i => i.name)?.Distinct()?.ToJoinString(',');
                var selectNot = selectList.Select(i => i.Name)?.Distinct()?.ToJoinString(',');
                var isEqualValue = CompareCustomValueIsEqually(blackData, item);
                if ((customNot == selectNot) && isEqualValue)
                    return true;
            }
            // Otherwise the attributes go to this row's mall product through SetProductExtAttr,
            // which also writes the log.
            var param = new ParamSetExtAttr
            {
                productId = model.EcShopProductId,
                attrs = item,
            };
            return SetProductExtAttr(param, relation);
        }

        /// <summary>
        /// 检测ERP中相同的自定义字段在商城中的数据值是否一致
        /// </summary>
        /// <param name="custom">手工匹配的结果黑名单</param>
        /// <param name="newCustom">上传的最新</param>
        /// <returns></returns>
        private bool CompareCustomValueIsEqually(List<NameValue> custom, List<NameValue> newCustom)
        {
            // Returns false at the first stored name whose value differs from the new list; a name
            // absent from the new list compares as null. An empty stored list returns true.
            var flag = true;
            foreach (var item in custom)
            {
                var value = newCustom.Find(x => x.name == item.name)?.value;
                if (value != item.value)
                {
                    flag = false;
                    break;
                }
            }
            return flag;
        }
        private void GetOtherColumnInfo(IDataBase db, IProduct productDal, List<NameValue> nameValList, List<CustomFieldItem> selectList, Dictionary<string, object> dic)
        {
            // The DAL's display-name dictionary maps a field name to the label that is written;
            // with no entry, the field name itself is used.
            var erpKeyValue = productDal.GetCustomFieldDisplayNameDic(db);
            foreach (var item in dic)
            {
                // A column is skipped when no selected field has that Code, or when a pair with
                // the same name already exists, so fixed properties win over extra columns. Null
                // values become empty strings.
                var v = selectList.FirstOrDefault(p => p.Code == item.Key);
                var name = v?.Name;
                if (string.IsNullOrEmpty(name))
                    continue;
                var nv = nameValList.Find(x => x.name != null && x.name == name);
                if (nv != null)
                    continue;

                string cName = null;
                erpKeyValue?.TryGetValue(name, out cName);
                nameValList.Add(new NameValue { name = cName ?? name, value = item.Value?.ToString() ?? "" });
            }
        }
        /// <summary>
        /// 批量设置指定商品的扩展属性(自定义字段)
        /// </summary>
        /// <param name="model"></param>
        /// <param name="relation"></param>
        /// <returns></returns>
        private bool SetProductExtAttr(ParamSetExtAttr model, RaldalinProductRelations relation)
        {
            var shopID = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopID.ToString());
            var logDal = new RaldalinProductCustomFieldLogDal();
            var Json = model.attrs?.GetJsonByObj();
            // Values of the business-scope field are converted from scope names to mall scope ids
            // before sending.
            foreach (var item in model.attrs)
            {
                if (item.name == "经营范围")
                {
                    item.value = getReplecScope(item.value);
                }
            }
            // The log row is prepared before the call so both outcomes are saved: success sets
            // SyncState to SetByErpData, and failure stores the message in ErrorMsg.
            var log = new RaldalinProductCustomFieldLog
            {
                ShopId = shopID,
                ErpProductId = relation.ErpProductID,
                ErpProductNo = relation.ErpProductNo,
                ErpProductName = relation.ErpProductName,
                CustomFields = model.attrs?.GetJsonByObj()
            };
            try
            {
                // A null result, a null inner result and mall state 0 all count as failure, using
                // the mall or API message when present.
                var apiResult = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId).SetExtAttr(model);
                if (apiResult == null || apiResult.result == null)
                    throw new Exception(apiResult?.message ?? "开放接口请求错误");
                if (apiResult.result.state == 0)
                    throw new Exception(apiResult.result.msg ?? "商城接口未知错误");
                log.SyncState = (int)EnumProductCustomFiledAction.SetByErpData;
            }
            catch (Exception ex)
            {
                new LogHelper().WriteTraceLog(ex);
                log.ErrorMsg = ex.Message;
            }

            // When a batch-number setting is active, the field of that name is copied from the
            // existing log of this ERP product into attrs. This happens after the API call, so the
            // field is kept only in the saved log.
            if (raldalinToEcShop != null)
            {
                var historyRecord = logDal.GetIdByErpProductId(db, shopID, log.ErpProductId);
                if (historyRecord != null && historyRecord.Id > 0)
                {
                    var val = historyRecord.CustomFields.ParseFormJson<List<NameValue>>()
                        .Find(p => p.name == raldalinToEcShop.ProductCustomField);
                    if (val != null) model.attrs.Add(val);
                }
            }
            log.CustomFields = model.attrs.GetJsonByObj();
            // The log is saved with the final attrs, and the save result, not the API outcome, is
            // what callers receive.
            return logDal.SaveProductCustomFieldLog(db, log);
        }

        /// <summary>
        /// Turns a comma list of scope names into a comma list of mall scope ids by matching
        /// trimmed names, dropping unknown names. With scopes A→3 and B→7, the input A,C becomes 3.
        /// Empty input or no scope list gives an empty string.
        /// </summary>
        private string getReplecScope(string scopeInfo)
        {
            if (string.IsNullOrEmpty(scopeInfo))
            {
                return "";
            }
            var nameLst = scopeInfo.Split(',');
            var tempLst = GetEcshopScope();
            if (tempLst == null || tempLst.Count == 0)
            {
                return "";
            }
            var result = "";
            foreach (var temp in nameLst)
            {
                var f = tempLst.Find(x => x.Name.Trim() == temp);
                if (f != null)
                {
                    result += f.Id + ",";
                }
            }
            return result.TrimEnd(',');
        }

        public List<GetScopeListItemResult> GetEcshopScope()
        {
            // Returns null when scope upload is off. Otherwise the full scope list is fetched once
            // and stored in the session under scope, and later calls in the same session reuse it.
            if (!GetIsUploadScope()) return null;
            if (HttpContext.Current.Session["scope"] != null)
            {
                return (List<GetScopeListItemResult>)(HttpContext.Current.Session["scope"]);
            }
            else
            {
                var apiResult = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken,
                   LoginUser.getLoginShopId).StoreGetScopeAllList();
                HttpContext.Current.Session["scope"] = apiResult.result.scope;
                return apiResult.result.scope;
            }
        }

        /// <summary>
        /// 判断是否需要上传经营范围
        /// </summary>
        public void CheckIsUploadScope()
        {
            var result = GetIsUploadScope();
            write(result ? 1 : 0);
        }
        protected bool GetIsUploadScope()
        {
            // Only the exact setting value 1 enables scope upload.
            var isUploadScope = RaldalinModuleXMLHelper.Instance().GetSetItemValue("UploadScope");
            return isUploadScope == "1";
        }


        /// <summary>
        /// 获取全部商城SKUId数
        /// </summary>
        public void GetAllEcShopSkuId()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var iproduct = SyncFactory.GetProduct(shopId.ToString());
            // The old cached id list is removed first, so an empty result leaves no stale list
            // behind.
            CacheSQLiteHelper.Instance.Delete(shopId, ALLECSHOPSKUIDCACHEKEY);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(500);
            var skuIds = iproduct.GetAllEcShopSkuId(db, shopId);
            if (skuIds == null || !skuIds.Any())
            {
                write(new { count = 0, total = 0 });
                return;
            }
            CacheSQLiteHelper.Instance.Set(shopId, ALLECSHOPSKUIDCACHEKEY, skuIds);

            var total = skuIds.Count;
            // Returns the id count and the number of pages of pageSize: 1234 ids with pageSize 500
            // give total 3. pageSize must not be 0.
            write(new { count = total, total = total % pageSize == 0 ? total / pageSize : total / pageSize + 1 });
        }

        /// <summary>
        /// 获取已经删除的skuId列表
        /// </summary>
        public void GetDeletedSkuIdList()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            var deleteProductSync = new SyncGetEcDeleteProduct(cfg);
            var skuIds = CacheSQLiteHelper.Instance.Get<List<int>>(shopId, ALLECSHOPSKUIDCACHEKEY);
            if (skuIds == null || !skuIds.Any())
            {
                writeError(-1, "没有货品需要检查");
                return;
            }

            var pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt32IfNull(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(500);
            // Checks one page of cached ids against the mall. With 1234 ids and pageSize 500, page
            // 3 checks the last 234.
            var thisCheckSkuIds = skuIds.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
            if (thisCheckSkuIds == null || !thisCheckSkuIds.Any())
            {
                write(new { deletecount = 0, count = 0 });
                return;
            }

            var doDeleteIds = deleteProductSync.GetDeletedSkuIdList(db, thisCheckSkuIds, cfg);
            // Deleted ids found on this page are added to the running list in the cache, which
            // persists between the paging requests.
            var allDeleteIds = CacheSQLiteHelper.Instance.Get<List<int>>(shopId, ECSHOPDELETEDSKUIDCACHEKEY) ?? new List<int>();
            if (doDeleteIds != null && doDeleteIds.Any())
            {
                allDeleteIds.AddRange(doDeleteIds);
            }
            CacheSQLiteHelper.Instance.Set(shopId, ECSHOPDELETEDSKUIDCACHEKEY, allDeleteIds);

            //本次检查的数量 - 已删除的skuid数量
            var checkedCount = thisCheckSkuIds.Except(doDeleteIds ?? new List<int>()).Count();
            var pageCount = skuIds.Count % pageSize == 0 ? skuIds.Count / pageSize : skuIds.Count / pageSize + 1;
            // On the last page or beyond, all collected deleted ids are logically removed from the
            // relations in one call, and the running list is deleted so a new scan starts clean.
            if (pageIndex >= pageCount && allDeleteIds.Any())
            {
                SyncFactory.GetProduct(shopId.ToString()).LogicDeleteRaldalinProductRelationByEcShopSkuId(db, shopId, allDeleteIds);
                CacheSQLiteHelper.Instance.Delete(shopId, ECSHOPDELETEDSKUIDCACHEKEY);
            }
            // The response pairs deletecount with the ids still present: 500 checked with 20
            // deleted gives deletecount 20 and count 480.
            if (doDeleteIds == null || !doDeleteIds.Any())
            {
                write(new { deletecount = 0, count = thisCheckSkuIds.Count });
                return;
            }
            write(new { deletecount = doDeleteIds.Count, count = checkedCount });

        }
        /// <summary>
        /// 逻辑删除已匹配的商品规格
        /// </summary>
        public void LogicDeleteRaldalinProductRelationByEcShopSkuId()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var iproduct = SyncFactory.GetProduct(shopId.ToString());
            write(true);
        }

        /// <summary>
        /// 根据ERP的删除状态逻辑删除已匹配记录
        /// </summary>
        private void DeleteRaldalinProductRelationByErpIsDelete()
        {
            // The shop id is read on the request thread. A background task then fetches the ERP's
            // deleted products and marks each one through DeleteProductSuccess.
            var shopId = LoginUser.getLoginShopId;
            ThreadHelper.StartNew(() =>
            {
                var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
                var dal = new RaldalinDal();
                var cfg = dal.GetRaldalinConfig(db, shopId.ToString());
                var sd = SyncFactory.GetProduct(shopId.ToString()).GetDeleteProduct(db, shopId, 0);
                foreach (var item in sd)
                {
                    dal.DeleteProductSuccess(db, item, cfg);
                }
            });
        }

        /// <summary>
        /// 获取ERP目录
        /// </summary>
        public void GetErpProductByCatalog()
        {
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            string parId = WebHelper.GetRequestParam("parId");
            // onlySibling defaults to true and is sent as 1 or 0. RelationsType is fixed at 1,
            // ParID filters by parent, and the response's pageCount echoes the requested page
            // index.
            var onlySibling = WebHelper.GetRequestParam("onlySibling").ToBoolean(true);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(20);


            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var op = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            var shopId = LoginUser.getLoginShopId;
            var query = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    { "ParID", parId },
                    { "RelationsType", "1" },
                    {"OnlySibling", onlySibling.ToIntByBoolean().ToString() }
                }
            };
            var result = op.GetRaldalinProductRelationsByProc(db, query);
            write(new
            {
                pageSize,
                pageCount = pageIndex,
                total = query.rowCount,
                RaldalinProductRelationsList = result,
            });
        }

        /// <summary>
        /// 目录上传
        /// </summary>
        public void UploadCatalog()
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The whole ERP product category list is sent in one BatchAddCategory call as JSON
            // under data. An empty list and a failed call both throw ApiException.
            var list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetPTypeCategory(db);
            if (list == null || list.Count == 0)
            {
                throw new ApiException("商品目录为空");
            }
            var dic = new Dictionary<string, string>();
            dic["data"] = list.GetJsonByObj();
            var result = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.getInfo.AccessToken, LoginUser.getLoginShopId).BatchAddCategory(dic);

            if (result == null || result.code != 0)
            {
                throw new ApiException(result?.message ?? "上传商品目录失败");
            }
            write(true);
        }

        public void SetProductCatalog()
        {
            var models = WebHelper.GetRequestParam("pList")?.ParseFormJson<List<RaldalinProductRelations>>();
            var categoryId = WebHelper.GetRequestParam("categoryId");
            if (models == null || !models.Any()) throw new ApiException("无商品数据");
            if (string.IsNullOrEmpty(categoryId)) throw new ApiException("分类Id为空");
            // Mall product ids are de-duplicated, and ids that are empty or parse to 0 are
            // removed. If none remain, the products are reported as unmatched.
            var ecShopProductIds = models.Select(i => i.EcShopProductID).Distinct().ToList();
            ecShopProductIds.RemoveAll(i => i.ToInt32IfNullOrEmpty(0) == 0);
            if (!ecShopProductIds.Any()) throw new ApiException("商品未匹配");
            var dic = new Dictionary<string, string>()
            {
                ["productIDs"] = ecShopProductIds.ToJoinString(','),
                ["categoryId"] = categoryId
            };
            var res = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.getInfo.AccessToken, LoginUser.getLoginShopId).SetEcProductCatalog(dic);
            // Two layers are checked: first the service response (code, message, result), then the
            // mall's own Code 200 and Success flag.
            if (res == null || res.code != 0 || !string.IsNullOrWhiteSpace(res.message) || res.result == null)
            {
                throw new ApiException(res?.message ?? "服务端接口：设置商城商品到指定目录出错");
            }
            if (res.result.Code != "200" || !res.result.Success.ToBool())
                throw new ApiException(res.result.Message ?? "商城接口：设置商城商品到指定目录出错");
            // count reports every submitted row, including duplicates and unmatched rows, and
            // countErr is 0 whenever nothing threw.
            var resultData = new
            {
                count = models.Count,
                countErr = 0
            };
            write(resultData);
        }


        public void UploadErpProduct()
        {
            var list = WebHelper.GetRequestParam("EcShopProductList")?.ParseFormJson<List<RaldalinEcShopOriginalProduct>>();
            if (list == null || !list.Any())
                throw new ApiException("当前页数据为空");
            var cfg = GetRaldalinConfig();
            var shopID = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var op = SyncFactory.GetProduct(shopID.ToString());

            var addList = new List<RaldalinEcShopOriginalProduct>();
            var errorList = new List<RaldalinEcShopOriginalProductDetailViewModel>();
            // The raw products are saved first. A failed save turns every product into an error
            // row, and nothing is pushed to the ERP.
            var flag = op.SaveEcShopOriginalProduct(db, list);
            if (!flag)
            {
                list.ForEach(i =>
                {
                    var model = new RaldalinEcShopOriginalProductDetailViewModel
                    {
                        EcShopProductId = i.EcShopProductId,
                        EcShopProductNo = i.EcShopProductNo,
                        EcShopProductName = i.EcShopProductName,
                        Message = "保存商城原始数据失败"
                    };
                    errorList.Add(model);
                });
            }
            else
            {
                addList = list;
            }
            if (addList.Any())
            {
                // PushToERP returns one error row per failed SKU.
                errorList = PushToERP(db, op, cfg, addList);
            }
            int errCount = 0;
            //写入excel
            if (errorList.Any())
            {
                ExportHelper<RaldalinEcShopOriginalProductDetailViewModel>.Instance.SaveErrorList(shopID, _exportResultUploadErpCacheKey, HttpContext.Current,
                errorList, _buildErrorExcel);
                // Errors are written to an Excel file under the upload cache key, and the failure
                // count is the number of distinct mall products. Five products with two failing
                // SKUs in one product give count 4 and countErr 1.
                errCount = errorList.GroupBy(i => i.EcShopProductId).Count();
            }
            var result = new
            {
                count = list.Count - errCount,
                countErr = errCount
            };

            write(result);
        }

        private List<RaldalinEcShopOriginalProductDetailViewModel> PushToERP(IDataBase db, IProduct productDal, RaldalinConfig cfg, List<RaldalinEcShopOriginalProduct> addList)
        {
            if (addList == null || !addList.Any())
                return null;
            var errorList = new List<RaldalinEcShopOriginalProductDetailViewModel>();
            for (int j = 0; j < addList.Count; j++)
            {
                var item = addList[j];
                // OriginalInfo holds the product JSON saved earlier. Rows that fail to parse or
                // have no SKUs are skipped and produce no error row.
                var model = item.OriginalInfo.ParseFormJson<Product>();

                if (model == null || model.skuList == null || !model.skuList.Any())
                    continue;
                var list = AddErpProductbyEcShopSku(db, productDal, cfg, item, model);
                errorList.AddRange(list);
            }
            return errorList;
        }

        /// <summary>
        /// 根据商城的sku推送商品信息到ERP
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productDal"></param>
        /// <param name="cfg"></param>
        /// <param name="item">商城原始商品</param>
        /// <param name="ecShopProdeuct">商城商品数据</param>
        /// <returns></returns>
        private List<RaldalinEcShopOriginalProductDetailViewModel> AddErpProductbyEcShopSku(IDataBase db, IProduct productDal, RaldalinConfig cfg, RaldalinEcShopOriginalProduct item, Product ecShopProdeuct)
        {
            // Each SKU is added on its own, so one failure does not stop the rest.
            var skus = ecShopProdeuct.skuList;
            //主商品的单位列表
            var units = ecShopProdeuct.units;
            var errorList = new List<RaldalinEcShopOriginalProductDetailViewModel>();
            foreach (var sku in skus)
            {
                try
                {
                    //从主商品上拷贝单位条码和销售包装
                    sku.units = units;
                    // Units and packaging come from the parent product and are copied onto each
                    // SKU before AddProduct, which works on SKUs.
                    sku.packageSpec = ecShopProdeuct.packageSpec;
                    var r = productDal.AddProduct(db, cfg, sku);
                    if (!r.IsSuccess)
                    {
                        throw new Exception(r.message ?? "推送商城商品到ERP关系表失败");
                    }
                }
                catch (Exception e)
                {
                    // The error row copies the matching stored SKU detail when one exists, else
                    // falls back to product-level fields, and always carries the exception
                    // message.
                    var detail = item.EcShopSkuList?.Find(s => s.EcShopSkuId == sku.skuID);
                    var model = detail == null ?
                        new RaldalinEcShopOriginalProductDetailViewModel
                        {
                            EcShopProductId = item.EcShopProductId,
                            EcShopProductNo = item.EcShopProductNo,
                            EcShopProductName = item.EcShopProductName,
                        } : detail.Copy<RaldalinEcShopOriginalProductDetailViewModel>();
                    model.Message = e.Message;
                    errorList.Add(model);
                }
            }
            return errorList;
        }

        /// <summary>
        /// 构造推送商品到ERP的错误数据excel
        /// </summary>
        /// <param name="filePath">excel导出 文件物理路径</param>
        /// <param name="list"></param>
        /// <returns></returns>
        private ExcelData _buildErrorExcel(string filePath, List<RaldalinEcShopOriginalProductDetailViewModel> list)
        {
            // Path-first overload, with the signature SaveErrorList takes as a delegate. It writes
            // product and SKU columns instead of owner columns.
            ExcelData returnData = new ExcelData();
            if (list == null || !list.Any())
            {
                return returnData;
            }

            returnData.filePath = filePath;
            returnData.sheetName = "匹配失败商品信息";
            returnData.RowHead = new List<string> { "商城商品编号", "商城商品名称", "商城货品编号", "商城货品名称", "规格", "失败原因" };
            returnData.RowData = list.Select(i => new List<string>
            {
                i.EcShopProductNo,
                i.EcShopProductName,
                i.EcShopSkuNo,
                i.EcShopSkuName,
                i.Specification,
                i.Message
            }).ToList();
            return returnData;
        }

        /// <summary>
        ///     获取导入导入商品到ERP 导出匹配结果
        /// </summary>
        public void GetUploadErpProductExportResult()
        {
            // Returns the upload error-export entry so the page can offer the download or show its
            // state.
            var exportResult = ExportHelper.Instance.GetExportResult<ExportResult>(LoginUser.getLoginShopId, _exportResultUploadErpCacheKey);
            write(exportResult);
        }

        /// <summary>
        ///     删除导入导入商品到ERP 结果
        /// </summary>
        public void DeleteUploadErpExportFile()
        {
            var shopId = LoginUser.getLoginShopId;
            // Unlike the other delete actions, this one writes true whether or not an entry
            // existed.
            var cache = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, _exportResultUploadErpCacheKey);
            if (cache != null)
            {
                //删除原先的文件
                ExportHelper.Instance.DeleteExportFile(cache.PhysicsPath);
                cache.PhysicsPath = null;
                cache.DownLoadFileUrl = null;
                cache.State = ExportStateType.NoneState;
                ExportHelper.Instance.SetExportResult(shopId, _exportResultUploadErpCacheKey, cache);
            }
            write(true);
        }

        /// <summary>
        /// 获取货品信息
        /// </summary>
        public void GetProductBySkuIds()
        {
            var result = new List<RaldalinProductRelations>();
            // skuIds is a JSON array of strings. An empty or missing array returns an empty list
            // without touching the database.
            var ids = WebHelper.GetRequestParam("skuIds").ParseFormJson<List<string>>();
            if (ids == null || !ids.Any())
            {
                write(result);
                return;
            }
            int shopID = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RaldalinDal();
            result = dal.GetProductBySkuIds(db, shopID, ids);
            write(result);
        }

        public void GetEcShopOriginalProduct()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = SyncFactory.GetProduct(shopId.ToString());

            // keyword is trimmed before it goes on the query.
            var keyword = WebHelper.GetRequestParam("keyword").Trim();

            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(15);
            var query = new QueryPageParam
            {
                shopId = shopId,
                keyword = keyword,
                pageIndex = pageIndex,
                pageSize = pageSize
            };
            // A null model from the DAL is reported as an ApiException.
            var resultModel = dal.GetEcShopOriginalProductList(db, query);
            if (resultModel == null)
            {
                throw new ApiException("获取商品信息失败");
            }
            write(resultModel);
        }

        public void GetEcShopOriginalProductDetail()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = SyncFactory.GetProduct(shopId.ToString());
            var EcShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            var EcShopSkuName = WebHelper.GetRequestParam("EcShopSkuName");
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(15);

            // SKU number and name filters go in dicWhere, and paging goes on the query.
            var query = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>()
                {
                    {"EcShopSkuNo", EcShopSkuNo },
                    {"EcShopSkuName", EcShopSkuName },
                }
            };
            var resultModel = dal.GetEcShopOriginalProductDetailList(db, query);
            if (resultModel == null)
            {
                throw new ApiException("获取货品信息失败");
            }
            write(resultModel);
        }

        /// <summary>
        /// API取商品信息 并转换为原始商品信息结果返回
        /// </summary>
        public void GetEcShopProductByApi()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = SyncFactory.GetProduct(shopId.ToString());
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);
            var EcShopProductId = WebHelper.GetRequestParam("EcShopProductId");
            string appSecret = LoginUser.getInfo.appsercet;
            string accessToken = LoginUser.AccessToken;
            // Credentials go into dicWhere so GetEcShopProductList takes them from there. The mall
            // product id is added only when it is given.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("appSecret", appSecret);
            dicWhere.Add("accessToken", accessToken);

            if (!string.IsNullOrWhiteSpace(EcShopProductId))
            {
                dicWhere.Add("productId", EcShopProductId);
            }

            var query = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            // A null result from GetEcShopProductList, or a missing inner result, throws with the
            // API message when one exists.
            var result = GetEcShopProductList(query);
            if (result == null || result.result == null)
                throw new ApiException(result?.message ?? "获取商品信息失败");
            var list = result.result.productsList;
            // Each API product becomes a RaldalinEcShopOriginalProduct with its whole record kept
            // as JSON in OriginalInfo, which PushToERP later parses. SKU rows take the product
            // number and name from the parent, and the specification goes through
            // SyncTool.GetEcShopSpecification.
            var resultModel = new PageResult<List<RaldalinEcShopOriginalProduct>>
            {
                rowCount = result.result.total.ToInt32IfNullOrEmpty(0),
                pageCount = result.result.pageCount.ToInt32IfNullOrEmpty(0),
                pageSize = pageSize,
                data = list?.Select(i => new RaldalinEcShopOriginalProduct()
                {
                    ShopId = shopId,
                    EcShopProductId = i.productID,
                    EcShopProductNo = i.productNo,
                    EcShopProductName = i.productName,
                    OriginalInfo = i.GetJsonByObj(),
                    EcShopSkuList = i.skuList?.Select(j => new RaldalinEcShopOriginalProductDetail()
                    {
                        ShopId = shopId,
                        EcShopProductId = j.productID,
                        EcShopProductNo = i.productNo,
                        EcShopProductName = i.productName,
                        EcShopSkuId = j.skuID,
                        EcShopSkuNo = j.skuNo,
                        EcShopSkuName = j.skuName,
                        Specification = SyncTool.GetEcShopSpecification(j.specification),
                        OwnerId = j.ownerID,
                        OwnerNo = j.ownerNo,
                        OwnerName = j.ownerName
                    }).ToList()
                }).ToList()
            };
            write(resultModel);
        }

        /// <summary>
        /// 保存json原始数据信息
        /// </summary>
        public void SaveEcShopOriginalProduct()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = SyncFactory.GetProduct(shopId.ToString());
            var EcShopProductList = WebHelper.GetRequestParam("EcShopProductList").ParseFormJson<List<RaldalinEcShopOriginalProduct>>();
            if (EcShopProductList == null || !EcShopProductList.Any())
                throw new ApiException("商城商品集合为空");
            // The counts are all or nothing: every row counts as saved, or every row counts as
            // failed.
            var result = dal.SaveEcShopOriginalProduct(db, EcShopProductList);
            var resultData = new
            {
                count = result ? EcShopProductList.Count : 0,
                countErr = !result ? EcShopProductList.Count : 0
            };
            write(resultData);
        }

        /// <summary>
        /// 根据skuid上传商品至中台
        /// </summary>
        public void downloadProductBySkuId()
        {
            var skuId = WebHelper.GetRequestParam("skuid");
            var cfg = GetRaldalinConfig();
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var sdkApi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            // The SKU is fetched first, then its product, to obtain the product's unit list. A
            // null unit list becomes an empty list.
            var skuResult = sdkApi.GetSkuById(skuId);
            if (skuResult == null)
            {
                throw new ApiException("货品已不存在");
            }
            var productResult = sdkApi.GetProductByProductId(skuResult.productID);

            if (productResult == null)
            {
                throw new ApiException("商品信息已不存在");
            }
            var skuData = skuResult.Copy<Sku>();
            skuData.units = productResult.units ?? new List<Unit>();
            // The SKU is added through the logged-in shop's product DAL, and a failed add throws
            // with its message.
            var result = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString())
                .AddProduct(db, cfg, skuData);
            if (!result.IsSuccess)
            {
                throw new ApiException(result.message);
            }
            write(result);
        }

        /// <summary>
        /// 获取中台停用的商品
        /// </summary>
        public void GetErpStopProduct()
        {
            var shopID = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var productDal = SyncFactory.GetProduct(shopID.ToString());

            int pageCurrent = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(20);
            int? multiDbId =
                WebHelper.GetRequestParam("multiDbId").ToInt32();
            // Fixed filters ask for stopped products with RelationsType 1 and isShowStop true;
            // only paging and multiDbId come from the request.
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopState", "IsStop");
            dicWhere.Add("isShowStop", "true");
            dicWhere.Add("RelationsType", "1");
            var query = new QueryPageParam
            {
                shopId = shopID,
                MultiDbId = multiDbId,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            // Page 1 creates a fresh entry under the shelve cache key, and SetEcProductShelved
            // appends its failures to that entry's file.
            if (pageCurrent == 1)
            {
                var downloadFileName = ExportHelper.Instance.GetExportFileName();
                var physicsPath = ExportHelper.Instance.GetFilePhysicsPath(HttpContext.Current, downloadFileName);
                var downLoadUrl = ExportHelper.Instance.GetFileRelativeUrl(HttpContext.Current, downloadFileName);
                var cache = new ExportResult
                {
                    DownLoadFileUrl = downLoadUrl,
                    PhysicsPath = physicsPath,
                    State = ExportStateType.ExportSuccessState
                };
                ExportHelper.Instance.SetExportResult(LoginUser.getLoginShopId, _exportSetShopProductShelvedCacheKey, cache);
            }
            var result = productDal.GetRaldalinProductRelations(db, query);
            var resultData = new
            {
                pageSize,
                total = query.rowCount,
                pageCount = pageHelper.getPageCount(query.rowCount, pageSize),
                EcShopProductList = result
            };
            write(resultData);
        }

        /// <summary>
        /// 设置下架商品
        /// </summary>
        public void SetEcProductShelved()
        {
            var shopShelved = WebHelper.GetRequestParam("EcShopProductList")
                .ParseFormJson<List<ShopProductInfoDto>>();
            var cfg = GetRaldalinConfig();
            // Shelving runs through the product DAL with the shop config. Failures go to the file
            // GetErpStopProduct prepared on page 1, as in the match flow.
            var result = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString()).ShelvedProducts(cfg, shopShelved);

            var errorList = result.ErrorList;
            var successNum = result.SuccessNum;
            var failNum = result.FailNum;
            if (errorList != null && errorList.Any())
            {
                var shopId = LoginUser.getLoginShopId;
                var cache = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, _exportSetShopProductShelvedCacheKey);
                try
                {
                    var excelData = _shelvedErrorExcel(errorList, cache.PhysicsPath);
                    var exportResult = ExcelHelper.Instance.AppendData(excelData);
                    if (!exportResult.isSuccess)
                    {
                        throw new Exception(exportResult.msg);
                    }
                }
                catch (Exception ex)
                {
                    ILog onlineLogDal = new LogHelper();
                    //发生异常，把任务状态设置为导出失败
                    if (cache != null)
                    {
                        cache.State = ExportStateType.ExceptinonState;
                        cache.ErrorMsg = ex.Message;
                        ExportHelper.Instance.SetExportResult(shopId, _exportSetShopProductShelvedCacheKey, cache);
                    }
                    onlineLogDal.WriteTraceLog(ex);
                }
            }
            WebHelper.ResponseWrite(new
            {
                successNum = successNum,
                failNum = failNum
            }.GetJsonByObj(), true);
        }

        /// <summary>
        ///     构造下架失败数据excel数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filePath">excel导出 文件物理路径</param>
        /// <returns></returns>
        private ExcelData _shelvedErrorExcel(List<ShopProductViewModelResult> list, string filePath)
        {
            // Same six-column layout as the match error sheet, on a sheet with its own name.
            ExcelData returnData = new ExcelData();
            if (list == null || !list.Any())
            {
                return returnData;
            }

            returnData.filePath = filePath;
            returnData.sheetName = "下架失败商品信息";
            returnData.RowHead = new List<string> { "对应商城货品编号", "对应商城货品名称", "规格", "商品拥有者编号", "商品拥有者名称", "失败原因" };
            returnData.RowData = list.Select(i => new List<string>
            {
                i.EcShopSkuNo,
                i.EcShopSkuName,
                i.EcShopSpecification,
                i.OwnerNo,
                i.OwnerName,
                i.Message
            }).ToList();
            return returnData;
        }
        /// <summary>
        ///     获取商城商品下架结果导出
        /// </summary>
        public void GetSetShopProductShelvedExportResult()
        {
            WebHelper.ResponseWrite(ExportHelper.Instance.GetExportResult<ExportResult>(
                LoginUser.getLoginShopId, _exportSetShopProductShelvedCacheKey).GetJsonByObj(), true);
        }
        /// <summary>
        /// 设置默认仓库Id
        /// </summary>
        public void SetProductDefStorage()
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            // Each call handles one page from GetProductDefStorageID. The response counts the
            // whole page as succeeded or as failed and includes rowCount and pageCount so the page
            // can step through the rest.
            var cfg = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            var shopID = LoginUser.getLoginShopId;
            var param = new QueryPageParam
            {
                cfg = GetRaldalinConfig(),
                shopId = shopID,
                pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1),
                pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(50)
            };//设置读取多少条数据
            var erpProduct = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            var pageResult = erpProduct.GetProductDefStorageID(db, param);
            var itemList = pageResult.data;
            int sucessCount = 0, failCount = 0;
            if (_SetProductDefStorageID(db, itemList))
                sucessCount = itemList.Count;
            else
                failCount = itemList.Count;
            write(new { count = sucessCount, countErr = failCount, total = pageResult.rowCount, currentPage = param.pageIndex, pageCount = pageResult.pageCount });
        }

        private bool _SetProductDefStorageID(IDataBase db, List<RaldalinProductDefDefStorageLog> items)
        {
            // An empty page returns false, which SetProductDefStorage reports as 0 failures
            // because the item count is 0.
            if (items == null || items.Count == 0) return false;
            var isSuccess = true;
            try
            {
                var shopID = LoginUser.getLoginShopId;
                var cfg = GetRaldalinConfig();
                var qcApi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, shopID);
                var param = new ParamProductSetDefStorageID
                {
                    List = items.Select(i =>
                    {
                        // Each item is sent with an out id from getOutId, which adds the
                        // sub-database id when one is in use.
                        return new ProductDefStorageID
                        {
                            EcShopOutID = getOutId(i.ErpProductId, db.MultiDb),
                            EcShopProductId = i.EcShopProductId,
                            EcShopSkuId = i.EcShopSkuId,
                            EcShopStorageID = i.EcShopStorageID,
                        };
                    }).ToList()
                };
                var requestResult = qcApi.SetProductDefStorageID(param);
                string message = "";
                // A non-zero code, or a result other than 1, marks the batch as rejected and keeps
                // the API message.
                if (requestResult.code != 0 || requestResult.result.ToInt32IfNull(0) != 1)
                {
                    message = requestResult.message;
                    isSuccess = false;
                }
                // Rejected batches get a failure prefix before the message; accepted ones store an
                // empty message.
                message = !isSuccess || !string.IsNullOrEmpty(message) ? ("上传失败，错误原因：" + message) : "";
                var productDefDefStorageDal = new RaldalinProductDefDefStorageLogDal();
                foreach (var item in items)
                {
                    item.ShopID = shopID;
                    item.State = isSuccess ? "1" : "0";
                    item.Message = message;
                    productDefDefStorageDal.AddUploadLog(db, item);
                }
                // Every item has been logged with state 1 or 0 before this point, and isSuccess is
                // then set to true. The method therefore returns true whenever logging completes,
                // and the upload outcome lives in the log rows; only an exception returns false.
                isSuccess = true;
            }
            catch (Exception ex)
            {
                WriteLog("设置商品默认仓库失败", ex.Message, ex);
                return false;
            }
            return isSuccess;
        }

        protected void WriteLog(string tit, string logStr, Exception ex)
        {
            // The caption wraps the title in three dashes on each side. The text goes into the
            // content, the exception trace is added when present, and the entry is written at
            // Error level.
            ILog log = LogHelper.GetLogger();
            log.Caption = "---" + tit + "---";
            log.Content.AppendNewLine(logStr);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.Error);
        }

        private string getOutId(string ErpProductId, MultiDBInfo dbInfo)
        {
            // With no sub-database, or one whose ID is 0, the ERP id is returned unchanged.
            // Otherwise the sub-database id is appended, so 123 in sub-database 5 becomes
            // 123_db_5.
            if (dbInfo == null || dbInfo.ID == 0)
            {
                return ErpProductId;
            }
            return $"{ErpProductId}_db_{dbInfo.ID}";
        }

        /// <summary>
        /// 获取商品默认仓库批次列表
        /// </summary>
        public void GetProductDefStorageLog()
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var productDefDefStorageDal = new RaldalinProductDefDefStorageLogDal();
            var shopID = LoginUser.getLoginShopId;
            // Page index defaults to 0 here, unlike the other actions, and is echoed back as
            // currentPage.
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(0);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(15);
            var keyWord = WebHelper.GetRequestParam("keyWord");
            var query = new QueryPageParam { pageIndex = pageIndex, pageSize = pageSize, shopId = shopID, keyword = keyWord };
            var result = productDefDefStorageDal.GetUploadLog(db, query);
            WebHelper.ResponseWrite(new { list = result.list, count = result.count, currentPage = pageIndex }.GetJsonByObj(), true);
        }
    }
}
