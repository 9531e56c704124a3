/*
 * Serves the price pages' AJAX requests for the logged-in shop. Each public action reads its
 * parameters from the request through WebHelper, opens that shop's database with
 * DataBaseHelper.GetDB, and usually gets an IPrice from SyncFactory. It then calls a DAL or sync
 * class and writes one JSON object with WebHelper.ResponseWrite. Paged lists use a fixed page size
 * of 15 and return pageSize, total and list. Excel export is kept as a state per shop and page
 * type in ExportHelper: ExportProductPrice sets Doing and starts a background task that ends in
 * Done or Error, GetExportResult reads that state, and DeleteExportFile puts it back to Undo.
 * Three reset actions share a monthly quota stored in one ext config row per keyword.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;

using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ExportResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;

namespace RALDALIN.Client.UI.UI.Price
{
    /// <summary>
    /// Request handler for the price pages; handler dispatches some actions by the mth parameter,
    /// and each action method builds its own JSON reply from request values and the logged-in shop
    /// id.
    /// </summary>
    public class MultiAjax : RALDALIN.Client.UI.Utils.MultiBaseHandler
    {
        /// <summary>
        /// Cache keys that name one export slot per page type. _getCacheKeyByPageType maps the
        /// pageType parameter onto them, and the export task's switch uses them as case labels, so
        /// the three values must stay distinct.
        /// </summary>
        private const string _exportProdcutPriceCacheKey = "export_product_price_cache_key";
        private const string _exportProdcutBasePriceCacheKey = "export_product_base_price_cache_key";
        private const string _exportPriceTraceCacheKey = "export_price_trace_cache_key";
        /// <summary>
        /// Dispatches five actions from the mth parameter; every routed action writes its own JSON
        /// reply.
        /// </summary>
        public override void handler(HttpContext context)
        {
            // Lower-casing makes the match ignore case, so mth=GetEcShopPriceType and
            // mth=getecshoppricetype reach the same action; any value not listed below writes
            // nothing to the response.
            String _method = WebHelper.GetRequestParam("mth").ToLower();
            switch (_method)
            {
                case "getecshoppricetype":           //获取商城价格列表
                    GetEcShopPriceType();
                    break;
                case "checkecshopprice":             //检查商城价格是否关联
                    CheckEcShopPrice();
                    break;
                case "setpricerelations":            //设置关联
                    SetPriceRelations();
                    break;
                case "closepricerelations":          //取消关联
                    ClosePriceRelations();
                    break;
                case "getproductpricecan":           //预售价格
                    GetProductPriceCan();
                    break;
            }

        }

        /// <summary>
        /// 获取ERP同步价格
        /// </summary>
        public void GetErpPrice()
        {

            // Lists ERP-to-shop price relations one page at a time. The total comes back through
            // the out argument rowCount and is sent with the master config's isSyncProductPrice
            // flag, so the page can show whether price sync is switched on.
            string keyWord = WebHelper.GetRequestParam("keyWord");                //检索
            string RelationType = WebHelper.GetRequestParam("RelationsType");     //是否关联
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();   //当前页

            int pageSize = 15;                                                    //页大小
            int rowCount;                                                         //总条数

            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IPrice price = SyncFactory.GetPrice(LoginUser.getLoginShopId.ToString());
            RaldalinConfig raldalinConfig = GetMasterRaldalinConfig();
            int shopId = LoginUser.getLoginShopId;
            List<RaldalinPriceRelations> list = price.GetRaldalinPriceRelations(db, keyWord, RelationType, shopId, pageCurrent, pageSize, out rowCount);
            WebHelper.ResponseWrite(new { pageSize = pageSize, total = rowCount, list = list, IsOpenSyncProductPrice = raldalinConfig.isSyncProductPrice }.GetJsonByObj());


        }
        /// <summary>
        /// 获取价格列表
        /// </summary>
        public void GetEcShopPriceType()
        {
            // This size is only reported to the client; GetEcShopPriceType is called with no
            // paging arguments.
            int pageSize = 1000;                                                    //页大小
            RaldalinServiceAPI raldalin = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.getInfo.AccessToken, LoginUser.getLoginShopId);
            Dictionary<String, String> parameters = new Dictionary<string, string>();
            // When the API result is null, total falls back to 0 and list to an empty list, so the
            // client still gets both fields.
            CoreAPIResult<PriceType> ecShopList = raldalin.GetEcShopPriceType();
            WebHelper.ResponseWrite(new { pageSize = pageSize, total = ecShopList.result?.total ?? 0, list = ecShopList.result?.storeTypeList ?? new List<StoreTypeList>() }.GetJsonByObj());
        }

        /// <summary>
        /// 检查商城价格是否已经做过关联
        /// </summary>
        public void CheckEcShopPrice()
        {
            // The shop price ID stays a string, and whatever CheckEcShopPrice returns is sent back
            // unchanged as msg.
            String ecShopPriceID = WebHelper.GetRequestParam("EcshopPriceID");                             //商城价格ID
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            int shopId = LoginUser.getLoginShopId;

            WebHelper.ResponseWrite(new { msg = dal.CheckEcShopPrice(db, ecShopPriceID, shopId) }.GetJsonByObj());
        }

        /// <summary>
        /// 设置价格关联
        /// </summary>
        public void SetPriceRelations()
        {
            // Builds one relation from the request. The two IDs go through ToInt, while ShopID is
            // taken from the login rather than from the request, so the relation is stored under
            // the caller's own shop.
            RaldalinPriceRelations raldalinPriceRelations = new RaldalinPriceRelations();
            raldalinPriceRelations.ErpPriceID = WebHelper.GetRequestParam("ErpPriceID").ToInt();            //ERP价格表ID
            raldalinPriceRelations.ErpPriceCode = WebHelper.GetRequestParam("ErpPriceCode");                //ERP价格编号
            raldalinPriceRelations.ErpPriceOldName = WebHelper.GetRequestParam("ErpPriceOldName");          //ERP价格旧名称
            raldalinPriceRelations.ErpPriceNewName = WebHelper.GetRequestParam("ErpPriceNewName");          //ERP价格新名称
            raldalinPriceRelations.EcshopPriceID = WebHelper.GetRequestParam("EcshopPriceID").ToInt();      //商城价格ID
            raldalinPriceRelations.EcshopPriceName = WebHelper.GetRequestParam("EcshopPriceName");          //商城价格名称
            raldalinPriceRelations.ShopID = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            WebHelper.ResponseWrite(new { isSuccess = new RaldalinDal().SetPriceRelations(db, raldalinPriceRelations) }.GetJsonByObj());

        }

        /// <summary>
        /// 获取预售价格
        /// </summary>
        public void GetProductPriceCan()
        {
            // Lists pre-sale prices for the current search, 15 per page.
            string erpProductNo = WebHelper.GetRequestParam("ErpProductNo");                       //搜索条件
            string erpProductName = WebHelper.GetRequestParam("ErpProductName");                    //搜索条件
            string selectType = WebHelper.GetRequestParam("selectType");                            //状态
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();                     //当前页

            int pageSize = 15;
            int shopId = LoginUser.getLoginShopId;

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            IPrice price = SyncFactory.GetPrice(shopId.ToString());

            QuerySyncPreSalePriceParam paramter = new QuerySyncPreSalePriceParam();
            paramter.ErpProductNo = erpProductNo;
            paramter.ErpProductName = erpProductName;
            // A blank selectType means 0; any other value goes through Convert.ToInt32, which
            // throws FormatException for non-numeric text.
            paramter.PriceType = string.IsNullOrWhiteSpace(selectType) ? 0 : Convert.ToInt32(selectType);
            paramter.pageIndex = pageCurrent;
            paramter.pageSize = pageSize;
            DataTable list = price.GetSyncPreSalePrice(db, shopId, paramter);

            // The total is read from paramter.rowCount after the query, the same field
            // _getExportUser reads to decide whether another page is needed.
            var result = new { pageSize, total = paramter.rowCount, list = list.ToDictionaryList() };


            WebHelper.ResponseWrite(result.GetJsonByObj());


        }

        /// <summary>
        /// 取消价格关联
        /// </summary>
        public void ClosePriceRelations()
        {
            string id = WebHelper.GetRequestParam("ID");                                                              //价格关联ID
            IDataBase idb = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());                                //数据库
            RaldalinDal dal = new RaldalinDal();
            // Unlike the other DAL calls in this class, ClosePriceRelations receives the inner
            // database idb.MultiDb.DB rather than idb itself, together with the relation id as a
            // string.
            WebHelper.ResponseWrite(new { isSuccess = dal.ClosePriceRelations(idb.MultiDb.DB, id, LoginUser.getLoginShopId) }.GetJsonByObj());
        }


        public void ExportProductPrice()
        {
            int shopId = LoginUser.getLoginShopId;
            string PageType = WebHelper.GetRequestParam("pageType");
            // An unknown pageType throws here in _getCacheKeyByPageType, before any export state
            // is read or changed.
            string cacheKey = _getCacheKeyByPageType(PageType);

            var exportResult = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, cacheKey);

            // An export already running for the same shop and page type is not started twice; the
            // caller just gets the current Doing state back.
            if (exportResult.State == ExportStateType.Doing)
            {
                WebHelper.ResponseWrite(exportResult.GetJsonByObj());
            }
            else
            {
                // Doing is stored before the task starts, so a second request that arrives while
                // the export runs takes the branch above.
                exportResult.State = ExportStateType.Doing;
                ExportHelper.Instance.SetExportResult(shopId, cacheKey, exportResult);

                // Filters are read on the request thread and captured by the task's lambda.
                // keyword is used only by the price trace export, and the other three only by the
                // two product exports.
                string erpProductNo = WebHelper.GetRequestParam("ErpProductNo");                       //搜索编号
                string erpProductName = WebHelper.GetRequestParam("ErpProductName");                   //搜索名称
                string selectType = WebHelper.GetRequestParam("selectType");                           //状态
                string keyword = WebHelper.GetRequestParam("keyword");

                var fileName = ExportHelper.Instance.GetExportFileName(null);

                // Both paths are worked out before the task starts because they read
                // HttpContext.Current, which belongs to this request and cannot be relied on
                // inside the background task.
                var physicsPath = ExportHelper.Instance.GetFilePhysicsPath(System.Web.HttpContext.Current, fileName);
                var downLoadFileUrl = ExportHelper.Instance.GetFileRelativeUrl(System.Web.HttpContext.Current, fileName);



                // The task owns the final state. On success it replaces the cached entry with Done
                // plus the file path and download URL. On any exception it stores Error with the
                // exception message and also writes a trace log.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    ILog log = new LogHelper();
                    try
                    {
                        ExcelData excelData = null;
                        switch (cacheKey)
                        {
                            case _exportProdcutPriceCacheKey:
                                var exportData = _getExportUser(shopId, erpProductNo, erpProductName, selectType);
                                excelData = _buildExcel(shopId, exportData, physicsPath);
                                break;
                            case _exportProdcutBasePriceCacheKey:
                                var exportPriceData = _getExportPrice(shopId, erpProductNo, erpProductName, selectType);
                                excelData = _buildPriceExcel(exportPriceData, physicsPath);
                                break;
                            case _exportPriceTraceCacheKey:
                                // An empty keyword fails inside the task, so the caller sees it as
                                // an Error state on a later GetExportResult poll rather than in
                                // this response.
                                if (string.IsNullOrWhiteSpace(keyword))
                                {
                                    throw new Exception("搜索条件不能为空");
                                }
                                var exportPriceTraceData = _getPriecTrace(shopId, keyword);
                                excelData = _buildPriceTraceExcel(exportPriceTraceData, physicsPath);
                                break;
                            default:
                                throw new Exception("pageType不合法");

                        }

                        var result = ExcelHelper.Instance.ExportData(excelData);
                        // A failed ExportData is turned into an exception so it ends in the same
                        // Error path, carrying result.msg as ErrorMsg.
                        if (!result.isSuccess)
                        {
                            throw new Exception(result.msg);
                        }


                        // A fresh ExportResult is stored rather than the exportResult object from
                        // the request thread, so the cached entry holds only the fields of the
                        // finished export.
                        ExportResult exportSuccessResult = new ExportResult();
                        exportSuccessResult.PhysicsPath = physicsPath;
                        exportSuccessResult.DownLoadFileUrl = downLoadFileUrl;
                        exportSuccessResult.State = ExportStateType.Done;
                        ExportHelper.Instance.SetExportResult(shopId, cacheKey, exportSuccessResult);
                    }
                    catch (Exception ex)
                    {
                        ExportResult exportErrorResult = new ExportResult();
                        exportErrorResult.State = ExportStateType.Error;
                        exportErrorResult.ErrorMsg = ex.Message;
                        ExportHelper.Instance.SetExportResult(shopId, cacheKey, exportErrorResult);

                        log.WriteTraceLog(ex);
                    }

                });


                // Sends the object marked Doing above, so a newly started export answers with
                // Doing and the client then polls GetExportResult.
                WebHelper.ResponseWrite(exportResult.GetJsonByObj());
            }


        }

        public void GetExportResult()
        {
            // Returns whatever ExportHelper holds for this shop and page type; this is how the
            // client learns that a started export has reached Done or Error and gets its download
            // URL.
            var PageType = WebHelper.GetRequestParam("pageType");
            var cacheKey = _getCacheKeyByPageType(PageType);
            int shopId = LoginUser.getLoginShopId;
            var exportResult = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, cacheKey);
            WebHelper.ResponseWrite(exportResult.GetJsonByObj());

        }

        public void DeleteExportFile()
        {
            var PageType = WebHelper.GetRequestParam("pageType");

            var cacheKey = _getCacheKeyByPageType(PageType);

            int shopId = LoginUser.getLoginShopId;
            var exportResult = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, cacheKey);

            // Only an entry that recorded a file is changed. The file is deleted, its path and URL
            // are cleared, and the state is set to Undo so the next ExportProductPrice starts
            // afresh. No response is written on either path.
            if (exportResult != null && !string.IsNullOrWhiteSpace(exportResult.PhysicsPath))
            {
                ExportHelper.Instance.DeleteExportFile(exportResult.PhysicsPath);

                exportResult.PhysicsPath = null;
                exportResult.DownLoadFileUrl = null;
                exportResult.State = ExportStateType.Undo;

                ExportHelper.Instance.SetExportResult(shopId, cacheKey, exportResult);
            }


        }

        /// <summary>
        /// Collects every pre-sale price row in pages of 1000 until pageIndex passes the reported
        /// total. For example, rowCount 2500 fetches pages 1, 2 and 3, then stops because 2500 &gt;
        /// 3000 is false; rowCount 2000 stops after page 2; rowCount 0 still costs one query.
        /// </summary>
        private List<Dictionary<string, object>> _getExportUser(int shopId, string erpProductNo, string erpProductName, string selectType)
        {
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            IPrice price = SyncFactory.GetPrice(shopId.ToString());

            List<Dictionary<string, object>> exportData = new List<Dictionary<string, object>>();
            var pageIndex = 1;
            var pageSize = 1000;
            int rowCount;
            do
            {
                QuerySyncPreSalePriceParam paramter = new QuerySyncPreSalePriceParam();
                paramter.ErpProductNo = erpProductNo;
                paramter.ErpProductName = erpProductName;
                // Same selectType rule as GetProductPriceCan: blank means 0, anything else must
                // parse as an integer.
                paramter.PriceType = string.IsNullOrWhiteSpace(selectType) ? 0 : Convert.ToInt32(selectType);
                paramter.pageIndex = pageIndex;
                paramter.pageSize = pageSize;
                // A null table or an empty page adds nothing but does not end the loop; only
                // rowCount decides that.
                var data = price.GetSyncPreSalePrice(db, shopId, paramter)?.ToDictionaryList();
                if (data != null && data.Any())
                {
                    exportData.AddRange(data);
                }
                rowCount = paramter.rowCount;
                pageIndex += 1;
            }
            while (rowCount > (pageIndex - 1) * pageSize);



            return exportData;

        }

        /// <summary>
        /// Reads base prices in pages of 1000 until the pageCount returned by _getProductPrice is
        /// passed; a pageCount of 0 still makes one call. It hands db.MultiDb.DB to
        /// _getProductPrice, whereas GetProductBasePrice hands over the outer db.
        /// </summary>
        private List<RaldalinProductRelations> _getExportPrice(int shopId, string erpProductNo, string erpProductName, string stateType)
        {
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            IPrice price = SyncFactory.GetPrice(shopId.ToString());

            List<RaldalinProductRelations> exportData = new List<RaldalinProductRelations>();
            var pageCurrent = 1;
            var pageSize = 1000;
            int rowCount, pageCount;
            do
            {
                var data = _getProductPrice(db.MultiDb.DB, price, shopId, erpProductNo, erpProductName, stateType, pageCurrent, pageSize, out rowCount, out pageCount);
                if (data != null && data.Any())
                {
                    exportData.AddRange(data);
                }
                pageCurrent += 1;
            }
            while (pageCurrent <= pageCount);



            return exportData;

        }

        /// <summary>
        /// Reads price trace records in pages of 100, with the keyword as the only filter.
        /// </summary>
        private List<RaldalinPriceTrace> _getPriecTrace(int shopId, string keyword)
        {
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            var dal = new RaldalinPriceTraceDal();


            List<RaldalinPriceTrace> exportData = new List<RaldalinPriceTrace>();
            var pageCurrent = 1;
            var pageSize = 100;
            int pageCount;
            Dictionary<string, string> dicKey = new Dictionary<string, string>();
            dicKey["keyword"] = keyword;
            do
            {
                var data = dal.GetList(db, dicKey, shopId, pageSize, pageCurrent);
                // A null result ends the loop at once and keeps the rows already gathered;
                // otherwise each result's pagecount decides whether another page is read.
                if (data == null)
                {
                    break;
                }
                if (data.list != null && data.list.Any())
                {
                    exportData.AddRange(data.list);
                }
                pageCount = data.pagecount;
                pageCurrent += 1;
            }
            while (pageCurrent <= pageCount);



            return exportData;

        }

        /// <summary>
        /// Builds the pre-sale price sheet: three fixed columns, then one column per price
        /// relation. The headers and each row walk the same pricelist in the same order, so every
        /// row has as many cells as there are headers.
        /// </summary>
        private ExcelData _buildExcel(int shopId, List<Dictionary<string, object>> list, string filePath)
        {
            ExcelData excelData = new ExcelData();
            // With no rows, an empty ExcelData is returned, with no path, sheet name, headers or
            // rows filled in.
            if (list == null || !list.Any())
            {
                return excelData;
            }
            var dal = new RaldalinDal();
            var db = DataBaseHelper.GetDB(shopId.ToString());
            List<RaldalinPriceRelations> pricelist = dal.GetPriceRelations(db, shopId);
            excelData.filePath = filePath;
            excelData.sheetName = "商品价格";

            List<string> headList = new List<string>();
            headList.Add("ERP商品编号");
            headList.Add("ERP商品名称");
            headList.Add("ERP单位");
            if (pricelist != null && pricelist.Any())
            {
                foreach (var item in pricelist)
                {
                    headList.Add(item.EcshopPriceName);
                }
            }
            excelData.RowHead = headList;

            List<List<string>> rowData = new List<List<string>>();
            foreach (var item in list)
            {
                List<string> temp = new List<string>();
                // Cells are read by column name from the dictionaries made by ToDictionaryList. A
                // key missing from a row makes the indexer throw KeyNotFoundException, and a null
                // value makes ToString throw; either one ends as the export's Error state.
                temp.Add(item["erpproductno"].ToString());
                temp.Add(item["erpproductname"].ToString());
                temp.Add(item["erpunit"].ToString());
                if (pricelist != null && pricelist.Any())
                {
                    foreach (var price in pricelist)
                    {
                        //ERP价格编号改成小写，处理之前脚本升级时没有upper,跟服务端取出来的数据对应的是小写字段的value
                        temp.Add(item[price.ErpPriceCode.ToLower()].ToString());
                    }
                }
                rowData.Add(temp);

            }
            excelData.RowData = rowData;


            return excelData;

        }

        /// <summary>
        /// Builds the base price sheet with seven fixed columns in a fixed order; an empty or null
        /// list gives an ExcelData with nothing set.
        /// </summary>
        private ExcelData _buildPriceExcel(List<RaldalinProductRelations> list, string filePath)
        {
            ExcelData excelData = new ExcelData();
            if (list == null || !list.Any())
            {
                return excelData;
            }
            excelData.filePath = filePath;
            excelData.sheetName = "基础价格";

            List<string> headList = new List<string>();
            headList.Add("ERP商品编号");
            headList.Add("ERP商品名称");
            headList.Add("单位");
            headList.Add("销售价格");
            headList.Add("市场价格");
            headList.Add("成本价格");
            headList.Add("说明");

            excelData.RowHead = headList;

            List<List<string>> rowData = new List<List<string>>();
            foreach (var item in list)
            {
                List<string> temp = new List<string>();
                temp.Add(item.ErpProductNo);
                temp.Add(item.ErpProductName);
                temp.Add(item.unit);
                // Prices are written with ToString, so their text follows the server's current
                // culture settings.
                temp.Add(item.Price.ToString());
                temp.Add(item.MktPrice.ToString());
                temp.Add(item.CostPrice.ToString());
                temp.Add(item.remark);
                rowData.Add(temp);

            }
            excelData.RowData = rowData;


            return excelData;

        }

        /// <summary>
        /// Builds the price trace sheet with six fixed columns, one row per trace record.
        /// </summary>
        private ExcelData _buildPriceTraceExcel(List<RaldalinPriceTrace> list, string filePath)
        {
            ExcelData excelData = new ExcelData();
            if (list == null || !list.Any())
            {
                return excelData;
            }
            excelData.filePath = filePath;
            excelData.sheetName = "价格跟踪";

            List<string> headList = new List<string>();
            headList.Add("往来单位");
            headList.Add("商品");
            headList.Add("商品单位");
            headList.Add("最后同步价格");
            headList.Add("同步次数");
            headList.Add("最后同步时间");

            excelData.RowHead = headList;

            List<List<string>> rowData = new List<List<string>>();
            foreach (var item in list)
            {
                List<string> temp = new List<string>();
                temp.Add(item.ErpBtypeName);
                temp.Add(item.ErpProductName);
                temp.Add(item.ErpUnit);
                // A Price of -1 marks a deleted entry and is written as a text label instead of a
                // number.
                var price = item.Price == -1 ? "已删除" : item.Price.ToString();
                temp.Add(price);
                temp.Add(item.SyncQty.ToString());
                // CreateTime is converted with ToDateTime(true) and written as yyyy-MM-dd
                // HH:mm:ss, with a 24-hour clock.
                var createTime = item.CreateTime.ToDateTime(true).ToString("yyyy-MM-dd HH:mm:ss");
                temp.Add(createTime);
                rowData.Add(temp);

            }
            excelData.RowData = rowData;


            return excelData;

        }

        /// <summary>
        /// Maps the page's pageType onto one of the three cache keys. The string switch is
        /// case-sensitive, so productpricecan does not match. Anything else throws, which stops
        /// ExportProductPrice, GetExportResult and DeleteExportFile for an unknown page before they
        /// touch any state.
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
                default:
                    throw new Exception("pageType不合法");

            }
        }

        /// <summary>
        /// 获取未同步的商品价格
        /// </summary>
        public void GetProductBasePriceUnSync()
        {
            // Lists base prices not yet synced, 15 per page.
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();   //当前页

            int pageSize = 15;


            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig raldalinConfig = GetMasterRaldalinConfig();
            IPrice price = SyncFactory.GetPrice(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            //商品编码
            Dictionary<String, String> dicWhere = new Dictionary<string, string>();
            // Filters are trimmed and added only when non-empty, so a blank search box adds no
            // condition to dicWhere.
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo").Trim();
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                dicWhere.Add("ErpProductNo", ErpProductNo);
            }
            //商品名称
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName").Trim();
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                dicWhere.Add("ErpProductName", ErpProductName);
            }
            //拼装参数
            QueryPageParam paramter = new QueryPageParam();
            paramter.pageIndex = pageCurrent;
            paramter.pageSize = pageSize;
            paramter.dicWhere = dicWhere;
            // GetUnSyncProductPrice receives the master config together with the page and filter
            // settings.
            PageResult<List<RaldalinProductRelations>> pageResult = price.GetUnSyncProductPrice(db, raldalinConfig, paramter);

            List<RaldalinProductRelations> list = pageResult.data;

            EnumErpType erpType = ErpVersion.GetErpType(shopId.ToString());

            
            // pageSize in the reply comes from pageResult, not from the local 15. The list is
            // projected to short client field names and sent with the base price sync switch, the
            // ERP type name and the multi-goods matching flag.
            WebHelper.ResponseWrite(new { pageSize = pageResult.pageSize, total = pageResult.rowCount, list = list.Select(q => new { name = q.ErpProductName, unSyncProductNo = q.ErpProductNo, no = q.EcShopSkuNo, skuName = q.EcShopSkuName, unit = q.unit, costPrice = q.CostPrice, mktPrice = q.MktPrice, price = q.Price }), isOpen = raldalinConfig.isSyncProductBasePrice, erpType = erpType.ToString(), IsOpenMatchMutiGoods = raldalinConfig.IsOpenMatchMutiGoods }.GetJsonByObj());


        }
        /// <summary>
        /// 获取基础价格
        /// </summary>
        public void GetProductBasePrice()
        {
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();                     //当前页

            int pageSize = 15;

            // These starting values are replaced by the out arguments of _getProductPrice.
            int rowCount = 1;
            int pageCount = 0;
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo").Trim();                       //搜索条件
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName").Trim();                    //搜索条件
            string stateType = WebHelper.GetRequestParam("stateType").Trim();                            //状态
            int shopId = LoginUser.getLoginShopId;


            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            IPrice price = SyncFactory.GetPrice(shopId.ToString());

            List<RaldalinProductRelations> list = _getProductPrice(db, price, shopId, ErpProductNo, ErpProductName, stateType, pageCurrent, pageSize, out rowCount, out pageCount);

            EnumErpType erpType = ErpVersion.GetErpType(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();

            RaldalinConfig raldalinConfig = GetMasterRaldalinConfig();
            // The switches come from the master config, while the price query inside
            // _getProductPrice uses GetRaldalinConfig(shopId).
            WebHelper.ResponseWrite(new { pageSize = pageSize, total = rowCount, list = list.Select(q => new { name = q.ErpProductName, no = q.ErpProductNo, unit = q.unit, skuNo = q.EcShopSkuNo, skuName = q.EcShopSkuName, costPrice = q.CostPrice, mktPrice = q.MktPrice, price = q.Price, remark = q.remark }), isOpen = raldalinConfig.isSyncProductBasePrice, erpType = erpType.ToString(), IsOpenMatchMutiGoods = raldalinConfig.IsOpenMatchMutiGoods }.GetJsonByObj());


        }

        /// <summary>
        /// Builds the filter dictionary from whichever of product number, name and state are
        /// non-empty, under the keys ErpProductNo, ErpProductName and State. It passes
        /// GetRaldalinConfig for the given shop to GetProductPrice, which fills rowCount and
        /// pageCount.
        /// </summary>
        private List<RaldalinProductRelations> _getProductPrice(IDataBase db, IPrice price, int shopId, string erpProductNo, string erpProductName, string stateType, int pageCurrent, int pageSize, out int rowCount, out int pageCount)
        {
            Dictionary<string, string> dicPara = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(erpProductNo))
            {
                dicPara.Add("ErpProductNo", erpProductNo);
            }
            if (!string.IsNullOrEmpty(erpProductName))
            {
                dicPara.Add("ErpProductName", erpProductName);
            }
            if (!string.IsNullOrEmpty(stateType))
            {
                dicPara.Add("State", stateType);
            }

            return price.GetProductPrice(db, GetRaldalinConfig(shopId), dicPara, pageCurrent, pageSize, out rowCount, out pageCount);

        }

        /// <summary>
        /// 手动上传
        /// </summary>
        public void SyncBasePrice()
        {
            // Calls TimeCallBack on a SyncProductBasePrice built from the master config within
            // this request, and reports result 1 once that call returns without throwing.
            RaldalinConfig raldalinConfig = GetMasterRaldalinConfig();
            var request = new SyncProductBasePrice(raldalinConfig);
            request.TimeCallBack(raldalinConfig);

            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj());
        }

        /// <summary>
        /// 重置上传
        /// </summary>
        public void ReSetSyncBasePrice()
        {
            // Monthly quota: the ext config row for this keyword stores the remaining count in
            // KeyValue and the month it belongs to in KeyDesc as yyyy-MM.
            string keyWord = "ReSetBasePriceTimes";
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            var extConfig = raldalinDal.GetRaldalinExtConfig(db, shopId, keyWord);
            // A missing row, or a row from an earlier month, starts the month at 10. Otherwise the
            // stored count is used: for example, KeyValue 3 for the current month lets this reset
            // run and saves 2.
            int times = 10;
            if (extConfig != null)
            {
                if (extConfig.KeyDesc == System.DateTime.Now.ToString("yyyy-MM"))
                {
                    times = extConfig.KeyValue.ToInt32IfNull(0);
                }
            }



            // At zero or below nothing is reset and result 0 is returned with the refusal message.
            if (times <= 0)
            {
                WebHelper.ResponseWrite(new { result = 0, msg = "本月可重置上传5次已使用完。不可重置上传！" }.GetJsonByObj());
                return;
            }


            var raldalinPriceTraceDal = new RaldalinPriceTraceDal();


            raldalinPriceTraceDal.UpdateRaldalinBasePriceTime(db, shopId);





            // The count is reduced only after UpdateRaldalinBasePriceTime returns, so a reset that
            // throws does not use up the quota.
            times = times - 1;
            // A new RaldalinExtConfig stamped with the current month is saved each time, which
            // also moves the row to the new month on the first reset of that month.
            extConfig = new RaldalinExtConfig();
            extConfig.ShopId = shopId;
            extConfig.KeyWord = keyWord;
            extConfig.KeyValue = times.ToString();
            extConfig.KeyDesc = System.DateTime.Now.ToString("yyyy-MM");
            raldalinDal.SaveExtConfig(db, extConfig);

            WebHelper.ResponseWrite(new { result = 1, msg = string.Format("重置成功！本月还可以重置{0}次。请您谨慎使用重置功能", times) }.GetJsonByObj());

        }

        /// <summary>
        /// 重置失败
        /// </summary>
        public void ResetFailBasePrice()
        {
            // Unlike the quota-limited resets, this has no monthly limit; it calls
            // ResetRaldalinFailBasePrice for the logged-in shop and reports result 1.
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RaldalinPriceTraceDal();

            dal.ResetRaldalinFailBasePrice(db, LoginUser.getLoginShopId);

            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj());

        }

        /// <summary>
        /// 获取未同步的预售价格
        /// </summary>
        public void GetProductPriceUnSync()
        {
            // Search values are passed on untrimmed, unlike GetProductBasePriceUnSync. The rows
            // come back as a DataTable that ToDictionaryList turns into the JSON list.
            string erpProductNo = WebHelper.GetRequestParam("ErpProductNo");                       //搜索条件
            string erpProductName = WebHelper.GetRequestParam("ErpProductName");                    //搜索条件
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();                          //当前页
            int pageSize = 15;

            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig raldalinConfig = GetMasterRaldalinConfig();
            IPrice price = SyncFactory.GetPrice(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;

            //商品编码
            QueryUnSyncPreSalePriceParam paramter = new QueryUnSyncPreSalePriceParam();
            paramter.pageIndex = pageCurrent;
            paramter.pageSize = pageSize;
            paramter.ErpProductNo = erpProductNo;
            paramter.ErpProductName = erpProductName;
            
            PageResult<DataTable> pageResult = price.GetUnSyncPreSalePrice(db, raldalinConfig, paramter);

            DataTable dt = pageResult.data;

            WebHelper.ResponseWrite(new { pageSize = pageSize, total = pageResult.rowCount, list = dt.ToDictionaryList() }.GetJsonByObj());
        }
        /// <summary>
        /// 手动上传预售价格
        /// </summary>
        public void SyncProductPrePrice()
        {
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinDal raldalinDal = new RaldalinDal();
            RaldalinConfig raldalinConfig = GetMasterRaldalinConfig();
            var syncProductPrice = new SyncProductPrice(raldalinConfig);

            // The search filters and the current page are passed on to SyncData along with the
            // master config.
            string erpProductNo = WebHelper.GetRequestParam("ErpProductNo");                       //搜索条件
            string erpProductName = WebHelper.GetRequestParam("ErpProductName");                    //搜索条件
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();                          //当前页
            int pageSize = 15;

            // Sets the inner database's MultiDb to a new MultiDBInfo whose DB is that same inner
            // database, so SyncData gets an object whose MultiDb.DB points back to itself. This
            // replaces whatever MultiDb the inner object had before.
            IDataBase mydb = db.MultiDb.DB;
            mydb.MultiDb = new MultiDBInfo();
            mydb.MultiDb.DB = db.MultiDb.DB;
            syncProductPrice.SyncData(mydb, raldalinConfig, erpProductName, erpProductNo, pageCurrent, pageSize);


            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj());
        }
        /// <summary>
        /// 重置上传预售价格
        /// </summary>
        public void ReDoPrePriceFail()
        {
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RaldalinPriceTraceDal();
            // Clears pre-sale price upload failures with no quota check, passing the inner
            // database db.MultiDb.DB.
            dal.ClearRaldalinPreSalePriceUploadFail(db.MultiDb.DB, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj());

        }

        /// <summary>
        /// 重置未上传次数
        /// </summary>
        public void ReSetPrePrice()
        {
            // Same monthly quota pattern as ReSetSyncBasePrice under its own keyword, but a new
            // month starts at 5 instead of 10.
            string keyWord = "ReSetPrePriceTimes";
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            var extConfig = raldalinDal.GetRaldalinExtConfig(db, shopId, keyWord);
            int times = 5;
            if (extConfig != null)
            {
                if (extConfig.KeyDesc == System.DateTime.Now.ToString("yyyy-MM"))
                {
                    times = extConfig.KeyValue.ToInt32IfNull(0);
                }
            }



            if (times <= 0)
            {
                WebHelper.ResponseWrite(new { result = 0, msg = "本月可重置上传5次已使用完。不可重置上传！" }.GetJsonByObj());
                return;
            }


            var raldalinPriceTraceDal = new RaldalinPriceTraceDal();


            // DeleteRaldalinPreSalePrice runs before the counter is lowered and saved, so the
            // quota is spent only once the delete returns.
            raldalinPriceTraceDal.DeleteRaldalinPreSalePrice(db, shopId);

            times = times - 1;
            // The reply is built before saving but written afterwards, so if SaveExtConfig throws,
            // no success message is sent.
            var result = new { result = 1, msg = string.Format("重置成功！本月还可以重置{0}次。请您谨慎使用重置功能", times) };

            extConfig = new RaldalinExtConfig();
            extConfig.ShopId = shopId;
            extConfig.KeyWord = keyWord;
            extConfig.KeyValue = times.ToString();
            extConfig.KeyDesc = System.DateTime.Now.ToString("yyyy-MM");
            raldalinDal.SaveExtConfig(db, extConfig);
            WebHelper.ResponseWrite(result.GetJsonByObj());
        }

        /// <summary>
        /// 重置上传次数(价格跟踪)
        /// </summary>
        public void ReDoPriceTrace()
        {
            // Third quota keyword, also starting a new month at 5. Each keyword keeps its own
            // count, so using one reset does not reduce the others.
            string keyWord = "ReSetPriceTraceTimes";
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            var extConfig = raldalinDal.GetRaldalinExtConfig(db, shopId, keyWord);
            int times = 5;
            if (extConfig != null)
            {
                if (extConfig.KeyDesc == System.DateTime.Now.ToString("yyyy-MM"))
                {
                    times = extConfig.KeyValue.ToInt32IfNull(0);
                }
            }



            if (times <= 0)
            {
                WebHelper.ResponseWrite(new { result = 0, msg = "本月可重置上传5次已使用完。不可重置上传！" }.GetJsonByObj());
                return;
            }

            var raldalinPriceTraceDal = new RaldalinPriceTraceDal();
            // The shop id passed here is read again from LoginUser.getLoginShopId, the same
            // property that set the local shopId.
            raldalinPriceTraceDal.ReDoPriceTrace(db, LoginUser.getLoginShopId);

            times = times - 1;
            var result = new { result = 1, msg = string.Format("重置成功！本月还可以重置{0}次。请您谨慎使用重置功能", times) };

            extConfig = new RaldalinExtConfig();
            extConfig.ShopId = shopId;
            extConfig.KeyWord = keyWord;
            extConfig.KeyValue = times.ToString();
            extConfig.KeyDesc = System.DateTime.Now.ToString("yyyy-MM");
            raldalinDal.SaveExtConfig(db, extConfig);
            WebHelper.ResponseWrite(result.GetJsonByObj());
        }

        /// <summary>
        /// 重置价格跟踪失败记录
        /// </summary>
        public void ResetFailPriceTrace()
        {
            // The database here is chosen by the shopID from GetRaldalinConfig, while the reset is
            // scoped to the logged-in shop id.
            var db = DataBaseHelper.GetDB(this.GetRaldalinConfig().shopID.ToString());
            var priceTraceDal = new RaldalinPriceTraceDal();
            // No quota applies here; success is reported once ReDoFailPriceTrace returns.
            priceTraceDal.ReDoFailPriceTrace(db, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new { result = 1, msg = "重置成功" }.GetJsonByObj());
        }
    }
}
