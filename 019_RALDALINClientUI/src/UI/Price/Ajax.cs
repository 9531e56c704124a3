/*
 * Serves the AJAX requests of the price-management pages for the logged-in shop. It lists ERP
 * price types, product base prices, entry (pre-sale) prices and price traces, maps ERP price types
 * to store price types, starts syncs, and handles resets that are limited per month. Most actions
 * read request parameters through WebHelper and open the shop's database with DataBaseHelper.
 * Listings also resolve the shop's IPrice from SyncFactory, and most actions answer with JSON
 * through WebHelper.ResponseWrite. Exports run in a background task and share state only through a
 * per-shop ExportHelper cache entry for each page type. ExportProductPrice marks the entry
 * Executing, GetExportResult is polled for the outcome, and DeleteExportFile removes the file and
 * resets the entry.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.Price
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading;
    using System.Web;
    using RALDALIN.Client.UI.Utils;

    using RALDALIN.Client.Infrastructure;
    using RALDALIN.SDK;

    using RALDALIN.Client.Business.Sync;
    using RALDALIN.Client.Infrastructure.Excel;
    using RALDALIN.Client.Infrastructure.Extension;



    using System.Web.Security;
    using System.Web.Services;


    using RALDALIN.Client.Model.APIResult;
    using RALDALIN.Client.Model.Enum;
    using RALDALIN.Client.Infrastructure;

    using RALDALIN.Client.Business.Sync.RALDALIN;
    using RALDALIN.Client.Business.Sync.ERP.Interface;
    using RALDALIN.Client.Business.Sync.ERP.Version;
    using RALDALIN.Client.Model.ExportResult;
    using RALDALIN.Client.Infrastructure.DataBase;
    using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
    using RALDALIN.Client.Business.Sync.WinServiceWork;
    using RALDALIN.Client.Model.QueryParam;
    using RALDALIN.Client.Business.Sync.MyDBHelper;
    using RALDALIN.Client.Business.Sync.Utils;

    /// <summary>
    /// Request handler for the price pages; every action works on the shop id from LoginUser, never
    /// on a shop id sent by the client.
    /// </summary>
    public class Ajax : BaseHandler
    {
        /// <summary>
        /// Cache keys, one per exportable page; _getCacheKeyByPageType maps pageType onto them and
        /// the export task switches on them, so exports of different pages for the same shop keep
        /// separate state.
        /// </summary>
        private const string _exportProdcutPriceCacheKey = "export_product_price_cache_key";
        private const string _exportProdcutBasePriceCacheKey = "export_product_base_price_cache_key";
        private const string _exportPriceTraceCacheKey = "export_price_trace_cache_key";

        /// <summary>
        /// 页面处理程序
        /// </summary>
        /// <param name="context"></param>
        public override void handler(HttpContext context)
        {
            // The method name is lowercased, so "mth" matches regardless of case; a value not
            // listed below matches no case and this handler writes no response.
            var mth = WebHelper.GetRequestParam("mth").ToLower();
            switch (mth)
            {
                case "getecshoppricetype":
                    this.GetEcShopPriceType();
                    break;
                case "checkecshopprice":
                    this.CheckEcShopPrice();
                    break;
                case "setpricerelations":
                    this.SetPriceRelations();
                    break;
                case "closepricerelations":
                    this.ClosePriceRelations();
                    break;
                case "getproductpricecan":
                    this.GetProductPriceCan();
                    break;
            }
        }

        /// <summary> 获取erp的价格 </summary>
        public void GetErpPrice()
        {
            // Filters are passed to GetRaldalinPriceRelations as received; a missing or
            // non-numeric pageCurrent becomes 0 through ToInt(0), and the page size is fixed at
            // 15.
            string keyWord = WebHelper.GetRequestParam("keyWord");
            string relationsType = WebHelper.GetRequestParam("RelationsType");
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalCount;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IPrice price = SyncFactory.GetPrice(LoginUser.getLoginShopId.ToString());

            RaldalinConfig Model = this.GetRaldalinConfig();
            int shopId = LoginUser.getLoginShopId;
            // totalCount comes back as an out parameter and is sent as rowCount so the grid can
            // page.
            List<RaldalinPriceRelations> list = price.GetRaldalinPriceRelations(db, keyWord, relationsType, shopId, pageIndex, pageSize, out totalCount);


            // Looks up the IsOpenMatchMutiStore entry in the config's ExtInfo list; a null list,
            // no matching entry or a null value each end in false through the ?. chain and ??
            // false.
            var isOpenMatchMutiStore = Model.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.IsOpenMatchMutiStore.ToString())?.KeyValue?.ToBoolean() ?? false;

            WebHelper.ResponseWrite(new { pageSize = pageSize, rowCount = totalCount, data = list, isSyncProductPrice = Model.isSyncProductPrice, isOpenMatchMutiStore = isOpenMatchMutiStore }.GetJsonByObj(), true);
        }
        /// <summary> 获取店铺价格类别 </summary>
        public void GetEcShopPriceType()
        {
            // Only echoed back as pageSize; the API call takes no paging argument, so all store
            // price types arrive in one reply.
            int pageSize = 1000;
            RaldalinServiceAPI Instance = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.getInfo.AccessToken, LoginUser.getLoginShopId);
            var result = Instance.GetEcShopPriceType();
            // A failed or empty API reply (null result) gives rowCount 0 and an empty list rather
            // than a null data field.
            WebHelper.ResponseWrite(new { pageSize = pageSize, rowCount = result.result?.total ?? 0, data = result.result?.storeTypeList ?? new List<RALDALIN.Client.Model.APIResult.StoreTypeList>() }.GetJsonByObj(), true);
        }
        /// <summary> 检查ECShop的价格 </summary>
        public void CheckEcShopPrice()
        {
            // The ID string goes to the DAL without conversion; the reply carries only the DAL's
            // result as isSuccess.
            string EcshopPriceID = WebHelper.GetRequestParam("EcshopPriceID");
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            WebHelper.ResponseWrite(new { isSuccess = bll.CheckEcShopPrice(db, EcshopPriceID, LoginUser.getLoginShopId) }.GetJsonByObj(), true);
        }
        /// <summary> 设置价格关系 </summary>
        public void SetPriceRelations()
        {
            RaldalinPriceRelations Model = new RaldalinPriceRelations();
            // Numeric fields go through ToInt(0), so a missing or non-numeric ERP or store price
            // ID is saved as 0.
            Model.ErpPriceID = WebHelper.GetRequestParam("ErpPriceID").ToInt(0);
            Model.ErpPriceCode = WebHelper.GetRequestParam("ErpPriceCode");
            Model.ErpPriceOldName = WebHelper.GetRequestParam("ErpPriceOldName");
            Model.ErpPriceNewName = WebHelper.GetRequestParam("ErpPriceNewName");
            Model.EcshopPriceID = WebHelper.GetRequestParam("EcshopPriceID").ToInt(0);
            Model.EcshopPriceName = WebHelper.GetRequestParam("EcshopPriceName");
            // The shop is taken from the login, so a relation is always written for the caller's
            // own shop.
            Model.ShopID = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            WebHelper.ResponseWrite(new { isSuccess = new RaldalinDal().SetPriceRelations(db, Model) }.GetJsonByObj(), true);
            
           

        }
        public void GetProductPriceCan()
        {
            // Paged listing of entry prices; selectType selects the price type filter.
            string erpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string erpProductName = WebHelper.GetRequestParam("ErpProductName");
            string selectType = WebHelper.GetRequestParam("selectType");
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            IPrice price = SyncFactory.GetPrice(shopId.ToString());
            QuerySyncPreSalePriceParam queryPage=new QuerySyncPreSalePriceParam()
            { 
                ErpProductNo=erpProductNo,
                ErpProductName=erpProductName,
                PriceType=string.IsNullOrWhiteSpace(selectType)?0:Convert.ToInt32(selectType),
                pageIndex=pageIndex,
                pageSize=pageSize,
            };
            // The total is read back from queryPage.rowCount after the call, so the query object
            // carries the count out as well as the filters in.
            DataTable pageData=price.GetSyncPreSalePrice(db, shopId, queryPage);
            WebHelper.ResponseWrite(new { pageSize = pageSize, rowCount = queryPage.rowCount, data = pageData.ToDictionaryList() }.GetJsonByObj(), true);
        }
        
        /// <summary> 关闭价格关系 </summary>
        public void ClosePriceRelations()
        {
            // The relation ID is passed as a string, together with the login shop id that scopes
            // the close.
            string ID = WebHelper.GetRequestParam("ID");
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            WebHelper.ResponseWrite(new { isSuccess = new RaldalinDal().ClosePriceRelations(db, ID, LoginUser.getLoginShopId) }.GetJsonByObj(), true);
        }

        /// <summary>
        /// Starts a background Excel export for the page named by pageType and replies at once; the
        /// outcome is fetched later through GetExportResult.
        /// </summary>
        public void ExportProductPrice()
        {
            int shopId = LoginUser.getLoginShopId;

            string pageType = WebHelper.GetRequestParam("pageType");
            // An unknown pageType throws here, before the cache entry is read or changed.
            string cacheKey = this._getCacheKeyByPageType(pageType);

            ExportResult exportResult = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, cacheKey);
            // While an export for this shop and page is still Executing, the current state is
            // returned and no second task starts.
            if (exportResult.State == ExportStateType.Executing)
            {
                WebHelper.ResponseWrite(exportResult.GetJsonByObj(), true);
                return;
            }
            // Marked Executing and stored before the task starts, so a repeated click or a poll
            // sent right away already sees the running state.
            exportResult.State = ExportStateType.Executing;
            ExportHelper.Instance.SetExportResult<ExportResult>(shopId, cacheKey, exportResult);


            // Filters are read on the request thread and captured by the closure, because the task
            // must not depend on the request.
            string erpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string erpProductName = WebHelper.GetRequestParam("ErpProductName");
            string selectType = WebHelper.GetRequestParam("selectType");

            string keyword = WebHelper.GetRequestParam("keyword");

            // File name, physical path and download URL use HttpContext.Current, which is only
            // available on the request thread, so they are worked out before StartNew.
            string fileName = ExportHelper.Instance.GetExportFileName();
            string filePath = ExportHelper.Instance.GetFilePhysicsPath(HttpContext.Current, fileName);
            string downLoadFileUrl = ExportHelper.Instance.GetFileRelativeUrl(HttpContext.Current, fileName);
            // The task's outcome is stored only in the export cache entry; nothing waits for the
            // task in this method.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ILog logHelper = new LogHelper();
                try
                {
                    ExcelData excelData = null;
                    // cacheKey is one of the three constants, because _getCacheKeyByPageType
                    // returns nothing else; the default branch is reached only if that mapping and
                    // this switch drift apart.
                    switch (cacheKey)
                    {
                        case _exportProdcutPriceCacheKey:
                            var priceUserList = this._getExportUser(shopId, erpProductNo, erpProductName, selectType);

                            excelData = _buildExcel(shopId, priceUserList, filePath);
                            
                            break;
                        case _exportProdcutBasePriceCacheKey:
                            var priceList = this._getExportPrice(shopId, erpProductNo, erpProductName, selectType);

                            excelData = _buildPriceExcel(priceList, filePath);
                            break;
                        case _exportPriceTraceCacheKey:
                            // A price trace export needs a keyword; the exception is turned into a
                            // Failure state holding this message by the catch below.
                            if (string.IsNullOrWhiteSpace(keyword))
                            {
                                throw new Exception("搜索条件不能为空");
                            }
                            var priceTraceList = this._getPriecTrace(shopId, keyword);
                            excelData = _buildPriceTraceExcel(priceTraceList, filePath);
                            break;
                        default:
                            throw new Exception("pageType不合法");

                    }


                    // Builders return an ExcelData with no path, sheet or rows when they find no
                    // data, and that object is passed to ExportData as is.
                    ExcelDataResult excelResult = ExcelHelper.Instance.ExportData(excelData);

                    if (!excelResult.isSuccess)
                    {
                        throw new Exception(excelResult.msg);
                    }

                    // A new result replaces the Executing entry and carries the physical path,
                    // which DeleteExportFile later uses, plus the URL the page downloads from.
                    ExportResult result = new ExportResult()
                    {
                        PhysicsPath = filePath,
                        DownLoadFileUrl = downLoadFileUrl,
                        State = ExportStateType.Success
                    };
                    ExportHelper.Instance.SetExportResult<ExportResult>(shopId, cacheKey, result);
                }
                catch (Exception e)
                {
                    // Any exception from querying, building or writing ends here; storing Failure
                    // with the message ends the Executing state, so a later request can start a
                    // new export.
                    ExportResult result = new ExportResult()
                    {
                        State = ExportStateType.Failure,
                        ErrorMsg = e.Message
                    };
                    ExportHelper.Instance.SetExportResult<ExportResult>(shopId, cacheKey, result);
                    logHelper.WriteTraceLog(e);
                }

            });


            // Sends the Executing state stored above, not the task's result; the page then polls
            // GetExportResult.
            WebHelper.ResponseWrite(exportResult.GetJsonByObj(), true);
        }
        
        public void GetExportResult()
        {
            string pageType = WebHelper.GetRequestParam("pageType");
            string cacheKey = this._getCacheKeyByPageType(pageType);
            // Returns the cached state for the login shop and page, whatever stage the export has
            // reached.
            WebHelper.ResponseWrite(ExportHelper.Instance.GetExportResult<ExportResult>(LoginUser.getLoginShopId, cacheKey).GetJsonByObj(), true);
        }

        /// <summary>
        /// Deletes the last exported file for this page and puts the entry back to Un_Start; no
        /// response body is written.
        /// </summary>
        public void DeleteExportFile()
        {
            string pageType = WebHelper.GetRequestParam("pageType");
            string cacheKey = this._getCacheKeyByPageType(pageType);
            int shopId = LoginUser.getLoginShopId;

            ExportResult exportResult = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, cacheKey);
            // Acts only when a file path is stored, which happens only on a Success result; a
            // failed or running export is left unchanged.
            if (exportResult != null && !string.IsNullOrWhiteSpace(exportResult.PhysicsPath))
            {
                ExportHelper.Instance.DeleteExportFile(exportResult.PhysicsPath);
                exportResult.PhysicsPath = null;
                exportResult.DownLoadFileUrl = null;
                exportResult.State = ExportStateType.Un_Start;
                ExportHelper.Instance.SetExportResult<ExportResult>(shopId, cacheKey, exportResult);
            }
        }

        /// <summary>
        /// Collects every entry-price row matching the filters by querying pages of 1000 until the
        /// reported total is covered.
        /// </summary>
        private List<Dictionary<string, object>> _getExportUser(int shopId, string erpProductNo, string erpProductName, string selectType)
        {

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            IPrice price = SyncFactory.GetPrice(shopId.ToString());
            List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();
            int pageCurrent = 1;
            int pageSize = 1000;
            int rowCount;
            // Stop rule: continue while rowCount > pages fetched × 1000. With rowCount 2500, pages
            // 1, 2 and 3 are read; after page 3, 2500 > 3000 is false. With rowCount 0, exactly
            // one query runs.
            do
            {
                QuerySyncPreSalePriceParam queryPage = new QuerySyncPreSalePriceParam()
                {
                    ErpProductNo = erpProductNo,
                    ErpProductName = erpProductName,
                    PriceType = string.IsNullOrWhiteSpace(selectType)?0:Convert.ToInt32(selectType),
                    pageIndex = pageCurrent,
                    pageSize = pageSize,
                };
                // A null DataTable gives a null list, which is skipped; rowCount is still read
                // from queryPage afterwards.
                List<Dictionary<string, object>> pageList = price.GetSyncPreSalePrice(db, shopId, queryPage)?.ToDictionaryList();
                if (pageList != null && pageList.Any())
                {
                    resultList.AddRange(pageList);
                }
                rowCount = queryPage.rowCount;
                pageCurrent++;
            } while (rowCount > (pageCurrent - 1) * pageSize);
            return resultList;
        }

        /// <summary>
        /// Collects all base-price rows for the export by paging through _getProductPrice in pages
        /// of 1000; the row count is discarded and the page count drives the loop.
        /// </summary>
        private List<RaldalinProductRelations> _getExportPrice(int shopId,string erpProductNo, string erpProductName, string stateType)
        {

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            IPrice price = SyncFactory.GetPrice(shopId.ToString());
            List<RaldalinProductRelations> resultList = new List<RaldalinProductRelations>();
            int pageCurrent = 1;
            int pageSize = 1000;
            int pageCount;
            // A do-while, so page 1 is always fetched; with pageCount 3, pages 1 to 3 are read,
            // and with pageCount 0 only page 1 is.
            do
            {
                List<RaldalinProductRelations> pageList = this._getProductPrice(db, price,shopId,erpProductNo, erpProductName, stateType, pageCurrent, pageSize,out _,out pageCount);
                if (pageList != null && pageList.Any())
                {
                    resultList.AddRange(pageList);
                }
                pageCurrent++;
            } while (pageCurrent <= pageCount);
            return resultList;
        }

        /// <summary>
        /// Collects every price trace row matching the keyword, 100 rows per query, for the trace
        /// export.
        /// </summary>
        private List<Model.RaldalinPriceTrace> _getPriecTrace(int shopId, string keyword)
        {

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinPriceTraceDal dal = new RaldalinPriceTraceDal();
            List<RaldalinPriceTrace> resultList = new List<RaldalinPriceTrace>();

            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            // The keyword is the only filter; ExportProductPrice has already rejected a blank
            // keyword before this runs.
            dicWhere["keyword"] = keyword;
            int pageCurrent = 1;
            int pageSize = 100;
            int pageCount;

            do
            {
                QueryListResult<Model.RaldalinPriceTrace> queryResult = dal.GetList(db, dicWhere, shopId, pageSize, pageCurrent);
                // A null result ends the loop and returns what has been gathered so far.
                if (queryResult == null)
                {
                    break;
                }
                if (queryResult.list != null && queryResult.list.Any())
                {
                    resultList.AddRange(queryResult.list);
                }
                // The page count is refreshed from each reply, so the loop follows the latest
                // total reported by the DAL.
                pageCount = queryResult.pagecount;
                pageCurrent++;
            } while (pageCurrent <= pageCount);
            return resultList;
        }

        /// <summary>
        /// Builds the entry-price sheet: three fixed ERP columns, then one column for each price
        /// relation of the shop.
        /// </summary>
        private ExcelData _buildExcel(int shopId, List<Dictionary<string, object>> list, string filePath)
        {
            ExcelData exportData = new ExcelData();
            // No rows gives an empty ExcelData with no file path and no heading.
            if (list == null || list.Any() == false)
            {
                return exportData;
            }
            RaldalinDal dal = new RaldalinDal();
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            // Loaded once; the header loop and the row loop below walk this same list in the same
            // order, which keeps each price column under its heading.
            List<RaldalinPriceRelations> relationList = dal.GetPriceRelations(db, shopId);

            exportData.filePath = filePath;
            exportData.sheetName = "商品价格";

            List<string> rowHead = new List<string>();
            rowHead.Add("ERP商品编号");
            rowHead.Add("ERP商品名称");
            rowHead.Add("ERP单位");
            if (relationList != null && relationList.Any())
            {

                foreach (RaldalinPriceRelations model in relationList)
                {
                    rowHead.Add(model.EcshopPriceName);
                }
            }
            exportData.RowHead = rowHead;

            List<List<string>> rowData = new List<List<string>>();
            foreach (Dictionary<string, object> dr in list)
            {
                List<string> rData = new List<string>();
                // Dictionary indexers throw KeyNotFoundException on a missing column and ToString
                // throws on a null value; inside the export task either failure becomes a Failure
                // state.
                rData.Add(dr["erpproductno"].ToString());
                rData.Add(dr["erpproductname"].ToString());
                rData.Add(dr["erpunit"].ToString());
                if (relationList != null && relationList.Any())
                {
                    foreach (RaldalinPriceRelations model in relationList)
                    {
                        // Each price cell is looked up by the relation's ERP price code in lower
                        // case, so the query result must hold a lowercased column named after
                        // every related price code.
                        rData.Add(dr[model.ErpPriceCode.ToLower()].ToString());
                    }
                }
                rowData.Add(rData);
            }
            exportData.RowData = rowData;
            return exportData;
        }

        /// <summary>
        /// Builds the base-price sheet with seven fixed columns: product number, name, unit, sales,
        /// market and cost prices, and remark.
        /// </summary>
        private ExcelData _buildPriceExcel(List<RaldalinProductRelations> list, string filePath)
        {
            ExcelData exportData = new ExcelData();
            if (list == null || list.Any() == false)
            {
                return exportData;
            }
            exportData.filePath = filePath;
            exportData.sheetName = "基础价格";

            List<string> rowHead = new List<string>();
            rowHead.Add("ERP商品编号");
            rowHead.Add("ERP商品名称");
            rowHead.Add("单位");
            rowHead.Add("销售价格");
            rowHead.Add("市场价格");
            rowHead.Add("成本价格");
            rowHead.Add("说明");
            exportData.RowHead = rowHead;

            List<List<string>> rowData = new List<List<string>>();
            foreach (RaldalinProductRelations dr in list)
            {
                List<string> rData = new List<string>();
                rData.Add(dr.ErpProductNo);
                rData.Add(dr.ErpProductName);
                rData.Add(dr.unit);
                // Prices use the default ToString of their type, so the number format follows the
                // server's culture.
                rData.Add(dr.Price.ToString());
                rData.Add(dr.MktPrice.ToString());
                rData.Add(dr.CostPrice.ToString());
                rData.Add(dr.remark);
                rowData.Add(rData);
            }
            exportData.RowData = rowData;
            return exportData;
        }

        /// <summary>
        /// Builds the price trace sheet with six columns: trading unit, product, unit, last synced
        /// price, sync count and last sync time.
        /// </summary>
        private ExcelData _buildPriceTraceExcel(List<RaldalinPriceTrace> list, string filePath)
        {
            ExcelData exportData = new ExcelData();
            if (list == null || list.Any() == false)
            {
                return exportData;
            }
            exportData.filePath = filePath;
            exportData.sheetName = "价格跟踪";

            List<string> rowHead = new List<string>();
            rowHead.Add("往来单位");
            rowHead.Add("商品");
            rowHead.Add("商品单位");
            rowHead.Add("最后同步价格");
            rowHead.Add("同步次数");
            rowHead.Add("最后同步时间");
            exportData.RowHead = rowHead;

            List<List<string>> rowData = new List<List<string>>();
            foreach (RaldalinPriceTrace model in list)
            {
                List<string> rData = new List<string>();
                rData.Add(model.ErpBtypeName);
                rData.Add(model.ErpProductName);
                rData.Add(model.ErpUnit);

                // A stored price of -1 is written as the text 已删除 instead of a number; any other
                // price is written as is.
                string price = model.Price == -1 ? "已删除" : model.Price.ToString();
                rData.Add(price);
                rData.Add(model.SyncQty.ToString());
                // CreateTime is converted through ToDateTime(true) and written in 24-hour
                // "yyyy-MM-dd HH:mm:ss" form.
                string createTime = model.CreateTime.ToDateTime(true).ToString("yyyy-MM-dd HH:mm:ss");
                rData.Add(createTime);
                rowData.Add(rData);
            }
            exportData.RowData = rowData;
            return exportData;
        }

        /// <summary>
        /// Maps the page's pageType (exact, case-sensitive match) to its export cache key; any
        /// other value throws, which ends the export or polling request.
        /// </summary>
        private string _getCacheKeyByPageType(string pageType)
        {
            switch (pageType)
            {
                case "ProductPriceCan":
                    return _exportProdcutPriceCacheKey;
                case "ProductBasePrice":
                    return _exportProdcutBasePriceCacheKey;
                case "PriceTrace":
                    return _exportPriceTraceCacheKey;
            }
            throw new Exception("pageType不合法");
        }

        /// <summary> 获取商品基础价格未同步列表 </summary>
        public void GetProductBasePriceUnSync()
        {
            // The filters below are trimmed and sent only when non-empty, so a blank search box
            // applies no filter.
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig Model = bll.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            IPrice price = SyncFactory.GetPrice(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo").Trim();
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                dicWhere.Add("ErpProductNo", ErpProductNo);
            }
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName").Trim();
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                dicWhere.Add("ErpProductName", ErpProductName);
            }
            QueryPageParam paramModel = new QueryPageParam();
            paramModel.pageIndex = pageIndex;
            paramModel.pageSize = pageSize;
            paramModel.dicWhere = dicWhere;
            // The paging inputs travel in QueryPageParam, and the page size and row count in the
            // reply come back from PageResult rather than from local values.
            PageResult<List<RaldalinProductRelations>> pageResult = price.GetUnSyncProductPrice(db, GetRaldalinConfig(), paramModel);
            List<RaldalinProductRelations> list = pageResult.data;
            // The ERP type is sent to the page as its enum name.
            EnumErpType erpTypeEnum = ErpVersion.GetErpType(shopId.ToString());
            WebHelper.ResponseWrite(new
            {
                pageSize = pageResult.pageSize,
                rowCount = pageResult.rowCount,
                data = list.Select(q => new
                {
                    ErpProductName = q.ErpProductName,
                    ErpProductNo = q.ErpProductNo,
                    EcShopSkuNo = q.EcShopSkuNo,
                    EcShopSkuName = q.EcShopSkuName,
                    itemUserCode = q.itemUserCode,
                    itemFullName = q.itemFullName,
                    unit = q.unit,
                    CostPrice = q.CostPrice,
                    MktPrice = q.MktPrice,
                    Price = q.Price,
                }),
                isSyncProductBasePrice = Model.isSyncProductBasePrice
                ,
                ErpType = erpTypeEnum.ToString(),
                isOpenMatchMutiGoods = Model.IsOpenMatchMutiGoods
            }.GetJsonByObj(), true);
        }


        /// <summary> 获取商品基础价格</summary>
        public void GetProductBasePrice()
        {
            // Base price listing with number, name and state filters, sharing _getProductPrice
            // with the export; rowCount and pageCount are overwritten by its out parameters.
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int rowCount = pageIndex;
            int pageCount = 0;

            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo").Trim();
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName").Trim();
            // The trimmed stateType is sent as the "State" filter when not empty.
            string stateType = WebHelper.GetRequestParam("stateType").Trim();

            int shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            IPrice price = SyncFactory.GetPrice(shopId.ToString());
            var list = this._getProductPrice(db, price, shopId, ErpProductNo, ErpProductName, stateType, pageIndex, pageSize, out rowCount, out pageCount);

            EnumErpType erpTypeEnum = ErpVersion.GetErpType(shopId.ToString());

            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig Model = bll.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            WebHelper.ResponseWrite(new
            {
                pageSize = pageSize,
                rowCount = rowCount,
                data = list.Select(q => new
                {
                    ErpProductName = q.ErpProductName,
                    ErpProductNo = q.ErpProductNo,
                    unit = q.unit,
                    EcShopSkuNo = q.EcShopSkuNo,
                    EcShopSkuName = q.EcShopSkuName,
                    itemUserCode = q.itemUserCode,
                    itemFullName = q.itemFullName,
                    CostPrice = q.CostPrice,
                    MktPrice = q.MktPrice,
                    Price = q.Price,
                    remark = q.remark
                }),
                isSyncProductBasePrice = this.GetRaldalinConfig().isSyncProductBasePrice,
                ErpType = erpTypeEnum.ToString(),
                isOpenMatchMutiGoods = Model.IsOpenMatchMutiGoods
            }.GetJsonByObj(), true);
        }


        /// <summary>
        /// Builds the filter dictionary and runs one paged base-price query; both the page listing
        /// and the background export call it.
        /// </summary>
        private List<RaldalinProductRelations> _getProductPrice(IDataBase db, IPrice price,int shopId,string erpProductNo,
              string erpProductName, string stateType, int pageCurrent, int pageSize, out int rowCount,
              out int pageCount)
        {
            // Only non-empty values are added, so an empty dictionary means no filtering.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(erpProductNo))
            {
                dicWhere.Add("ErpProductNo", erpProductNo);
            }
            if (!string.IsNullOrEmpty(erpProductName))
            {
                dicWhere.Add("ErpProductName", erpProductName);
            }
            if (!string.IsNullOrEmpty(stateType))
            {
                dicWhere.Add("State", stateType);
            }

            // The shop id is passed in explicitly, so the config is resolved the same way when
            // this runs in the export task.
            return price.GetProductPrice(db, this.GetRaldalinConfig(shopId), dicWhere, pageCurrent, pageSize, out rowCount, out pageCount);
        }
        /// <summary>
        /// 同步基础价格
        /// </summary>
        public void SyncBasePrice()
        {
            // Loads the shop config, then runs one base-price sync pass through TimeCallBack on
            // the request thread; the reply is sent only after the pass returns.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig Model = bll.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            SyncProductBasePrice syncProduct = new SyncProductBasePrice(Model);
            syncProduct.TimeCallBack(Model);
            WebHelper.ResponseWrite(new { isSuccess = 1 }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 重新上传商品基础价格
        /// </summary>
        public void ReSetSyncBasePrice()
        {
            // Monthly quota for base-price resets: the ext config row keeps the remaining count in
            // KeyValue and the month it belongs to ("yyyy-MM") in KeyDesc.
            string cfgKey = "ReSetBasePriceTimes";
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinExtConfig extCfg = bll.GetRaldalinExtConfig(db, shopId, cfgKey);
            // Starts from 10 when no row exists or the stored month is not the current one, so the
            // quota renews each calendar month.
            int leftTimes = 10;
            if (extCfg != null)
            {
                if (extCfg.KeyDesc == DateTime.Now.ToString("yyyy-MM"))
                {
                    // Same month: the stored count is used; a null value becomes 0 through
                    // ToInt32IfNull(0).
                    leftTimes = extCfg.KeyValue.ToInt32IfNull(0);
                }
            }
            if (leftTimes <= 0)
                WebHelper.ResponseWrite(new { isSuccess = 0, msg = "本月可重置上传5次已使用完。不可重置上传！" }.GetJsonByObj(), true);


            RaldalinPriceTraceDal priceTrack = new RaldalinPriceTraceDal();
            // The count is decremented only after this DAL call returns, so a call that throws
            // does not use up a reset.
            priceTrack.UpdateRaldalinBasePriceTime(db, shopId);
            leftTimes--;

            // Saved with the current month, for example KeyValue "9" and KeyDesc "2024-05" after
            // the first reset of May 2024, which the next call reads back.
            RaldalinExtConfig model = new RaldalinExtConfig()
            {
                ShopId = shopId,
                KeyWord = cfgKey,
                KeyValue = leftTimes.ToString(),
                KeyDesc = DateTime.Now.ToString("yyyy-MM"),
            };
            bll.SaveExtConfig(db, model);
            WebHelper.ResponseWrite(new { isSuccess = 1, msg = string.Format("重置成功！本月还可以重置{0}次。请您谨慎使用重置功能", leftTimes) }.GetJsonByObj(), true);

        }
        /// <summary>
        /// 将同步失败的价格，重置为未同步状态
        /// </summary>
        public void ResetFailBasePrice()
        {
            // Hands the reset of failed base prices to the trace DAL for the login shop and
            // replies with a fixed success flag.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinPriceTraceDal priceTrack = new RaldalinPriceTraceDal();
            priceTrack.ResetRaldalinFailBasePrice(db, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new
            {
                isSuccess = 1
            }.GetJsonByObj(), true);
        }

        public void GetProductPriceUnSync()
        {
            // Listing of entry prices not yet synced; unlike the base price listing, the filters
            // are passed without trimming.
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;

            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig Model = bll.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            IPrice price = SyncFactory.GetPrice(LoginUser.getLoginShopId.ToString());

            int shopId = LoginUser.getLoginShopId;
            QueryUnSyncPreSalePriceParam queryParam = new QueryUnSyncPreSalePriceParam()
            {
                pageIndex = pageIndex,
                pageSize = pageSize,
                ErpProductNo = ErpProductNo,
                ErpProductName = ErpProductName
            };
            // The unsynced query gets the shop config along with the paging object, and the total
            // comes back in PageResult.rowCount.
            PageResult<DataTable> productResult = price.GetUnSyncPreSalePrice(db, Model, queryParam);
            DataTable dataTable = productResult.data;
            WebHelper.ResponseWrite(new
            {
                pageSize = pageSize,
                rowCount = productResult.rowCount,
                data = (dataTable.ToDictionaryList())
            }.GetJsonByObj(), true);
        }

        /// <summary> 同步商品录入价 </summary>
        public void SyncProductPrePrice()
        {
            // Runs an entry-price sync on the request thread for the same filters and page (size
            // 15) the listing uses; the reply waits for SyncData to return.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig Model = bll.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            SyncProductPrice syncProductPrice = new SyncProductPrice(Model);
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            syncProductPrice.SyncData(db, Model, ErpProductName, ErpProductNo, pageIndex, pageSize);
            WebHelper.ResponseWrite(new
            {
                isSuccess = 1
            }.GetJsonByObj(), true);
        }
        /// <summary> 重新处理录入价异常数据 </summary>
        public void ReDoPrePriceFail()
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinPriceTraceDal priceTrack = new RaldalinPriceTraceDal();
            // Passes the login shop to the trace DAL call for failed entry-price uploads and
            // replies with a fixed success flag.
            priceTrack.ClearRaldalinPreSalePriceUploadFail(db, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new { isSuccess = 1 }.GetJsonByObj(), true);
        }

        /// <summary> 重置上传录入价 </summary>
        public void ReSetPrePrice()
        {
            // Same monthly quota scheme as the base-price reset, under its own key and starting
            // from 5 uses each month.
            string cfgKey = "ReSetPrePriceTimes";
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinExtConfig extCfg = bll.GetRaldalinExtConfig(db, shopId, cfgKey);
            int leftTimes = 5;
            if (extCfg != null)
            {
                if (extCfg.KeyDesc == DateTime.Now.ToString("yyyy-MM"))
                {
                    leftTimes = extCfg.KeyValue.ToInt32IfNull(0);
                }
            }
            if (leftTimes <= 0)
                WebHelper.ResponseWrite(new { isSuccess = 0, msg = "本月可重置上传5次已使用完。不可重置上传！" }.GetJsonByObj(), true);

            RaldalinPriceTraceDal priceTrack = new RaldalinPriceTraceDal();
            // The DAL call runs before the count is decremented and saved, so a call that throws
            // leaves the quota as it was.
            priceTrack.DeleteRaldalinPreSalePrice(db, shopId);
            leftTimes--;
            // The reply text already carries the new remaining count, for example 4 after the
            // first reset of a month.
            var msgVal = new { isSuccess = 1, msg = string.Format("重置成功！本月还可以重置{0}次。请您谨慎使用重置功能", leftTimes) };
            extCfg = new RaldalinExtConfig()
            {
                ShopId = shopId,
                KeyWord = cfgKey,
                KeyValue = leftTimes.ToString(),
                KeyDesc = DateTime.Now.ToString("yyyy-MM"),
            };
            bll.SaveExtConfig(db, extCfg);
            WebHelper.ResponseWrite(msgVal.GetJsonByObj(), true);
        }

        /// <summary> 重新上传价格跟踪数据 </summary>
        public void ReDoPriceTrace()
        {
            // Monthly quota for re-uploading price trace data, under its own key and starting from
            // 5 uses each month.
            string cfgKey = "ReSetPriceTraceTimes";
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinExtConfig extCfg = bll.GetRaldalinExtConfig(db, shopId, cfgKey);
            int leftTimes = 5;
            if (extCfg != null)
            {
                if (extCfg.KeyDesc == DateTime.Now.ToString("yyyy-MM"))
                {
                    leftTimes = extCfg.KeyValue.ToInt32IfNull(0);
                }
            }
            // With no uses left, the refusal is written and the method returns before any data is
            // touched.
            if (leftTimes <= 0)
            {
                WebHelper.ResponseWrite(new { isSuccess = 0, msg = "本月可重置上传5次已使用完。不可重置上传！" }.GetJsonByObj(), true);
                return;
            }

            RaldalinPriceTraceDal priceTrack = new RaldalinPriceTraceDal();
            // Only after this call succeeds is the count lowered and saved with the current month.
            priceTrack.ReDoPriceTrace(db, LoginUser.getLoginShopId);
            leftTimes--;
            var msgVal = new { isSuccess = 1, msg = string.Format("重置成功！本月还可以重置{0}次。请您谨慎使用重置功能", leftTimes) };
            extCfg = new RaldalinExtConfig()
            {
                ShopId = shopId,
                KeyWord = cfgKey,
                KeyValue = leftTimes.ToString(),
                KeyDesc = DateTime.Now.ToString("yyyy-MM"),
            };
            bll.SaveExtConfig(db, extCfg);
            WebHelper.ResponseWrite(msgVal.GetJsonByObj(), true);
        }

        /// <summary> 全量同步录入价跟踪表价格 </summary>
        public void SyncPriceTrackFull()
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig Model = bll.GetRaldalinConfig(db, shopId.ToString());
            var msgVal = new { isSuccess = 1 };
            // When price trace sync is switched off in the shop config, the reply is success and
            // nothing is queued.
            if (Model.extCfg.isSyncPriceTrace == 0) { WebHelper.ResponseWrite(msgVal.GetJsonByObj(), true); return; }
            SyncPriceTrackFull sync = new SyncPriceTrackFull(Model);
            // The full sync runs on a thread-pool thread with the config passed as the work item's
            // state; the reply is sent without waiting for it.
            ThreadPool.QueueUserWorkItem(delegate (object obj)
            {
                sync.TimeCallBack((RaldalinConfig)obj);
            }, Model);
            WebHelper.ResponseWrite(msgVal.GetJsonByObj(), true);

        }
        public void ResetFailPriceTrace()
        {
            // The database is chosen by the shop id in the base config, while the DAL call uses
            // the login shop id.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(GetRaldalinConfig().shopID.ToString());
            RaldalinPriceTraceDal priceTrack = new RaldalinPriceTraceDal();
            priceTrack.ReDoFailPriceTrace(db, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new { isSuccess = 1, msg = "重置成功" }.GetJsonByObj(), true);
        }
    }
}
