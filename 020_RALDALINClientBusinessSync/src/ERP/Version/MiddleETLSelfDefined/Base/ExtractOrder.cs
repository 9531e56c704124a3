/*
 * Stages ERP bills for one shop in local original tables and turns them into upload orders.
 * GetSalesWarehousingReceiptList drives the flow: on an instance's first eligible call it clears
 * the original header and detail rows in the time window, downloads them again page by page from
 * the source database through configured queries, and flags synced orders whose detail quantity or
 * row count changed. It then pages original headers not yet synced, attaches their detail rows and
 * builds RaldalinExtractOrder objects. GetDeleteOrderInfo reports recent synced orders that are
 * missing from the original table. Static flags under one lock keep a download and a delete scan
 * from overlapping across instances, and the instance fields sqlGennerParam and shopId must be set
 * before the download and insert helpers run.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETLSelfDefined.Base
{
    /// <summary>
    /// 统一获取单据的方法  中间表版本
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// 是否执行删除任务
        /// </summary>
        public override bool isDescExecDeleteTask { get { return true;  } }

        /// <summary>
        ///  获取单据的sql配置
        /// </summary>
        private SqlGennerParam sqlGennerParam;

        /// <summary>
        /// 是否第一次单据的下载
        /// </summary>
        private bool isPostFirst = true;

        /// <summary>
        /// ShopID
        /// </summary>
        private int shopId;

        ///线程不可死锁
        private static object lockKey = new object();

        /// <summary>
        /// True while GetDeleteOrderInfo is scanning for deleted orders; the download waits on it.
        /// It is static, so it is shared by every instance in the process.
        /// </summary>
        private static bool IsExcuseGetDel
        {
            // Reads and writes go through lockKey so the flag is seen consistently with
            // _isGetOriginalData.
            get { lock (lockKey) { return _isExcuseGetDel; } }
            set { lock (lockKey) { _isExcuseGetDel = value; } }
        }

        /// <summary>
        /// Backing field; the wait loops read it directly inside their own lock block so they can
        /// test it and set the other flag in one step.
        /// </summary>
        private static bool _isExcuseGetDel = false;

        /// <summary>
        /// True while TaskGetOrignalBillInfo is rewriting the original tables; GetDeleteOrderInfo
        /// waits on it, because a half-filled table would make present orders look deleted.
        /// </summary>
        private static bool IsGetOriginalData
        {
            get { lock (lockKey) { return _isGetOriginalData; } }
            set { lock (lockKey) { _isGetOriginalData = value; } }
        }

        /// <summary>
        /// Backing field read directly inside the lock by the wait loop in GetDeleteOrderInfo.
        /// </summary>
        private static bool _isGetOriginalData = false;

        /// <summary>
        /// 销售出库单为例
        /// 先下载原始单据到本地，清理原始单据生成上传订单(获取时获取一份分页，金蝶ETL数据量大)
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Full-extract requests get an empty page here, so the rest of this method only runs
            // for incremental pulls.
            if (pageParam.isGetFull) { return new PageResult<List<RaldalinExtractOrder>>(); }

            // The per-shop SQL configuration and shopId are stored on the instance because the
            // download, clear and insert helpers read them instead of taking parameters.
            sqlGennerParam = GetSqlHelper.GetSqlParam(pageParam.shopId);
            shopId = pageParam.shopId;

            // A redo request keeps the caller's time window; otherwise the window may be reset
            // below.
            if (pageParam.erpExtractRedoParam == null || !pageParam.isRedo)
            {
                // Once RALDALINExtractOrder holds at least one row, the window is replaced by a
                // rolling range; on the very first extract the caller's range is kept.
                if (!JudgeIsFirstExtract(db) && !pageParam.isGetFull)
                {
                    // The window runs from midnight of a configured number of days back up to now;
                    // see GetStartTime.
                    pageParam.startTime = GetStartTime(pageParam.shopId.ToString());
                    pageParam.endTime = DateTime.Now;
                }
            }

            // The original tables are refilled only once per instance (isPostFirst) and only when
            // no paged bill query is in progress for this shop, so later page requests read the
            // already staged data.
            if (isPostFirst && QueryStatusHelper.getQueryStatus(EnumQueryType.billQuery, shopId.ToString()) == EnumQueryStatus.notStart)
            {
                //中间表版本，在“原始表”存储QCT下载的订单
                TaskGetOrignalBillInfo(pageParam);
                // Must run after the download, since it compares RALDALINExtractOrder with the
                // freshly loaded original tables and sets IsSync to -1 on changed orders, which
                // lets GetSaleOrderList return them again.
                if (!pageParam.isGetFull) { clearChangeData(db); }
            }

            // Paging uses pageParam.pageIndex against the staged original headers.
            PageResult<List<RaldalinExtractOrder>> result = GetSaleOrderList(db, pageParam);
            // Saves the page progress for this shop's bill query; this status is what the guard
            // above checks against notStart.
            QueryStatusHelper.setQueryStatus(GetMaxPageIndex(), result.pageCount, EnumQueryType.billQuery, shopId.ToString());
            return result;
        }

        /// <summary>
        /// With no extractBillDays setting the offset defaults to -8, e.g. on any day at 15:00 the
        /// start is midnight eight days earlier; a setting of -30 gives midnight thirty days back.
        /// </summary>
        private DateTime GetStartTime(string shopId)
        {
            int extractBillDays = WebConfigHelper.GetShopAppSettings(shopId, "extractBillDays").ToInt32IfNull(-8);
            return DateTime.Now.Date.AddDays(extractBillDays);
        }

        /// <summary>
        /// 获取单据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractOrder>> GetSaleOrderList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Defaults to zero rows and pages so the early returns below yield an empty result.
            PageResult<List<RaldalinExtractOrder>> pageResult = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            int rowCount, pageCount;
            // Picks staged headers with no matching RALDALINExtractOrder row of IsSync >= 0, i.e.
            // orders never uploaded plus those reset to -1 by clearChangeData.
            var sql = $@"select a.* from RaldalinExtractOrderOriginal a
                                where not EXISTS(			
		                                SELECT 1 from  RALDALINExtractOrder b where  a.ErpOrderId = b.ErpOrderId AND A.ErpOrderNo=B.ErpOrderNo AND a.OrderType=b.OrderType and b.issync>=0
                                )";
            if (pageParam.isGetFull)
            {
                // When isGetFull is set, every staged header whose billDate lies in the window is
                // returned, whether synced or not.
                sql = $" select a.* from RaldalinExtractOrderOriginal a where DATETIME(a.billDate) BETWEEN '{pageParam.startTime.ToDateTimeStr()}' and '{pageParam.endTime.ToDateTimeStr()}'";
            }
            // Wraps the query as derived table y so the database helper can page it, with
            // y.ErpOrderId passed as the second argument.
            db.AddSelect($"({sql})y", $"y.ErpOrderId");
            db.PageSize = pageParam.pageSize;
            var dt =  db.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            // No headers on this page: returns the empty result with zero counts.
            if (dt == null || dt.Rows.Count <= 0) { return pageResult; }
            pageResult.rowCount = rowCount;
            pageResult.pageCount = pageCount;
            //返回主单信息
            List<RaldalinUploadExtractOrder> passData = dt.ToEntitiyList<RaldalinUploadExtractOrder>();
            // Order ids are trimmed and de-duplicated before being joined into the IN list for the
            // detail query.
            List<string> erpOrderIdList = passData.Select(p => p.ErpOrderId.Trim()).Distinct().ToList();

            // Details are fetched by ErpOrderId only; GetOrderList narrows them by order type and
            // number. An empty TaxRate string is read as 0.
            sql = @"select ErpOrderId,ErpOrderNo,OrderTypeCode,OrderType as ErpOrderType,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,UnitId,UnitName,UnitBarCode,SaleUnitId,SaleUnitName,SaleUnitBarCode,Qty,SaleQty,UnitRate,Price,Money,Discount,DisPrice,DisMoney,case when  TaxRate = '' THEN 0 else TaxRate end TaxRate,Tax,TaxedPrice,TaxMoney,WarehouseId,WarehouseNo,WarehouseName,ProductType,RedWord,Standard,Model,JobNumber,OutFactoryDate,UsefulEndDate,UsedType,AddTime from RaldalinExtractOrderItemsOriginal where ErpOrderId in (" + erpOrderIdList.ToJoinSqlString() + ");";

            var dtdetail = db.GetDataTable(sql);
            // Headers without any detail rows give a page with counts set but data left
            // unassigned.
            if (dtdetail == null || dtdetail.Rows.Count == 0)
            {
                return pageResult;
            }
            List<RaldalinUploadExtractOrderItem> passDetailData = dtdetail.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            var result = GetOrderList(db, pageParam.shopId, passData, passDetailData);
            pageResult.data = result;
            return pageResult;
        }

        /// <summary>
        /// 获取单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected virtual List<RaldalinExtractOrder> GetOrderList(IDataBase db, int shopId, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> result = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                // A detail row belongs to a header only when id, order type and order number all
                // match, so the same id under another type is kept apart.
                List<RaldalinUploadExtractOrderItem> detailsData = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.OrderType && p.ErpOrderNo == item.ErpOrderNo).ToList();
                // Headers with no matching details are skipped below and never reach the result.
                item.OrderItems = detailsData.Count;
                if (detailsData != null && detailsData.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(detailsData);

                    // When the header has no usable warehouse id (converts to 0), the warehouse of
                    // the first detail row is taken.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty() == 0)
                    {
                        var model = item.OrderDetail.First();
                        item.WarehouseId = model.WarehouseId;
                        item.WarehouseNo = model.WarehouseNo;
                        item.WarehouseName = model.WarehouseName;
                    }

                    RaldalinExtractOrder raldalinOrder = item.Copy();
                    raldalinOrder.ShopId = shopId;
                    // RedWord from the header is used as the order state.
                    raldalinOrder.OrderState = item.RedWord;
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    raldalinOrder.OriginalInfo = item.GetJsonByObj();
                    raldalinOrder.UploadExtractOrder = item;
                    result.Add(raldalinOrder);
                }
            }
            return result;
        }

        #region 下载单据的具体实现

        #region 清除上次下载多余的主档数据

        /// <summary>
        /// 清空订单原始数据（主栏）
        /// </summary>
        /// <param name="param"></param>
        private void ClearOrignalDataIndex(IDataBase db, ExtractQueryPageParam param, BillSqlQueryInfo billSqlQuery)
        {
            // Deletes staged headers in the time window, optionally limited to the configured bill
            // types, so the download can insert them again without duplicates.
            var orignalSql = $@" delete from RaldalinExtractOrderOriginal AS B where 1=1 ";
            orignalSql += getBillTypeFilter(billSqlQuery);
            var timeFiedName = GetTimeRangeField(billSqlQuery);
            var orignalIndexSql = $@" and DATETIME(B.{timeFiedName}) >= DATETIME('{param.startTime.ToDateTimeStr()}') AND DATETIME(B.{timeFiedName}) <= DATETIME('{param.endTime.ToDateTimeStr()}')";
            orignalSql += orignalIndexSql;
            // The date column is chosen by GetTimeRangeField from the query's filter
            // configuration.
            db.ExecSQL(orignalSql ?? "");
        }

        /// <summary>
        /// Builds an extra condition on alias B from billType, a comma list of EnumUpOrderType
        /// values, e.g. "1,3" gives B.OrderType in (description of 1, description of 3). An empty
        /// or blank billType adds no condition.
        /// </summary>
        private string getBillTypeFilter(BillSqlQueryInfo billSqlQuery)
        {
            if (string.IsNullOrWhiteSpace(billSqlQuery.billType))
            {
                return "";
            }
            List<int> billTypes = billSqlQuery.billType.ToInt32List(',');
            List<string> billTypeArr = new List<string>();
            foreach (var type in billTypes)
            {
                billTypeArr.Add(((EnumUpOrderType)type).ToDescription());
            }
            return " and B.OrderType in (" + billTypeArr.ToJoinSqlString() + ") ";
        }

        /// <summary>
        /// 清空订单原始数据（详情）
        /// </summary>
        /// <param name="param"></param>
        private void ClearOrignalDetail(IDataBase db, ExtractQueryPageParam param, BillSqlQueryInfo billSqlQuery)
        {
            // Finds detail rows through their header in RaldalinExtractOrderOriginal. Because of
            // this, it must run while the headers still exist. TaskGetOrignalBillInfo clears
            // details before headers for that reason.
            var orignalDetailSql = $@"
                    DELETE FROM RaldalinExtractOrderItemsOriginal AS A
                    where  EXISTS (
		                    SELECT 1 from  RaldalinExtractOrderOriginal B where A.ErpOrderId =B.ErpOrderId AND A.ErpOrderNo=B.ErpOrderNo AND A.OrderType=B.OrderType
		                    
                    ";
            // The bill-type and date conditions are appended inside the EXISTS subquery, so they
            // test the header B, not the detail row.
            orignalDetailSql += getBillTypeFilter(billSqlQuery);

            var timeFiedName = GetTimeRangeField(billSqlQuery);
            var orignalDetailIndexSql = $@" and DATETIME(B.{timeFiedName}) >= DATETIME('{param.startTime.ToDateTimeStr()}') AND DATETIME(B.{timeFiedName}) <= DATETIME('{param.endTime.ToDateTimeStr()}')";
            // Closes the EXISTS parenthesis opened in the statement above.
            orignalDetailSql = orignalDetailSql + orignalDetailIndexSql + " )";
            db.ExecSQL(orignalDetailSql ?? "");
        }

        #endregion

        #region 获取原始的查询语句

        /// <summary>
        /// Column name is the Description text of the range filter type found below.
        /// </summary>
        private string GetTimeRangeField(BillSqlQueryInfo billSqlQuery)
        {
            return GetTimeRangeFieldEnum(billSqlQuery).ToDescription();
        }

        /// <summary>
        /// Takes the first filter key whose enum name contains "range", ignoring case; with no such
        /// key the enum's default value is returned.
        /// </summary>
        private EnumQueryFilterType GetTimeRangeFieldEnum(BillSqlQueryInfo billSqlQuery)
        {
            return billSqlQuery.sql.queryTypeFilter
                .FirstOrDefault((x) => x.Key.ToString().ToLower().IndexOf("range") > -1).Key;
        }

        /// <summary>
        /// 根据sql的能力集合 生成数据库的SQL查询语句
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="sqlSet"></param>
        private string gennerSqlByFilter(IDataBase db, BillSqlQueryInfo billSqlQuery, ExtractQueryPageParam param, sqlSetting sqlSet)
        {
            // Prefix for named parameters as the target database expects them.
            string prefix = db.GetParameterPrefix();
            //设置时间之间的查询
            string timeStart = "", timeEnd = "";
            //时间范围
            if (param.IsQueryTimeRange())
            {
                // Records the range filter on the sqlSetting and binds both window bounds as
                // timeStart and timeEnd.
                sqlSet.businessFilterTypes.Add(GetTimeRangeFieldEnum(billSqlQuery));
                timeStart = prefix + "timeStart";
                timeEnd = prefix + "timeEnd";
                db.AddInParam("timeStart", param.startTime.ToDateTimeStr());
                db.AddInParam("timeEnd", param.endTime.ToDateTimeStr());
            }
            // Placeholders become parameter names, e.g. with prefix "@" #TIMESTART# becomes
            // @timeStart; outside a time-range query both are replaced by empty strings.
            return sqlSet.sql.Replace("#TIMESTART#", timeStart).Replace("#TIMEEND#", timeEnd);
        }

        #endregion

        #region 判断是否执行数据变化修正
        /// <summary>
        /// 判断
        /// </summary>
        /// <returns></returns>
        private bool JudgeIsFirstExtract(IDataBase db)
        {
            // Only checks whether the table has any row.
            var sql = @"select * from RALDALINExtractOrder limit 1";
            var dt = db.GetDataTable(sql);
            // A null table or one with no columns is treated as a lost connection and thrown, so a
            // failed query is not mistaken for an empty table.
            if (dt == null) { throw new Exception("查询异常，数据库丢失链接"); }
            if (dt.Columns.Count <= 0) { throw new Exception("查询异常，数据库丢失链接"); }
            // True means no order has been extracted yet.
            return dt.Rows.Count <= 0;
        }

        /// <summary>
        /// 清理旧的订单
        /// </summary>
        /// <param name="db"></param>
        private void clearChangeData(IDataBase db)
        {
            //更新变化的数据， 且状态是已上传或者部分上传
            var jbNotUpDataSql = $@"
                            UPDATE  RALDALINExtractOrder  set ISSYNC=-1  where ISSYNC>=0 AND   EXISTS(
                               SELECT 1 from (		
		                             SELECT A.ErpOrderId,A.ErpOrderNo,A.OrderType,round(sum(ABS(qty)),6) as DetailQty,count(1) as DetailRowCount
		                             from  RaldalinExtractOrderOriginal  A
		                             INNER JOIN RaldalinExtractOrderItemsOriginal B ON A.ErpOrderId=B.ErpOrderId AND A.ErpOrderNo=B.ErpOrderNo AND A.OrderTypE=B.OrderType      
		                             WHERE  a.billdate>=DATETIME('{DateTime.Now.Date.AddDays(-95).ToDateTimeStr()}')
		                             GROUP BY A.ErpOrderId,A.ErpOrderNo,A.OrderType
                            ) b where  RALDALINExtractOrder.ErpOrderId=b.ErpOrderId AND RALDALINExtractOrder.ErpOrderNo=b.ErpOrderNo and RALDALINExtractOrder.OrderType=b.OrderType and  (round(RALDALINExtractOrder.DetailQty,6)<>b.DetailQty or  RALDALINExtractOrder.DetailRowCount<>b.DetailRowCount )
                             ) ";
            // For headers dated within the last 95 days, compares the summed absolute Qty (rounded
            // to 6 places) and the detail row count with the values stored on
            // RALDALINExtractOrder; e.g. stored DetailQty 10 over 3 rows against staged 12 over 3
            // rows sets IsSync to -1.
            db.ExecSQL(jbNotUpDataSql);
        }

        #endregion

        #region 数据获取
        /// <summary>
        /// 拉取单据
        /// </summary>
        /// <returns></returns>
        private void TaskGetOrignalBillInfo(ExtractQueryPageParam pageParam)
        {
            // Polls each second until no delete scan runs, then marks the download as running
            // inside the same lock so no scan can start in between.
            while (true) { lock (lockKey) { if (!_isExcuseGetDel) { _isGetOriginalData = true; break; } } System.Threading.Thread.Sleep(1000); }
            try
            {
                // Cleared before the work, so even a failed download is not repeated by this
                // instance.
                isPostFirst = false;
                // Detail rows are cleared first because their delete finds them through the header
                // rows removed next.
                foreach (var sql in sqlGennerParam.billGetDetail)
                {
                    // Each configured query gets its own database object from DataBaseHelper.
                    IDataBase db = DataBaseHelper.GetDB(pageParam.shopId.ToString());
                    ClearOrignalDetail(db, pageParam, sql);
                }
                foreach (var sql in sqlGennerParam.billGetIndex)
                {
                    IDataBase db = DataBaseHelper.GetDB(pageParam.shopId.ToString());
                    ClearOrignalDataIndex(db, pageParam, sql);
                }
                // Details are inserted before headers; GetSaleOrderList only returns headers, so
                // headers appear once their details are staged.
                foreach (var sql in sqlGennerParam.billGetDetail)
                {
                    IDataBase db = DataBaseHelper.GetDB(pageParam.shopId.ToString());
                    PageOperateBillList(db, pageParam, sql, InsertBillDetailToOriginalV2);
                }
                foreach (var sql in sqlGennerParam.billGetIndex)
                {
                    IDataBase db = DataBaseHelper.GetDB(pageParam.shopId.ToString());
                    PageOperateBillList(db, pageParam, sql, InsertBillIndexToOriginalV2);
                }
            }
            catch (Exception ex) { throw ex; }
            finally { IsGetOriginalData = false; }
        }

        /// <summary>
        /// 分页拉取单据并写入原始表
        /// </summary>
        /// <returns></returns>
        private void PageOperateBillList(IDataBase db, ExtractQueryPageParam param, BillSqlQueryInfo billSqlQuery
            , Action<IDataBase, DataTable> dbInsertAction)
        {
            // Pages are numbered from 1.
            int pageIndex = 1;
            int rowCount, pageCount; ;
            do
            {
                // pageCount is refreshed on each call; without paging support it is 0, so the loop
                // ends after the first fetch.
                var result = GetOriganlBillList(db, billSqlQuery, param, pageIndex, dbInsertAction, out rowCount, out pageCount);
                // Null means the source returned no table or no columns, which stops the whole
                // download with an exception.
                if (result == null) { throw new Exception(@" 下面方法执行异常，则抛出错误，执行"); }
                // An empty page ends the loop early.
                if (!result.Value) { break; }
                pageIndex += 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageIndex <= pageCount);
        }

        private bool? GetOriganlBillList(IDataBase db, BillSqlQueryInfo billSqlQuery, ExtractQueryPageParam param, int pageIndex
            , Action<IDataBase, DataTable> dbInsertAction
            , out int rowCount, out int pageCount)
        {
            // Reads from db.MultiDb.DB while the insert callback writes through db.
            IDataBase dbPage = db.MultiDb.DB;

            string sql = gennerSqlByFilter(dbPage, billSqlQuery, param, billSqlQuery.sql);
            // An empty script after placeholder replacement is reported as missing configuration.
            if (string.IsNullOrEmpty(sql)) { throw new Exception("未检测获取仓库信息的配置脚本"); }
            DataTable dt;

            if (dbPage.IsSupportPaging)
            {
                // The page size comes from the sqlGetGoodsStocks setting of the shop's SQL
                // configuration.
                dbPage.PageSize = sqlGennerParam.sqlGetGoodsStocks.pageSize;
                dbPage.AddSelect($"({sql})y", $"y.erpOrderId");
                dt = dbPage.GetResultToTable(pageIndex, out rowCount, out pageCount);
            }
            else
            {
                pageCount = 0;
                dt = dbPage.GetDataTable(sql);
                // Without paging the whole result is read at once and rowCount is its row count.
                rowCount = dt == null ? 0 : dt.Rows.Count;
            }
            if (dt == null || dt.Columns.Count <= 0) { return null; }
            if (dt.Rows.Count <= 0) { return false; }
            // Rows are written through the callback given by TaskGetOrignalBillInfo.
            dbInsertAction(db, dt);
            return true;
        }

        /// <summary>
        /// 批量插入单据（主栏）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtbills"></param>
        private void InsertBillIndexToOriginalV2(IDataBase db, DataTable dtbills)
        {
            // shopId is set by GetSalesWarehousingReceiptList; 0 means it never ran.
            if (shopId == 0) { throw new Exception("未检测到shopID"); }
            //先转换类型
            var helper = new ERP.Version.RALDALINWindows.ETLSQLiteHelper(db);

            List<RaldalinUploadExtractOrder> billModels = dtbills.ToEntitiyList<RaldalinUploadExtractOrder>();

            // Maps ERP type codes to the enum values before writing, so staged OrderType matches
            // what the clear and query statements compare.
            ConvertBillOrderType(billModels);

            string orignalSql = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId,ErpOrderNo,OrderTypeCode,OrderType,
                                ErpUserId,ErpUserCode,ErpUserName,BillDate,BillCreateTime,BillUpdateTime,RedWord,
                                OrderTradeTotal,OrderTotal,OrderTaxTotal,WarehouseId,WarehouseNo,WarehouseName,AddTime,DataVersion)
                          values(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
            List<object[]> pars = new List<object[]>();
            billModels.ForEach(item =>
            {
                // One parameter array per bill, in the column order of the INSERT (19 values).
                // BillDate keeps only the date; create and update times keep date and time.
                pars.Add(new object[]{
                        item.ErpOrderId.IfNull(),item.ErpOrderNo.IfNull(),item.OrderTypeCode.IfNull(),item.OrderType.IfNull(),
                        item.ErpUserId.IfNull(),item.ErpUserCode.IfNull(),item.ErpUserName.IfNull()
                        ,item.BillDate.ToDateTimeIfNull().ToDateStr(),item.BillCreateTime.ToDateTimeIfNull().ToDateTimeStr(),item.BillUpdateTime.ToDateTimeIfNull().ToDateTimeStr(),item.RedWord.IfNull()
                        ,item.OrderTradeTotal,item.OrderTotal,item.OrderTaxTotal,
                        item.WarehouseId.IfNull(),item.WarehouseNo.IfNull(),item.WarehouseName.IfNull(),
                        System.DateTime.Now.ToDateTimeStr(),""
                });
            });
            // Writes all rows of the page in one batch.
            helper.SubmitSqliteListDataFast(orignalSql, pars);
        }

        /// <summary>
        /// 批量插入单据（详情）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtbills"></param>
        private void InsertBillDetailToOriginalV2(IDataBase db, DataTable dtbills)
        {
            if (shopId == 0) { throw new Exception("未检测到shopID"); }
            //先转换类型
            var helper = new ERP.Version.RALDALINWindows.ETLSQLiteHelper(db);

            // The DataRow objects belong to dtbills, so the type mapping below changes the same
            // rows that the loop reads.
            List<DataRow> billItems = dtbills.Select("1=1").ToArray().ToList();
            ConvertBillOrderType(billItems);

            string orignalDetailSql = @"INSERT INTO RaldalinExtractOrderItemsOriginal (
                                ErpOrderId,ErpOrderNo,OrderTypeCode,OrderType,
                                ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,UnitId,UnitName,UnitBarCode,
                                SaleUnitId,SaleUnitName,SaleUnitBarCode,Qty,SaleQty,UnitRate,Price,Money,
                                Discount,DisPrice,DisMoney,TaxRate,Tax,TaxedPrice,TaxMoney,WarehouseId,WarehouseNo,
                                WarehouseName,ProductType,RedWord,Standard,Model,JobNumber,OutFactoryDate,UsefulEndDate,
                                UsedType,AddTime)
                          values(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            List<object[]> pars = new List<object[]>();

            foreach (System.Data.DataRow item in dtbills.Rows)
            {
                var qty = item["Qty"].ToStringIfNull("0");

                var saleQty = item["SaleQty"].ToStringIfNull("0");

                decimal calcQty;
                // An unparsable quantity leaves 0, which is then treated like a zero quantity.
                decimal.TryParse(qty, out calcQty);

                decimal calcSaleQty;
                decimal.TryParse(saleQty, out calcSaleQty);

                // Lines with zero Qty or zero SaleQty are not staged, so they count neither in the
                // detail quantity nor in the row count compared by clearChangeData.
                if (calcQty == decimal.Zero || calcSaleQty == decimal.Zero) { continue; }

                // Values are trimmed strings in the INSERT's column order (38 values); missing
                // UnitRate and Discount default to 1, numeric amounts and RedWord to 0, text to
                // empty.
                pars.Add(new object[]{
                        item["ErpOrderId"].ToStringIfNull("").Trim(),item["ErpOrderNo"].ToStringIfNull("").Trim(),item["OrderTypeCode"].ToStringIfNull("").Trim(),item["OrderType"].ToStringIfNull("").Trim(),
                        item["ErpProductId"].ToStringIfNull("").Trim(),item["ErpProductNo"].ToStringIfNull("").Trim(),item["ErpProductName"].ToStringIfNull("").Trim(),item["ErpProductBrandName"].ToStringIfNull("").Trim()
                        ,item["UnitId"].ToStringIfNull("").Trim(),item["UnitName"].ToStringIfNull("").Trim(),item["UnitBarCode"].ToStringIfNull("").Trim(),
                        item["SaleUnitId"].ToStringIfNull("").Trim(),item["SaleUnitName"].ToStringIfNull("").Trim(),item["SaleUnitBarCode"].ToStringIfNull("").Trim()
                        ,item["Qty"].ToStringIfNull("0").Trim(),item["SaleQty"].ToStringIfNull("0").Trim(),item["UnitRate"].ToStringIfNull("1").Trim(),item["Price"].ToStringIfNull("0").Trim()
                        ,item["Money"].ToStringIfNull("0").Trim(),item["Discount"].ToStringIfNull("1").Trim(),item["DisPrice"].ToStringIfNull("0").Trim(),item["DisMoney"].ToStringIfNull("0").Trim()
                        ,item["TaxRate"].ToStringIfNull("0").Trim(),item["Tax"].ToStringIfNull("0").Trim(),item["TaxedPrice"].ToStringIfNull("0").Trim(),item["TaxMoney"].ToStringIfNull("0").Trim()
                        ,item["WarehouseId"].ToStringIfNull("").Trim(),item["WarehouseNo"].ToStringIfNull("").Trim()
                        ,item["WarehouseName"].ToStringIfNull("").Trim(),item["ProductType"].ToStringIfNull("").Trim(),item["RedWord"].ToStringIfNull("0").Trim(),item["Standard"].ToStringIfNull("").Trim()
                        ,item["Model"].ToStringIfNull("").Trim(),item["JobNumber"].ToStringIfNull("").Trim(),item["OutFactoryDate"].ToStringIfNull("").Trim(),item["UsefulEndDate"].ToStringIfNull("").Trim(),
                        item["UsedType"].ToStringIfNull("").Trim(),
                        System.DateTime.Now.ToDateTimeStr()
                });
            }
            // Writes the whole page of detail lines in one batch.
            helper.SubmitSqliteListDataFast(orignalDetailSql, pars);
        }

        /// <summary>
        /// 批量的转换 单据类型枚举
        /// </summary>
        /// <param name="bills"></param>
        private void ConvertBillOrderType(List<RaldalinUploadExtractOrder> bills)
        {
            // With no mapper configured, codes and types stay as the source gave them.
            if (sqlGennerParam.billTypeMapper == null || sqlGennerParam.billTypeMapper.Any() == false) { return; }
            bills.ForEach((n) =>
            {
                // Codes missing from the mapper are left as they are.
                if (sqlGennerParam.billTypeMapper.ContainsKey(n.OrderTypeCode))
                {
                    var orderType = sqlGennerParam.billTypeMapper[n.OrderTypeCode];
                    // The code becomes the enum's numeric value, e.g. a mapped value 5 gives "5",
                    // and OrderType becomes the enum's Description.
                    n.OrderTypeCode = ((int)orderType).ToString();
                    n.OrderType = orderType.ToDescription();
                }
            });
        }

        /// <summary>
        /// 批量的转换 单据类型枚举（明细行）
        /// </summary>
        /// <param name="bills"></param>
        private void ConvertBillOrderType(List<DataRow> bills)
        {
            // Same mapping as above, applied to detail DataRows in place.
            if (sqlGennerParam.billTypeMapper == null || sqlGennerParam.billTypeMapper.Any() == false) { return; }
            bills.ForEach((n) =>
            {
                // Uses the raw cell value as the lookup key.
                var orderTypeCode = n["OrderTypeCode"].ToString();
                if (sqlGennerParam.billTypeMapper.ContainsKey(orderTypeCode))
                {
                    var orderType = sqlGennerParam.billTypeMapper[orderTypeCode];
                    n["OrderTypeCode"] = ((int)orderType).ToString();
                    n["OrderType"] = orderType.ToDescription();
                }
            });
        }

        /// <summary>
        /// 生成单据过滤语句
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="orderfilteKeys"></param>
        public void getOrderNoParams(IDataBase db, ExtractQueryPageParam param, out string orderfilteKeys, Action action)
        {
            string prefix = db.GetParameterPrefix();
            string orderNos;
            // A missing orderNo entry leaves orderNos null, and the filter stays empty.
            param.dicWhere.TryGetValue("orderNo", out orderNos);
            orderfilteKeys = "";
            if (!string.IsNullOrEmpty(orderNos))
            {
                // The callback runs once, only when order numbers are present, before any
                // parameter is added.
                if (action != null) { action(); }
                string[] orderNoList = orderNos.Split(',');
                for (int i = 0; i < orderNoList.Length; i++)
                {
                    // Each number gets its own parameter orderNo0, orderNo1, and so on.
                    string key = string.Format("orderNo{0}", i);
                    db.AddInParam(key, orderNoList[i]);
                    orderfilteKeys += prefix + key + ",";
                }
                // E.g. "A,B" with prefix "@" gives "@orderNo0,@orderNo1".
                orderfilteKeys = orderfilteKeys.TrimEnd(',');
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// 获取删除单据的详情
        /// </summary>
        public override List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {
            // Waits until no download is rewriting the original tables, then marks the scan as
            // running inside the same lock.
            while (true) { lock (lockKey) { if (!_isGetOriginalData) { _isExcuseGetDel = true; break; } } System.Threading.Thread.Sleep(1000); }
            try
            {
                // Looks back from midnight 60 days ago up to now.
                var startTimeStr = DateTime.Now.Date.AddDays(-60).ToDateTimeStr();
                var endTimeStr = DateTime.Now.ToDateTimeStr();
                // Synced orders (IsSync >= 0) whose id, type and number no longer appear in the
                // staged headers are reported as deleted.
                var sql = $@"SELECT
                            A.* 
                            FROM
                            ( SELECT Id,ErpOrderId, OrderType ErpOrderType, ErpOrderNo FROM RALDALINExtractOrder WHERE DATETIME(BillDate) >= DATETIME('{startTimeStr}') AND DATETIME(BillDate) <=  DATETIME('{endTimeStr}') AND IsSync >= 0 ) A
                            where NOT EXISTS(
                                 SELECT 1 FROM RaldalinExtractOrderOriginal B WHERE 
	                             A.ErpOrderId = B.ErpOrderId   AND A.ErpOrderType = B.OrderType  AND A.ErpOrderNo = B.ErpOrderNo 
                            ) ";
                // Relies on the original table holding the current source data for this window.
                return db.GetEntityList<RaldalinExtractDeleteOrderInfo>(sql);
            }
            catch (Exception ex) { throw ex; }
            finally { IsExcuseGetDel = false; }
        }
    }
}
