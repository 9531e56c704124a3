/*
 * Records one log entry as a row of the T_SystemLog table. Write copies the entry and the trace
 * settings into fields and calls Data_WriteLog. Data_WriteLog opens the database named by the
 * trace's connection string key, binds each LogParams value as a named parameter of one insert
 * statement and executes it. Every exception raised while building or running the insert is caught
 * and discarded, so a failed write leaves no row and the caller is not told.
 */
using System;
using System.Data;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.DataBase;


namespace RALDALIN.Client.Infrastructure.Log
{
    /// <summary>
    /// 数据库日志写入类
    /// </summary>
    public sealed class DBWriter : ILogWriter
    {
        #region implement

        /// <summary>
        /// Set by each Write call and read by Data_WriteLog straight after, so they hold the entry
        /// most recently written.
        /// </summary>
        private LogParams _logParams;
        private TraceConfig _trace;
        #endregion

        #region method

        /// <summary>
        /// 写入日志
        /// </summary>
        public void Write(LogParams logParams, TraceConfig trace)
        {
            _logParams = logParams;
            _trace = trace;

            Data_WriteLog();
        }
        #endregion

        #region sql

        /// <summary>
        /// SQL方式写日志
        /// </summary>
        private void Data_WriteLog()
        {
            try
            {
                // The database is chosen per call from the trace configuration, so different
                // traces can log to different databases.
                IDataBase db = DataFactory.CreateDataBase(_trace.ConnectionStringKey);

                StringHelper str = new StringHelper();
                str.Append("insert into T_SystemLog( Caption,Content,SQL,SqlParams,LogType,TracePath,UserCode,UserName,FullName,");
                str.Append("IP,Url,OperationTime ) ");
                str.Append("values( @Caption,@Content,@SQL,@SqlParams,@LogType,@TracePath,@UserCode,@UserName,@FullName,");
                str.Append("@IP,@Url,@OperationTime )");

                db.AddInParam("Caption", DbType.String, _logParams.Caption);
                // The LogParams constructor creates these three builders, and ToString turns the
                // text they have collected into the column value.
                db.AddInParam("Content", DbType.String, _logParams.Content.ToString());
                db.AddInParam("SQL", DbType.String, _logParams.SQL.ToString());
                db.AddInParam("SqlParams", DbType.String, _logParams.SqlParams.ToString());
                db.AddInParam("LogType", DbType.Int32, _logParams.LogType);
                db.AddInParam("TracePath", DbType.String, _logParams.TracePath);
                db.AddInParam("UserCode", DbType.String, _logParams.UserCode);
                db.AddInParam("UserName", DbType.String, _logParams.UserName);
                db.AddInParam("FullName", DbType.String, _logParams.FullName);
                db.AddInParam("IP", DbType.String, _logParams.IP);
                db.AddInParam("Url", DbType.String, _logParams.Url);
                // The time stamp is the local clock at the moment of the insert, not a value
                // carried in LogParams.
                db.AddInParam("OperationTime", DbType.DateTime, DateTime.Now);

                // Each parameter name added above must match an @ name in the statement, one for
                // one.
                db.ExecSQL(str);
            }
            catch
            {
            }
        }
        #endregion
    }
}
