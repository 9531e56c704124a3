using System;
using System.Data;
using System.Data.Common;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// 功能：数据库基础接口
    /// 创建日期：2012年10月15日
    /// </summary>
    public partial interface IDataBase
    {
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
        void DestroyTransaction();
        #endregion

        #region 所有存储过程、命令、SQL等的参数处理

        /// <summary>
        /// 添加IN参数
        /// </summary>
        void AddInParam(string paramName, object value);
        /// <summary>
        /// 添加IN参数
        /// </summary>
        void AddInParam(string paramName, DbType type, object value);

        /// <summary>
        /// 添加IN参数
        /// </summary>
        void AddInParam(string paramName, System.Data.SqlDbType type, String dbTypeName, object value);
        /// <summary>
        /// 添加In参数
        /// </summary>
        /// <param name="dbParams"></param>
        void AddInParam(DbParamCollection dbParams);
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
        /// 修改当前数据库
        /// </summary>
        /// <param name="database"></param>
        void ChangeDataBase(String database);

        /// <summary>
        /// 获取数据库名称集合
        /// </summary>
        /// <returns></returns>
        string[] GetDatabaseNames();

        #endregion
    }
}
