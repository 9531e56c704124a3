using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase.Param;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// 功能：分页查询接口
    /// 创建日期：2012年10月26日
    /// </summary>
   public partial interface IQuery
    {
        #region 属性
        /// <summary>
        /// 查询字段名集合
        /// </summary>
        string ColumnNames { get; set; }

        /// <summary>
        /// 排序列集合
        /// </summary>
        string SortColumnNames { get; set; }

        /// <summary>
        /// 页码大小
        /// </summary>
        int PageSize { get; set; }
        #endregion

        #region 分页查询存储过程常用方法
        /// <summary>
        /// 是否支持分页,Oracle和Sqlite不支持
        /// </summary>
        bool IsSupportPaging { get; }
        /// <summary>
        /// 分组
        /// </summary>
        string Group { get; set; }
        /// <summary>
        /// 是否将SQL记录到日志文件中
        /// </summary>
        bool IsWriteLog { get; set; }
        /// <summary>
        /// 增加输入参数
        /// </summary>
        /// <param name="dbParams">参数集合</param>
        void AddInParam(DbParamCollection dbParams);
        /// <summary>
        /// 增加输入参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="value">参数值</param>
        void AddInParam(string paramName, object value);
        /// <summary>
        /// 添加输入参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="type">参数类型</param>
        /// <param name="value">参数值</param>
        void AddInParam(string paramName, DbType type, object value);
        /// <summary>
        /// 添加输入参数
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <param name="type">参数类型</param>
        /// <param name="dbTypeName">数据库类型名称</param>
        /// <param name="value">参数值</param>
        void AddInParam(string paramName, SqlDbType type, string dbTypeName, object value);
        /// <summary>
        /// 获得参数前缀
        /// </summary>
        string GetParameterPrefix();
        /// <summary>
        /// 根据SQL语法增加查询表名和关键字字段名
        /// </summary>
        /// <param name="tableNames">数据表名</param>
        /// <param name="pkColumnName">关键字字段</param>
        void AddSelect(string tableNames, string pkColumnName);
        /// <summary>
        /// 增加查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">条件值</param>
        void AddWhere(string columnName, object value);
        /// <summary>
        /// 增加查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">参数值</param>
        /// <param name="queryOperator">以何种运算符来...与参数值比较</param>
        void AddWhere(string columnName, object value, QueryOperator queryOperator);
        /// <summary>
        /// 增加查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">条件值</param>
        /// <param name="queryOperator">以何种运算符来...与参数值比较</param>
        /// <param name="pattern">匹配默认为'{0}'，当Like方式查询时为：'%{0}%'</param>
        void AddWhere(string columnName, object value, QueryOperator queryOperator, string pattern);
        /// <summary>
        /// 增加查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">值</param>
        void AddWhereByTextBox(string columnName, object value);
        /// <summary>
        /// 增加查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">值</param>
        /// <param name="queryOperator">以何种运算符来...与参数值比较</param>
        void AddWhereByTextBox(string columnName, object value, QueryOperator queryOperator);
        /// <summary>
        /// 增加查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">值</param>
        /// <param name="queryOperator">以何种运算符来...与参数值比较</param>
        /// <param name="pattern">匹配默认为'{0}'，当Like方式查询时为：'%{0}%'</param>
        void AddWhereByTextBox(string columnName, object value, QueryOperator queryOperator, string pattern);
        /// <summary>
        /// 增加查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">值</param>
        /// <param name="ignoreValue">可忽略值（当值等于可忽略值时则忽略该查询条件）</param>
        void AddWhereByDDL(string columnName, object value, string ignoreValue);
        /// <summary>
        /// 增加查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">值</param>
        /// <param name="selected">是否选中</param>
        void AddWhereByCheckBox(string columnName, object value, bool selected);
        /// <summary>
        /// 增加过滤条件
        /// </summary>
        /// <param name="condition">条件</param>
        void AddFilter(string condition);
        /// <summary>
        /// 增加过滤条件
        /// </summary>
        /// <param name="condition">条件</param>
        /// <param name="value">值</param>
        void AddFilterByTextBox(string condition, string value);
        /// <summary>
        /// 增加过滤条件
        /// </summary>
        /// <param name="condition">条件</param>
        /// <param name="value">值</param>
        /// <param name="ignoreValue">可忽略值（当值等于可忽略值时则忽略该查询条件）</param>
        void AddFilterByDDL(string condition, string value, string ignoreValue);
        /// <summary>
        /// 增加过滤条件
        /// </summary>
        /// <param name="condition">条件</param>
        /// <param name="selected">是否选中</param>
        void AddFilterByCheckBox(string condition, bool selected);
        /// <summary>
        /// 增加In查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">值（逗号分隔的多个In值,如：1,2,3）</param>
        void AddInWhere(string columnName, string value);
        /// <summary>
        /// 增加In查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">值数组</param>
        void AddInWhere(string columnName, string[] value);
        /// <summary>
        /// 增加全文检索查询
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">值</param>
        void AddFullTextByContains(string columnName, string value);
        /// <summary>
        /// 增加时间查询范围
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="beginDate">起始值=""</param>
        /// <param name="endDate">结束值="9999-12-30"（默认包含该值）</param>
        void AddDate(string columnName, string beginDate, string endDate);
        /// <summary>
        /// 增加时间查询范围
        /// </summary>
        /// <param name="beginDateColumnName">起始值字段名</param>
        /// <param name="endDateColumnName">结束值字段名</param>
        /// <param name="beginDate">起始值=""</param>
        /// <param name="endDate">结束值="9999-12-30"（默认包含该值）</param>
        void AddDateSegment(string beginDateColumnName, string endDateColumnName, string beginDate, string endDate);
        /// <summary>
        /// 增加数值查询范围
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="min">最小值=""</param>
        /// <param name="max">最大值=""（默认包含该值）</param>
        void AddNumberSegment(string columnName, string min, string max);

        /// <summary>
        /// 获得QueryParams对象（用于存储到Cache、Session、ViewState等作为中间层）
        /// </summary>
        QueryParams GetQueryParams();
        /// <summary>
        /// 载入QueryParams对象（用于存储到Cache、Session、ViewState等作为中间层）
        /// </summary>
        void AddQueryParams(QueryParams queryParams);
        #endregion


        #region  分页处理

        /// <summary>
        /// 计算总数
        /// </summary> 
        void GetCount(out int rowCount, out int pageCount);

        /// <summary>
        /// 获取结果集(多查询条件模式使用,不需要返回总数与页数)
        /// </summary> 
        DataTable GetResultToTable(int pageIndex);

        /// <summary>
        /// In DbHelper, pageIndex is clamped to the range from 1 to the page count. The page count
        /// is the row count divided by PageSize, rounded up: 250 rows at 100 per page give 3 pages,
        /// so a request for page 5 returns page 3. Any failure, including a missing table name,
        /// gives an empty table with both counts 0. After a successful call the query state is
        /// cleared and PageSize returns to 100.
        /// </summary>
        DataTable GetResultToTable(int pageIndex, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取结果集
        /// </summary>
        /// <remarks>需要手动关闭DataReader</remarks> 
        SafeDataReader GetResultToReader(int pageIndex);

        /// <summary>
        /// In DbHelper the reader comes back open and the caller must dispose it; outside a
        /// transaction that also closes the connection. rowCount and pageCount hold the counted
        /// totals. On failure both are 0 and an empty SafeDataReader is returned rather than null.
        /// The query state is cleared once the SQL has been sent.
        /// </summary>
        SafeDataReader GetResultToReader(int pageIndex, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取结果集
        /// </summary>
        /// <remarks>需要手动关闭DataReader</remarks> 
        List<T> GetResultToList<T>(int pageIndex) where T : class;

        /// <summary>
        /// In DbHelper the rows are mapped to T by matching column names to public properties,
        /// ignoring case, so T needs a public parameterless constructor. The reader is read to the
        /// end and closed inside the call. On failure an empty list comes back with both counts 0.
        /// The page number is clamped as for GetResultToTable, so the result is never requested for
        /// an index below 1.
        /// </summary>
        List<T> GetResultToList<T>(int pageIndex, out int rowCount, out int pageCount) where T : class;

        /// <summary>
        /// 统计记录
        /// </summary>
        /// <remarks>需要手动关闭DataReader</remarks> 
        SafeDataReader GetTotalToReader();
       
        #endregion
    }
}
