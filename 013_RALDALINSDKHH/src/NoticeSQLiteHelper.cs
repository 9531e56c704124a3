/*
 * Keeps decoded push notices in a local SQLite file until they are processed. SaveNotice writes a
 * header row to HH_Notice and, in the same transaction, detail rows to HH_Notice_BaseInfo or
 * HH_Notice_Bill according to the push type, linked by NoticeId. A side table maps shop ids to
 * database names; the read methods join on it so callers can filter by shop. Callers then mark
 * detail rows consumed once handled, and DeleteNotice purges old data by id or by creation time.
 * Named parameters are staged on the shared db helper just before the statement that uses them,
 * and subclasses change only the file name through dbName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 推送消息本地存储
    /// </summary>
    public class NoticeSQLiteHelper
    {
        /// <summary>
        /// This is the single helper for this store's file and is assigned only in the constructor.
        /// Every query and transaction below goes through it, including the parameters staged with
        /// AddInParam before each statement.
        /// </summary>
        private readonly SQLiteLocalHelper db = null;

        /// <summary>
        /// This property is read in the constructor, so an override takes effect before any derived
        /// constructor body runs and must not rely on fields a subclass sets itself.
        /// </summary>
        public virtual string dbName { get { return "erp_notice.db"; } }

        /// <summary>
        /// 构造函数
        /// 检测表是否存在 不存在则重新初始化
        /// </summary>
        public NoticeSQLiteHelper()
        {
            if (db == null)
            {
                var filePath = "";
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    // The database file always lands in the app-data config folder under dbName,
                    // so each subclass gets a separate file there.
                    filePath = Path.Combine(WebConfigHelper.GetAppDataConfigPath(), dbName); ;
                }
                // The connection string asks for pooling with at most 100 connections and for WAL
                // journal mode, in which readers are not blocked by a writer.
                db = SQLiteLocalHelper.Instance($"Data Source={filePath};Version=3;Pooling=True;Max Pool Size=100;Journal Mode=WAL;");
            }
            // Only HH_Notice is probed; if it exists, the other tables are assumed present.
            // Running _init again would be harmless because every statement uses IF NOT EXISTS.
            if (db.GetInt32("select 1 from sqlite_master where type='table' and name='HH_Notice'") == 0)     //判断表HH_Notice是否存在
            {
                _init();
            }
        }

        /// <summary>
        /// 数据库中表结构初始化
        /// </summary>
        private void _init()
        {
            // CreateTime defaults to local time as text in the same yyyy-MM-dd HH:mm:ss shape as
            // dateTimeFormatStr. That shared shape is what lets the string comparisons in
            // GetNotice and DeleteNotice order times correctly. IsConsume starts at 0 for pending
            // detail rows. The shop mapping table has no unique constraint;
            // SaveNoticeShopIdDatabaseName keeps each database name on one shop instead.
            string sql = @"
                            CREATE TABLE IF NOT EXISTS HH_Notice
                            (
	                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
	                            PushType INTEGER NOT NULL,
	                            PushTypeDesc VARCHAR(50) NOT NULL,
	                            CreateTime datetime NOT NULL DEFAULT (datetime(CURRENT_TIMESTAMP,'localtime')),
	                            DatabaseName VARCHAR(50) NOT NULL,
	                            CustomerName VARCHAR(200) NOT NULL,
	                            DataJson TEXT NOT NULL,
	                            RawUrl TEXT NOT NULL,
	                            RawBody TEXT NOT NULL
                            );
                            CREATE INDEX IF NOT EXISTS IDX_HH_Notice_PushType ON HH_Notice (PushType);
                            CREATE INDEX IF NOT EXISTS IDX_HH_Notice_CreateTime ON HH_Notice (CreateTime);

                            CREATE TABLE IF NOT EXISTS HH_Notice_BaseInfo
                            (
	                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
	                            NoticeId INTEGER NOT NULL,
	                            DatabaseName VARCHAR(50) NOT NULL,
	                            CreateTime datetime NOT NULL DEFAULT (datetime(CURRENT_TIMESTAMP,'localtime')),
	                            OperatorType INTEGER NOT NULL,
	                            OperatorTypeDesc VARCHAR(50) NOT NULL,
	                            OperatorTime VARCHAR(100) NOT NULL,
	                            CMode CHAR(10) NOT NULL,
	                            TypeId VARCHAR(200) NOT NULL,
	                            OldTypeId VARCHAR(200) NOT NULL,
	                            IsConsume INTEGER NOT NULL DEFAULT 0,
	                            ConsumeMsg TEXT NULL
                            );
                            CREATE INDEX IF NOT EXISTS IDX_HH_Notice_BaseInfo_NoticeId ON HH_Notice_BaseInfo (NoticeId);
                            CREATE INDEX IF NOT EXISTS IDX_HH_Notice_BaseInfo_CreateTime ON HH_Notice_BaseInfo (CreateTime);
                            CREATE INDEX IF NOT EXISTS IDX_HH_Notice_BaseInfo_OperatorType ON HH_Notice_BaseInfo (OperatorType);
                            CREATE INDEX IF NOT EXISTS IDX_HH_Notice_BaseInfo_CMode ON HH_Notice_BaseInfo (CMode);

                            CREATE TABLE IF NOT EXISTS HH_Notice_Bill
                            (
	                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
	                            NoticeId INTEGER NOT NULL,
	                            DatabaseName VARCHAR(50) NOT NULL,
	                            CreateTime datetime NOT NULL DEFAULT (datetime(CURRENT_TIMESTAMP,'localtime')),
	                            OperatorType INTEGER NOT NULL,
	                            OperatorTypeDesc VARCHAR(50) NOT NULL,
	                            OperatorTime VARCHAR(100) NOT NULL,
	                            Vchtype INTEGER NOT NULL,
	                            Vchcode INTEGER NOT NULL,
	                            Draft INTEGER NOT NULL,
	                            OldVchcode INTEGER NOT NULL,
	                            IsConsume INTEGER NOT NULL DEFAULT 0,
	                            ConsumeMsg TEXT NULL
                            );
                            CREATE INDEX IF NOT EXISTS IDX_HH_Notice_Bill_NoticeId ON HH_Notice_Bill (NoticeId);
                            CREATE INDEX IF NOT EXISTS IDX_HH_Notice_Bill_CreateTime ON HH_Notice_Bill (CreateTime);
                            CREATE INDEX IF NOT EXISTS IDX_HH_Notice_Bill_OperatorType ON HH_Notice_Bill (OperatorType);
                            CREATE INDEX IF NOT EXISTS IDX_HH_Notice_Bill_Vchtype ON HH_Notice_Bill (Vchtype);

                            CREATE TABLE IF NOT EXISTS HH_Notice_ShopId_DatabaseName
                            (
	                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
	                            ShopId INTEGER NOT NULL,
	                            DatabaseName VARCHAR(50) NOT NULL,
	                            CreateTime datetime NOT NULL DEFAULT (datetime(CURRENT_TIMESTAMP,'localtime'))
                            );
            ";
            // The whole multi-statement script goes to SQLite in one call.
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 日期格式化
        /// </summary>
        private const string dateTimeFormatStr = "yyyy-MM-dd HH:mm:ss";
        private const string dateTimeFormatStr2 = "yyyy-MM-dd";

        /// <summary>
        /// This value is computed once, when the instance is built: 30 days before construction,
        /// not before each call, so a long-lived instance keeps an ever older default. It is the
        /// fallback handed to ToDateTimeIfNull for start times and purge cut-offs.
        /// </summary>
        private DateTime defaultTime = DateTime.Now.AddDays(-30);

        /// <summary>
        /// 日志
        /// </summary>
        /// <param name="title"></param>
        /// <param name="ex"></param>
        private void writeLog(string title, Exception ex)
        {
            var logger = LogHelper.GetLogger();
            logger.Caption = title;
            logger.WriteTraceLog(ex);
        }

        /// <summary>
        /// 保存推送消息
        /// </summary>
        /// <param name="notice"></param>
        /// <returns>推送通知Id</returns>
        public int SaveNotice(HH_Notice notice)
        {
            // A null notice returns 0, the same value as a failed save. AUTOINCREMENT ids start at
            // 1, so 0 never names a stored notice.
            if (notice == null)
            {
                return 0;
            }
            try
            {
                // Header and details share one transaction, so a failing detail insert also
                // removes the header. addIndex runs first because it sets notice.Id, which
                // addDetail writes into every detail row as NoticeId.
                db.BeginTransaction();
                //主表
                var indexId = addIndex(notice);
                //明细 可能有多条
                addDetail(notice);

                db.CommitTransaction();
                return indexId;
            }
            catch (Exception ex)
            {
                // On any error the partial write is rolled back and logged, and the caller sees 0.
                db.RollbackTransaction();
                writeLog("保存辉煌推送消息失败", ex);
                return 0;
            }
        }

        /// <summary>
        /// 查询推送数据
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public PageResult<List<HH_Notice>> GetNotice(HHNoticeQuery query)
        {
            if (query == null)
            {
                // A null query yields null rather than an empty page.
                return null;
            }

            // The left join keeps notices whose database name has no shop mapping and reports
            // ShopId 0 for them. A database name mapped to two shops would repeat the notice,
            // which the mapping methods prevent.
            var sb = new StringBuilder(@"select IFNULL(b.ShopId,0) as ShopId,a.* 
                                                    from HH_Notice a
                                                    left join HH_Notice_ShopId_DatabaseName b on a.DatabaseName=b.DatabaseName
                                                    where 1=1 ");

            // A positive NoticeId selects that one notice, and every other filter is ignored.
            if (query.NoticeId.HasValue && query.NoticeId.Value > 0)
            {
                sb.Append(string.Format(" and a.Id={0}", query.NoticeId.Value));
            }
            else
            {
                if (query.shopId > 0)
                {
                    // The shop filter is applied only for a positive shopId, and notices with no
                    // shop mapping never match it.
                    sb.Append(string.Format(" and shopId={0}", query.shopId));
                }
                if (!string.IsNullOrWhiteSpace(query.startTime))
                {
                    // The text is parsed and rewritten as yyyy-MM-dd HH:mm:ss so that it compares
                    // correctly with the stored CreateTime text. defaultTime is the fallback
                    // passed to the parser.
                    var startTimeStr = query.startTime.ToDateTimeIfNull(defaultTime).ToString(dateTimeFormatStr);
                    db.AddInParam("startTime", startTimeStr);
                    sb.Append(" and a.CreateTime >= @startTime");
                }
                if (!string.IsNullOrWhiteSpace(query.endTime))
                {
                    // The end time is reformatted the same way, with the current time as the
                    // fallback. A value that parses to midnight, as a bare date does, excludes
                    // notices from later that same day.
                    var endTimeStr = query.endTime.ToDateTimeIfNull(DateTime.Now).ToString(dateTimeFormatStr);
                    db.AddInParam("endTime", endTimeStr);
                    sb.Append(" and a.CreateTime <= @endTime");
                }
            }

            int rowCount, pageCount;
            // Paging settings live on the shared db helper and must be set before GetResultToTable
            // runs.
            db.PageSize = query.pageSize;
            // The built query becomes a derived table named y, with y.Id given as the key column
            // for paging.
            db.AddSelect($"({sb}) y ", "y.Id");

            // pageIndex picks the page. The total row and page counts come back through the out
            // parameters and are copied into the result.
            var list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<HH_Notice>();

            return new PageResult<List<HH_Notice>>() { data = list, rowCount = rowCount, pageCount = pageCount, pageSize = query.pageSize };
        }

        /// <summary>
        /// 获取主体表推送数据
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns></returns>
        public List<HH_Notice_BaseInfo> GetNoticeBaseInfo(HHNoticeQuery query)
        {
            if (query == null)
            {
                return null;
            }

            var sb = new StringBuilder(@"select IFNULL(b.ShopId,0) as ShopId,a.* 
                                                    from HH_Notice_BaseInfo a
                                                    left join HH_Notice_ShopId_DatabaseName b on a.DatabaseName=b.DatabaseName
                                                    where 1=1 ");

            // A positive NoticeId returns all detail rows of that notice, whether consumed or not.
            if (query.NoticeId.HasValue && query.NoticeId.Value > 0)
            {
                sb.Append(string.Format(" and a.NoticeId={0}", query.NoticeId.Value));
            }
            else
            {
                // Otherwise only unconsumed rows for the given shop are returned. Unlike in
                // GetNotice, the shop condition is added even when shopId is 0. There is no
                // paging; every matching row is loaded.
                sb.Append(string.Format(" and shopId={0} and a.IsConsume=0", query.shopId));
            }

            var dt = db.GetDataTable(sb.ToString());
            return dt.ToEntitiyList<HH_Notice_BaseInfo>();
        }

        /// <summary>
        /// 获取单据表推送数据
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns></returns>
        public List<HH_Notice_Bill> GetNoticeBill(HHNoticeQuery query)
        {
            if (query == null)
            {
                return null;
            }

            var sb = new StringBuilder(@"select IFNULL(b.ShopId,0) as ShopId,a.* 
                                                    from HH_Notice_Bill a
                                                    left join HH_Notice_ShopId_DatabaseName b on a.DatabaseName=b.DatabaseName
                                                    where 1=1 ");

            // The same selection rules as in GetNoticeBaseInfo apply here to bill rows: either
            // every row of one notice, or the unconsumed rows of one shop.
            if (query.NoticeId.HasValue && query.NoticeId.Value > 0)
            {
                sb.Append(string.Format(" and a.NoticeId={0}", query.NoticeId.Value));
            }
            else
            {
                sb.Append(string.Format(" and shopId={0} and a.IsConsume=0", query.shopId));
            }

            var dt = db.GetDataTable(sb.ToString());
            return dt.ToEntitiyList<HH_Notice_Bill>();
        }

        /// <summary>
        /// 更新主体表推送数据为已处理
        /// </summary>
        /// <param name="list"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ConsumeNoticeBaseInfoList(List<HH_Notice_BaseInfo> list, string msg = null)
        {
            // A null or empty list returns false. Otherwise the result is true whatever each row
            // update returned.
            if (list == null || list.Count == 0)
            {
                return false;
            }
            foreach (var item in list)
            {
                // A non-blank msg replaces the ConsumeMsg on each caller-owned item before its
                // update. A blank msg leaves each item's own message in place.
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    item.ConsumeMsg = msg;
                }
                ConsumeNoticeBaseInfo(item);
            }
            return true;
        }

        /// <summary>
        /// 更新主体表推送数据为已处理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ConsumeNoticeBaseInfo(HH_Notice_BaseInfo model)
        {
            // Rows not yet stored have no positive Id and are rejected before any SQL runs.
            if (model == null || model.Id <= 0)
            {
                return false;
            }
            var sb = new StringBuilder("UPDATE HH_Notice_BaseInfo SET IsConsume=1");
            // The message column is written only when a message is present, so a later consume
            // without a message keeps the earlier text.
            if (!string.IsNullOrWhiteSpace(model.ConsumeMsg))
            {
                db.AddInParam("ConsumeMsg", model.ConsumeMsg);
                sb.Append(",ConsumeMsg=@ConsumeMsg");
            }

            db.AddInParam("Id", model.Id);
            sb.Append(" WHERE Id=@Id");
            return db.ExecSQL(sb.ToString());
        }

        /// <summary>
        /// 更新单据表推送数据为已处理
        /// </summary>
        /// <param name="list"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ConsumeNoticeBillList(List<HH_Notice_Bill> list, string msg = null)
        {
            // This mirrors ConsumeNoticeBaseInfoList for bill rows: it returns false only for a
            // null or empty list and true otherwise.
            if (list == null || list.Count == 0)
            {
                return false;
            }
            foreach (var item in list)
            {
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    item.ConsumeMsg = msg;
                }
                ConsumeNoticeBill(item);
            }
            return true;
        }

        /// <summary>
        /// 更新单据表推送数据为已处理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ConsumeNoticeBill(HH_Notice_Bill model)
        {
            // The same rules as in ConsumeNoticeBaseInfo apply here to HH_Notice_Bill: unsaved
            // rows are rejected, and the message is written only when non-blank.
            if (model == null || model.Id <= 0)
            {
                return false;
            }
            var sb = new StringBuilder("UPDATE HH_Notice_Bill SET IsConsume=1");
            if (!string.IsNullOrWhiteSpace(model.ConsumeMsg))
            {
                db.AddInParam("ConsumeMsg", model.ConsumeMsg);
                sb.Append(",ConsumeMsg=@ConsumeMsg");
            }

            db.AddInParam("Id", model.Id);
            sb.Append(" WHERE Id=@Id");
            return db.ExecSQL(sb.ToString());
        }

        /// <summary>
        /// 清理历史推送数据
        /// </summary>
        /// <param name="notiecIdList"></param>
        /// <returns></returns>
        public bool DeleteNotice(IEnumerable<int> notiecIdList)
        {
            // Count() walks the sequence once here and ToJoinString walks it again, so a lazily
            // computed sequence is evaluated twice.
            if (notiecIdList == null || notiecIdList.Count() == 0)
            {
                return false;
            }
            // The ids are joined into each IN list; for example, {3, 7} gives "3,7" and so Id in
            // (3,7). Detail rows are removed together with their notice through NoticeId.
            string notiecIdListStr = notiecIdList.ToJoinString(',');
            string deletdSql = $@"delete from HH_Notice where Id in ({notiecIdListStr});
                            delete from HH_Notice_BaseInfo where NoticeId in ({notiecIdListStr});
                            delete from HH_Notice_Bill where NoticeId in ({notiecIdListStr});
            ";
            return db.ExecSQL(deletdSql);
        }

        /// <summary>
        /// 清理历史推送数据
        /// </summary>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public bool DeleteNotice(string endTime)
        {
            // endTime is reformatted to the stored CreateTime text shape, with defaultTime as the
            // fallback handed to ToDateTimeIfNull. Unlike the GetNotice filters, there is no blank
            // check first.
            string endTimeStr = endTime.ToDateTimeIfNull(defaultTime).ToString(dateTimeFormatStr);
            db.AddInParam("endTimeStr", endTimeStr);
            // One parameter serves all three deletes, and each table is cut by its own CreateTime
            // rather than by its notice's.
            string deletdSql = $@"delete from HH_Notice where CreateTime <= @endTimeStr;
                            delete from HH_Notice_BaseInfo where CreateTime <= @endTimeStr;
                            delete from HH_Notice_Bill where CreateTime <= @endTimeStr;
            ";
            return db.ExecSQL(deletdSql);
        }

        /// <summary>
        /// 添加推送头
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private int addIndex(HH_Notice index)
        {
            // Id and CreateTime come from column defaults. LAST_INSERT_ROWID in the same call
            // returns the new header's id.
            string insertSql = @"insert into HH_Notice(
                                PushType,
                                PushTypeDesc,
                                DatabaseName,
                                CustomerName,
                                DataJson,
                                RawUrl,
                                RawBody
                            ) values (
                                @PushType,
                                @PushTypeDesc,
                                @DatabaseName,
                                @CustomerName,
                                @DataJson,
                                @RawUrl,
                                @RawBody
                            );SELECT LAST_INSERT_ROWID();";

            db.AddInParam("PushType", (int)index.PushType);
            db.AddInParam("PushTypeDesc", index.PushTypeDesc);
            db.AddInParam("DatabaseName", index.DatabaseName);
            // Only CustomerName is coalesced to an empty string before binding against its NOT
            // NULL column.
            db.AddInParam("CustomerName", index.CustomerName ?? "");
            db.AddInParam("DataJson", index.DataJson);
            db.AddInParam("RawUrl", index.RawUrl);
            db.AddInParam("RawBody", index.RawBody);

            // ToInt32IfNull(0) supplies 0 as its fallback, which matches SaveNotice's failure
            // value.
            int newId = db.ExecSQLReturnObj(insertSql).ToInt32IfNull(0);
            // Writing the id back onto the notice is what gives addDetail its NoticeId.
            index.Id = newId;
            return index.Id;
        }

        /// <summary>
        /// 添加推送明细
        /// </summary>
        /// <param name="index"></param>
        private void addDetail(HH_Notice index)
        {
            // The push type picks the detail table; any other push type stores the header with no
            // details.
            switch (index.PushType)
            {
                case EHHPushModel.@base:
                    {
                        //主体表推送
                        addDetailBaseInfo(index);
                        break;
                    }
                case EHHPushModel.bill:
                    {
                        //单据表推送
                        addDetailBill(index);
                        break;
                    }
                default: break;
            }
        }

        private void addDetailBaseInfo(HH_Notice index)
        {
            var list = index.BaseInfoList;
            // With no detail items, only the header is saved.
            if (list == null || list.Count == 0)
            {
                return;
            }
            var sb = new StringBuilder(1000);
            sb.Append(@"
                        insert into HH_Notice_BaseInfo(
                            NoticeId,
                            DatabaseName,
                            OperatorType,
                            OperatorTypeDesc,
                            OperatorTime,
                            CMode,
                            TypeId,
                            OldTypeId
                        ) values 
                        ");
            // All items go into one multi-row INSERT. Each row's parameters carry the row index as
            // a suffix so they stay distinct; for example, two items give @TypeId_0 and @TypeId_1.
            List<string> valueRow = new List<string>();
            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                valueRow.Add($@"(
                            @NoticeId_{i},
                            @DatabaseName_{i},
                            @OperatorType_{i},
                            @OperatorTypeDesc_{i},
                            @OperatorTime_{i},
                            @CMode_{i},
                            @TypeId_{i},
                            @OldTypeId_{i}
                            )");
                // NoticeId and DatabaseName come from the header for every row, not from the item.
                db.AddInParam($"NoticeId_{i}", index.Id);
                db.AddInParam($"DatabaseName_{i}", index.DatabaseName);
                db.AddInParam($"OperatorType_{i}", (int)item.OperatorType);
                db.AddInParam($"OperatorTypeDesc_{i}", item.OperatorTypeDesc);
                db.AddInParam($"OperatorTime_{i}", item.OperatorTime);
                db.AddInParam($"CMode_{i}", item.CMode);
                db.AddInParam($"TypeId_{i}", item.TypeId);
                // OldTypeId is coalesced to an empty string for its NOT NULL column.
                db.AddInParam($"OldTypeId_{i}", item.OldTypeId ?? "");
            }
            // The tuples are comma-joined after VALUES, so three items give three tuples and 24
            // parameters.
            sb.Append(valueRow.ToJoinString(','));
            db.ExecSQL(sb.ToString());
        }

        private void addDetailBill(HH_Notice index)
        {
            var list = index.BillList;
            if (list == null || list.Count == 0)
            {
                return;
            }
            var sb = new StringBuilder(1000);
            sb.Append(@"
                        insert into HH_Notice_Bill(
                            NoticeId,
                            DatabaseName,
                            OperatorType,
                            OperatorTypeDesc,
                            OperatorTime,
                            Vchtype,
                            Vchcode,
                            Draft,
                            OldVchcode
                        ) values 
                        ");
            // This uses the same single-INSERT pattern as addDetailBaseInfo, with nine
            // index-suffixed parameters per row, and NoticeId and DatabaseName again come from the
            // header.
            List<string> valueRow = new List<string>();
            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                valueRow.Add($@"(
                            @NoticeId_{i},
                            @DatabaseName_{i},
                            @OperatorType_{i},
                            @OperatorTypeDesc_{i},
                            @OperatorTime_{i},
                            @Vchtype_{i},
                            @Vchcode_{i},
                            @Draft_{i},
                            @OldVchcode_{i}
                            )");
                db.AddInParam($"NoticeId_{i}", index.Id);
                db.AddInParam($"DatabaseName_{i}", index.DatabaseName);
                db.AddInParam($"OperatorType_{i}", (int)item.OperatorType);
                db.AddInParam($"OperatorTypeDesc_{i}", item.OperatorTypeDesc);
                db.AddInParam($"OperatorTime_{i}", item.OperatorTime);
                db.AddInParam($"Vchtype_{i}", item.Vchtype);
                db.AddInParam($"Vchcode_{i}", item.Vchcode);
                db.AddInParam($"Draft_{i}", item.Draft);
                db.AddInParam($"OldVchcode_{i}", item.OldVchcode);
            }
            sb.Append(valueRow.ToJoinString(','));
            db.ExecSQL(sb.ToString());
        }

        #region 门店及数据库名保存

        /// <summary>
        /// 保存门店及数据库名
        /// </summary>
        /// <param name="notice"></param>
        /// <returns></returns>
        public bool SaveNoticeShopIdDatabaseName(HH_Notice_ShopId_DatabaseName notice)
        {
            bool result = false;
            // A null model, a non-positive ShopId or a blank DatabaseName is rejected with false
            // before any SQL runs.
            if (notice == null || notice.ShopId <= 0 || string.IsNullOrWhiteSpace(notice.DatabaseName))
            {
                return result;
            }
            try
            {
                db.BeginTransaction();
                // The lookup and the write share one transaction, so the decision is made on the
                // same state that is then changed.
                var sqlShopIdDatabaseName = getShopIdDatabaseName(notice.ShopId);
                if (string.IsNullOrWhiteSpace(sqlShopIdDatabaseName))
                {
                    result = addShopIdDatabaseName(notice);     //添加新的
                }
                else if (!sqlShopIdDatabaseName.ToLower().Equals(notice.DatabaseName.ToLower()))
                {
                    // This branch is reached when the stored name differs, ignoring case. An equal
                    // name writes nothing and leaves result false, so false means either no change
                    // or a rejected save.
                    result = updateShopIdDatabaseName(notice);  //数据库名称不一样 直接更新
                }
                // The transaction is committed even when nothing was written.
                db.CommitTransaction();
                return result;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                writeLog("保存辉煌推送消息失败", ex);
                return false;
            }
        }

        /// <summary>
        /// 查询门店对应账套名称
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        private string getShopIdDatabaseName(int shopId)
        {
            // This returns the first stored name for the shop. A shop with no row yields the empty
            // fallback, which the caller treats as unmapped.
            string sql = $"select DatabaseName from HH_Notice_ShopId_DatabaseName where ShopId={shopId} limit 1;";
            return db.ExecSQLReturnObj(sql).ToStringIfNull("");
        }

        /// <summary>
        /// 添加新的门店账套名称关联数据
        /// </summary>
        /// <param name="notice"></param>
        /// <returns></returns>
        private bool addShopIdDatabaseName(HH_Notice_ShopId_DatabaseName notice)
        {
            // Deleting every row that holds this database name first moves the name to this shop.
            // A database name therefore stays mapped to at most one shop, so the joins in the Get
            // methods return each row once. The method returns true when the insert produced an
            // id.
            string sql = $@"delete from HH_Notice_ShopId_DatabaseName where DatabaseName=@DatabaseName;
                           insert into HH_Notice_ShopId_DatabaseName(ShopId,DatabaseName) values (@ShopId,@DatabaseName);
                           SELECT LAST_INSERT_ROWID();";
            db.AddInParam($"ShopId", notice.ShopId);
            db.AddInParam($"DatabaseName", notice.DatabaseName);
            var newId = db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
            return newId > 0;
        }

        /// <summary>
        /// 更新已有的门店账套名称关联数据
        /// </summary>
        /// <param name="notice"></param>
        /// <returns></returns>
        private bool updateShopIdDatabaseName(HH_Notice_ShopId_DatabaseName notice)
        {
            // Removes other shops' rows with this DatabaseName, then rewrites the name on this shop's rows.
            string sql = $@"delete from HH_Notice_ShopId_DatabaseName where DatabaseName=@DatabaseName and ShopId<>@ShopId;
                           update HH_Notice_ShopId_DatabaseName set DatabaseName=@DatabaseName where ShopId=@ShopId;";
            db.AddInParam($"ShopId", notice.ShopId);
            db.AddInParam($"DatabaseName", notice.DatabaseName);
            return db.ExecSQL(sql);
        }

        #endregion
    }
}
