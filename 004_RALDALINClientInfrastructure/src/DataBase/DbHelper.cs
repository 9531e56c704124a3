using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using System.Linq;
using RALDALIN.Client.Infrastructure.Struct;
using System.Linq.Expressions;
using System.Text;
using System.Reflection;
using Renci.SshNet;
using System.Threading;


namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// 功能：数据库操作基类
    /// 创建日期：2012年10月15日
    /// </summary>
    [Serializable]
    public abstract partial class DbHelper : IDataBase, IQuery
    {
        #region 私有字段

        /// <summary>
        /// 默认连接字符串
        /// </summary>
        private static string _defaultConStr;
        /// <summary>
        /// 数据库连接串(可以是TNS名称)
        /// </summary>
        private string _conStr;
        /// <summary>
        /// 读库链接字符串
        /// </summary>
        private string _conStr_r;
        /// <summary>
        /// 下次执行会话选择读写标识
        /// </summary>
        private bool _toreadServer = false;
        /// <summary>
        /// 数据库工厂工具
        /// </summary>
        private DbProviderFactory _dbFactory;
        /// <summary>
        /// 数据库连接对象
        /// </summary>
        private DbConnection _con;
        /// <summary>
        /// 执行DB操作的会话对象（可以是命令，包集，过程，函数）
        /// </summary>
        private DbCommand _cmd;       
        /// <summary>
        /// 数据适配器
        /// </summary>
        private DbDataAdapter _dataAdapter;
        /// <summary>
        /// 数据库事务对象
        /// </summary>
        private DbTransaction _transaction;
        /// <summary>
        /// 数据集集合
        /// </summary>
        private DataSet _ds;
        /// <summary>
        /// 是否存在事务标识
        /// </summary>
        protected bool _isTransaction;
        /// <summary>
        /// 参数集合
        /// </summary>
        protected Dictionary<string, DbParameter> _sqlParams;
        /// <summary>
        /// sql语句
        /// </summary>
        private StringHelper _sql;
        /// <summary>
        /// 表名集合
        /// </summary>
        private string _tableNames;
        /// <summary>
        /// 主键字段
        /// </summary>
        private string _pkColumnName;
        /// <summary>
        /// where条件集合
        /// </summary>
        private StringHelper _where;
        /// <summary>
        /// 分组
        /// </summary>
        private string _group;
        /// <summary>
        /// 记录数
        /// </summary>
        private int _rowCount;
        /// <summary>
        /// 页数
        /// </summary>
        private int _pageCount;
        #endregion
        /// <summary>
        /// One SSH client shared by every DbHelper instance; connSSH reuses it while host, port and
        /// user match and replaces it otherwise.
        /// </summary>
        protected static SshClient sshClient;
        /// <summary>
        /// Guards connSSH so that two threads never create, test or dispose the shared client at
        /// the same time.
        /// </summary>
        private static readonly object sshLocker = new object();
        #region 受保护属性

        /// <summary>
        /// 返回Provider工厂
        /// </summary>
        /// <returns></returns>
        protected abstract DbProviderFactory CreateProviderFactory();

        /// <summary>
        /// 连接字符串
        /// </summary>
        protected string ConStr
        {
            get { return _conStr; }
            set { _conStr = value; }
        }

        /// <summary>
        /// 是否支持分页
        /// </summary>
        public virtual bool IsSupportPaging { get { return true; } }
        /// <summary>
        /// 读库链接字符串
        /// </summary>
        protected string ConStrRead
        {
            get { return _conStr_r; }
            set { _conStr_r = value; }
        }

        /// <summary>
        /// 切换到是否使用读库连接
        /// </summary>
        protected bool toReadServer
        {
            get 
            {
                //事务情况总使用主库
                if (_isTransaction)
                    return false;
                return _toreadServer; 
            }
            // GetDataSet and GetDataSetByProc set this to true and EndProcess sets it back to
            // false, so it only affects the connection created for the next call.
            set { _toreadServer = value; }
        }

        /// <summary>
        /// 参数集合
        /// </summary>
        protected Dictionary<string, DbParameter> SqlParams
        {
            get { return _sqlParams; }
            set { _sqlParams = value; }
        }

        /// <summary>
        /// sql语句
        /// </summary>
        protected StringHelper Sql
        {
            get { return _sql; }
            set { _sql = value; }
        }

        /// <summary>
        /// 表名集合
        /// </summary>
        protected string TableNames
        {
            get { return _tableNames; }
            set { _tableNames = value; }
        }

        /// <summary>
        /// 主键字段
        /// </summary>
        protected string PkColumnName
        {
            get { return _pkColumnName; }
            set { _pkColumnName = value; }
        }

        /// <summary>
        /// 输出字段
        /// </summary>
        protected string SqlColumnNames
        {
            get { return _columnNames; }
            set { _columnNames = value; }
        }

        /// <summary>
        /// where条件集合
        /// </summary>
        protected StringHelper SqlWhere
        {
            get { return _where; }
            set { _where = value; }
        }

        /// <summary>
        /// 分组
        /// </summary>
        protected string SqlGroup
        {
            get { return _group; }
            set { _group = value; }
        }

        /// <summary>
        /// 页的参数
        /// </summary>
        protected int PageSize1
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        /// <summary>
        /// 排序字段集合
        /// </summary>
        protected string SqlSortColumnNames
        {
            get { return _sortColumnNames; }
            set { _sortColumnNames = value; }
        }

        /// <summary>
        /// 记录数
        /// </summary>
        protected int RowCount
        {
            get { return _rowCount; }
            set { _rowCount = value; }
        }

        /// <summary>
        /// 页数
        /// </summary>
        protected int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// 类的构造函数
        /// </summary>
        public DbHelper()
        {
            // CreateProviderFactory is abstract and is called from the base constructor, so the
            // subclass override runs before the subclass's own constructor body and must not rely
            // on fields that body sets.
            try
            {
                if (_sqlParams == null)
                {
                    _sqlParams = new Dictionary<string, DbParameter>();
                }

                _conStr = string.Empty;
                _dbFactory = CreateProviderFactory();
                _sql = new StringHelper();
                _where = new StringHelper();

                // -1 means 'not counted yet'; GetCount and IsValid(ref) test for it to decide
                // whether the count query has to run.
                _rowCount = -1;
                _pageCount = -1;
            }
            catch (Exception ex)
            {
                // A failure is logged, reported under DataBaseKey and rethrown, so construction
                // fails.
                ILog log = LogHelper.GetLogger();
                log.Caption = "DataBase-Base-DbHelper1";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);

                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                throw ex;
            }
        }

        #endregion

        #region 属性
        #region 查询属性
        /// <summary>
        /// 查询字段名集合
        /// </summary>
        private bool isClearParam = true;
        /// <summary>
        /// Starts as '*', but ClearQuery empties it after each paged fetch, so later queries on the
        /// same instance set ColumnNames again.
        /// </summary>
        private string _columnNames = "*";

        public string ColumnNames
        {
            get { return _columnNames; }
            set { _columnNames = value; }
        }

        /// <summary>
        /// 分组
        /// </summary>
        public string Group
        {
            get { return _group; }
            set { _group = value; }
        }

        /// <summary>
        /// 排序列集合
        /// </summary>
        private string _sortColumnNames = string.Empty;

        public string SortColumnNames
        {
            get { return _sortColumnNames; }
            set { _sortColumnNames = value; }
        }

        /// <summary>
        /// 页大小
        /// </summary>
        private int _pageSize = 100;

        /// <summary>
        /// GetCount and initRowCountAndPageCount divide the row count by this value to get the page
        /// count, so it must be above zero; ClearQuery sets it back to 100.
        /// </summary>
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        /// <summary>
        /// 是否写日志
        /// </summary>
        public Boolean IsWriteLog { get; set; }
        #endregion
        #endregion

        #region 数据库执行相关
        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql">sql文</param>
        /// <param name="handler">对传入sql进行的操作</param>
        protected object ExecuteSQL(String sql, Func<DbCommand, object> handler)
        {
            // After BeginTransaction every statement reuses the open _con and _transaction;
            // otherwise each call opens and disposes its own connection.
            if (_isTransaction)
            {
                return ExecuteSQL_Transaction(sql, handler);
            }
            else
            {
                return ExecuteSQL_NoTransaction(sql, handler);
            }
        }

        /// <summary>
        /// 执行SQL(事务中)
        /// </summary>
        /// <param name="sql">sql文</param>
        /// <param name="handler">对传入sql进行的操作</param>
        private object ExecuteSQL_Transaction(String sql, Func<DbCommand, object> handler)
        {
            // PreProcess is an empty virtual hook here; a subclass can use it to prepare state
            // before the command is built.
            PreProcess();

            try
            {
                // The command is bound to the shared connection and transaction, and the
                // connection stays open until CommitTransaction or RollbackTransaction closes it.
                _cmd = CreateSQLCommand(_con, _transaction, sql);
                object result = handler(_cmd);
                // The SQL is logged only after the handler has succeeded.
                WriteLog(sql);

                return result;
            }
            catch (Exception ex)
            {
                // A failure rolls back the whole transaction and closes the connection through
                // RollbackTransaction before the exception goes on, so later statements on this
                // instance run without a transaction.
                ProcessTransactionException(sql, ex);
                throw ex;
            }
            finally
            {
                // EndProcess runs on success and on failure: it resets the read-server flag and
                // clears the queued parameters unless output or return parameters were marked to
                // be kept.
                EndProcess();
            }
        }

        private object ExecuteSQL_NoTransaction(String sql, Func<DbCommand, object> handler)
        {
            PreProcess();

            try
            {
                // The handler runs inside the using block, so whatever it returns (a filled
                // DataSet, a scalar, a row count) must be complete before the connection is
                // disposed.
                using (_con = CreateConnection())
                {
                    _con.Open();
                    _cmd = CreateSQLCommand(_con, sql);
                    object result = handler(_cmd);
                    WriteLog(sql);

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Outside a transaction there is nothing to roll back, so the error is only logged
                // and reported before it is rethrown.
                WriteErrorLog(sql, ex);
                throw ex;
            }
            finally
            {
                EndProcess();
            }
        }

        /// <summary>
        /// 开始执行事务
        /// </summary>
        public void BeginTransaction()
        {
            try
            {
                _con = CreateConnection();
                if (_con.State == ConnectionState.Closed)
                {
                    _con.Open();
                }

                // The flag is set only once the transaction exists, so a failure to open leaves
                // the instance in per-call connection mode.
                _transaction = _con.BeginTransaction();
                _isTransaction = true;
            }
            catch (Exception ex)
            {
                if (_con.State == ConnectionState.Open)
                {
                    _con.Close();
                    _transaction.Dispose();
                }
                // Whatever failed, the flag ends up false so later calls take the per-call
                // connection path.
                _isTransaction = false;

                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                throw ex;
            }
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        /// <returns></returns>
        public bool CommitTransaction()
        {
            try
            {
                // The commit is skipped when the transaction is no longer attached to a
                // connection, as after a rollback, and the method still returns true.
                if (!ValidationHelper.IsNullOrEmpty(_transaction.Connection))
                {
                    _transaction.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // If the commit fails, the transaction is rolled back, the error is reported and
                // the exception is rethrown; the finally block still runs.
                _transaction.Rollback();

                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                throw ex;
            }
            finally
            {
                // The flag is always cleared and the shared connection closed, so more
                // transactional work needs a new BeginTransaction.
                _isTransaction = false;
                if (_con.State == ConnectionState.Open)
                {
                    _con.Close();
                    _transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                // Rolls back only while the transaction is still attached to an open connection,
                // so a second call, or a call after a commit, only does the cleanup.
                if (_transaction != null && _transaction.Connection!=null &&_transaction.Connection.State == ConnectionState.Open)
                    _transaction.Rollback();
            }
            catch (ObjectDisposedException)
            {
                //存事务卡主
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The cleanup matches CommitTransaction, but with null checks on _con and
                // _transaction it can also be called before any transaction was started.
                _isTransaction = false;
                if (_con != null && _con.State == ConnectionState.Open)
                {
                    _con.Close();
                    _transaction?.Dispose();
                }
            }
        }
        /// <summary>
        /// 销毁事务
        /// </summary>
        public void DestroyTransaction()
        {
            try
            {
                if (_transaction == null)
                {
                    return;
                }
                // Same rollback condition as RollbackTransaction, without its exception handling.
                if (_transaction.Connection != null && _transaction.Connection.State == ConnectionState.Open)
                {
                    _transaction.Rollback();
                }
            }
            finally
            {
                _isTransaction = false;
                if (_con.State == ConnectionState.Open)
                {
                    _con.Close();
                    _transaction?.Dispose();
                }
            }
        }

        /// <summary>
        /// The stored-procedure version of ExecuteSQL with the same transaction routing; its
        /// commands are of type StoredProcedure and mark output and return parameters so that
        /// EndProcess keeps them.
        /// </summary>
        private object ExecuteProc(String proc, Func<DbCommand, object> handler)
        {
            if (_isTransaction)
            {
                return ExecuteProc_Transaction(proc, handler);
            }
            else
            {
                return ExecuteProc_NoTransaction(proc, handler);
            }
        }


        private object ExecuteProc_Transaction(String proc, Func<DbCommand, object> handler)
        {
            PreProcess();

            try
            {
                // In a transaction the procedure runs on the shared connection; because EndProcess
                // leaves _cmd and its parameters alone when outputs were queued, GetOutParamValue
                // can read them afterwards.
                _cmd = CreateCommand(_con, _transaction, proc);
                object result = handler(_cmd);
                WriteLog(proc);

                return result;
            }
            catch (Exception ex)
            {
                ProcessTransactionException(proc, ex);
                throw ex;
            }
            finally
            {
                EndProcess();
            }
        }

        private object ExecuteProc_NoTransaction(String proc, Func<DbCommand, object> handler)
        {
            PreProcess();

            try
            {
                // The command object outlives the using block, which lets GetOutParamValue read
                // output values after the connection has been disposed.
                using (_con = CreateConnection())
                {
                    _con.Open();
                    _cmd = CreateCommand(_con, proc);
                    object result = handler(_cmd);
                    WriteLog(proc);

                    return result;
                }
            }
            catch (Exception ex)
            {
                WriteErrorLog(proc, ex);
                throw ex;
            }
            finally
            {
                EndProcess();
            }
        }

        #endregion

        #region 所有存储过程、命令、SQL等的参数处理

        /// <summary>
        /// 添加IN参数
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="value"></param>
        public virtual void AddInParam(string paramName, object value)
        {
            // A temporary parameter is given the value so that a provider which derives DbType
            // from the value sets it (e.g. Int32 for an int); only that type is passed on, and the
            // typed overload builds the parameter that is stored.
            DbParameter param = CreateParameter();
            param.Value = value;

            AddInParam(paramName, param.DbType, value);
        }

        /// <summary>
        /// 添加IN参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="type">类型</param>
        /// <param name="value">值</param>
        public virtual void AddInParam(string paramName, DbType type, object value)
        {
            if (ValidationHelper.IsNullOrEmpty(paramName))
            {
                return;
            }

            DbParameter param = CreateParameter();
            // ParameterName keeps the prefix and the caller's casing, while the dictionary key is
            // the lower-cased bare name; with an override returning '@', 'UserId' is stored under
            // 'userid' as '@UserId'.
            param.ParameterName = GetParameterPrefix() + paramName;
            param.DbType = type;
            param.Value = value;
            param.Direction = ParameterDirection.Input;
            paramName = paramName.ToLower();

            // Adding the same name again, in any casing, replaces the earlier parameter; the other
            // Add*Param methods keep the first one instead.
            if (_sqlParams.ContainsKey(paramName))
            {
                _sqlParams[paramName] = param;
            }
            else
            {
                _sqlParams.Add(paramName, param);
            }
        }

        /// <summary>
        /// 添加IN参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="type">类型</param>
        /// <param name="value">值</param>
        public virtual void AddInParam(string paramName, SqlDbType type, string dbTypeName, object value)
        {
            if (ValidationHelper.IsNullOrEmpty(paramName))
            {
                return;
            }

            // Builds a SqlClient parameter directly, without the factory, so that SqlDbType and
            // TypeName can be set.
            System.Data.SqlClient.SqlParameter param = new System.Data.SqlClient.SqlParameter();
            param.ParameterName = GetParameterPrefix() + paramName;
            param.SqlDbType = type;
            param.Value = value;
            param.Direction = ParameterDirection.Input;
            param.TypeName = dbTypeName;
            // The key is neither lower-cased nor prefixed here, and an existing entry is kept, so
            // 'Ids' and 'ids' can exist side by side.
            if (!_sqlParams.ContainsKey(paramName))
            {
                _sqlParams.Add(paramName, param);
            }
        }

        /// <summary>
        /// 添加In参数
        /// </summary>
        /// <param name="dbParams"></param>
        public void AddInParam(DbParamCollection dbParams)
        {
            if (ValidationHelper.IsNullOrEmpty(dbParams) || dbParams.Count <= 0)
            {
                return;
            }

            // Each entry goes through the typed overload, so a later entry with the same name
            // overwrites an earlier one.
            for (int i = 0; i < dbParams.Count; i++)
            {
                DbParam dbParam = dbParams[i];

                AddInParam(dbParam.ParamName, dbParam.Type, dbParam.Value);
            }
        }

        /// <summary>
        /// 添加Out参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="type">类型</param>
        public virtual void AddOutParam(string paramName, DbType type, int paramSize)
        {
            if (ValidationHelper.IsNullOrEmpty(paramName))
            {
                return;
            }
            else
            {
                // The lower-cased name is also used for ParameterName, so 'Total' is sent as
                // prefix plus 'total'; the SQL or procedure must accept that spelling.
                paramName = paramName.ToLower();
            }

            DbParameter param = CreateParameter();
            param.ParameterName = GetParameterPrefix() + paramName;
            param.DbType = type;
            param.Direction = ParameterDirection.Output;
            // Size gives the buffer for variable-length output values such as strings.
            param.Size = paramSize;

            // If the key is already queued, the new parameter is dropped and the old one stays.
            if (!_sqlParams.ContainsKey(paramName))
            {
                _sqlParams.Add(paramName, param);
            }
        }

        /// <summary>
        /// 添加Out参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="type">类型</param>
        /// <param name="value">值</param>
        public virtual void AddOutParam(string paramName, DbType type, int paramSize, object value)
        {
            if (ValidationHelper.IsNullOrEmpty(paramName))
            {
                return;
            }
            else
            {
                paramName = paramName.ToLower();
            }

            DbParameter param = CreateParameter();
            param.ParameterName = GetParameterPrefix() + paramName;
            param.DbType = type;
            param.Direction = ParameterDirection.Output;
            param.Size = paramSize;
            param.Value = value;

            if (!_sqlParams.ContainsKey(paramName))
            {
                _sqlParams.Add(paramName, param);
            }
        }

        /// <summary>
        /// 添加Out参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="type">类型</param>
        /// <param name="value">值</param>
        public virtual void AddInOutParam(string paramName, DbType type, int paramSize, object value)
        {
            if (ValidationHelper.IsNullOrEmpty(paramName))
            {
                return;
            }
            else
            {
                paramName = paramName.ToLower();
            }

            DbParameter param = CreateParameter();
            param.ParameterName = GetParameterPrefix() + paramName;
            param.DbType = type;
            // Works like AddOutParam, but the value is also sent in, and the procedure can
            // overwrite it.
            param.Direction = ParameterDirection.InputOutput;
            param.Size = paramSize;
            param.Value = value;

            if (!_sqlParams.ContainsKey(paramName))
            {
                _sqlParams.Add(paramName, param);
            }
        }

        /// <summary>
        /// 添加返回值参数
        /// </summary>
        public virtual void AddReturnParam()
        {
            DbParameter param = CreateParameter();
            // Stored under the fixed name 'ReturnValue' without a prefix; GetReturnValue reads it
            // back under the same name.
            param.ParameterName = "ReturnValue";
            param.Direction = ParameterDirection.ReturnValue;

            if (!_sqlParams.ContainsKey("ReturnValue"))
            {
                _sqlParams.Add("ReturnValue", param);
            }
        }

        /// <summary>
        /// 获取输出参数的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public T GetOutParamValue<T>(string paramName)
        {
            // Reads from _cmd, the command run last, so call it after the procedure and before any
            // other command replaces _cmd; pass the name without prefix.
            return ConvertHelper.ConvertToValue<T>(_cmd.Parameters[GetParameterPrefix() + paramName].Value);
        }

        /// <summary>
        /// 获取返回值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetReturnValue<T>()
        {
            T value = ConvertHelper.ConvertToValue<T>(_cmd.Parameters["ReturnValue"].Value);
            // Reading the return value also clears the command's parameters and the queue, so read
            // any output parameters with GetOutParamValue before this call.
            _cmd.Parameters.Clear();

            ClearParam();

            return value;
        }

        #endregion

        #region 其他方法
        /// <summary>
        /// 检查数据库连接状态
        /// </summary>
        /// <returns>如果数据库连接通过则返回True，否则返回false</returns>
        public virtual bool CheckConnection()
        {
            bool state = false;

            try
            {
                // Works on a copy with a 3-second connect timeout, so an unreachable server fails
                // fast: 'Server=x;Connect Timeout=30;' becomes 'Server=x;Connect Timeout=3;' and
                // 'Server=x;' becomes 'Server=x;Connect Timeout=3;'.
                string constr = GetConnectionString();

                if (constr.IndexOf("Connect Timeout") != -1)
                {
                    constr = RegexHelper.Replace(constr, @"Connect Timeout=\d{1,};", "Connect Timeout=3;");
                }
                else
                {
                    if (constr.EndsWith(";"))
                    {
                        constr = constr.TrimEnd(';');
                    }
                    constr = constr + ";Connect Timeout=3;";
                }

                // Uses CreateConnection(string) directly, so neither the SSH port nor the read
                // connection string applies to this test.
                using (_con = CreateConnection(constr))
                {
                    _con.Open();
                    if (ConnectionState.Open == _con.State)
                    {
                        state = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged at Trace level and reported, and the method returns false
                // instead of throwing.
                ILog log = LogHelper.GetLogger();
                log.Caption = "数据库链接CheckConnection()";
                log.Content.AppendNewLine("err:"+ex.Message);
                log.WriteLog(LogType.Trace);

                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);
            }
            return state;
        }

        /// <summary>
        /// 获取数据库列表
        /// </summary>
        /// <returns>成功则返回数据库列表数组,失败将返回null</returns>
        public virtual string[] GetDatabaseList()
        {
            throw new NotImplementedException("该方法未实现!");
        }

        /// <summary>
        /// 获取所有表名
        /// </summary>
        /// <returns></returns>
        public virtual string[] GetTableList()
        {
            throw new NotImplementedException("该方法未实现!");
        }

        /// <summary>
        /// 获取所有视图名
        /// </summary>
        /// <returns></returns>
        public virtual string[] GetViewList()
        {
            throw new NotImplementedException("该方法未实现!");
        }

        /// <summary>
        /// 获取指定表的列元数据信息
        /// </summary>
        /// <param name="tableName">表名，在oracle数据库中表名必须为大写</param>
        /// <returns></returns>
        public virtual ColumnInfo[] GetColumnInfos(string tableName)
        {
            throw new NotImplementedException("该方法未实现!");
        }

        /// <summary>
        /// 修改数据库
        /// </summary>
        /// <param name="database"></param>
        public void ChangeDataBase(string database)
        {
            // Works on whatever connection _con holds, so it only has an effect while that
            // connection is open, for example inside a transaction started with BeginTransaction.
            _con.ChangeDatabase(database);
        }

        /// <summary>
        /// 判断指定数据库名是否存在
        /// </summary>
        /// <param name="databaseName">数据库名</param>
        /// <returns></returns>
        public virtual bool HasDataBase(string databaseName)
        {
            throw new Exception("请覆盖该方法！");
        }


        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="databaseName">数据库名</param>
        public virtual void CreateDataBase(string databaseName)
        {
            throw new Exception("该方法未实现,请覆盖该方法！");
        }


        /// <summary>
        /// 获取数据库名称集合
        /// </summary>
        /// <returns></returns>
        public virtual string[] GetDatabaseNames()
        {
            throw new Exception("该方法未实现,请覆盖该方法！");
        }


        /// <summary>
        /// 是否存在某表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        public virtual bool HasTable(string tableName)
        {
            throw new Exception("该方法未实现！");
        }

        #endregion

        #region 数据库连接
        /// <summary>
        /// 获取连接字符串
        /// </summary>
        /// <returns></returns>
        protected string GetConnectionString()
        {
            // An empty instance string falls back to BaseInfo.ConnectionString, which is cached in
            // the static _defaultConStr on first use; once cached, later changes to BaseInfo reach
            // no instance.
            if (ValidationHelper.IsNullOrEmpty(_conStr)) { return _defaultConStr ?? (_defaultConStr = BaseInfo.ConnectionString); } else { return _conStr; }
        }

        /// <summary>
        /// 创建数据库连接
        /// </summary>
        /// <returns>返回数据库连接对象</returns>
        protected DbConnection CreateConnection()
        {
            // connSSH returns 0 when no tunnel is set up; otherwise the local forwarded port is
            // appended, e.g. 'Host=localhost' with port 50123 becomes
            // 'Host=localhost;Port=50123;'.
            var port=connSSH();

            string conStr = GetConnectionString();
            if (port > 0)
            {
                conStr = (string.IsNullOrEmpty(conStr) || conStr.EndsWith(";") ? conStr : conStr + ";") + string.Format("Port={0};", port);
            }
            // The read string is used only when this call asked for it, one is set and no
            // transaction object exists; it is used as it stands, without the SSH port.
            if (toReadServer && !string.IsNullOrEmpty(ConStrRead) && _transaction == null)
                return CreateConnection(ConStrRead);
            
            return CreateConnection(conStr);
        }

        /// <summary>
        /// 根据连接字符串创建数据库连接
        /// </summary>
        /// <param name="conStr"></param>
        /// <returns></returns>
        protected virtual DbConnection CreateConnection(string conStr)
        {
            // Only sets the connection string; callers open the connection themselves.
            DbConnection con = _dbFactory.CreateConnection();
            con.ConnectionString = conStr;

            return con;
        }

        /// <summary>
        /// 创建数据库参数对象
        /// </summary>
        /// <returns></returns>
        protected virtual DbParameter CreateParameter()
        {
            return _dbFactory.CreateParameter();
        }

        /// <summary>
        /// 创建数据库命令对象
        /// </summary>
        /// <returns></returns>
        protected virtual DbCommand CreateCommand()
        {
            // Every command starts with a 120-second timeout; the builders below then replace it
            // with the connection's timeout.
            DbCommand result = _dbFactory.CreateCommand();
            //统一设置命令执行超时为120秒
            result.CommandTimeout = 120;
            return result;
        }

        /// <summary>
        /// 创建『存储过程』命令对象（Connection方式）
        /// </summary>
        /// <param name="con">数据库连接类</param>
        /// <param name="procName">存储过程名</param>
        /// <returns>返回通用数据库Command类</returns>
        private DbCommand CreateCommand(DbConnection con, string procName)
        {
            DbCommand cmd = CreateCommand();

            cmd.CommandText = procName;
            cmd.Connection = con;
            cmd.CommandType = CommandType.StoredProcedure;
            // Overrides the 120 seconds from CreateCommand with the connection's
            // ConnectionTimeout, so the procedure gets as many seconds as the connect step allows.
            cmd.CommandTimeout = con.ConnectionTimeout;

            // Every queued parameter is attached: a null input becomes DBNull.Value so it is sent
            // as SQL NULL, and output or return parameters are reset and set isClearParam to false
            // so EndProcess keeps them.
            foreach (KeyValuePair<string, DbParameter> kvp in _sqlParams)
            {
                if (kvp.Value.Direction == ParameterDirection.InputOutput || kvp.Value.Direction == ParameterDirection.Input)
                {
                    if (kvp.Value.Value == null)
                    {
                        kvp.Value.Value = DBNull.Value;
                    }
                }
                else if (kvp.Value.Direction == ParameterDirection.Output)
                {
                    kvp.Value.Value = DBNull.Value;

                    isClearParam = false;
                }
                else if (kvp.Value.Direction == ParameterDirection.ReturnValue)
                {
                    kvp.Value.Value = DBNull.Value;

                    isClearParam = false;
                }

                cmd.Parameters.Add(kvp.Value);
            }

            return cmd;
        }

        /// <summary>
        /// 创建『存储过程』命令对象（Connection + Transaction方式）
        /// </summary>
        /// <param name="con">数据库连接类</param>
        /// <param name="transaction">事务类</param>
        /// <param name="procName">存储过程名</param>
        /// <returns>通用数据库Command类</returns>
        private DbCommand CreateCommand(DbConnection con, DbTransaction transaction, string procName)
        {
            DbCommand cmd = CreateCommand();

            cmd.CommandText = procName;
            cmd.Connection = con;
            cmd.Transaction = transaction;
            cmd.CommandType = CommandType.StoredProcedure;
            // Same timeout rule as the version without a transaction.
            cmd.CommandTimeout = con.ConnectionTimeout;

            foreach (KeyValuePair<string, DbParameter> kvp in _sqlParams)
            {
                if (kvp.Value.Direction == ParameterDirection.InputOutput || kvp.Value.Direction == ParameterDirection.Input)
                {
                    if (kvp.Value.Value == null)
                    {
                        kvp.Value.Value = DBNull.Value;
                    }
                }
                else if (kvp.Value.Direction == ParameterDirection.Output)
                {
                    kvp.Value.Value = DBNull.Value;

                    isClearParam = false;
                }
                else if (kvp.Value.Direction == ParameterDirection.ReturnValue)
                {
                    kvp.Value.Value = DBNull.Value;

                    isClearParam = false;
                }

                cmd.Parameters.Add(kvp.Value);
            }

            return cmd;
        }

        /// <summary>
        /// 创建『SQL语句』命令对象
        /// </summary>
        /// <param name="sql">执行Sql文</param>
        /// <returns>返回通用数据库Command类</returns>
        private DbCommand CreateSQLCommand(DbConnection con, string sql)
        {
            DbCommand cmd = CreateCommand();
            try
            {
                cmd.CommandText = sql;
                cmd.Connection = con;
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = con.ConnectionTimeout;

                // Unlike the procedure builders, Output and ReturnValue parameters here do not set
                // isClearParam, so they are cleared after a text command outside a transaction
                // runs.
                foreach (KeyValuePair<string, DbParameter> kvp in _sqlParams)
                {
                    if (kvp.Value.Direction == ParameterDirection.InputOutput || kvp.Value.Direction == ParameterDirection.Input)
                    {
                        if (kvp.Value.Value == null)
                        {
                            kvp.Value.Value = DBNull.Value;
                        }
                    }

                    cmd.Parameters.Add(kvp.Value);
                }

                return cmd;
            }
            catch (Exception ex)
            {
                // Build errors are logged and reported, the half-built command is disposed and
                // null is returned in place of a command.
                ILog log = LogHelper.GetLogger();
                log.Caption = "DbHelper-CreateSQLCommand-重载4";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);

                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                cmd.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 创建『SQL语句』命令对象
        /// </summary>
        /// <param name="sql">执行Sql文</param>
        /// <returns>返回通用数据库Command类</returns>
        private DbCommand CreateSQLCommand(DbConnection con, DbTransaction transaction, string sql)
        {
            DbCommand cmd = CreateCommand();
            try
            {
                cmd.CommandText = sql;
                cmd.Connection = con;
                cmd.Transaction = transaction;
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = con.ConnectionTimeout;

                foreach (KeyValuePair<string, DbParameter> kvp in _sqlParams)
                {
                    if (kvp.Value.Direction == ParameterDirection.InputOutput || kvp.Value.Direction == ParameterDirection.Input)
                    {
                        if (kvp.Value.Value == null)
                        {
                            kvp.Value.Value = DBNull.Value;
                        }
                    }
                    else if (kvp.Value.Direction == ParameterDirection.ReturnValue)
                    {
                        isClearParam = false;
                    }

                    cmd.Parameters.Add(kvp.Value);
                }

                return cmd;
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "DbHelper-CreateSQLCommand-重载5";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);

                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                cmd.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 创建数据适配器
        /// </summary>
        /// <returns></returns>
        protected virtual DbDataAdapter CreateAdapter()
        {
            return _dbFactory.CreateDataAdapter();
        }

        #endregion

        #region 数据库查询

        #region 一般查询方法

        /// <summary>
        /// 以DataSet方式返回执行后的结果集
        /// </summary>
        /// <returns></returns>
        private DataSet FillDataSet()
        {
            try
            {
                // Reads through _cmd, the command that ExecuteSQL or ExecuteProc has just built,
                // so it only works as a handler inside those methods.
                _ds = new DataSet();
                _dataAdapter = CreateAdapter();
                _dataAdapter.SelectCommand = _cmd;

                // Fill reads every result set into its own table; the connection is already open
                // here.
                _dataAdapter.Fill(_ds);

                return _ds;
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "DataBase-Base-FillDataSet";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);

                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                // Outside a transaction a failed fill hands null back to the caller instead of an
                // exception.
                _dataAdapter.Dispose();
                _ds.Dispose();

                // In a transaction the error is passed on, so the transaction is rolled back.
                if (_isTransaction)
                {
                    throw;
                }
                return null;
            }
            finally
            {
                // Runs after the return value has been taken; disposing a DataSet does not remove
                // its tables, so the returned set stays usable.
                _dataAdapter.Dispose();
                _ds.Dispose();
            }
        }
        #endregion

        #region SQL语句方式的查询
        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql">消息对象</param>
        /// <returns></returns>
      
        public virtual bool ExecSQL(String sql)
        {
            // ExecuteNonQuery returns -1 for statements that report no row count, such as DDL, and
            // that counts as false here; 0 or more is true, and errors throw instead of returning
            // false.
            if (ConvertHelper.ToInt32(ExecuteSQL(sql, cmd => { return cmd.ExecuteNonQuery(); })) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 执行SQL并返回结果，主要用于insert
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public Object ExecSQLReturnObj(String sql)
        {
             // Returns the first column of the first row, or null when no row comes back, e.g. a
             // key selected after an insert.
             return ExecuteSQL(sql, cmd => { return cmd.ExecuteScalar(); });
           
        }

        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public bool ExecSQL(StringHelper sql)
        {
            return ExecSQL(sql.ToString());
        }

        /// <summary>
        /// 获取结果数据集DataSet
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataSet GetDataSet(String sql)
        {
            // Marks only this call for the read server; inside a transaction the flag reads false
            // and the main connection is used.
            toReadServer = true;
            return ConvertHelper.ConvertTo<DataSet>(ExecuteSQL(sql, cmd => { return FillDataSet(); }));
        }

        /// <summary>
        /// 获取结果数据集DataSet
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataSet GetDataSet(StringHelper sql)
        {
            toReadServer = true;
            return GetDataSet(sql.ToString());
        }

        /// <summary>
        /// 获取结果数据视图DataView
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataView GetDataView(String sql)
        {
            // A missing table gives a null view.
            return GetDataTable(sql)?.DefaultView;
        }

        /// <summary>
        /// 获取结果数据视图DataView
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataView GetDataView(StringHelper sql)
        {
            return GetDataView(sql.ToString());
        }

        /// <summary>
        /// 获取结果数据表DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable GetDataTable(String sql)
        {
            // Only the first result set is returned; tables from further SELECTs in the batch are
            // filled and then dropped.
            DataSet ds = GetDataSet(sql);
            if (ds != null && ds.Tables.Count != 0)
            {
                return ds.Tables[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取结果数据表DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable GetDataTable(StringHelper sql)
        {
            return GetDataTable(sql.ToString());
        }

        /// <summary>
        /// 获取数据表中第一行DataRow
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataRow GetDataRow(String sql)
        {
            // Only the first row is returned; no table or no rows gives null.
            DataTable dt = GetDataTable(sql);
            if (!ValidationHelper.IsNullOrEmpty(dt) && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取数据表中第一行DataRow
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataRow GetDataRow(StringHelper sql)
        {
            return GetDataRow(sql.ToString());
        }

        /// <summary>
        /// 获取结果第一行第一列的值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        private Object ExecScalar(String sql)
        {
            // All typed getters below go through here and then ConvertHelper, so an empty result
            // (null) or DBNull becomes whatever ConvertHelper maps it to.
            return ExecuteSQL(sql, cmd => { return cmd.ExecuteScalar(); });
        }

        /// <summary>
        /// 获取结果第一行第一列的值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        private Object ExecScalar(StringHelper sql)
        {
            return ExecScalar(sql.ToString());
        }

        /// <summary>
        /// 返回DataReader
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public IDataReader ExecReader(String sql)
        {
            if (_isTransaction)
            {
                return ExecReader_Transaction(sql);
            }
            else
            {
                return ExecReader_NoTransaction(sql);
            }
        }

        private IDataReader ExecReader_Transaction(String sql)
        {
            PreProcess();

            try
            {
                _cmd = CreateSQLCommand(_con, _transaction, sql);
                // The reader runs on the transaction's connection, which stays open; close it
                // before the next command, because SqlClient without MARS allows only one open
                // reader per connection.
                IDataReader result = _cmd.ExecuteReader();
                WriteLog(sql);

                return result;
            }
            catch (Exception ex)
            {
                ProcessTransactionException(sql, ex);
                throw ex;
            }
            finally
            {
                EndProcess();
            }
        }

        private IDataReader ExecReader_NoTransaction(String sql)
        {
            PreProcess();

            try
            {
                // There is no using block: CommandBehavior.CloseConnection hands the connection
                // over to the reader, which closes it when the caller disposes the reader.
                _con = CreateConnection();
                _con.Open();
                _cmd = CreateSQLCommand(_con, sql);
                IDataReader result = _cmd.ExecuteReader(CommandBehavior.CloseConnection);
                WriteLog(sql);

                return result;
            }
            catch (Exception ex)
            {
                WriteErrorLog(sql, ex);
                // The connection is closed here only on failure, because then no reader exists to
                // close it.
                if (_con != null)
                {
                    _con.Close();
                    _con.Dispose();
                }
                throw ex;
            }
            finally
            {
                EndProcess();
            }
        }

        /// <summary>
        /// 返回DataReader
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public IDataReader ExecReader(StringHelper sql)
        {
            return ExecReader(sql.ToString());
        }

        /// <summary>
        /// 返回安全的DataReader
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public SafeDataReader GetSafeReader(String sql)
        {
            // The caller owns the wrapped reader, and outside a transaction its connection too, so
            // it must dispose it.
            return new SafeDataReader(ExecReader(sql));
        }

        /// <summary>
        /// 返回安全的DataReader
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public SafeDataReader GetSafeReader(StringHelper sql)
        {
            return GetSafeReader(sql.ToString());
        }
       
        /// <summary>
        /// 是否有数据
        /// </summary>
        /// <param name="sql">消息对象</param>
        /// <returns></returns>
        public bool HasData(String sql)
        {
            bool result = false;

            // Disposing the reader closes its connection outside a transaction; the result is true
            // when at least one row exists.
            using (IDataReader dr = ExecReader(sql))
            {
                result = dr.Read();
            }
            return result;
        }

        /// <summary>
        /// 是否有数据
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public bool HasData(StringHelper sql)
        {
            return HasData(sql.ToString());
        }

        /// <summary>
        /// 获取整型值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int GetInt32(String sql)
        {
            return ConvertHelper.ToInt32(ExecScalar(sql));
        }

        /// <summary>
        /// 获取整型值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int GetInt32(StringHelper sql)
        {
            return ConvertHelper.ToInt32(ExecScalar(sql));
        }

        /// <summary>
        /// 获取Double值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public double GetDouble(String sql)
        {
            return ConvertHelper.ToDouble(ExecScalar(sql));
        }

        /// <summary>
        /// 获取Double值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public double GetDouble(StringHelper sql)
        {
            return ConvertHelper.ToDouble(ExecScalar(sql));
        }

        /// <summary>
        /// 获取Decimal值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public decimal GetDecimal(String sql)
        {
            return ConvertHelper.ToDecimal(ExecScalar(sql));
        }

        /// <summary>
        /// 获取Decimal值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public decimal GetDecimal(StringHelper sql)
        {
            return ConvertHelper.ToDecimal(ExecScalar(sql));
        }

        /// <summary>
        /// 获取Decimal值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public decimal GetDecimal(String sql, int decimals)
        {
            return ConvertHelper.ToDecimal(ExecScalar(sql), decimals);
        }

        /// <summary>
        /// 获取Decimal值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public decimal GetDecimal(StringHelper sql, int decimals)
        {
            return ConvertHelper.ToDecimal(ExecScalar(sql), decimals);
        }

        /// <summary>
        /// 获取字符串值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetString(String sql)
        {
            return ConvertHelper.ToString(ExecScalar(sql));
        }

        /// <summary>
        /// 获取字符串值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetString(StringHelper sql)
        {
            return ConvertHelper.ToString(ExecScalar(sql));
        }

        /// <summary>
        /// 获取字符串值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetString(String sql, Boolean isFormatNumber)
        {
            return ConvertHelper.ToString(ExecScalar(sql),isFormatNumber);
        }

        /// <summary>
        /// 获取字符串值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetString(StringHelper sql,Boolean isFormatNumber)
        {
            return ConvertHelper.ToString(ExecScalar(sql),isFormatNumber);
        }

        /// <summary>
        /// 获取DateTime值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public DateTime GetDateTime(String sql)
        {
            return ConvertHelper.ToDateTime(ExecScalar(sql));
        }

        /// <summary>
        /// 获取DateTime值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public DateTime GetDateTime(StringHelper sql)
        {
            return ConvertHelper.ToDateTime(ExecScalar(sql));
        }

        /// <summary>
        /// 获取SmartDate值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public SmartDate GetSmartDate(String sql)
        {
            return ConvertHelper.ToSmartDate(ExecScalar(sql));
        }

        /// <summary>
        /// 获取SmartDate值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public SmartDate GetSmartDate(StringHelper sql)
        {
            return ConvertHelper.ToSmartDate(ExecScalar(sql));
        }

        /// <summary>
        /// 获取Guid值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public Guid GetGuid(String sql)
        {
            return ConvertHelper.ToGuid(ExecScalar(sql));
        }

        /// <summary>
        /// 获取Guid值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public Guid GetGuid(StringHelper sql)
        {
            return ConvertHelper.ToGuid(ExecScalar(sql));
        }

        /// <summary>
        /// 获取Enum值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public T GetEnum<T>(String sql)
        {
            return EnumHelper.GetInstance<T>(ExecScalar(sql));
        }

        /// <summary>
        /// 获取Enum值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public T GetEnum<T>(StringHelper sql)
        {
            return EnumHelper.GetInstance<T>(ExecScalar(sql));
        }
        
        /// <summary>
        /// 获取布尔值（true和false）
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public Boolean GetBoolean(String sql)
        {
            return ConvertHelper.ToBoolean(this.ExecScalar(sql));
        }

        /// <summary>
        /// 获取布尔值（true和false）
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public Boolean GetBoolean(StringHelper sql)
        {
            return ConvertHelper.ToBoolean(this.ExecScalar(sql));
        }

        /// <summary>
        /// 返回二进制数据
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public Byte[] GetBytes(String sql)
        {
            object value = this.ExecScalar(sql);
            // When ValidationHelper treats the scalar as empty, or the value is not a byte array,
            // the result is an empty array instead of null or an exception.
            if (ValidationHelper.IsNullOrEmpty(value))
            {
                return new byte[0];
            }
            try
            {
                return (Byte[])value;
            }
            catch
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// 返回二进制数据
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public Byte[] GetBytes(StringHelper sql)
        {
            return GetBytes(sql.ToString());
        }

        /// <summary>
        /// 查询实体类集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual List<T> GetEntityList<T>(String sql) where T : class
        {
            List<T> result = new List<T>();

            // Rows are mapped while the reader is open, and disposing it afterwards also closes
            // the connection outside a transaction.
            using (IDataReader reader = ExecReader(sql))
            {
                result = this.ConvertReaderToList<T>(reader);
            }

            return result;
        }

        /// <summary>
        /// 查询实体类集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual List<T> GetEntityList<T>(StringHelper sql) where T : class
        {
            return GetEntityList<T>(sql.ToString());
        }

        /// <summary>
        /// 查询单个实体类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual T GetEntity<T>(String sql) where T : class
        {
            T result = null;
            using (IDataReader reader = ExecReader(sql))
            {
                // Every returned row is mapped before the first is kept, so a query that returns
                // one row avoids mapping the rest.
                result = this.ConvertReaderToList<T>(reader).FirstOrDefault();
            }
            return result;
        }

        /// <summary>
        /// 查询单个实体类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual T GetEntity<T>(StringHelper sql) where T : class
        {
            return GetEntity<T>(sql.ToString());
        }

        #endregion

        #region 通过存储过程查询

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="proc">消息对象</param>
        /// <returns></returns>
        public bool ExecProc(String proc)
        {
            // The same -1 rule as ExecSQL: a procedure that reports no row count gives false.
            if (ConvertHelper.ToInt32(ExecuteProc(proc, cmd => { return cmd.ExecuteNonQuery(); })) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <returns></returns>
        public DataSet GetDataSetByProc(String proc)
        {
            // Like GetDataSet, this call alone is sent to the read server when one is configured.
            toReadServer = true;
            return ConvertHelper.ConvertTo<DataSet>(ExecuteProc(proc, delegate(DbCommand cmd) { return FillDataSet(); }));
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <returns></returns>
        public DataView GetDataViewByProc(string proc)
        {
            DataSet dTable = GetDataSetByProc(proc);
            if (dTable == null || dTable.Tables == null || dTable.Tables.Count <= 0)
            {
                return null;
            }
            else
            {
                return dTable.Tables[0].DefaultView;
            }
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataTableByProc(String proc)
        {
            DataSet ds = GetDataSetByProc(proc);

            if (ds == null || ds.Tables == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            else
            {
                return ds.Tables[0];
            }
        }
             
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <returns></returns>
        public IDataReader ExecReaderByProc(String proc)
        {
            if (_isTransaction)
            {
                return ExecReaderByProc_Transaction(proc);
            }
            else
            {
                return ExecReaderByProc_NoTransaction(proc);
            }
        }

        private IDataReader ExecReaderByProc_Transaction(String proc)
        {
            PreProcess();

            try
            {
                this._cmd = CreateCommand(_con, _transaction, proc);
                IDataReader result = _cmd.ExecuteReader();
                WriteLog(proc);

                return result;
            }
            catch (Exception ex)
            {
                // ProcessTransactionException has already rolled back and closed the shared
                // connection before the exception is rethrown.
                try
                {
                    ProcessTransactionException(proc, ex);
                    throw ex;
                }
                catch (Exception ex1)
                {
                    throw ex1;
                }
            }
            finally
            {
                this.EndProcess();
            }
        }

        private IDataReader ExecReaderByProc_NoTransaction(String proc)
        {
            try
            {
                this._con = CreateConnection();
                _con.Open();
                this._cmd = CreateCommand(_con, proc);
                // The reader owns the connection through CloseConnection; output and return values
                // of the procedure are only filled in once this reader is closed.
                IDataReader result = _cmd.ExecuteReader(CommandBehavior.CloseConnection);
                WriteLog(proc);

                return result;
            }
            catch (Exception ex)
            {
                WriteErrorLog(proc, ex);
                if (this._con != null)
                {
                    this._con.Close();
                    this._con.Dispose();
                }
                throw ex;
            }
            finally
            {       
                this.EndProcess();
            }

        }
      

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <returns></returns>
        public DataRow GetDataRowByProc(String proc)
        {
            DataTable dt = GetDataTableByProc(proc);
            if (dt != null && dt.Rows.Count != 0)
            {
                return dt.Rows[0];
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// 执行结果第一行第一列的值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public Object ExecScalarByProc(String proc)
        {
            return ExecuteProc(proc, cmd => { return cmd.ExecuteScalar(); });
        }
        /// <summary>
        /// 执行结果第一行第一列的值
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public T ExecScalarByProc<T>(String proc)
        {
            // ConvertHelper turns the scalar, which may be null or DBNull, into T.
            return ConvertHelper.ConvertToValue<T>(this.ExecScalarByProc(proc));
        }
        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public bool HasDataByProc(String proc)
        {
            bool result = false;

            using (IDataReader dr = ExecReaderByProc(proc))
            {
                result = dr.Read();
            }
            return result;
        }

        #endregion

        #endregion

        #region  分页处理
        /// <summary>
        /// 计算总数
        /// </summary> 
        protected virtual void GetCount()
        {
            // Does nothing without table names, and also when a count is already known (_rowCount
            // > -1), so a count set by initRowCountAndPageCount or AddQueryParams is reused.
            if (!IsValid())
                return;

            if (_rowCount > -1)
                return;

            #region 备份参数集合
            // A copy is needed because GetInt32 runs through ExecuteSQL, whose EndProcess clears
            // _sqlParams; putting the copy back keeps the WHERE parameters for the page query that
            // follows.
            Dictionary<string, DbParameter> sqlParams = new Dictionary<string, DbParameter>();

            foreach (KeyValuePair<string, DbParameter> kvp in _sqlParams)
            {
                if (!sqlParams.ContainsKey(kvp.Key))
                {
                    sqlParams.Add(kvp.Key, kvp.Value);
                }
            }
            #endregion

            StringHelper sqlstr = new StringHelper();
            // '1=1' is there because every stored condition begins with ' and ', e.g. 'select
            // count(*) from orders where 1=1  and (x=1)'.
            sqlstr.Append("select count(*) from {0} ", _tableNames);
            if (_where.Length > 0)
            {
                sqlstr.Append("where 1=1 {0}", _where.ToString());
            }

            try
            {
                _rowCount = GetInt32(sqlstr);
            }
            catch (Exception ex)
            {
                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                LogHelper.WriteLog(ex.Message);
                // A failed count counts as zero rows, which gives zero pages instead of an
                // exception.
                _rowCount = 0;
            }
            if (_rowCount == 0)
            {
                _pageCount = 0;
            }
            else
            {
                //除运算默认截取整数部分
                if (_rowCount % _pageSize == 0)
                {
                    // Rounds up: 250 rows at page size 100 leaves 250 % 100 = 50, so 250 / 100 + 1
                    // = 3 pages, while 200 rows gives exactly 2.
                    _pageCount = _rowCount / _pageSize;
                }
                else
                {
                    _pageCount = (_rowCount / _pageSize) + 1;
                }
            }

            #region 还原参数集合
            _sqlParams = sqlParams;
            #endregion
        }

        /// <summary>
        /// 计算总数
        /// </summary> 
        /// <param name="rowCount">记录总数</param> 
        /// <param name="pageCount">页总数</param>  
        /// <returns></returns>
        public virtual void GetCount(out int rowCount, out int pageCount)
        {
            // The count query runs only if no count is stored yet.
            GetCount();
            rowCount = _rowCount;
            pageCount = _pageCount;
        }

        /// <summary>
        /// 获取结果集(多查询条件模式使用,不需要返回总数与页数)
        /// </summary> 
        public virtual DataTable GetResultToTable(int pageIndex)
        {
            int rowCount;
            int pageCount;
            // The counts are computed and then dropped; use the overload with out parameters to
            // get them.
            return GetResultToTable(pageIndex, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取结果集
        /// </summary> 
        /// <param name="rowCount">记录总数</param> 
        /// <param name="pageCount">页总数</param>  
        public virtual DataTable GetResultToTable(int pageIndex, out int rowCount, out int pageCount)
        {
            try
            {
                // IsValid(ref) runs the count if needed and keeps pageIndex within 1..pageCount:
                // page 7 of 3 becomes 3 and page 0 becomes 1; with zero rows it is set to 0 and
                // then back to 1.
                if (!IsValid(ref pageIndex))
                {
                    rowCount = 0;
                    pageCount = 0;

                    return new DataTable();
                }

                if (ValidationHelper.IsNullOrEmpty(_sortColumnNames))
                {
                    _sortColumnNames = _pkColumnName;
                }

                // CreatePagerSql is the virtual hook that turns the stored table, columns, where
                // text, sort and page size into the SQL for one page; any exception it throws ends
                // in the catch below as an empty table with zero counts.
                string sql = CreatePagerSql(pageIndex);
                if (string.IsNullOrEmpty(sql))
                {
                    rowCount = 0;
                    pageCount = 0;
                    return new DataTable();
                }

                // GetDataSet uses the read server and the parameters that GetCount restored, and
                // it clears them afterwards.
                DataTable result = GetDataSet(sql).Tables[0];

                WriteLog("数据总量:" + result.Rows.Count.ToString() + sql);
                rowCount = _rowCount;
                pageCount = _pageCount;
                // ClearQuery resets tables, where text, columns, sort, page size and counts so the
                // instance is ready for an unrelated query; the parameters were already cleared
                // during execution.
                ClearQuery();

                return result;
            }
            catch (Exception ex)
            {
                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                // The query state is reset after a failure too, so a retry has to build it again.
                ClearQuery();

                ILog log = LogHelper.GetLogger();
                log.Caption = "获取结果集失败";
                log.WriteTraceLog(ex);

                rowCount = 0;
                pageCount = 0;
                return new DataTable();
            }
        }
        /// <summary>
        /// 手动设置rowcount
        /// </summary>
        /// <param name="rows"></param>
        public void initRowCountAndPageCount(int rows) {
            // Stores the count so GetCount skips its count query; set PageSize first, because the
            // page count comes from the current _pageSize, e.g. 250 rows at size 100 gives 3
            // pages.
            _rowCount = rows;
            if (_rowCount == 0)
            {
                _pageCount = 0;
            }
            else
            {
                //除运算默认截取整数部分
                if (_rowCount % _pageSize == 0)
                {
                    _pageCount = _rowCount / _pageSize;
                }
                else
                {
                    _pageCount = (_rowCount / _pageSize) + 1;
                }
            }
        }

        /// <summary>
        /// 获取结果集
        /// </summary> 
        /// <remarks>需要手动关闭DataReader</remarks> 
        public virtual SafeDataReader GetResultToReader(int pageIndex)
        {
            int rowCount;
            int pageCount;
            // The counts are dropped here as well.
            return GetResultToReader(pageIndex, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取结果集
        /// </summary> 
        /// <remarks>需要手动关闭DataReader</remarks> 
        /// <param name="rowCount">记录总数</param> 
        /// <param name="pageCount">页总数</param>  
        /// <returns></returns>
        public virtual SafeDataReader GetResultToReader(int pageIndex, out int rowCount, out int pageCount)
        {
            try
            {
                if (!IsValid(ref pageIndex))
                {
                    rowCount = 0;
                    pageCount = 0;

                    return new SafeDataReader();
                }

                // The sort default comes only from IsValid; the returned reader keeps its
                // connection open until the caller disposes it.
                string sql = CreatePagerSql(pageIndex);

                SafeDataReader reader = GetSafeReader(sql);
                rowCount = _rowCount;
                pageCount = _pageCount;
                // Clearing the stored query leaves the open reader untouched, because its results
                // are already on the way.
                ClearQuery();

                return reader;
            }
            catch (Exception ex)
            {
                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                ILog log = LogHelper.GetLogger();
                log.Caption = "获取结果集失败";
                log.WriteTraceLog(ex);

                rowCount = 0;
                pageCount = 0;
                return new SafeDataReader();
            }
        }

        /// <summary>
        /// 获取结果集
        /// </summary> 
        public virtual List<T> GetResultToList<T>(int pageIndex) where T : class
        {
            int rowCount;
            int pageCount;
            return GetResultToList<T>(pageIndex, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取结果集
        /// </summary> 
        /// <param name="rowCount">记录总数</param> 
        /// <param name="pageCount">页总数</param>  
        public virtual List<T> GetResultToList<T>(int pageIndex, out int rowCount, out int pageCount) where T : class
        {
            try
            {
                List<T> result = new List<T>();

                if (!IsValid(ref pageIndex))
                {
                    rowCount = 0;
                    pageCount = 0;

                    return result;
                }

                string sql = CreatePagerSql(pageIndex);

                // Rows are mapped inside the using block, and the counts are taken from _rowCount
                // and _pageCount before ClearQuery sets them back to -1.
                using (IDataReader reader = ExecReader(sql))
                {
                    result = this.ConvertReaderToList<T>(reader);
                }

                rowCount = _rowCount;
                pageCount = _pageCount;
                ClearQuery();

                return result;
            }
            catch (Exception ex)
            {
                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                ILog log = LogHelper.GetLogger();
                log.Caption = "获取结果集失败";
                log.WriteTraceLog(ex);

                rowCount = 0;
                pageCount = 0;
                return new List<T>();
            }           
        }

        /// <summary>
        /// 统计记录
        /// </summary>
        /// <remarks>需要手动关闭DataReader</remarks> 
        public virtual SafeDataReader GetTotalToReader()
        {
            // Runs the stored query over all rows, adding group by and order by when they are set;
            // it does not call ClearQuery, so the stored query state stays in place.
            if (!IsValid())
            {
                return new SafeDataReader();
            }

            try
            {
                StringHelper sqlstr = new StringHelper();
                sqlstr.Append("select {0} ", _columnNames);
                sqlstr.Append("from {0} ", _tableNames);
                if (_where.Length > 0)
                {
                    sqlstr.Append("where 1=1 {0} ", _where.ToString());
                }

                if (!ValidationHelper.IsNullOrEmpty(_group))
                {
                    sqlstr.Append("group by {0} ", _group);
                }

                if (!ValidationHelper.IsNullOrEmpty(_sortColumnNames))
                {
                    sqlstr.Append("order by {0} ", _sortColumnNames);
                }

                return GetSafeReader(sqlstr);
            }
            catch (Exception ex)
            {
                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                ILog log = LogHelper.GetLogger();
                log.Caption = "统计失败";
                log.WriteTraceLog(ex);

                return new SafeDataReader();
            }
        }
        #endregion
        #region 查询参数处理
        /// <summary>
        /// 获取查询参数
        /// </summary>
        /// <returns></returns>
        public virtual QueryParams GetQueryParams()
        {
            // Takes a snapshot of the builder state, with each parameter's key, DbType and value,
            // so it can be stored and later replayed through AddQueryParams; direction and size
            // are not copied.
            QueryParams qryParams = new QueryParams();
            qryParams.TableName = _tableNames;
            qryParams.PkColumnName = _pkColumnName;
            qryParams.ColumnNames = _columnNames;
            qryParams.Where = _where.ToString();
            qryParams.Group = _group;
            qryParams.SortColumnNames = _sortColumnNames;

            DbParamCollection parameters = new DbParamCollection();
            foreach (KeyValuePair<string, DbParameter> kvp in _sqlParams)
            {
                parameters.AddParam(kvp.Key, kvp.Value.DbType, kvp.Value.Value);
            }

            qryParams.SQLParams = parameters;
            qryParams.PageCount = _pageCount;
            qryParams.RowCount = _rowCount;
            qryParams.PageSize = _pageSize;

            return qryParams;
        }

        public virtual void AddQueryParams(QueryParams queryParams)
        {
            // Overwrites the stored query state instead of merging it, except for parameters,
            // which are added to any already queued; the copied counts mean GetCount only recounts
            // when they are -1.
            _tableNames = queryParams.TableName;
            _pkColumnName = queryParams.PkColumnName;
            _columnNames = queryParams.ColumnNames;
            _where.Clear();
            _where.Append(queryParams.Where);
            _group = queryParams.Group;
            _sortColumnNames = queryParams.SortColumnNames;
            _rowCount = queryParams.RowCount;
            _pageCount = queryParams.PageCount;
            _pageSize = queryParams.PageSize;
            AddInParam(queryParams.SQLParams);
        }
        #endregion

        #region 私有方法
        #region 验证方法
        /// <summary>
        /// 检查对象是否可用(针对分页模式)
        /// </summary>
        /// <returns></returns>
        private bool IsValid()
        {
            // 参数进行合法性检查
            if (ValidationHelper.IsNullOrEmpty(_tableNames))
            {
                // Missing table names set both counts to 0 and log a warning, so the paging
                // methods return empty results.
                _rowCount = 0;
                _pageCount = 0;

                WriteWarningLog("表名不能为空");

                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查对象是否可用(针对分页模式)
        /// </summary>
        /// <param name="pageIndex">页索引</param>
        /// <returns></returns>
        protected bool IsValid(ref int pageIndex)
        {
            // pageIndex is passed by ref and changed in place for the caller.
            if (!IsValid())
                return false;

            //页数尚未计算时先计算总数
            if (_pageCount == -1)
            {
                GetCount();
            }

            //第n页大于页数情况
            if (pageIndex > _pageCount)
            {
                pageIndex = _pageCount;
            }

            //第n页小于0情况
            if (pageIndex < 1)
            {
                pageIndex = 1;
            }

            // Without a sort column the key column from AddSelect is used.
            if (ValidationHelper.IsNullOrEmpty(_sortColumnNames))
            {
                _sortColumnNames = _pkColumnName;
            }

            return true;
        }

        /// <summary>
        /// 生成分页SQL
        /// </summary>
        /// <param name="pageIndex">页索引的大小</param>
        /// <returns></returns>
        protected virtual String CreatePagerSql(int pageIndex)
        {
            throw new Exception("该方法未实现!");
        }
        #endregion

        /// <summary>
        /// 清除查询信息
        /// </summary>
        private void ClearQuery()
        {
            // _sqlParams is left alone; EndProcess clears it after each execution.
            _sql.Clear();
            _where.Clear();
            _tableNames = string.Empty;
            _pkColumnName = string.Empty;
            _columnNames =string.Empty;
            _group = string.Empty;           
            _pageSize = 100;
           _sortColumnNames =string.Empty;
            _rowCount = -1;
            _pageCount = -1;

        }

        /// <summary>
        /// 获取参数前缀
        /// </summary>
        /// <returns></returns>
        public virtual string GetParameterPrefix()
        {
            // Empty in this class; an override changes every parameter name and IN-list
            // placeholder built by the helpers.
            return string.Empty;
        }

        /// <summary>
        /// 执行前处理
        /// </summary>
        protected virtual void PreProcess()
        {
        }

        /// <summary>
        /// 执行后处理
        /// </summary>
        private void EndProcess()
        {
            // The read-server request always covers only one call.
            toReadServer = false;
            // When output or return parameters were queued, nothing is cleared and _cmd is not
            // disposed, so GetOutParamValue and GetReturnValue can still read them; the ClearParam
            // inside GetReturnValue ends that state.
            if (!isClearParam)
            {
                return;
            }

            ClearParam();
            if (_cmd != null)
            {
                _cmd.Dispose();
            }
        }

        /// <summary>
        /// 清除参数
        /// </summary>
        public void ClearParam()
        {
            if (_sqlParams != null)
            {
                _sqlParams.Clear();
            }

            try
            {
                if (_cmd != null)
                {
                    // Taking the parameters off the finished command matters because SqlClient
                    // refuses to add a parameter object that still belongs to another command's
                    // collection.
                    _cmd.Parameters.Clear();
                }
            }
            catch (ObjectDisposedException)
            {
            }

            // Resets the keep flag so the next execution clears as usual.
            isClearParam = true;
        }

        /// <summary>
        /// 生成参数说明字符串
        /// </summary>
        /// <returns></returns>
        private string CreateParamsString()
        {
            StringHelper sb = new StringHelper();
            int index = 1;

            foreach (KeyValuePair<string, DbParameter> kvp in _sqlParams)
            {
                // For the log, a parameter whose lower-cased name appears in the lower-cased SQL
                // after position 0 is replaced there by its value, quoted for string, date and
                // GUID types, e.g. 'where id=@id' with 5 gives 'where id=5'.
                string paramName = kvp.Value.ParameterName.ToLower();

                if (_dedugSql.IndexOf(paramName) > 0)
                {
                    if (IsAddSingleQuotes(kvp.Value.DbType))
                    {
                        _dedugSql = RegexHelper.Replace(_dedugSql, paramName, "'" + ConvertHelper.ToString(kvp.Value.Value) + "'", 1);
                    }
                    else
                    {
                        _dedugSql = RegexHelper.Replace(_dedugSql, paramName, ConvertHelper.ToString(kvp.Value.Value), 1);
                    }
                }

                sb.AppendNewLine("<{0}> 参数名: {1}", index, paramName);
                sb.Append("(1) 参数值: {0} \t", kvp.Value.Value);
                sb.Append("(2) 参数类型: {0} \t", kvp.Value.DbType.ToString());
                sb.Append("(3) 参数方向: {0}", kvp.Value.Direction.ToString());

                // A blank line goes between entries but not after the last one.
                if (index < _sqlParams.Count)
                {
                    sb.AppendEmptyLine();
                }

                index++;
            }

            return sb.ToString();
        }
     
        /// <summary>
        /// 调试用sql文
        /// </summary>
        private string _dedugSql = string.Empty;

        /// <summary>
        /// 写错误日志
        /// </summary>
        /// <param name="sql">sql文</param>
        /// <param name="ex">异常</param>
        private void WriteErrorLog(string sql, Exception ex)
        {
            ILog log = LogHelper.GetLogger();
            // _dedugSql is set before CreateParamsString, which writes the parameter values into
            // it so the log shows a readable statement.
            _dedugSql = sql.ToLower();

            log.Caption = "数据库操作类错误日志";
            log.SQL.Append(sql);
            log.SqlParams.Append(CreateParamsString());
            log.Content.AppendNewLine(_dedugSql);
            DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);
            log.WriteTraceLog(ex);
        }

        /// <summary>
        /// 写调试日志
        /// </summary>
        /// <param name="sql">sql文</param>
        private void WriteLog(string sql)
        {
            // The instance flag IsWriteLog logs at Debug and wins; otherwise the global
            // BaseInfo.EnableSqlTraceLog logs at Trace.
            if (this.IsWriteLog || BaseInfo.EnableSqlTraceLog)
            {
                ILog log = LogHelper.GetLogger();
                _dedugSql = sql.ToLower();

                log.Caption = "数据库操作类调试日志";
                log.SQL.Append(sql);
                log.SqlParams.Append(CreateParamsString());
                log.Content.AppendNewLine(_dedugSql);
                if (this.IsWriteLog)
                    log.WriteTraceLog(LogType.Debug);
                else if (BaseInfo.EnableSqlTraceLog)
                    log.WriteTraceLog(LogType.Trace);

            }
        }

        /// <summary>
        /// 写警告日志
        /// </summary>
        /// <param name="msg">信息</param>
        private void WriteWarningLog(string msg)
        {
            ILog log = LogHelper.GetLogger();

            log.Caption = "数据库操作类警告日志";
            // Gives the _sql buffer and the queued parameters as context for the warning.
            log.SQL.Append(_sql.ToString());
            log.SqlParams.Append(CreateParamsString());
            log.Content.AppendNewLine(msg);
            log.WriteTraceLog(LogType.Warning);
        }

        /// <summary>
        /// 事务处理
        /// </summary>
        /// <param name="sql">sql文</param>
        /// <param name="ex">异常</param>
        private void ProcessTransactionException(string sql, Exception ex)
        {
            // The rollback comes first, so the transaction is over even if writing the log throws.
            RollbackTransaction();
            WriteErrorLog(sql, ex);
        }

        /// <summary>
        /// 获取运算符
        /// </summary>
        /// <param name="queryOperator">运算符</param>
        /// <returns></returns>
        protected virtual string GetOperator(QueryOperator queryOperator)
        {
            // In is not listed and becomes '='; AddWhereByTextBox sends In queries to AddInWhere
            // instead.
            switch (queryOperator)
            {
                case QueryOperator.Equal:
                    return "=";
                case QueryOperator.Greater:
                    return ">";
                case QueryOperator.GreaterEqual:
                    return ">=";
                case QueryOperator.Less:
                    return "<";
                case QueryOperator.LessEqual:
                    return "<=";
                case QueryOperator.Like:
                    return "like";
                case QueryOperator.NotEqual:
                    return "<>";
                default:
                    return "=";
            }
        }
        #endregion

        #region 参数处理辅助方法
        /// <summary>
        /// 是否加单引号
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool IsAddSingleQuotes(DbType type)
        {
            // Only used to build the readable SQL for the log: String, AnsiString, DateTime and
            // Guid values are shown quoted, anything else bare.
            switch (type)
            {
                //单引号存在注入隐患                
                case DbType.String:
                    return true;
                case DbType.DateTime:
                    return true;
                case DbType.Guid:
                    return true;
                case DbType.AnsiString:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 获取参数名
        /// </summary>
        protected string GetParamName(string columnName)
        {
            // Uses 1 as the suffix, so a second parameter for 'a.b' is named 'a_b1' and a third
            // 'a_b11'.
            return GetParamName(columnName, 1);
        }

        /// <summary>
        /// 获取参数名
        /// </summary>
        protected string GetParamName(string columnName, int number)
        {
            // Dots become underscores and the name is lower-cased; while the key is taken, the
            // number is appended and the check repeats, e.g. number 2 on 'code' with 'code' and
            // 'code2' taken gives 'code22'.
            string paramName = columnName.Replace(".", "_").ToLower();

            if (_sqlParams.ContainsKey(paramName))
            {
                paramName = paramName + number.ToString();
                return GetParamName(paramName, number);
            }
            return paramName;
        }
        #endregion

        #region DataTable,DataSets,DataViews扩展方法
        /// <summary>
        /// 判断空数据对象(DataTable)
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static bool Contains(DataTable dt)
        {
            // True when the table has at least one row; a null table throws.
            if (dt.Rows.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 判断空数据对象(DataTable)
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="filter">条件,如"ID=0"</param>
        /// <returns></returns>
        public static bool Contains(DataTable dt, string filter)
        {
            if (dt.Select(filter).Length == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 判断空数据对象(DataSet)
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static bool Contains(DataSet ds)
        {
            // Only the first table is checked; a DataSet with no tables throws.
            return Contains(ds.Tables[0]);
        }

        /// <summary>
        /// 判断空数据对象(DataSet)
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="filter">条件,如"ID=0"</param>
        /// <returns></returns>
        public static bool Contains(DataSet ds, string filter)
        {
            return Contains(ds.Tables[0], filter);
        }

        /// <summary>
        /// 判断空数据对象(DataView)
        /// </summary>
        /// <param name="dv"></param>
        /// <returns></returns>
        public static bool Contains(DataView dv)
        {
            return Contains(dv.Table);
        }

        /// <summary>
        /// 判断空数据对象(DataView)
        /// </summary>
        /// <param name="dv"></param>
        /// <param name="filter">条件,如"ID=0"</param>
        /// <returns></returns>
        public static bool Contains(DataView dv, string filter)
        {
            return Contains(dv.Table, filter);
        }

        /// <summary>
        /// Select方法过滤
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static DataRow[] Select(DataTable dt, string filter)
        {
            DataRow[] result = dt.Select(filter);

            // Returns null instead of an empty array when nothing matches, so callers test for
            // null.
            if (result.Length == 0)
            {
                return null;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Select方法过滤
        /// </summary>
        /// <param name="dv"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static DataRow[] Select(DataView dv, string filter)
        {
            return Select(dv.Table, filter);
        }

        /// <summary>
        /// Select方法过滤,返回值为DataTable
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="filter">过滤条件,如"CityCode='0731'"</param>
        /// <returns>相应的DataTable,相应为空时且未发生异常则返回空表</returns>
        public static DataTable SelectToDataTable(DataTable dt, string filter)
        {
            if (ValidationHelper.IsNullOrEmpty(dt))
            {
                return null;
            }

            // Sets the filter on the table's shared DefaultView, where it stays after the call;
            // ToTable copies the matching rows into a new table.
            DataView result = dt.DefaultView;
            result.RowFilter = filter;
            return result.ToTable();
        }

        public static DataTable SelectToDataTable(DataTable dt, string filter, string sortColumns)
        {
            if (ValidationHelper.IsNullOrEmpty(dt))
            {
                return null;
            }

            DataView result = dt.DefaultView;
            // Both sort and filter stay on DefaultView, and ToTable returns the filtered rows in
            // sorted order.
            result.Sort = sortColumns;
            result.RowFilter = filter;
            return result.ToTable();
        }

        /// <summary>
        /// Select方法过滤,返回值为DataRow
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="filter">过滤条件,如"CityCode='0731'"</param>
        /// <returns>相应的第一个DataRow,相应为空则返回空</returns>
        public static DataRow SelectBySingle(DataTable dt, string filter)
        {
            DataRow[] result = dt.Select(filter);

            // First match or null, in the order Select returns the rows.
            if (result.Length == 0)
            {
                return null;
            }
            else
            {
                return result[0];
            }
        }

        /// <summary>
        /// Select方法过滤
        /// </summary>
        /// <param name="dv"></param>
        /// <param name="filter">过滤条件,如"CityCode='0731'"</param>
        /// <returns>相应的第一个DataRow,相应为空则返回空</returns>
        public static DataRow SelectBySingle(DataView dv, string filter)
        {
            return SelectBySingle(dv.Table, filter);
        }

        /// <summary>
        /// 将指定的DataTable写入一个xml文档
        /// 如果DataTable相应的DataSet为空或DataTable不属于任何一个DataSet也就是用DataTable初始化一个新的DataSet
        /// <remarks>使用此方法会将WriteMode设置为WriteSchema</remarks>
        /// </summary>
        public static void WriteXml(DataTable dt, string filePath)
        {
            DataSet ds;
            // A table without a DataSet is put into a new one so the schema can be written; that
            // set then owns the table, which cannot be added to another DataSet after that.
            if (ValidationHelper.IsNullOrEmpty(dt.DataSet))
            {
                ds = new DataSet();
                ds.Tables.Add(dt);
            }
            else
            {
                ds = dt.DataSet;
            }

            ds.WriteXml(filePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// 将指定的DataTable写入一个xml文档
        /// 如果DataTable相应的DataSet为空或DataTable不属于任何一个DataSet也就是用DataTable初始化一个新的DataSet
        /// <remarks>使用此方法会将WriteMode设置为WriteSchema</remarks>
        /// </summary>
        public static void WriteXml(DataTable dt, string filePath, string dataSetName)
        {
            DataSet ds;

            if (ValidationHelper.IsNullOrEmpty(dt.DataSet))
            {
                ds = new DataSet();
                ds.Tables.Add(dt);
            }
            else
            {
                ds = dt.DataSet;
            }

            // If the table already had a DataSet, that DataSet is renamed, and the new name is
            // also seen by anyone else using it.
            ds.DataSetName = dataSetName;
            ds.WriteXml(filePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// 读取XML文件为DataTable
        /// </summary>
        /// <param name="filePath">xml文件</param>
        /// <returns>返回DataTable</returns>
        /// <remarks>如果xml是纯xml数据,则使用方法"DataSetHelper.ReadXmlToDataTable(xmlData, WriteMode.IgnoreSchema)"直接读取</remarks>
        public static DataTable ReadXml(string filePath)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(filePath);
            // Only the first table read is returned; a file that yields no tables throws.
            return ds.Tables[0];
        }

        /// <summary>
        /// 将DataSet表数据转换成html格式字符串
        /// <remarks>效果如excel打开智能优化的一样</remarks>
        /// </summary>
        public static string DataSetToHtml(DataSet ds)
        {
            return DataTableToHtml(ds.Tables[0]);
        }

        /// <summary>
        /// 将DataView表数据转换成html格式字符串
        /// <remarks>效果如excel打开智能优化的一样</remarks>
        /// </summary>
        public static string DataViewToHtml(DataView dv)
        {
            return DataTableToHtml(dv.Table);
        }

        /// <summary>
        /// 将DataTable表数据转换成html格式字符串
        /// <remarks>效果如excel打开智能优化的一样</remarks>
        /// </summary>
        public static string DataTableToHtml(DataTable dt)
        {
            //效果如excel打开智能优化的一样
            StringBuilder sb = new StringBuilder();

            // One bold header row of column names, then one row per DataRow with each value's
            // ToString.
            sb.Append("<table border='1' cellspacing='0' cellpadding='0' >");
            sb.Append("<tr style='font-weight: bold;font-size: 20px;font-family: 宋体'>");

            foreach (DataColumn column in dt.Columns)
            {
                sb.AppendFormat("<td>{0}</td>", column.ColumnName);
            }

            sb.Append("</tr>");

            foreach (DataRow row in dt.Rows)
            {
                sb.Append("<tr>");

                foreach (DataColumn column in dt.Columns)
                {
                    sb.AppendFormat("<td>{0}</td>", row[column.ColumnName].ToString());
                }

                sb.Append("</tr>");
            }

            sb.Append("</table>");

            return sb.ToString();
        }

        public static string DataSetToCSV(DataSet ds)
        {
            return DataTableToCSV(ds.Tables[0]);
        }

        public static string DataViewToCSV(DataView dv)
        {
            return DataTableToCSV(dv.Table);
        }

        public static string DataTableToCSV(DataTable dt)
        {
            StringHelper sb = new StringHelper();

            // Every field is put in double quotes and followed by a comma that RemoveEnd strips at
            // the end of each line, e.g. '"A","B"' then '"1","x"'.
            foreach (DataColumn column in dt.Columns)
            {
                sb.Append("\"{0}\",", column.ColumnName);
            }

            sb.RemoveEnd(",");
            sb.AppendEmptyLine();

            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn column in dt.Columns)
                {
                    sb.Append("\"{0}\",", row[column.ColumnName].ToString());
                }

                sb.RemoveEnd(",");
                sb.AppendEmptyLine();
            }

            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// 将IDataReader转换为实体集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reader"></param>
        /// <returns></returns>
        public List<T> ConvertReaderToList<T>(IDataReader reader) where T : class
        {
            List<T> result = new List<T>();

            try
            {
                // A null or empty reader gives an empty list.
                if (ValidationHelper.IsNullOrEmpty(reader))
                {
                    return result;
                }

                while (reader.Read())
                {
                    Type type = typeof(T);

                    // T needs a public parameterless constructor; otherwise GetConstructor returns
                    // null, Invoke throws, and the catch logs and rethrows.
                    T item = type.GetConstructor(Type.EmptyTypes).Invoke(null) as T;

                    if (ValidationHelper.IsNullOrEmpty(item))
                    {
                        return result;
                    }

                    for (int index = 0; index < reader.FieldCount; index++)
                    {
                        string name = reader.GetName(index);
                        // The cell is read before the DBNull check, so for a null column
                        // readerType is DBNull; the value is skipped in any case.
                        Type readerType = reader[index].GetType();

                        // Columns map to public instance properties by name with case ignored, so
                        // column 'USERID' fills property UserId; a column with no matching
                        // property is skipped.
                        PropertyInfo property = type.GetProperty(name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                        if (property != null)
                        {
                            // A DBNull column leaves the property at its default value.
                            if (!reader.IsDBNull(index))
                            {
                                object value = reader.GetValue(index);

                                // When the types differ, Convert.ChangeType converts to the
                                // property type after unwrapping Nullable<T>, so a long column can
                                // fill an int? property; a conversion it cannot do throws and ends
                                // the whole list.
                                if (property.PropertyType!=readerType)
                                {
                                    //Nullable<T> 是可为 null 类型的泛型定义，因此 Type.GetGenericTypeDefinition 方法返回的 Type 与 Nullable<Int32> 或 Nullable<DateTime> 不相等
                                    Type convertType = (Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                                    
                                    property.SetValue(item,Convert.ChangeType(value,convertType), null);
                                }
                                else
                                {
                                property.SetValue(item, value, null);
                                }
                            }
                        }
                    }

                    result.Add(item);
                }
            }
            catch (Exception ex)
            {
                Infrastructure.DataBase.DataBaseExceptionCollector.UploadExcepiton(DataBaseKey, ex);

                ILog log = LogHelper.GetLogger();
                log.Caption = "将IDataReader转换为实体集合失败";
                log.WriteTraceLog(ex);
                throw;
            }

            return result;
        }

        private void JsonDeserializeFeildValue(ref object value, PropertyInfo property)
        {
            // 值类型、字符串类型、字节数组类型不考虑
            if (property.PropertyType.IsValueType || property.PropertyType == typeof(string) || property.PropertyType == typeof(byte[]))
            {
                // Byte类型可能真值存储的为Bool，转换一下
                if (property.PropertyType == typeof(System.Byte))
                {
                    Boolean b = false;
                    if (Boolean.TryParse(value.ToString(), out b))
                        value = b ? (Byte)1 : (Byte)0;
                }
                // Bool类型可能真值存储的为Byte或SByte，转换一下
                else if (property.PropertyType == typeof(System.Boolean))
                {
                    if (value.GetType() == typeof(SByte))
                        value = (SByte)value == 0 ? false : true;
                    else if (value.GetType() == typeof(Byte))
                        value = (Byte)value == 0 ? false : true;
                    else
                        value = (value.ToString() == "0" ? 0 : 1) == 0 ? false : true;
                }
                else if (property.PropertyType.IsGenericType)
                {
                    // 是否是可空类型的构造类型的枚举
                    if (property.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) &&
                        Nullable.GetUnderlyingType(property.PropertyType).BaseType == typeof(Enum))
                    {
                        value = Enum.ToObject(Nullable.GetUnderlyingType(property.PropertyType), value);
                    }
                }
            }
            else
            {
                value = Newtonsoft.Json.JsonConvert.DeserializeObject(value.ToString(), property.PropertyType);
            }
        }

        #region 多账套，请勿移动到财务库
        public int CurrentDbInfoId { get; set; }
        public MultiDBInfo MultiDb { get; set; }
        public List<MultiDBInfo> MultiDbList { get; set; }
        /// <summary>
        /// 取得账套数据
        /// </summary>
        /// <param name="dbname">账套名称</param>
        /// <returns></returns>
        public MultiDBInfo GetMultiDb(string dbname)
        {
            // A missing or empty list gives null, but a list without the name throws; names are
            // compared case-insensitively.
            if (MultiDbList == null || MultiDbList.Count == 0)
            {
                return null;
            }
            MultiDBInfo dbinfo = MultiDbList.Find(x => x.dbName.ToLower() == dbname.ToLower());
            if (dbinfo == null)
            {
                throw new Exception("多账套模式：账套" + dbname + "未找到");
            }
            return dbinfo;
        }

        public MultiDBInfo GetMultiDb(int dbId)
        {
            if (MultiDbList == null || MultiDbList.Count == 0)
            {
                return null;
            }
            // Same rule by ID: no list gives null, and an unknown ID throws.
            MultiDBInfo dbinfo = MultiDbList.Find(x => x.ID == dbId);
            if (dbinfo == null)
            {
                throw new Exception(string.Format("多账套模式：账套id{0}未找到",dbId));
            }
            return dbinfo;
        }
        #endregion

        public void SubmitListDataFast(string cmdText, List<Object[]> args)
        {
            if (args == null || args.Count == 0)
            {
                return;
            }

            // Runs the same statement once for each argument array inside one transaction on its
            // own connection, apart from BeginTransaction and the queued _sqlParams.
            using (var conn = this.CreateConnection())
            {
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }

                var cmd = conn.CreateCommand();
                cmd.Connection = conn;


                var tran = conn.BeginTransaction();
                cmd.Transaction = tran;

                //通过cmd对象可以执行case insert|update|delete等语句.
                cmd.CommandText = cmdText;
                for (var i = 0; i < args.Count; i++)
                {
                    for (int k = 0; k < args[i].Length; k++)
                    {
                        // Parameters are positional: one unnamed parameter for each array element,
                        // set by index, so cmdText must use placeholders the provider binds by
                        // position.
                        cmd.Parameters.Add(cmd.CreateParameter());
                        cmd.Parameters[k].Value = args[i][k];
                    }
                    cmd.ExecuteNonQuery();
                    // Cleared after each row so the next array's values again start at index 0.
                    cmd.Parameters.Clear();

                }
                // If any row throws, Commit is never reached, and disposing the connection ends
                // the uncommitted transaction.
                tran.Commit();
            }
        }



        public void SetSSH(string shhHost, string sshPort, string sshUser,string sshPassword)
        {
            sshHost = shhHost;
            // The port text is converted by ToInt32IfNull with 22 as the fallback argument.
            this.sshPort = sshPort.ToInt32IfNull(22);
            this.sshUser = sshUser;
            this.sshPassword = sshPassword;

            // Connects right away, so wrong SSH settings throw here and not at the first query.
            connSSH();

        }

        protected string sshHost = "";
        protected int sshPort = 22;
        protected string sshUser = "";
        protected string sshPassword = "";
        public uint dbPort = 5432;
        public int connSSH()
        {
            // Without a host and user no tunnel is used, and 0 tells CreateConnection to leave the
            // port unchanged.
            if (string.IsNullOrWhiteSpace(sshHost) 
                || string.IsNullOrWhiteSpace(sshUser))
            {
                return 0;
            };

            lock (sshLocker)
            {
                // The shared client is reused only while it is connected with the same host, port
                // and user and already has a started local forward, whose bound port is returned.
                if (sshClient != null && sshClient.IsConnected && sshClient.ConnectionInfo.Host == sshHost
                    && sshClient.ConnectionInfo.Port == sshPort && sshClient.ConnectionInfo.Username == sshUser)
                {
                    var started = sshClient.ForwardedPorts.OfType<ForwardedPortLocal>().FirstOrDefault(p => p.IsStarted);
                    if (started != null)
                    {
                        return started.BoundPort.ToInt32IfNull(0);
                    }
                }
                // In every other case the old client is disposed and a new one replaces it for all
                // instances.
                sshClient?.Dispose();

                sshClient = new SshClient(sshHost, sshPort, sshUser, sshPassword);
                sshClient.Connect();

                // Forwards a local port on localhost to dbPort on the SSH host; with no local port
                // given, one is picked at Start and BoundPort reports it.
                ForwardedPortLocal myPortForwardered =
                    new ForwardedPortLocal("localhost", sshHost, dbPort);
                //新版Sharpssh中ForwardPort已作废，改用ForwardedPortLocal。。
                sshClient.AddForwardedPort(myPortForwardered);
                //启动端口转发线程
                if (!myPortForwardered.IsStarted)
                {
                    myPortForwardered.Start();
                }

                return myPortForwardered.BoundPort.ToInt32IfNull(0);
            }
        }

        public string DataBaseKey
        {
            get
            {
                // Hash of ConStr made with EncryptHelper.MD5By32, used to tag exception reports;
                // instances with the same connection string share the key.
                return EncryptHelper.MD5By32(ConStr);
            }
        }

    }
}
