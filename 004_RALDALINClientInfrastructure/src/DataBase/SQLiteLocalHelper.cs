/*
 * Gives DbHelper a SQLite back end by supplying SQLite connection, command, parameter and adapter
 * objects plus LIMIT/OFFSET paging. It also has a method that creates an empty database file.
 * Unlike SQLiteHelper, it keeps no connection, parameter list or write flag of its own, so all
 * execution goes through the base class.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
namespace RALDALIN.Client.Infrastructure.DataBase
{
    public class SQLiteLocalHelper : DbHelper
    {
        public SQLiteLocalHelper(string connStr)
        {
            this.ConStr = connStr;
        }


        /// <summary>
        /// Creates a new helper on every call.
        /// </summary>
        public static SQLiteLocalHelper Instance(string connStr)
        {
            return new SQLiteLocalHelper(connStr);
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
            // Returns null; the Create overrides in this class supply the SQLite objects instead.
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

        protected override System.Data.Common.DbParameter CreateParameter()
        {
            return new System.Data.SQLite.SQLiteParameter();
        }
        protected override System.Data.Common.DbCommand CreateCommand()
        {
            var commnd = new System.Data.SQLite.SQLiteCommand();
            commnd.CommandTimeout = 120; //120秒超时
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
        /// 创建分页SQL
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        protected override string CreatePagerSql(int pageIndex)
        {
            // Same paging text as in SQLiteHelper: a trailing comma is dropped, an empty column
            // list becomes *, and filters, grouping and sorting are added only when present.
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
            // The offset comes from pageHelper.getStart for pageIndex and PageSize, and LIMIT
            // takes PageSize rows from that offset.
            int start = pageHelper.getStart(pageIndex, PageSize);
            //开始行
            this.Sql.Append(" LIMIT  {0}  OFFSET  {1} ", PageSize, start);
            return Sql.ToString();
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
                FileHelper.CreateDirectory(path);

                string read_DataSource = path + "/" + dbName + ".db";
                string read_sqlCOnn = "data source=" + read_DataSource;
                // Opening a connection to a missing file makes SQLite create it, so this leaves an
                // empty path/dbName.db. Any error is logged and returns false.
                DbConnection conn = new SQLiteConnection(read_sqlCOnn);
                conn.Open();
                conn.Close();
                return true;
            }
            catch (Exception ex)
            {
                //记录日志
                writeLog("创建数据库失败sqlite", ex);
                return false;
            }
        }
    }
}
