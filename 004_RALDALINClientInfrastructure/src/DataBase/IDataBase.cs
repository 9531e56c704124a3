using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RALDALIN.Client.Infrastructure.Struct;
using RALDALIN.Client.Infrastructure.DataBase.Param;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// 功能：数据库基础接口
    /// 创建日期：2012年10月15日
    /// </summary>
    public partial interface IDataBase : IQuery
    {
        /// <summary>
        /// 当前数据库连接索引
        /// </summary>
        int CurrentDbInfoId { get; set; }
        /// <summary>
        /// 实例唯一性标识（由链接字符串组成：Server:Connetion:Catalog）
        /// </summary>
        string DataBaseKey { get; }
        /// <summary>
        /// 多数据库相关参数
        /// </summary>
        MultiDBInfo MultiDb { get; set; }
        /// <summary>
        /// 多数据库集合
        /// </summary>
        List<MultiDBInfo> MultiDbList { get; set; }
        /// <summary>
        /// 获取数据库实例信息
        /// </summary>
        /// <param name="dbname">数据库实例名称</param>
        /// <returns>多数据库实例信息</returns>
        MultiDBInfo GetMultiDb(string dbname);
        /// <summary>
        /// 获取数据库实例信息
        /// </summary>
        /// <param name="dbId">数据库实例Id</param>
        /// <returns>多数据库实例信息</returns>
        MultiDBInfo GetMultiDb(int dbId);
     
        /// <summary>
        /// 执行无返回Sql语句
        /// </summary>
        /// <param name="sql">无返回Sql语句</param>
        bool ExecSQL(string sql);
        /// <summary>
        /// 执行返回单个值Sql语句
        /// </summary>
        /// <param name="sql">返回单个值Sql语句</param>
        object ExecSQLReturnObj(string sql);
        /// <summary>
        /// 执行无返回Sql语句
        /// </summary>
        /// <param name="sql">无返回Sql语句</param>
        bool ExecSQL(StringHelper sql);
        /// <summary>
        /// 快速批量执行添加或删除Sql语句
        /// </summary>
        /// <param name="cmdText">添加或删除Sql语句</param>
        /// <param name="args">参数值集合（与参数名称列表一一对应）,如果添加或者删除为多条数据的情况：args.Add(new string[] { "10", "张三" });args.Add(new string[] { "20", "李四" });args.Add(new string[] { "30", "王五" });</param>
        void SubmitListDataFast(string cmdText, List<object[]> args);
        /// <summary>
        /// 设置SSH通道参数
        /// </summary>
        /// <param name="shhHost">SSH主机</param>
        /// <param name="sshPort">SSH端口</param>
        /// <param name="sshUser">SSH用户名</param>
        /// <param name="sshPassword">SSH密码</param>
        void SetSSH(string shhHost, string sshPort, string sshUser, string sshPassword);

        /// <summary>
        /// 根据Sql获得DataSet数据集
        /// </summary>
        /// <param name="sql">Sql语句</param>
        DataSet GetDataSet(string sql);
        /// <summary>
        /// 根据Sql获得DataSet数据集
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        DataSet GetDataSet(StringHelper sql);
        /// <summary>
        /// 根据Sql获得DataView数据视图
        /// </summary>
        /// <param name="sql">Sql语句</param>
        DataView GetDataView(string sql);
        /// <summary>
        /// 根据Sql获得DataView数据视图
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        DataView GetDataView(StringHelper sql);
        /// <summary>
        /// 根据Sql获得DataTable数据表
        /// </summary>
        /// <param name="sql">Sql语句</param>
        DataTable GetDataTable(string sql);
        /// <summary>
        /// 根据Sql获得DataTable数据表
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        DataTable GetDataTable(StringHelper sql);
        /// <summary>
        /// 根据Sql获得读取器
        /// </summary>
        /// <param name="sql">Sql语句</param>
        IDataReader ExecReader(string sql);
        /// <summary>
        /// 根据Sql获得读取器
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        IDataReader ExecReader(StringHelper sql);
        /// <summary>
        /// 根据Sql获得安全读取器
        /// </summary>
        /// <param name="sql">Sql语句</param>
        SafeDataReader GetSafeReader(string sql);
        /// <summary>
        /// 根据Sql获得安全读取器
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        SafeDataReader GetSafeReader(StringHelper sql);
        /// <summary>
        /// 根据Sql获得DataRow 数据行
        /// </summary>
        /// <param name="sql">Sql语句</param>
        DataRow GetDataRow(string sql);
        /// <summary>
        /// 根据Sql获得DataRow 数据行
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        DataRow GetDataRow(StringHelper sql);

        /// <summary>
        /// 根据Sql判断是否有数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        bool HasData(string sql);
        /// <summary>
        /// 根据Sql判断是否有数据(SQL语句)
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        bool HasData(StringHelper sql);
        /// <summary>
        /// 根据Sql获得Int数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        int GetInt32(string sql);
        /// <summary>
        /// 根据Sql获得Int数据(SQL语句)
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        int GetInt32(StringHelper sql);
        /// <summary>
        ///  根据Sql获得Double数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        double GetDouble(string sql);
        /// <summary>
        ///  根据Sql获得Double数据
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        double GetDouble(StringHelper sql);
        /// <summary>
        /// 根据Sql获得Decimal数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        decimal GetDecimal(string sql);
        /// <summary>
        /// 根据Sql获得Decimal数据
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        decimal GetDecimal(StringHelper sql);
        /// <summary>
        /// 根据Sql获得带小数点的数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        /// <param name="decimals">保留的小数点位数</param>
        decimal GetDecimal(string sql, int decimals);
        /// <summary>
        /// 根据Sql获得Decimal数据
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        /// <param name="decimals">保留的小数点位数</param>
        decimal GetDecimal(StringHelper sql, int decimals);
        /// <summary>
        /// 根据Sql获得String数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        string GetString(string sql);
        /// <summary>
        /// 根据Sql获得String数据
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        string GetString(StringHelper sql);
        /// <summary>
        /// 根据Sql获得String数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        /// <param name="isFormatNumber">是否将价格、numeric和decimal类型的数据格式化成数字</param>
        string GetString(string sql, bool isFormatNumber);
        /// <summary>
        /// 根据Sql获得String数据
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        /// <param name="isFormatNumber">是否将价格、numeric和decimal类型的数据格式化成数字</param>
        string GetString(StringHelper sql, bool isFormatNumber);
        /// <summary>
        /// 根据Sql获得DateTime数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        DateTime GetDateTime(string sql);
        /// <summary>
        /// 根据Sql获得DateTime数据
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        DateTime GetDateTime(StringHelper sql);
        /// <summary>
        /// 根据Sql获得Guid数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        Guid GetGuid(string sql);
        /// <summary>
        /// 根据Sql获得Guid数据
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        Guid GetGuid(StringHelper sql);
        /// <summary>
        /// 根据Sql获得枚举类型数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        T GetEnum<T>(string sql);
        /// <summary>
        /// 根据Sql获得枚举类型数据
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        T GetEnum<T>(StringHelper sql);
        /// <summary>
        /// 根据Sql获得Boolean值
        /// </summary>
        /// <param name="sql">Sql语句</param>
        bool GetBoolean(string sql);
        /// <summary>
        /// 根据Sql获得Boolean值
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        bool GetBoolean(StringHelper sql);
        /// <summary>
        /// 根据Sql获得Byte数据
        /// </summary>
        /// <param name="sql">Sql语句</param>
        byte[] GetBytes(string sql);
        /// <summary>
        /// 根据Sql获得Byte数据
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        byte[] GetBytes(StringHelper sql);

        /// <summary>
        /// 根据Sql获得实体对象集合
        /// </summary>
        /// <param name="sql">Sql语句</param>
        List<T> GetEntityList<T>(string sql) where T : class;
        /// <summary>
        /// 根据Sql获得实体对象集合
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        List<T> GetEntityList<T>(StringHelper sql) where T : class;
        /// <summary>
        /// 根据Sql获得实体对象
        /// </summary>
        /// <param name="sql">Sql语句</param>
        T GetEntity<T>(string sql) where T : class;
        /// <summary>
        /// 根据Sql获得实体对象
        /// </summary>
        /// <param name="sql">SQL语句(Sql语句)</param>
        T GetEntity<T>(StringHelper sql) where T : class;

        #region 数据库执行相关

        /// <summary>
        /// 开始执行事务
        /// </summary>
        void BeginTransaction();
        /// <summary>
        /// 提交事务
        /// </summary>
        /// <returns></returns>
        bool CommitTransaction();
        /// <summary>
        /// 回滚事务
        /// </summary>
        void RollbackTransaction();
        /// <summary>
        /// 销毁事务
        /// </summary>
        [Obsolete("提交事务(CommitTransaction)和回滚事务(RollbackTransaction)中已经进行了关闭事务操作，调用这个方法是多余的")]
        void DestroyTransaction();
        #endregion

        /// <summary>
        /// 执行无返回过程
        /// </summary>
        /// <param name="proc">过程名称</param>
        bool ExecProc(string proc);
        /// <summary>
        /// 根据过程获得DataSet数据集
        /// </summary>
        /// <param name="proc">过程名称</param>
        DataSet GetDataSetByProc(string proc);
        /// <summary>
        /// 根据过程获得DataView数据视图
        /// </summary>
        /// <param name="proc">过程名称</param>
        DataView GetDataViewByProc(string proc);
        /// <summary>
        /// 根据过程获得DataTable数据表
        /// </summary>
        /// <param name="proc">过程名称</param>
        DataTable GetDataTableByProc(string proc);
        /// <summary>
        /// 根据过程获得读取器
        /// </summary>
        /// <param name="proc">过程名称</param>
        IDataReader ExecReaderByProc(string proc);
        /// <summary>
        /// 根据过程获得DataRow 数据行
        /// </summary>
        /// <param name="proc">过程名称</param>
        DataRow GetDataRowByProc(string proc);
        /// <summary>
        /// 根据过程获得单个值
        /// </summary>
        object ExecScalarByProc(string proc);
        /// <summary>
        /// 根据过程获得单个值
        /// </summary>
        T ExecScalarByProc<T>(string proc);
        /// <summary>
        /// 根据过程判断是否有数据
        /// </summary>
        /// <param name="proc">过程名称</param>
        bool HasDataByProc(string proc);

        #region 所有存储过程、命令、SQL等的参数处理

        /// <summary>
        /// 添加Out参数
        /// </summary>
        void AddOutParam(string paramName, DbType type, int paramSize);
        /// <summary>
        /// 添加Out参数
        /// </summary>
        void AddOutParam(string paramName, DbType type, int paramSize, object value);
        /// <summary>
        /// 添加InOut参数
        /// </summary>
        void AddInOutParam(string paramName, DbType type, int paramSize, object value);
        /// <summary>
        /// 添加返回值参数
        /// </summary>
        void AddReturnParam();
        /// <summary>
        /// 获取输出参数的值
        /// </summary>
        T GetOutParamValue<T>(string paramName);
        /// <summary>
        /// 获取返回值
        /// </summary>
        /// <returns></returns>
        T GetReturnValue<T>();

        #endregion

        /// <summary>
        /// 清空参数，以免影响其他功能
        /// </summary>
        void ClearParam();

        #region 其他方法

        /// <summary>
        /// 检查数据库是否可连接
        /// </summary>
        /// <returns>如果数据库连接通过则返回True，否则返回false</returns>
        bool CheckConnection();

        /// <summary>
        /// 获取数据库列表
        /// </summary>
        /// <returns></returns>
        string[] GetDatabaseList();

        /// <summary>
        /// 获取所有表名
        /// </summary>
        /// <returns></returns>
        string[] GetTableList();

        /// <summary>
        /// 获取所有视图名
        /// </summary>
        /// <returns></returns>
        string[] GetViewList();

        /// <summary>
        /// 获得数据列
        /// </summary>
        /// <param name="tableName">数据名表</param>
        ColumnInfo[] GetColumnInfos(string tableName);

        /// <summary>
        /// 修改当前数据库
        /// </summary>
        /// <param name="database"></param>
        void ChangeDataBase(String database);

        /// <summary>
        /// 判断某数据库是否存在
        /// </summary>
        /// <param name="databaseName">数据库名</param>
        bool HasDataBase(string databaseName);
        /// <summary>
        /// 新增数据库
        /// </summary>
        /// <param name="databaseName">数据库名</param>
        void CreateDataBase(string databaseName);

        /// <summary>
        /// 获取数据库名称集合
        /// </summary>
        /// <returns></returns>
        string[] GetDatabaseNames();

        /// <summary>
        /// 判断表是否存在
        /// </summary>
        /// <param name="tableName">表名</param>
        bool HasTable(string tableName);

        #endregion
    }
}
