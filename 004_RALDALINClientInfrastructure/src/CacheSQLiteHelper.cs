/*
 * Keeps small persistent state in a local SQLite file through one shared instance. Get, Set and
 * Delete read and write a JSON or plain text value in the mutex table, keyed by shop id and
 * keyword. A second group of methods stores notice records in UserNoticeInfo, counting repeat
 * sends and deleting records by optional filters. All SQL is built by string formatting, with each
 * text value passed through EscapeSql first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Infrastructure
{
    public class CacheSQLiteHelper
    {
        #region 属性
        /// <summary>
        /// Get, Set and Delete each take their own lock, so calls of one kind run one at a time,
        /// while calls of different kinds are not held apart by these objects.
        /// </summary>
        private static readonly object _get_lock = new object();
        private static readonly object _set_lock = new object();
        private static readonly object _delete_lock = new object();
        /// <summary>
        /// 单例模式对象，对象自身持有的一个本例对象，供后续业务调用
        /// </summary>
        private static CacheSQLiteHelper _instance = null;
        private readonly SQLiteHelper db = null;
        #endregion

        #region 单例模式操作
        /// <summary>
        /// 返回一个单例模式对象
        /// </summary>
        public static CacheSQLiteHelper Instance
        {
            get
            {
                // The instance is created on first access and reused after that.
                if (_instance == null)
                {
                    _instance = new CacheSQLiteHelper();
                }
                return _instance;

            }
        }
        public CacheSQLiteHelper()
        {
            if (db == null)
            {
                // The database file is raldalin.db in the folder given by
                // WebConfigHelper.GetAppDataConfigPath; if it is missing, the constructor throws,
                // and so does the first access to Instance.
                var dbFile = Path.Combine(WebConfigHelper.GetAppDataConfigPath(), "raldalin.db");
                if (!File.Exists(dbFile))
                {
                    throw new Exception("sqlite DB 文件不存在。文件路径：" + dbFile);
                }
             
                this.db = SQLiteHelper.instance("Data Source=" + dbFile + ";Version=3;");
            }
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so that a value stays inside its quoted SQL literal; for
            // example, O'Neil becomes O''Neil.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 开始获取缓存对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="shopId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public T Get<T>(int shopId, string keyword)
        {
            T state=default(T);
            lock(_get_lock)
            {
                // Only the first row matching both ShopId and Keyword is read.
                var val = db.GetString(string.Format("select KeyValue from [mutex] where ShopId={0} and Keyword='{1}' limit 1;", shopId, EscapeSql(keyword)));
                // A missing or blank value gives default(T), for example 0 for int and null for a
                // class.
                if (string.IsNullOrWhiteSpace(val))
                {
                    return state;
                }
                // Primitive types other than char are converted straight from the stored text, so
                // "42" becomes int 42; char, string, decimal and class types are parsed as JSON.
                if(typeof(T).IsPrimitive && typeof(T) != typeof(char))
                {
                    state=(T)Convert.ChangeType(val, typeof(T));
                }
                else
                {
                    state = val.ParseFormJson<T>();
                }
                return state;
            }
        }

        /// <summary>
        ///  开始设置对象值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="shopId"></param>
        /// <param name="keyword"></param>
        /// <param name="state"></param>
        public void Set<T>(int shopId, string keyword, T state)
        {
            // A null state is ignored and leaves any stored value as it is.
            if (state == null)
                return;
            lock (_set_lock)
            {
                var val = db.GetString(string.Format("select KeyValue from [mutex] where ShopId={0} and Keyword='{1}' limit 1;", shopId, EscapeSql(keyword)));
                
                // Reading first, then inserting or updating, keeps one row per ShopId and Keyword;
                // the value is always stored as the JSON from GetJsonByObj.
                if(string.IsNullOrWhiteSpace(val))
                {
                    db.ExecSQLWithOpen(string.Format("insert into [mutex](ShopId, Keyword, KeyValue) values ({0},'{1}','{2}');", shopId, EscapeSql(keyword), EscapeSql(state.GetJsonByObj())));
                }
                else
                {
                    db.ExecSQLWithOpen(string.Format("update [mutex] set KeyValue='{0}' where ShopId={1} and Keyword='{2}';", EscapeSql(state.GetJsonByObj()), shopId, EscapeSql(keyword)));
                }
            }
          }

        /// <summary>
        /// 开始删除缓存值
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="keyword"></param>
        public void Delete(int shopId, string keyword)
        {
            lock (_delete_lock)
            {
                string sql = string.Format("delete from [mutex] where ShopId={0} and Keyword='{1}';", shopId, EscapeSql(keyword));
                db.ExecSQLWithOpen(sql);
            }
        }



        #region 操作物流订单
        /// <summary>
        /// The notice methods use their own locks, separate from those for the mutex table.
        /// </summary>
        private static readonly object _getNotice_lock = new object();
        private static readonly object _setNotice_lock = new object();
        private static readonly object _deleteNotice_lock = new object();

        public T GetNoticeInfo<T>(int shopId, string erpBillNo, string thirdBillNo, string noticeType) where T : class
        {
            lock (_getNotice_lock)
            {
                // When thirdBillNo is empty, the ThirdBillNo filter is left out, so a row with any
                // third bill number can match.
                return db.GetEntity<T>(string.Format("select * from [UserNoticeInfo] where ShopId={0} and ErpBillNo='{1}' {2}  and NoticeType='{3}' limit 1;", shopId, EscapeSql(erpBillNo), thirdBillNo.IsNullOrEmpty()?"":" and ThirdBillNo='"+EscapeSql(thirdBillNo)+ "'", EscapeSql(noticeType)));
            }
        }

        public List<T> GetNoticeInfoList<T>(int shopId, string noticeType,int limit=30) where T : class
        {
            lock (_getNotice_lock)
            {
                // With no ORDER BY, the up to limit rows (30 by default) come back in whatever
                // order SQLite yields them.
                return db.GetEntityList<T>(string.Format("select * from [UserNoticeInfo] where ShopId={0} and NoticeType='{1}' limit {2};", shopId, EscapeSql(noticeType), limit));
            }
        }

        public void SetNoticeInfo<T>(int shopId,T state) where T:class
        {
            if (state == null)
                return;
            lock (_setNotice_lock)
            {
                // The record's Id is read through GetFiledValue; a missing or zero Id marks it as
                // new.
                var val = state.GetFiledValue("Id", false).ToInt32IfNull(0);

                if (val == 0)//之前没有
                {
                    // A new row starts with NoticeCount 1 and an AddTime formatted as yyyy-MM-dd
                    // HH:mm:ss, so text comparisons on AddTime follow time order.
                    db.ExecSQLWithOpen(string.Format("insert into [UserNoticeInfo](ShopId, ErpBillNo,ThirdBillNo,NoticeUrl,NoticeType,NoticeInfo,ErrorMessage,AddTime,NoticeCount) values ({0},'{1}','{2}','{3}','{4}','{5}','{6}','{7}',1);",
                      shopId, EscapeSql(state.GetFiledValue("ErpBillNo", false).ToStringIfNull("")),
                      EscapeSql(state.GetFiledValue("ThirdBillNo", false).ToStringIfNull("")),
                      EscapeSql(state.GetFiledValue("NoticeUrl", false).ToStringIfNull("")),
                      EscapeSql(state.GetFiledValue("NoticeType", false).ToStringIfNull("")),
                      EscapeSql(state.GetFiledValue("NoticeInfo", false).ToStringIfNull("")),
                      EscapeSql(state.GetFiledValue("ErrorMessage", false).ToStringIfNull("")),
                      DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

                }
                else
                {
                    // For an existing row, only NoticeCount is written, set to the caller's count
                    // plus one (2 becomes 3); other fields in state are not saved.
                    var noticeCount = state.GetFiledValue("NoticeCount", false).ToInt32IfNull(0) + 1;
                    db.ExecSQLWithOpen(string.Format("update [UserNoticeInfo] set NoticeCount={0} where ShopId={1} and Id={2};", noticeCount, shopId, state.GetFiledValue("Id", false)));
                }
            }
        }

        public void DeleteNoticeInfo(int shopId,string addTime="",string erpBillNo="", string thirdBillNo = "", string noticeType="")
        {
            lock (_deleteNotice_lock)
            {
                // Each optional argument adds a filter only when non-empty, so passing just shopId
                // deletes every notice for that shop.
                string sql = string.Format("delete from [UserNoticeInfo] where ShopId={0}", shopId);
                if (!erpBillNo.IsNullOrEmpty())
                    sql += " and ErpBillNo = '"+EscapeSql(erpBillNo)+"'";
                if (!thirdBillNo.IsNullOrEmpty())
                    sql += " and ThirdBillNo = '" + EscapeSql(thirdBillNo) + "'";
                if (!noticeType.IsNullOrEmpty())
                    sql += " and NoticeType = '" + EscapeSql(noticeType) + "'";
                // AddTime is compared as text; a cutoff in the same format as the insert deletes
                // rows added at or before it.
                if (!addTime.IsNullOrEmpty())
                    sql += " and AddTime <= '" + EscapeSql(addTime) + "'";
                sql += ";";
                db.ExecSQLWithOpen(sql);
            }
        }
        #endregion
    }
}
