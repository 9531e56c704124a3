/*
 * Holds the shared data access and rule logic for extracting ERP orders and stock and for deciding
 * which products are shared, with table and procedure names prefixed by the overridable DBName.
 * CheckShareStatusV2 runs a fixed chain: share-all, SKU whitelist, blacklist, then category, brand
 * and keyword checks. It writes its remark and warning results back into the ShareFilterParams it
 * receives, using rules from GetErpShareConfigSetting and keywords from GetEcShopProductKeywords.
 * SyncWarningProducts then stores those warnings, inserting new products and updating known ones
 * in transactional pages of ten. The redo and mark-to-normal methods flip IsSync on order and
 * stock rows chosen by number lists or by date and warehouse filters, and the rest report counts
 * and totals or clear logs.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Msg.Push;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Base for shop-specific extract DALs; derived classes may override DBName and the virtual
    /// query and batch methods, while the share-rule chain and the keyword file cache are shared as
    /// written here.
    /// </summary>
    public abstract class IRaldalinExtractDataDal
    {
        static Dictionary<int, DateTime> dataCheckInfoExprie = new Dictionary<int, DateTime>();
        /// <summary>
        /// Static, so one lock serializes keyword file reads, API fetches and file writes across
        /// every instance and every shop.
        /// </summary>
        static object getKeywordsLocker = new object();
        /// <summary>
        /// Prefix placed directly before each table or procedure name in the SQL built below; the
        /// default empty prefix leaves names unqualified.
        /// </summary>
        protected virtual string DBName { get { return ""; } }


        /// <summary>
        /// Loads the per-shop SKU rule rows that SKURuleCompare later filters by IsIncludeReverse
        /// for both the whitelist and the blacklist.
        /// </summary>
        private List<ShareRuleSKU> GetErpShareRuleProductList(IDataBase db, int shopId)
        {
            // Column aliases match the ShareRuleSKU property names so ToEntitiyList can map them;
            // shopId is formatted straight into the text.
            string sql = string.Format("SELECT ErpProductId ProductId,ErpProductName ProductName,OperateType OpType,OperateTime OpTime,IsIncludeReverse FROM  {0}RaldalinExtractProductSelect a  where shopId={1}", DBName, shopId);
            DataTable dt = db.GetDataTable(sql);
            // A missing table or failed query aborts the extraction by throwing, while a table
            // with columns but zero rows is accepted and yields an empty list.
            if (dt == null || dt.Columns.Count <= 0)
            {
                throw new Exception("经销商黑白名单查询失败，抽数失败");
            }
            return dt.ToEntitiyList<ShareRuleSKU>();
        }

        /// <summary>
        /// Splits incoming warnings against stored rows for the same products into three groups:
        /// new rows, same-type repeats and type changes, and writes each group with its own batch
        /// method.
        /// </summary>
        public virtual void SyncWarningProducts(IDataBase db, List<RaldalinExtractProductShareWarning> warningProducts)
        {
            if (warningProducts.Any())
            {
                // The shop id of the first item is used for the lookup, so the list is expected to
                // hold one shop's products.
                var shopId = warningProducts.First().ShopId;
                var ids = warningProducts.Select(n => n.ErpProductId).ToList();
                var sql = string.Format("SELECT * FROM  {0}RaldalinExtractProductShareWarning WHERE SHOPID={1} AND ErpProductId IN ({2})", DBName, shopId, ids.ToJoinSqlString());
                // Loads the stored warnings for these products only, so matching below is by
                // ErpProductId within that shop.
                var oldWarningData = db.GetDataTable(sql).ToEntitiyList<RaldalinExtractProductShareWarning>(); ;
                List<RaldalinExtractProductShareWarning> needUpdateList = new List<RaldalinExtractProductShareWarning>();
                List<RaldalinExtractProductShareWarning> needInsertList = new List<RaldalinExtractProductShareWarning>();
                List<RaldalinExtractProductShareWarning> needWaningTypeChangeUpdateList = new List<RaldalinExtractProductShareWarning>();
                foreach (var item in warningProducts)
                {
                    var oldData = oldWarningData.FirstOrDefault(n => n.ErpProductId == item.ErpProductId);
                    if (oldData == null)
                    {
                        needInsertList.Add(item);
                        continue;
                    }
                    // Reuses the stored row Id so the update targets it, and bumps the count; for
                    // example a stored WarningCount of 3 is written back as 4.
                    item.Id = oldData.Id;
                    item.WarningCount = oldData.WarningCount + 1;
                    // A changed warning type goes to the path that also rewrites WarningType and
                    // resets the notice and ignore flags; a same-type repeat keeps those flags as
                    // stored.
                    if (item.WarningType != oldData.WarningType)
                    {
                        needWaningTypeChangeUpdateList.Add(item);
                        continue;
                    }
                    needUpdateList.Add(item);
                }
                // Inserts run first, then plain updates, then type-change updates; each batch
                // method opens its own transaction, so one group can commit while a later one
                // rolls back.
                if (needInsertList.Any())
                {
                    BatchInserWarningData(db, needInsertList);
                }
                if (needUpdateList.Any())
                {
                    OperateUpdateList(db, needUpdateList);
                }
                if (needWaningTypeChangeUpdateList.Any())
                {
                    NeedWaningTypeChangeUpdateList(db, needWaningTypeChangeUpdateList);
                }
            }
        }

        /// <summary>
        /// It inserts in pages of 10 rows inside one transaction. Any failure rolls back every page
        /// and is passed on to the caller.
        /// </summary>
        protected virtual void BatchInserWarningData(IDataBase db, List<RaldalinExtractProductShareWarning> needInsertList)
        {
            db.BeginTransaction();
            // Pages are numbered from 1; with 23 rows the pages hold 10, 10 and 3, and the fourth,
            // empty page ends the loop.
            int current = 1;
            int pageSize = 10;
            try
            {
                while (true)
                {
                    var list = needInsertList.Skip((current - 1) * pageSize).Take(pageSize).ToList();
                    if (list == null || !list.Any())
                    {
                        break;
                    }
                    // One timestamp per page fills both CreateTime and UpdateTime for every row of
                    // that page.
                    db.AddInParam("opTime", DateTime.Now);
                    StringBuilder insertSqlBuilder = new StringBuilder();
                    // Builds one multi-row INSERT ... SELECT ... UNION ALL SELECT statement per
                    // page; parameter names carry the row index 0 to 9, so each page reuses the
                    // same names.
                    insertSqlBuilder.Append("insert into " + DBName + "RaldalinExtractProductShareWarning(ShopId,ErpProductId,ErpProductNo,ErpProductName,ShareRuleType,ShareRemark,WarningType,WarningRemark,IsNoticeAgent,IsNoticeBrand,IsIgnore,CreateTime,UpdateTime)");
                    for (var i = 0; i < list.Count; i++)
                    {
                        var item = list[i];
                        db.AddInParam($"ShopId{i}", item.ShopId);
                        db.AddInParam($"ErpProductId{i}", item.ErpProductId);
                        db.AddInParam($"ErpProductNo{i}", item.ErpProductNo);
                        db.AddInParam($"ErpProductName{i}", item.ErpProductName);
                        db.AddInParam($"ShareRuleType{i}", item.ShareRuleType);
                        db.AddInParam($"ShareRemark{i}", item.ShareRemark);
                        db.AddInParam($"WarningType{i}", item.WarningType);
                        db.AddInParam($"WarningRemark{i}", item.WarningRemark);
                        // The notice and ignore flags always start at 0 for a newly warned
                        // product.
                        insertSqlBuilder.Append($"select  @ShopId{i},@ErpProductId{i},@ErpProductNo{i},@ErpProductName{i},@ShareRuleType{i},@ShareRemark{i},@WarningType{i},@WarningRemark{i},0,0,0,@opTime,@opTime union all ");
                    }
                    // TrimEnd drops the trailing union keyword left by the last SELECT so the
                    // statement is complete.
                    db.ExecSQL(insertSqlBuilder.TrimEnd(" union all ").ToString());
                    current++;
                }
                db.CommitTransaction();
            }
            catch
            {
                db.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Updates same-type warnings in pages of ten inside one transaction; on any exception it
        /// rolls back all pages and returns without rethrowing, so SyncWarningProducts carries on.
        /// </summary>
        protected virtual void OperateUpdateList(IDataBase db, List<RaldalinExtractProductShareWarning> needUpdateList)
        {
            db.BeginTransaction();
            int current = 1;
            int pageSize = 10;
            try
            {
                while (true)
                {
                    var list = needUpdateList.Skip((current - 1) * pageSize).Take(pageSize).ToList();
                    if (list == null || !list.Any())
                    {
                        break;
                    }

                    StringBuilder updateSqlBuilder = new StringBuilder();
                    db.AddInParam("opTime", DateTime.Now);
                    for (var i = 0; i < list.Count; i++)
                    {
                        var item = list[i];
                        db.AddInParam($"ErpProductId{i}", item.ErpProductId);
                        db.AddInParam($"ErpProductNo{i}", item.ErpProductNo);
                        db.AddInParam($"ErpProductName{i}", item.ErpProductName);
                        db.AddInParam($"ShareRuleType{i}", item.ShareRuleType);
                        db.AddInParam($"ShareRemark{i}", item.ShareRemark);
                        db.AddInParam($"WarningRemark{i}", item.WarningRemark);
                        db.AddInParam($"WarningCount{i}", item.WarningCount);
                        // WarningType, IsNoticeAgent, IsNoticeBrand and IsIgnore are not in this
                        // SET list, so an ignored warning stays ignored when it repeats; the row
                        // is targeted by the stored Id formatted into the text.
                        updateSqlBuilder.AppendLine($"UPDATE {DBName}RaldalinExtractProductShareWarning SET ErpProductNo = @ErpProductNo{i},ErpProductName=@ErpProductName{i},WarningRemark=@WarningRemark{i},ShareRuleType=@ShareRuleType{i},ShareRemark=@ShareRemark{i},WarningCount=@WarningCount{i},UpdateTime=@opTime WHERE Id={item.Id};");
                    }
                    db.ExecSQL(updateSqlBuilder.ToString());
                    current++;
                }
                db.CommitTransaction();
            }
            catch
            {
                db.RollbackTransaction();
            }
        }

        /// <summary>
        /// Same paging and rollback as OperateUpdateList, but for products whose warning type
        /// changed, so the new type is stored and the row is treated as fresh.
        /// </summary>
        protected virtual void NeedWaningTypeChangeUpdateList(IDataBase db, List<RaldalinExtractProductShareWarning> needWaningTypeChangeUpdateList)
        {
            db.BeginTransaction();
            int current = 1;
            int pageSize = 10;
            try
            {
                while (true)
                {
                    var list = needWaningTypeChangeUpdateList.Skip((current - 1) * pageSize).Take(pageSize).ToList();
                    if (list == null || !list.Any())
                    {
                        break;
                    }

                    StringBuilder updateSqlBuilder = new StringBuilder();
                    db.AddInParam("opTime", DateTime.Now);
                    for (var i = 0; i < list.Count; i++)
                    {
                        var item = list[i];
                        db.AddInParam($"ErpProductId{i}", item.ErpProductId);
                        db.AddInParam($"ErpProductNo{i}", item.ErpProductNo);
                        db.AddInParam($"ErpProductName{i}", item.ErpProductName);
                        db.AddInParam($"ShareRuleType{i}", item.ShareRuleType);
                        db.AddInParam($"ShareRemark{i}", item.ShareRemark);
                        db.AddInParam($"WarningType{i}", item.WarningType);
                        db.AddInParam($"WarningRemark{i}", item.WarningRemark);
                        db.AddInParam($"WarningCount{i}", item.WarningCount);
                        // Resetting IsNoticeAgent, IsNoticeBrand and IsIgnore to 0 makes a changed
                        // warning show up again even if the old one had been noticed or ignored.
                        updateSqlBuilder.AppendLine($@"UPDATE {DBName}RaldalinExtractProductShareWarning SET ErpProductNo = @ErpProductNo{i},ErpProductName=@ErpProductName{i},ShareRuleType=@ShareRuleType{i},
                                    ShareRemark=@ShareRemark{i},WarningType=@WarningType{i},WarningRemark=@WarningRemark{i},IsNoticeAgent=0,IsNoticeBrand=0,IsIgnore=0,WarningCount=@WarningCount{i},
                                    UpdateTime=@opTime WHERE Id={item.Id}");
                    }
                    db.ExecSQL(updateSqlBuilder.ToString());
                    current++;
                }
                db.CommitTransaction();
            }
            catch
            {
                db.RollbackTransaction();
            }
        }

        /// <summary>
        /// Returns the shop's black and white keyword lists from a local file cached for a day,
        /// falling back to the remote API under the shared lock.
        /// </summary>
        public BIBillGetDesensitizeDataResult GetEcShopProductKeywords(RaldalinConfig ecShopcfg)
        {
            lock (getKeywordsLocker)
            {
                return readKeyWordsLogs(ecShopcfg);
            }
        }

        /// <summary>
        /// Resolves the per-shop cache file under App_Data/extractKeywords, creating the folder and
        /// an empty file when missing so the later read and last-write-time calls find a file.
        /// </summary>
        string getKeywordsFilename(int shopId)
        {
            string filename = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "extractKeywords", string.Format("{0}-marskeywords.raldalin", shopId));
            var file = new FileInfo(filename);
            if (!file.Directory.Exists)
            {
                file.Directory.Create();
            }
            if (!file.Exists)
            {
                file.Create().Close();
            }
            return filename;
        }

        /// <summary>
        /// The cache is used only while it is less than a day old and parses; otherwise the API is
        /// called and, once the result passes every check, written back to the file.
        /// </summary>
        BIBillGetDesensitizeDataResult readKeyWordsLogs(RaldalinConfig ecShopcfg)
        {
            string filename = getKeywordsFilename(ecShopcfg.shopID);
            DateTime Last = File.GetLastWriteTime(filename);
            string content = File.ReadAllText(filename);
            BIBillGetDesensitizeDataResult localobj = null;
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    // A corrupt or partial cache file is treated as no cache, which forces a fresh
                    // fetch instead of failing.
                    localobj = content.ParseFormJson<BIBillGetDesensitizeDataResult>();
                }
                catch (Exception)
                {
                }
            }
            // Both conditions are required: a file written within the last 24 hours that held
            // unparseable content still triggers a fetch.
            if (Last.AddDays(1) > DateTime.Now && localobj != null)
            {
                return localobj;
            }
            int tryCount = 0;
            BIBillGetDesensitizeDataResult result = null;
            // Retries null API results; tryCount is checked before sleeping, so calls run with
            // tryCount 0 to 4, giving five calls and four 2-second waits before the exception
            // reports 4 attempts.
            while (true)
            {
                result = new RaldalinServiceAPI(ecShopcfg.appSecret, ecShopcfg.AccessToken, ecShopcfg.shopID).GetDesensitizeData();
                if (result != null)
                {
                    break;
                }
                if (tryCount > 3)
                {
                    throw new Exception($"http网络异常，连续[{tryCount}次]未成功获取到黑白名单数据,抽数异常");
                }
                Thread.Sleep(2000);
                tryCount++;
            }
            // A non-zero code or an empty blacklist or whitelist throws before the file is
            // written, so the previous cache content is kept.
            if (result.code != 0)
            {
                throw new Exception($"无法获取黑名单或白名单数据,抽数异常");
            }
            if (result.blackList == null || !result.blackList.Any())
            {
                throw new Exception($"无法获取黑名单数据,抽数异常");
            }
            if (result.result == null || !result.result.Any())
            {
                throw new Exception($"无法获取白名单数据,抽数异常");
            }
            // Writing the file also refreshes its last write time, which restarts the one-day
            // cache window.
            File.WriteAllText(filename, result.GetJsonByObj());
            return result;
        }

        /// <summary>
        /// Decides whether one ERP product is shared; the fields of filterParams act as outputs:
        /// shareRemark, shareRuleType, warningType and warningTypeRemark are reset here and filled
        /// by the steps below.
        /// </summary>
        public EnumProductShareStatus CheckShareStatusV2(ShareFilterParams filterParams)
        {
            // Names default to empty strings so the Contains and Trim calls in the later checks do
            // not meet null.
            filterParams.erpProductName = filterParams.erpProductName ?? "";
            filterParams.erpBrandName = filterParams.erpBrandName ?? "";
            filterParams.shareRemark = "";
            filterParams.shareRuleType = EnumShareRuleType.None;
            var filterStatus = EnumProductShareStatus.NotShare;
            filterParams.warningType = EnumWarningType.None;
            filterParams.warningTypeRemark = string.Empty;
            // Share-all wins over every list, so blacklisted products are still shared in this
            // mode.
            if (filterParams.rule.IsCheckAll)
            {
                filterParams.shareRemark = "分享全部商品";
                filterStatus = EnumProductShareStatus.Share;
                filterParams.shareRuleType = EnumShareRuleType.ShareAllSKU;
                return addWaringInfo(filterParams, filterStatus); ;
            }
            // The whitelist is checked before the blacklist, so a product in both is shared.
            if (validateWhiteList(filterParams))
            {
                return addWaringInfo(filterParams, EnumProductShareStatus.Share);
            }
            if (blackValidate(filterParams))
            {
                return addWaringInfo(filterParams, filterStatus);
            }
            // Category, brand and keyword checks run as a chain, each receiving the previous
            // status; brand keeps an earlier Share and keyword can override or keep it.
            filterStatus = validateCategory(filterParams);
            filterStatus = validateBrand(filterParams, filterStatus);
            filterStatus = validateKeyword(filterParams, filterStatus);
            return addWaringInfo(filterParams, filterStatus);
        }


        /// <summary>
        /// True only when the product-array check is on and an Include SKU rule matches the
        /// product; it sets the remark on a match.
        /// </summary>
        bool validateWhiteList(ShareFilterParams filterParams)
        {
            if (!filterParams.rule.IsCheckProductArray)
            {
                return false;
            }
            var skuRule = SKURuleCompare(filterParams, EnumIsIncludeReverse.Include);
            if (skuRule != null)
            {
                filterParams.shareRemark = "通过白名单设置命中分享";
                return true;
            }
            return false;
        }
        /// <summary>
        /// 当返回null时，说吗未命中规则,全部不分享（分享则走后面的规则判断，(品牌商品名称等)）
        /// </summary>
        /// <param name="filterParams"></param>
        /// <returns></returns>
        private ShareRuleSKU SKURuleCompare(ShareFilterParams filterParams, EnumIsIncludeReverse isIncludeReverse)
        {
            // The compare field is chosen by a case-insensitive match with the name of the skuId
            // enum member; any other value, including null, compares by product name.
            var isUseById = filterParams.rule.SKUCompareField.ToStringIfNull("").ToLower() == ENUMSKUCompareField.skuId.ToString().ToLower();
            // The product id is trimmed without a null default, unlike the name, which
            // CheckShareStatusV2 has already defaulted to an empty string.
            string erpProduct = isUseById ? filterParams.erpProductId.Trim() : filterParams.erpProductName.Trim();
            if (filterParams.rule.SKUShareRuleList == null || !filterParams.rule.SKUShareRuleList.Any())
            {
                return null;
            }
            // Whitelist calls pass Include and blacklist calls pass Exclude, so one rule table
            // serves both lists, split by the IsIncludeReverse column.
            var filterData = filterParams.rule.SKUShareRuleList.Where(n => n.IsIncludeReverse == (int)isIncludeReverse);
            if (isUseById)
            {
                // Matching is exact and case-sensitive after trimming both sides; the first
                // matching rule is returned.
                return filterData.FirstOrDefault(n => n.ProductId.Trim() == erpProduct);
            }
            return filterData.FirstOrDefault(n => n.ProductName.Trim() == erpProduct);

        }

        /// <summary>
        /// Sets the warning from standard keyword hits: NotShare with at least one hit becomes
        /// Doubtful, Share with no hit becomes Overflow, and the remaining cases leave warningType
        /// as None.
        /// </summary>
        private EnumProductShareStatus addWaringInfo(ShareFilterParams filterParams, EnumProductShareStatus enumProductShareStatus)
        {
            // Counts case-sensitive substring hits, unlike validateKeyword, which lowercases; a
            // null keyword list counts as zero hits, so any Share result then becomes Overflow.
            var hitedKeywordCount = filterParams.StandardProductKeywords?.Count(n => filterParams.erpProductName.Contains(n)) ?? 0;
            if (enumProductShareStatus == EnumProductShareStatus.NotShare)
            {
                if (hitedKeywordCount > 0)
                {
                    filterParams.warningType = EnumWarningType.Doubtful;
                }
            }
            else
            {
                if (hitedKeywordCount <= 0)
                {
                    //分享了不应该分享的商品
                    filterParams.warningType = EnumWarningType.Overflow;
                }
            }
            // The remark is always refreshed from the final warning type, including None.
            filterParams.warningTypeRemark = filterParams.warningType.ToDescription();
            return enumProductShareStatus;
        }

        /// <summary>
        /// 当返回true时，则表示命中且直接不分享此商品
        /// </summary>
        /// <param name="filterParams"></param>
        /// <returns></returns>
        private bool blackValidate(ShareFilterParams filterParams)
        {
            // With the blacklist flag off the check is skipped only when there are also no black
            // keywords; if keywords exist, the Exclude SKU rules below are still consulted.
            if (!filterParams.rule.IsCheckBlackProductList)
            {
                var isHasKeywordEnable = filterParams.StandardBlackProductKeywords != null && filterParams.StandardBlackProductKeywords.Any();
                if (!isHasKeywordEnable)
                {
                    return false;
                }
            }
            var skuRule = SKURuleCompare(filterParams, EnumIsIncludeReverse.Exclude);
            if (skuRule != null)
            {
                filterParams.shareRemark = "通过黑名单品类命中，不分享此商品";
                return true;
            }
            if (filterParams.StandardBlackProductKeywords != null && filterParams.StandardBlackProductKeywords.Any())
            {
                // Black keywords match as case-insensitive trimmed substrings of the product name;
                // for example keyword "Test" hits the name "my test kit".
                var keyword = filterParams.StandardBlackProductKeywords.FirstOrDefault(n => filterParams.erpProductName.ToLower().Trim().Contains(n.ToLower().Trim()));
                if (keyword != null)
                {
                    filterParams.shareRemark = $"通过黑名单关键词 命中 不分享此商品";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns NotShare when category filtering is off or no SKU rules are loaded; otherwise
        /// the decision comes from the shop-specific extract order object looked up by shop id.
        /// </summary>
        protected virtual EnumProductShareStatus validateCategory(ShareFilterParams filterParams)
        {
            if (!filterParams.rule.IsCheckFilterByProductCategory)
            {
                return EnumProductShareStatus.NotShare;
            }
            if (filterParams.rule.SKUShareRuleList == null || !filterParams.rule.SKUShareRuleList.Any())
            {
                // The remark is cleared so no whitelist or blacklist text is left behind on this
                // NotShare result.
                filterParams.shareRemark = "";
                return EnumProductShareStatus.NotShare;
            }
            return SyncFactory.GetExtractOrder(filterParams.shopId.ToString()).ValidateCategory(filterParams);
        }

        /// <summary>
        /// Can only promote NotShare to Share; an incoming Share is returned untouched so a
        /// category hit is not undone.
        /// </summary>
        protected EnumProductShareStatus validateBrand(ShareFilterParams filterParams, EnumProductShareStatus enumProductShareStatus)
        {
            if (enumProductShareStatus == EnumProductShareStatus.Share)
            {
                return enumProductShareStatus;
            }
            // Without the flag, a configured brand list or a brand name, the incoming status
            // passes through unchanged.
            if (!filterParams.rule.IsCheckFilterByBrandKeywords || filterParams.rule.FilterByBrandKeywords.IsNullOrWhiteSpace() || filterParams.erpBrandName.IsNullOrWhiteSpace())
            {
                return enumProductShareStatus;
            }
            // Brand keywords are comma-separated and compared by trimmed, case-sensitive equality;
            // for example "A, B" with brand "B" splits to "A" and " B", and the trimmed " B"
            // matches.
            var isEnableBrand = filterParams.rule.FilterByBrandKeywords.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().FirstOrDefault(n => filterParams.erpBrandName.Trim() == n.Trim()) != null;
            if (isEnableBrand)
            {
                filterParams.shareRemark = "通过品牌命中分享此商品";
                return EnumProductShareStatus.Share;
            }
            return EnumProductShareStatus.NotShare;

        }

        /// <summary>
        /// Keywords narrow a brand or category result: when either filter is configured, a NotShare
        /// stays NotShare, and a Share survives only if a keyword hits.
        /// </summary>
        protected EnumProductShareStatus validateKeyword(ShareFilterParams filterParams, EnumProductShareStatus enumProductShareStatus)
        {
            if (!filterParams.rule.IsCheckProductKeyWords)
            {
                return enumProductShareStatus;
            }
            if ((filterParams.rule.IsCheckFilterByBrandKeywords && !filterParams.rule.FilterByBrandKeywords.IsNullOrWhiteSpace())
            || filterParams.rule.IsCheckFilterByProductCategory)
            {
                if (enumProductShareStatus == EnumProductShareStatus.NotShare)
                {
                    return enumProductShareStatus;
                }
            }
            // This local stays NotShare, so the status returned at the end, once no keyword hits,
            // is NotShare.
            var filterStatus = EnumProductShareStatus.NotShare;

            var isHasStandardList = filterParams.StandardProductKeywords != null && filterParams.StandardProductKeywords.Any();
            // This line runs before the null guard is applied, so a null StandardProductKeywords
            // yields no match here.
            var hasStandardList = filterParams.StandardProductKeywords?.FirstOrDefault(n => filterParams.erpProductName.Trim().ToLower().Contains(n.Trim().ToLower()));

            // A standard keyword hit shares the product; the remark is set only when the product
            // was not already shared, so an earlier brand or category remark is kept.
            if (isHasStandardList && hasStandardList != null)
            {
                if (enumProductShareStatus == EnumProductShareStatus.NotShare)
                {
                    filterParams.shareRemark = "通过标准关键词[" + hasStandardList + "]命中分享此商品";

                }
                return EnumProductShareStatus.Share;
            }
            // With no standard hit and no shop keywords configured, the incoming status is
            // returned, so a brand-only Share survives.
            if (filterParams.rule.ProductKeyWords.IsNullOrWhiteSpace())
            {
                return enumProductShareStatus;
            }
            var keyWords = filterParams.rule.ProductKeyWords.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Shop keywords are comma-separated and matched as case-insensitive trimmed
            // substrings; the first hit names the remark.
            var erpProductKeyword = keyWords.FirstOrDefault(n => filterParams.erpProductName.Trim().ToLower().Contains(n.Trim().ToLower()));
            var hasHitKeyWord = erpProductKeyword != null;
            if (hasHitKeyWord)
            {
                if (enumProductShareStatus == EnumProductShareStatus.NotShare)
                {
                    filterParams.shareRemark = $"通过特有关键词[" + erpProductKeyword + "]命中分享";
                }
                return EnumProductShareStatus.Share;
            }
            // Reached when brand or category shared the product but no keyword hit, so the product
            // ends as NotShare with this remark.
            if (enumProductShareStatus == EnumProductShareStatus.Share && filterStatus == EnumProductShareStatus.NotShare)
            {
                filterParams.shareRemark = "通过品牌命中此商品，但关键词 未命中 此商品，不分享";
            }
            else if (enumProductShareStatus == EnumProductShareStatus.Share && filterStatus == EnumProductShareStatus.Share)
            {
                filterParams.shareRemark = "品牌或品类加关键词同时命中";
            }
            return filterStatus;
        }

        /// <summary>
        /// Builds the share rules for a shop: JSON from the config's ExtInfo entry first, falling
        /// back to the stored ShareProductsConfig value when that entry is missing or empty.
        /// </summary>
        public ErpShareProductRulesNew GetErpShareConfigSetting(IDataBase db, RaldalinConfig cfg)
        {
            var raldalinDal = FactoryQCTDB.GetRaldalinDal(cfg.shopID);
            var cfgInfo = cfg.ExtInfo.FirstOrDefault(n => n.KeyWord == EnumIdentification.ErpProductShareRule.ToString());
            if (string.IsNullOrEmpty(cfgInfo?.KeyValue))
            {
                cfgInfo = raldalinDal.GetRaldalinExtConfig(db, cfg.shopID, "ShareProductsConfig");
            }
            // Missing config parses from an empty string; the null check below covers that result.
            var ERPShareRules = (cfgInfo?.KeyValue ?? "").ParseFormJson<ErpShareProductRulesNew>();
            // Throws when no rules parse or when all five listed flags are off; the blacklist flag
            // alone does not count as an enabled rule here.
            if (ERPShareRules == null || !ERPShareRules.IsCheckProductArray && !ERPShareRules.IsCheckProductKeyWords && !ERPShareRules.IsCheckAll && !ERPShareRules.IsCheckKeywordForBrandName && !ERPShareRules.IsCheckFilterByProductCategory)
            {
                throw new Exception("异常，未设置分享规则，或所有分享规则未开启");
            }
            // SKU rows are loaded only when the whitelist, blacklist or category check needs them;
            // otherwise SKUShareRuleList is left as parsed.
            if (ERPShareRules.IsCheckProductArray || ERPShareRules.IsCheckBlackProductList || ERPShareRules.IsCheckFilterByProductCategory)
            {
                ERPShareRules.SKUShareRuleList = GetErpShareRuleProductList(db, cfg.shopID);
            }
            return ERPShareRules;
        }

        /// <summary>
        /// Dispatches a redo by type: 1 re-marks orders with the DataRedo status, 2 re-marks stock,
        /// and any other type returns false without touching data.
        /// </summary>
        public bool ExtractDataRedo(IDataBase db, ErpExtractRedoParam param, RaldalinConfig cfg)
        {
            if (param?.limitParam == null)
            {
                throw new Exception("参数异常");
            }
            switch (param.redoType)
            {
                case 1:
                    return ExtractDataRedoOrder(db, param, cfg, EnumErpBillSyncExtractStatus.DataRedo);
                case 2:
                    return ExtractDataRedoStock(db, param);
            }
            return false;
        }

        /// <summary>
        /// Resets orders to the normal status using the same filters as a redo; only type 1 is
        /// handled and other types return false.
        /// </summary>
        public bool MarketExtractDataRedoToNormal(IDataBase db, ErpExtractRedoParam param, RaldalinConfig cfg)
        {
            if (param?.limitParam == null)
            {
                throw new Exception("参数异常");
            }
            if (param.redoType == 1)
            {
                return ExtractDataRedoOrder(db, param, cfg, EnumErpBillSyncExtractStatus.Nomal);
            }
            return false;
        }



        /// <summary>
        /// Sets IsSync to -1 for the shop's stock rows, narrowed either by a product number list or
        /// by warehouse and share status; with no filter it marks the whole shop.
        /// </summary>
        protected virtual bool ExtractDataRedoStock(IDataBase db, ErpExtractRedoParam param)
        {
            string sql = string.Format(" UPDATE {0}RaldalinExtractStock SET IsSync=-1   WHERE  ShopId={1} ", DBName,
                        param.shopId);
            var whereSql = "";
            if (!string.IsNullOrEmpty(param.limitParam.erpProductNo))
            {
                // Each comma-separated number gets its own parameter; for example "P1,,P2" yields
                // @erpProductNo0 and @erpProductNo1, since empty entries are dropped.
                var erpStockIdList = param.limitParam.erpProductNo.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
                List<string> stockWhere = new List<string>();
                int index2 = 0;
                foreach (var item in erpStockIdList)
                {
                    var wereParam = $"@erpProductNo{index2}";
                    stockWhere.Add(wereParam);
                    db.AddInParam($"erpProductNo{index2}", item);
                    index2++;
                }
                // The product number path returns here, so the warehouse and share status filters
                // apply only when no numbers are given.
                whereSql += " AND  ErpProductNo IN (" + string.Join(",", stockWhere) + ")";
                sql += whereSql;
                return db.ExecSQL(sql);
            }
            else
            {
                if (!string.IsNullOrEmpty(param.limitParam.wareHouseNo))
                {
                    whereSql += " and WarehouseNo = @wareHouseNo ";
                    db.AddInParam("wareHouseNo", param.limitParam.wareHouseNo);
                }
                if (param.isLoadNoShareData==true)
                {
                    whereSql += "  AND ShareStatus in (0,2)";//未分享和品牌待检测
                }
                

            }
            sql += whereSql;
            return db.ExecSQL(sql);
        }



        /// <summary>
        /// Sets ISSYNC to the target status for the shop's orders not already in it, selected by an
        /// order number list or by a bill date range; if neither is given it returns false and
        /// nothing runs.
        /// </summary>
        protected virtual bool ExtractDataRedoOrder(IDataBase db, ErpExtractRedoParam param, RaldalinConfig cfg,EnumErpBillSyncExtractStatus erpBillSyncExtractStatus)
        {
            var raldalinDal = FactoryQCTDB.GetRaldalinDal(param.shopId);
            string sql = string.Format(" UPDATE  {0}RaldalinExtractOrder SET ISSYNC={1}  WHERE  ShopId={2} and  ISSYNC<>{3} ", DBName,
                        (int)erpBillSyncExtractStatus, param.shopId, (int)erpBillSyncExtractStatus);
            var whereSql = "";
            if (!string.IsNullOrEmpty(param.limitParam.erpOrderNo))
            {

                var erporderIdList = param.limitParam.erpOrderNo.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
                List<string> OrderWhere = new List<string>();
                int index2 = 0;
                foreach (var item in erporderIdList)
                {
                    var wereParam = $"@ErpOrderNo{index2}";
                    OrderWhere.Add(wereParam);
                    db.AddInParam($"ErpOrderNo{index2}", item);
                    index2++;
                }
                whereSql += " AND  ErpOrderNo IN (" + string.Join(",", OrderWhere) + ")";
                sql += whereSql;
                return db.ExecSQL(sql);
            }
            else
            {
                // Both dates are required; a lone start or end date falls through to return false.
                if (!string.IsNullOrEmpty(param.limitParam.billDateStartTime) && !string.IsNullOrEmpty(param.limitParam.billDateEndTime))
                {
                    whereSql += " and ( BillDate BETWEEN @billDateStartTime AND @billDateEndTime )";
                    if (param.billType != null)
                    {
                        // OrderType is compared with the description text of the bill type enum.
                        whereSql += " and OrderType='" + param.billType.Value.ToDescription() + "' ";
                    }
                    // When the requested start is earlier than the configured extraction start,
                    // the requested start is saved as the sync start time before the update runs;
                    // DateTime.Parse throws on a date string it cannot read.
                    if (cfg.ExtractOrderStartTime > DateTime.Parse(param.limitParam.billDateStartTime))
                    {
                        raldalinDal.SaveExtConfig(db, new RaldalinExtConfig { ShopId = param.shopId, ext1 = "", KeyWord = EnumIdentification.SyncDataTime.ToString(), KeyValue = param.limitParam.billDateStartTime, KeyDesc = "抽数开始时间" });
                    }

                    if (param.isLoadNoShareData==true)
                    {
                        whereSql += " AND ShareStatus in (0,2)";//未分享和品牌待检测
                    }
                    sql += whereSql;
                    db.AddInParam("billDateStartTime", param.limitParam.billDateStartTime);
                    db.AddInParam("billDateEndTime", param.limitParam.billDateEndTime);
                    return db.ExecSQL(sql);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns four warning counts for a shop within an update time window, split by warning
        /// type and ignore flag, with zero for any combination that has no rows.
        /// </summary>
        public ExtractWarningProductCountResult GetExtractWarningProductCount(IDataBase db, ErpExtractProductWaringCountParam param)
        {
            ExtractWarningProductCountResult result = new ExtractWarningProductCountResult
            {
                brandProductNotShareCount = 0,
                brandProductNotShareIgloreCount = 0,
                notBrandProductShareCount = 0,
                notBrandProductShareIgloreCount = 0
            };
            // One grouped query yields at most one row per type and ignore pair, so each lookup
            // below reads the first matching row's count.
            string sql = string.Format(@"
                        SELECT COUNT(1) cnt,WarningType,IsIgnore
                        FROM {0}RaldalinExtractProductShareWarning 
                        WHERE ShopId={1} AND WarningType IN (1,2) AND (UpdateTime BETWEEN @UpdateSTime AND @UpdateETime)
                        GROUP BY WarningType,IsIgnore", DBName, param.shopId);
            db.AddInParam("UpdateSTime", param.updateStartTime);
            db.AddInParam("UpdateETime", param.updateEndTime);
            var data = db.GetDataTable(sql);
            if (data == null || data.Rows.Count == 0)
            {
                return result;
            }
            // Overflow counts go to the not-brand-but-shared fields and Doubtful counts to the
            // brand-but-not-shared fields, as the result property names show.
            var notBrandProductShare = data.Select($" WarningType = {(int)EnumWarningType.Overflow} and IsIgnore = 0 ");
            if (notBrandProductShare.Length > 0)
            {
                result.notBrandProductShareCount = notBrandProductShare[0]["cnt"].ToInt32IfNull(0);
            }
            var brandProductNotShare = data.Select($" WarningType = {(int)EnumWarningType.Doubtful} and IsIgnore = 0 ");
            if (brandProductNotShare.Length > 0)
            {
                result.brandProductNotShareCount = brandProductNotShare[0]["cnt"].ToInt32IfNull(0);
            }
            var notBrandProductShareIgnore = data.Select($" WarningType = {(int)EnumWarningType.Overflow} and IsIgnore = 1 ");
            if (notBrandProductShareIgnore.Length > 0)
            {
                result.notBrandProductShareIgloreCount = notBrandProductShareIgnore[0]["cnt"].ToInt32IfNull(0);
            }
            var brandProductNotShareIgnore = data.Select($" WarningType = {(int)EnumWarningType.Doubtful} and IsIgnore = 1 ");
            if (brandProductNotShareIgnore.Length > 0)
            {
                result.brandProductNotShareIgloreCount = brandProductNotShareIgnore[0]["cnt"].ToInt32IfNull(0);
            }
            return result;
        }

        /// <summary>
        /// True when the shop has an extracted order matching both id and number that has a
        /// response and IsSync of -1.
        /// </summary>
        public bool IsDeleteOrder(IDataBase db, ErpExtractIsDeleteOrderParam param)
        {
            // WITH(NOLOCK) reads without shared locks, so the count may include rows from
            // transactions that are not yet committed.
            string sql = string.Format(@"SELECT COUNT(1)
                    FROM {0}RaldalinExtractOrder a WITH(NOLOCK) 
                    WHERE  a.ShopId={1} AND a.ErpOrderId=@ErpOrderId AND a.ErpOrderNo=@ErpOrderNo
                        AND  a.Response IS NOT NULL AND a.IsSync=-1", DBName, param.shopId);
            db.AddInParam("ErpOrderId", param.ErpOrderId);
            db.AddInParam("ErpOrderNo", param.ErpOrderNo);
            int count = db.GetString(sql).ToInt32IfNull(0);
            return count > 0;
        }

        /// <summary>
        /// Returns one row of upload statistics: ERP order totals from a stored procedure for the
        /// time window, compared with extracted and uploaded order and stock figures.
        /// </summary>
        public virtual ErpGetUploadInfoOrderResult GetUploadInfo(IDataBase db, ErpGetUploadInfoOrderParam query)
        {
            // Temp tables capture the two stored procedure results so they can be joined; the
            // comma-joined subqueries each return one row, so the SELECT yields a single row, and
            // the temp tables are truncated and dropped in the same batch.
            var sql = $@"
            CREATE TABLE #TEMP (
            	erpOrderId VARCHAR ( 100 ),
            	erpOrderNo VARCHAR ( 100 ),
            	erpbillItemCount int,
            	erpbillQty DECIMAL ( 20, 8 ),
            	erpbillTotal DECIMAL ( 20, 8 ) 
            );
            CREATE TABLE #TEMP1 (
            	erpStockQty DECIMAL ( 20, 8 ),
            	erpStockCount INT
            );
            INSERT INTO #TEMP EXEC {DBName}RALDALIN_Extract_GetErpOrderCount @stime,@etime ;
            INSERT INTO #TEMP1 EXEC {DBName}RALDALIN_Extract_GetErpStockCount;
            SELECT 
            	a.*,
            	b.*,
            	c.*,
            	D.*,
              ISNULL(E.doubtfulStockQty,0) doubtfulStockQty,
            	ISNULL(E1.overflowStockQty,0) overflowStockQty,
                ISNULL(E2.erpStockJobCount,0) erpStockJobCount 
            	FROM (
            	  SELECT
            		SUM(a.erpbillItemCount) erpbillCount,
            		SUM(a.erpbillQty) erpbillQty,
            		SUM(b.DetailRowCount) logBillCount,
            		SUM(b.DetailQty) logBillQty,
            		SUM(b.SharedDetailRowCount) uploadBillCount,
            		SUM(b.SharedDetailQty) uploadBillQty,		
            		SUM(B.UnShareBrandQty) DoubtfulBillQty,
            		SUM(B.SharedUnBrandQty) overflowBillQty		
            		FROM	#TEMP AS A
            		LEFT JOIN {DBName}RaldalinExtractOrder b WITH (nolock) ON A.erpOrderid= b.erpOrderid AND a.erporderno= b.erporderno and b.IsSync>=0		
            ) a,#TEMP1 b,
                (SELECT SUM(ABS(qty)) logStockQty,count(1) logStockCount from {DBName}RaldalinExtractStock where IsSync>=0) c,
                (SELECT SUM(ABS(qty)) uploadStockQty,count(1) uploadStockCount from {DBName}RaldalinExtractStock where IsSync>=0 AND ShareStatus=1) D,
                (SELECT SUM(ABS(qty)) doubtfulStockQty,count(1) doubtfulStockCount from {DBName}RaldalinExtractStock where IsSync>=0 AND WarningType=1) E,		
                (SELECT SUM(ABS(qty)) overflowStockQty,count(1) overflowStockCount from {DBName}RaldalinExtractStock where IsSync>=0 AND WarningType=2) E1,
            	(select COUNT(t.batchcount) erpStockJobCount from (select COUNT(0) as batchcount from {DBName}RaldalinExtractStock where IsSync>=0 group by JobNumber,OutFactoryDate,UsefulEndDate) as t) E2	
            		TRUNCATE TABLE #TEMP;		
            		TRUNCATE TABLE #TEMP1;		
            		DROP TABLE #TEMP;		
            		DROP TABLE #TEMP1;
            ";
            db.AddInParam("stime", query.startTime);
            db.AddInParam("etime", query.endTime);
            return db.GetDataTable(sql).ToEntity<ErpGetUploadInfoOrderResult>();
        }

        /// <summary>
        /// Lists the shop's orders whose billupdatetime lies within the window, with only the key
        /// and version columns filled.
        /// </summary>
        public virtual List<RaldalinExtractOrder> GetUploadOrders(IDataBase db, ErpTriggerCheckDataParam queryParam)
        {
            db.AddInParam("startTime", queryParam.startTime);
            db.AddInParam("endTime", queryParam.endTime);
            string sql = $@"SELECT  ErpOrderId,OrderType,ErpOrderNo,DataVersion FROM {DBName}QCTEXTRACTORDER a with(nolock)
                                where shopId={queryParam.shopId} and  billupdatetime  between @startTime and @endTime";
            return db.GetEntityList<RaldalinExtractOrder>(sql);
        }
        /// <summary>
        /// Lists every stock row of the shop with warehouse, product and quantity columns only.
        /// </summary>
        public virtual List<RaldalinExtractStock> GetUploadStocks(IDataBase db, string shopId)
        {
            db.AddInParam("shopId", shopId);
            string sql = "SELECT  WarehouseId,WarehouseNo,ErpProductId,ErpProductNo,Qty FROM " + DBName + "RaldalinExtractStock with(nolock)" + " where shopid=@shopId";
            return db.GetEntityList<RaldalinExtractStock>(sql);
        }

        /// <summary>
        /// Dispatches by type to the two methods that move marked rows back to normal; any other
        /// type does nothing and returns no result.
        /// </summary>
        internal void MarketExtractDeletedDataToNormal(IDataBase db, ErpExtractRedoParam param, RaldalinConfig cfg)
        {
            if (param?.limitParam == null)
            {
                throw new Exception("参数异常");
            }
            switch (param.redoType)
            {
                case 1:
                    MarkDeletedDataToNormarlOrder(db, param);
                    break;
                case 2:
                    MarkDeletedDataToNormarlStock(db, param);
                    break;
            }
        }

        /// <summary>
        /// Sets stock rows with IsSync -1 back to 1 for the shop, filtered by product numbers or
        /// else by warehouse, without the share status filter used by the redo.
        /// </summary>
        protected virtual bool MarkDeletedDataToNormarlStock(IDataBase db, ErpExtractRedoParam param)
        {
            string sql = string.Format(" UPDATE {0}RaldalinExtractStock SET IsSync=1   WHERE  ShopId={1} AND IsSync=-1 ", DBName,
                        param.shopId);
            var whereSql = "";
            if (!string.IsNullOrEmpty(param.limitParam.erpProductNo))
            {
                var erpStockIdList = param.limitParam.erpProductNo.Split(new char[] { ',' },StringSplitOptions.RemoveEmptyEntries);
                List<string> stockWhere = new List<string>();
                int index2 = 0;
                foreach (var item in erpStockIdList)
                {
                    var wereParam = $"@erpProductNo{index2}";
                    stockWhere.Add(wereParam);
                    db.AddInParam($"erpProductNo{index2}", item);
                    index2++;
                }
                whereSql += " AND  ErpProductNo IN (" + string.Join(",", stockWhere) + ")";
                sql += whereSql;
                return db.ExecSQL(sql);
            }
            else
            {
                if (!string.IsNullOrEmpty(param.limitParam.wareHouseNo))
                {
                    whereSql += " and WarehouseNo = @wareHouseNo ";
                    db.AddInParam("wareHouseNo", param.limitParam.wareHouseNo);
                }               
            }
            sql += whereSql;
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Sets orders in the DataRedo status back to 1, using the same number list or date range
        /// filters as ExtractDataRedoOrder but without saving any config.
        /// </summary>
        protected virtual bool MarkDeletedDataToNormarlOrder(IDataBase db, ErpExtractRedoParam param)
        {
            FactoryQCTDB.GetRaldalinDal(param.shopId);
            string sql = string.Format(" UPDATE  {0}RaldalinExtractOrder SET ISSYNC=1  WHERE  ShopId={1} and  ISSYNC = {2} ", DBName,
                        param.shopId, (int)EnumErpBillSyncExtractStatus.DataRedo);

            var whereSql = "";
            if (!string.IsNullOrEmpty(param.limitParam.erpOrderNo))
            {

                var erporderIdList = param.limitParam.erpOrderNo.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> OrderWhere = new List<string>();
                int index2 = 0;
                foreach (var item in erporderIdList)
                {
                    var wereParam = $"@ErpOrderNo{index2}";
                    OrderWhere.Add(wereParam);
                    db.AddInParam($"ErpOrderNo{index2}", item);
                    index2++;
                }
                whereSql += " AND  ErpOrderNo IN (" + string.Join(",", OrderWhere) + ")";
                sql += whereSql;
                return db.ExecSQL(sql);
            }
            else
            {
                // Without both dates no update runs and the method returns false.
                if (!string.IsNullOrEmpty(param.limitParam.billDateStartTime) && !string.IsNullOrEmpty(param.limitParam.billDateEndTime))
                {
                    whereSql += " and ( BillDate BETWEEN @billDateStartTime AND @billDateEndTime )";
                    if (param.billType != null)
                    {
                        whereSql += " and OrderType='" + param.billType.Value.ToDescription() + "' ";
                    }
                    if (param.isLoadNoShareData==true)
                    {
                        whereSql += " AND ShareStatus in (0,2)";//未分享和品牌待检测
                    }
                    sql += whereSql;
                    db.AddInParam("billDateStartTime", param.limitParam.billDateStartTime);
                    db.AddInParam("billDateEndTime", param.limitParam.billDateEndTime);
                    return db.ExecSQL(sql);
                }
                return false;
            }
        }

        /// <summary>
        /// Clears the three share log tables once their oldest row passes 65 days; for example an
        /// oldest row 70 days old triggers it, and even rows written yesterday are removed, since
        /// each table is truncated whole.
        /// </summary>
        public virtual void ClearShareLog(IDataBase db)
        {
            // Takes the earliest CreateTime across the three logs so one old table triggers
            // clearing all of them.
            var sql = $@"
                        SELECT MIN(a.createTime) FROM (				
                            SELECT MIN(CreateTime) createTime   FROM   {DBName}RaldalinExtractOrderItemShareLog
                            UNION 
                            SELECT MIN(CreateTime) createTime   FROM   {DBName}RaldalinExtractOrderShareLog 
                            UNION			
                            SELECT MIN(CreateTime) createTime   FROM   {DBName}RaldalinExtractStockShareLog 
                        ) a 			               
                    ";
            var minCreateTime = db.GetDateTime(sql);
            // DateTime.MinValue is treated as no data, which skips clearing.
            if (minCreateTime == DateTime.MinValue || (minCreateTime > DateTime.Now.Date.AddDays(-65)))
            {
                return;
            }
            sql = $@"
                                TRUNCATE TABLE {DBName}RaldalinExtractOrderItemShareLog;		 
                                TRUNCATE TABLE {DBName}RaldalinExtractOrderShareLog;
                                TRUNCATE TABLE {DBName}RaldalinExtractStockShareLog;             
                            ";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Totals unsynced, non-zero stock rows for a shop, counting rows that are identical on
        /// quantity, warehouse, product and batch fields only once.
        /// </summary>
        public virtual RaldalinExtractStockCount TotalRaldalinExtractStockInfo(IDataBase db, int shopId)
        {
            // For example two rows with the same keys and qty 5 give RowLines 1 and TotalQty 5,
            // while quantities 5 and 3 for the same keys give RowLines 2 and TotalQty 8.
            string sql = $@"
                        select  COUNT(*) AS RowLines ,sum(QTY) TotalQty
                        from (select a.QTY
                        from  {DBName}RaldalinExtractStock a
                        where shopId = {shopId}
                        and ISSYNC = 0
                        and QTY <> 0
                        group by a.Qty,a.WarehouseId, a.ErpProductId, a.JobNumber, a.OutFactoryDate, a.UsefulEndDate) a";
            var result = db.GetDataTable(sql).ToEntity<RaldalinExtractStockCount>();
            return result;
        }

        /// <summary>
        /// Deletes all of the shop's extracted stock rows and stock share log rows in one batch so
        /// a full redo starts from empty tables.
        /// </summary>
        internal virtual void ClearExtractStockForFullRedo(IDataBase db, RaldalinConfig cfg)
        {
            string sql = $@" delete from {DBName}RaldalinExtractStock where shopId={cfg.shopID};
                          delete from {DBName}RaldalinExtractStockShareLog where shopId={cfg.shopID}";
            //执行
            db.ExecSQL(sql);
        }
    }
}
