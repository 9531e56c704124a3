/*
 * Runs SQL against a SQLite file through two paths. ExecSQL goes through the base DbHelper. For
 * statement text that mentions insert, delete or update, it first waits on a static flag shared by
 * every instance in the process, so such writes wait for one another. ExecSQLWithOpen, GetDataSet
 * and GetObject instead use this object's own SQLiteConnection, opened on demand and left open,
 * and bind the parameters collected by AddParamter before clearing them. Paging uses LIMIT/OFFSET,
 * and SubmitListDataFast runs one statement for many rows inside a single transaction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    public class SQLiteHelper : DbHelper
    {
        /// <summary>
        /// Returns a new helper on each call; nothing is cached.
        /// </summary>
        public static SQLiteHelper instance(string connStr)
        {
            return new SQLiteHelper(connStr);
        }
        /// <summary>
        /// Copy of the connection string used to build the private connection in GetConn.
        /// </summary>
        private string connStr;
        /// <summary>
        /// A single connection reused by the direct-query methods, which leave it open.
        /// </summary>
        private SQLiteConnection conn;
        /// <summary>
        /// Parameters gathered by AddParamter. Each direct-query method binds them and then
        /// replaces the list, so they apply to the next such call only.
        /// </summary>
        public List<DbParameter> _param;

        public SQLiteHelper(string _connStr)
        {
            this.ConStr = _connStr;
            connStr = _connStr;
            // The connection object is created here, but only OpenConn opens it.
            GetConn();
        }

        protected override System.Data.Common.DbCommand CreateCommand()
        {
            var commnd = new System.Data.SQLite.SQLiteCommand();
            // CommandTimeout is counted in seconds.
            commnd.CommandTimeout =120; //120秒超时
            return commnd;
        }

        /// <summary>
        /// DataAdapter
        /// </summary>
        /// <returns></returns>
        protected override System.Data.Common.DbDataAdapter CreateAdapter()
        {
            return new System.Data.SQLite.SQLiteDataAdapter();
        }

        /// <summary>
        /// 创建空的数据库
        /// </summary>
        /// <param name="path"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public bool CreateDB(string path, string dbName)
        {
            try
            {
                // Opening a connection to a file that does not exist makes SQLite create it, so
                // one open and close leaves a new empty path/dbName.db.
                FileHelper.CreateDirectory(path);

                string read_DataSource = path + "/" + dbName + ".db";
                string read_sqlCOnn = "data source=" + read_DataSource;
                DbConnection conn = new SQLiteConnection(read_sqlCOnn);
                conn.Open();
                conn.Close();
                return true;
            }
            catch (Exception ex)
            {
                //记录日志
                writeLog("创建数据库失败sqlite", ex);
                // Any failure, such as a directory that cannot be created, is logged and reported
                // as false.
                return false;
            }
        }

        /// <summary>
        /// 删除数据库
        /// </summary>
        /// <param name="path"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public bool DeleteDB(string path, string dbName)
        {
            // Returns true whether or not the file existed, so a missing file is not an error.
            path = path + "/" + dbName + ".db";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return true;
        }

        /// <summary>
        /// 添加sql参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddParamter(string name, object value)
        {
            // A missing @ is added, so the name id becomes @id.
            if (!name.StartsWith("@"))
            {
                name = "@" + name;
            }
            // The list is created on first use.
            if (_param == null)
            {
                _param = new List<DbParameter>();
            }
            _param.Add(new SQLiteParameter(name, value));
        }

        /// <summary>
        /// 获取数据库参数前缀
        /// </summary>
        /// <returns></returns>
        public override string GetParameterPrefix()
        {
            return "@";
        }

        protected override System.Data.Common.DbParameter CreateParameter()
        {
            return new System.Data.SQLite.SQLiteParameter();
        }

        public void clearParamter()
        {
            _param = new List<DbParameter>();
        }

        /// <summary>
        /// Process-wide write flag: a non-empty dictionary means a write started by ExecSQL is
        /// still running.
        /// </summary>
        static System.Collections.Concurrent.ConcurrentDictionary<string, bool> insertCheck = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// True while the current thread holds the write flag it set in LockCheck.
        /// </summary>
        [ThreadStatic]
        private static bool holdsWriteFlag;

        public override bool ExecSQL(string sql)
        {
            // LockCheck must run before execution so that a write waits until no other write holds
            // the flag.
            LockCheck(sql);
            try
            {
                int result = ConvertHelper.ToInt32(this.ExecuteSQL(sql, (cmd) =>
                {
                    return cmd.ExecuteNonQuery();
                }));
                // Any non-negative count, including zero rows changed, counts as success.
                if (result >= 0)
                {
                    return true;
                }
                return false;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                // Only the thread that set the flag clears it. Clearing it lets writers waiting in
                // LockCheck proceed.
                if (holdsWriteFlag)
                {
                    holdsWriteFlag = false;
                    insertCheck.Clear();
                }
            }
        }

        /// <summary>
        /// 另外执行Sql语句
        /// </summary>
        /// <param name="Sql"></param>
        /// <returns></returns>
        public bool ExecSQLWithOpen(string Sql)
        {
            // Runs on this object's own connection rather than through the base helper, and leaves
            // that connection open.
            this.OpenConn();
            SQLiteCommand Cmd = new SQLiteCommand();
            try
            {
                Cmd.Connection = conn;
                Cmd.CommandText = Sql;
                if (_param != null && _param.Count > 0)
                {
                    Cmd.Parameters.AddRange(_param.ToArray());
                }
                // Returns true only when at least one row changed. Errors are uploaded, logged and
                // returned as false.
                return Cmd.ExecuteNonQuery() > 0;
            }
            catch (System.Exception exp)
            {
                DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, exp);
                //记录日志
                writeLog("执行sql出错：" + Sql, exp);
                return false;
            }
            finally
            {
                Cmd.Dispose();
                // The parameters are cleared whatever the outcome; this method sets no write flag.
                clearParamter();
            }
        }

        /// <summary>
        /// Poll interval for LockCheck, passed to Thread.Sleep, which counts milliseconds.
        /// </summary>
        const int KONG_SECONDS = 30;
        /// <summary>
        /// 插入时必须分次
        /// 加锁，以下时间
        /// 以插入语句结束
        /// </summary>
        /// <param name="sql"></param>
        private void LockCheck(string sql)
        {
            // The match is a plain case-insensitive substring test, so any SQL text containing
            // these words, such as a column named updated_at, takes the write path.
            if (sql.IndexOf("insert", StringComparison.OrdinalIgnoreCase) >= 0
                || sql.IndexOf("delete", StringComparison.OrdinalIgnoreCase) >= 0
                || sql.IndexOf("update", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Keeps polling until the write that holds the flag clears it in ExecSQL's finally
                // block.
                while (insertCheck.Count > 0)
                {
                    System.Threading.Thread.Sleep(KONG_SECONDS);
                }
                insertCheck.TryAdd("insert", true);
                holdsWriteFlag = true;
            }
        }

        /// <summary>
        /// 执行sql，返回DataSet
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>查询结果</returns>
        public DataSet GetDataSet(string sql)
        {
            // Binds the collected parameters and fills every result set into a DataSet. The list
            // is cleared in finally, and a failure is logged and returns null.
            OpenConn();
            SQLiteCommand sqlcmd = new SQLiteCommand(sql, conn);
            try
            {
                if (_param != null && _param.Count > 0)
                {
                    sqlcmd.Parameters.AddRange(_param.ToArray());
                }
                SQLiteDataAdapter dap = new SQLiteDataAdapter(sqlcmd);
                DataSet ds = new DataSet();
                dap.Fill(ds);
                return ds;
            }
            catch (System.Exception exp)
            {
                DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, exp);
                //记录日志
                writeLog("查询信息失败：" + sql, exp);
                return null;
            }
            finally
            {
                sqlcmd.Dispose();
                clearParamter();
            }
        }

        /// <summary>
        /// 执行sql，返回DataTable
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>查询结果</returns>
        public DataTable GetDataTable(string sql)
        {
            // Returns the first table, or null when the query failed or produced no table.
            DataSet ds = GetDataSet(sql);
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                return null;
            }
        }

        public object GetObject(string sql)
        {
            OpenConn();
            SQLiteCommand sqlcmd = new SQLiteCommand(sql, conn);
            try
            {
                if (_param != null && _param.Count > 0)
                {
                    sqlcmd.Parameters.AddRange(_param.ToArray());
                }
                // ExecuteScalar gives the first column of the first row, or null when there is no
                // row. Null also comes back on failure.
                object o = sqlcmd.ExecuteScalar();
                return o;
            }
            catch (System.Exception exp)
            {
                DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, exp);
                //记录日志
                writeLog("查询信息失败：" + sql, exp);
                return null;
            }
            finally
            {
                sqlcmd.Dispose();
                clearParamter();
            }
        }

        public string GetString(string sql)
        {
            // Null from GetObject stays null, while a database NULL becomes an empty string
            // through DBNull.ToString.
            var o = GetObject(sql);
            if (o != null)
            {
                return o.ToString();
            }
            return null;
        }

        /// <summary>
        /// 获取SqlConnection连接
        /// </summary>
        /// <returns>返回SqlConnection类型连接</returns>
        public SQLiteConnection GetConn()
        {
            // Created once and reused for the life of the helper.
            if (this.conn == null)
            {
                this.conn = new SQLiteConnection(connStr);
            }
            return this.conn;
        }

        /// <summary>
        /// 数据库连接
        /// </summary>
        /// <returns></returns>
        public void OpenConn()
        {
            // Opens only when the connection is not already open, so repeated calls are harmless.
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public void closeConn()
        {
            if (conn.State != ConnectionState.Closed)
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="title"></param>
        /// <param name="ex"></param>
        private void writeLog(string title, Exception ex)
        {
            var log = RALDALIN.Client.Infrastructure.LogHelper.GetLogger();
            log.Caption = title;
            log.WriteTraceLog(ex);
        }

        /// <summary>
        /// 创建数据提供程序工厂
        /// </summary>
        /// <returns></returns>
        protected override System.Data.Common.DbProviderFactory CreateProviderFactory()
        {
            // Returns null; the SQLite objects come from the CreateConnection, CreateCommand,
            // CreateParameter and CreateAdapter overrides in this class.
            return null;
        }

        /// <summary>
        /// 创建数据库连接对象
        /// </summary>
        /// <param name="conStr">连接字符串</param>
        /// <returns></returns>
        protected override DbConnection CreateConnection(string conStr)
        {
            return new SQLiteConnection(conStr);
        }

        /// <summary>
        /// 创建分页SQL
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        protected override string CreatePagerSql(int pageIndex)
        {
            // Builds select, from, the optional where, group by and order by on Sql, then limits
            // the result to one page.
            if (ConvertHelper.ToString(SqlColumnNames).EndsWith(","))
            {
                SqlColumnNames = StringHelper.RemoveLastComma(SqlColumnNames);
            }
            SqlColumnNames = string.IsNullOrEmpty(SqlColumnNames) ? "*" : SqlColumnNames;
            Sql.Append("select {0}  ", SqlColumnNames);
            Sql.Append("from {0} ", TableNames);
            if (SqlWhere.Length > 0)
            {
                Sql.Append(" where 1=1 {0} ", SqlWhere.ToString());
            }
            if (!ValidationHelper.IsNullOrEmpty(SqlGroup))
            {
                Sql.Append(" group by {0} ", SqlGroup);
            }
            if (!ValidationHelper.IsNullOrEmpty(SqlSortColumnNames))
            {
                Sql.Append(" Order By {0} ", SqlSortColumnNames);
            }
            // The offset comes from pageHelper.getStart for this page index and PageSize.
            int start = pageHelper.getStart(pageIndex, PageSize);
            //开始行
            this.Sql.Append(" LIMIT  {0}  OFFSET  {1} ", PageSize, start);
            return Sql.ToString();
        }

        /// <summary>
        /// 批量插入数据
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="args"></param>
        public void SubmitListDataFast(string cmdText, List<object[]> args)
        {
            // A null or empty list does nothing and opens no connection.
            if (args == null || args.Count == 0)
                return;
            using (DbConnection conn = this.CreateConnection())
            {
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }
                DbCommand cmd = conn.CreateCommand();
                cmd.Connection = conn;
                // All rows share one transaction, committed once after the last row. If an
                // exception stops the loop, Commit is never reached.
                DbTransaction myTrans = conn.BeginTransaction();
                cmd.CommandText = cmdText;
                for (int j = 0; j < args.Count; j++)
                {
                    for (int i = 0; i < args[j].Length; i++)
                    {
                        // Parameters are unnamed and added in array order, so cmdText needs one
                        // positional placeholder per element, in that order.
                        cmd.Parameters.Add(cmd.CreateParameter());
                        cmd.Parameters[i].Value = args[j][i];
                    }
                    cmd.ExecuteNonQuery();
                    // Clearing after each row lets the next row build its own set, so rows may
                    // differ in length.
                    cmd.Parameters.Clear();
                }
                myTrans.Commit();
            }
        }
    }
}
