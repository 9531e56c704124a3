/*
 * Builds paged Oracle SQL and parameterised filter clauses on top of DbHelper, and defines
 * serializable carriers for parameters and paging settings. AddWhere calls come first: each turns
 * one UI control's input into an " and ( ... ) " fragment on SqlWhere plus a bound parameter, or
 * adds nothing. CreatePagerSql then reads the shared SqlColumnNames, TableNames, SqlWhere,
 * SqlGroup and SqlSortColumnNames into Sql and wraps the result in a ROWNUM window. Commands bind
 * parameters by name, so the order of AddInParam calls does not have to match their order in the
 * SQL text. DbParam, DbParamCollection and QueryParams only store values and build no SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    public class OracleHelper: DbHelper
    {
        /// <summary>
        /// Set by CheckConnection; the using block disposes the connection at the end of each
        /// check, so afterwards this field refers to a disposed connection.
        /// </summary>
        private DbConnection _con;
        public OracleHelper(string conStr)
        {
            ConStr = conStr;
        }

        /// <summary>
        /// Oracle bind variables are written with a colon, so a clause built below reads like " and
        /// ( name = :p ) ".
        /// </summary>
        public override string GetParameterPrefix()
        {
            return ":";
        }

        protected override DbProviderFactory CreateProviderFactory()
        {
            return OracleClientFactory.Instance;
        }

        /// <summary>
        /// 创建Oracle分页的Sql语句
        /// </summary>
        /// <param name="pageIndex">当前页</param>
        /// <returns>返回分页的SQL语句</returns>
        protected override string CreatePagerSql(int pageIndex)
        {
            // A trailing comma, as in "a,b,", would leave a dangling comma before FROM, so it is
            // removed before the select list is written.
            if (ConvertHelper.ToString(SqlColumnNames).EndsWith(","))
            {
                SqlColumnNames = StringHelper.RemoveLastComma(SqlColumnNames);
            }
            //分页语句主要分为3部分 SqlColumnNames：col1,col2,col3
            SqlColumnNames = string.IsNullOrEmpty(SqlColumnNames) ? "*" : SqlColumnNames;
            string strSelect = "select {0}  ";
            strSelect = string.Format(strSelect, SqlColumnNames);
            // Sql is appended to rather than reset, so the select text follows whatever the
            // builder already holds.
            Sql.Append(strSelect);

            string strFrom = "from {0} ";
            strFrom = string.Format(strFrom, TableNames);
            Sql.Append(strFrom);

            //SqlWhere 已经带有and
            if (SqlWhere.Length > 0)
            {
                // "1=1" gives the first " and" of SqlWhere a condition to follow, so every
                // fragment can be written the same way; when SqlWhere is empty no WHERE is written
                // at all.
                string wherePre = " where 1=1";
                string strWhere = " {0} ";
                strWhere = string.Format(strWhere, SqlWhere.ToString());
                Sql.Append(wherePre + strWhere);
            }

            if (!ValidationHelper.IsNullOrEmpty(SqlGroup))
            {
                string strGroup = " group by {0} ";
                strGroup = string.Format(strGroup, SqlGroup);
                Sql.Append(strGroup);
            }
            //加上排序字段
            if (!ValidationHelper.IsNullOrEmpty(SqlSortColumnNames))
            {
                string strOrder = " Order By {0} ";
                strOrder = string.Format(strOrder, SqlSortColumnNames);
                Sql.Append(strOrder);
            }
            // The window's lower bound comes from pageHelper.getStart and its upper bound is
            // pageIndex*PageSize; with pageIndex 3 and PageSize 10 the window ends at row 30, and
            // a start of 20 gives rows 21 to 30.
            int start = pageHelper.getStart(pageIndex, PageSize);
            //分页格式固定, 优点:在任何情况下均能取出正确的分页数据, 分页字段可为：int、varchar、char类型
            string tempSql = string.Format(@"SELECT A.* FROM ( SELECT ROWNUM RN,A.* FROM ({0}) A ) A WHERE A.RN>{1} and A.RN<={2}",
                Sql, start, (pageIndex*PageSize));
            return tempSql;
        }

        /// <summary>
        /// 绑定条件将生成带有SqlParameter的where语句
        /// 绑定AddInParam、
        /// 此方法会自动去除SQL注入
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="value">值</param>
        /// <param name="queryOperator">操作符,eg:=,like,>,&lt;</param>
        /// <param name="pattern">取值样式,如果该值为空或"",默认为{0},具体格式请查看字符串Format,如原样取值{0},两边都模糊'%{0}%'</param>
        /// <param name="ignoreValue">值为忽略,如列表第一行为"请选择"</param>
        /// <param name="selected">是否绑定查询条件</param>
        /// <param name="controlType">控件类型</param>
        internal override void AddWhere(string columnName, object value, QueryOperator queryOperator, string pattern, string ignoreValue, bool selected, ControlType controlType)
        {
            // A missing column name adds neither a clause nor a parameter.
            if (ValidationHelper.IsNullOrEmpty(columnName))
            {
                return;
            }

            // A control type that matches none of these cases adds no condition.
            switch (controlType)
            {
                case ControlType.TextBox:
                    AddWhere_TextBox(columnName, value, queryOperator, pattern);
                    break;
                case ControlType.DropDownList:
                    AddWhere_DDL(columnName, value, queryOperator, ignoreValue);
                    break;
                case ControlType.CheckBox:
                    AddWhere_CheckBox(columnName, value, queryOperator, selected);
                    break;
            }
        }

        private void AddWhere_TextBox(string columnName, object value, QueryOperator queryOperator, string pattern)
        {
            //文本框
            if (ValidationHelper.IsNullOrEmpty(value))
            {
                // A null or empty text box adds no condition, so an empty filter leaves the rows
                // unrestricted.
                return;
            }

            // The clause pairs the column with the operator text and the prefixed parameter name,
            // e.g. " and ( t.name = :p ) " where p is whatever GetParamName returned.
            string paramName = GetParamName(columnName);
            // Qualified names such as "t.col" and bare names are both written as they are.
            if (columnName.IndexOf('.') >= 0)
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            else
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            // For Like, the pattern's quotes are stripped and {0} is filled with the value before
            // binding, because a bound value is taken literally; pattern "'%{0}%'" with value
            // "abc" binds "%abc%".
            if (queryOperator == QueryOperator.Like && !string.IsNullOrEmpty(pattern) && pattern.IndexOf("{0}") != -1)
            {
                pattern = pattern.Replace("'", "");
                pattern = pattern.Replace("{0}", value.ToString());
                value = pattern;
            }
            AddInParam(paramName, value);
        }

        private void AddWhere_DDL(string columnName, object value, QueryOperator queryOperator, string ignoreValue)
        {
            // A choice equal to ignoreValue, compared after trimming and ignoring case, adds
            // nothing; with ignoreValue "All", a value of " all " is skipped.
            if (value == null || value.ToString().Trim().ToUpper() == ignoreValue.Trim().ToUpper()) return;
            //下拉选择
            string paramName = GetParamName(columnName);
            //DDL是否选择的字符串,即请选择文字
            if (ValidationHelper.IsNullOrEmpty(value))
            {

                // A value that passes the ignore check but is empty binds no parameter and matches
                // rows where the column is empty or NULL; Oracle stores an empty string as NULL,
                // so the "is null" part is the one that finds those rows.
                if (columnName.IndexOf('.') >= 0)
                    SqlWhere.Append(" and ( {0}='' or {0} is null ) ", columnName);
                else
                    SqlWhere.Append(" and ( {0}='' or {0} is null ) ", columnName);
                return;
            }

            if (columnName.IndexOf('.') >= 0)
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            else
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            AddInParam(paramName, value);
        }

        private void AddWhere_CheckBox(string columnName, object value, QueryOperator queryOperator, bool selected)
        {
            //CheckBox
            if (!selected)
            {
                // An unchecked box adds no condition; a checked one compares the column with value
                // using the given operator.
                return;
            }

            string paramName = GetParamName(columnName);
            if (columnName.IndexOf('.') >= 0)
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            else
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            AddInParam(paramName, value);
        }

        /// <summary>
        /// 测试数据库链接
        /// </summary>
        /// <returns>true:可链接,false:不可以</returns>
        public override bool CheckConnection()
        {
            // Any failure, from building the connection string to Open, is caught, logged at trace
            // level with its message and reported as false, so nothing is thrown to the caller.
            bool result = false;
            try
            {
                string connectionString = GetConnectionString();
                // The using block disposes the connection as soon as its state has been read, so a
                // successful check leaves no connection open.
                using (_con = CreateConnection(connectionString))
                {
                    _con.Open();
                    if (ConnectionState.Open == _con.State)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                var logger = LogHelper.GetLogger();
                logger.Caption = "数据库链接CheckConnection()";
                logger.Content.AppendNewLine("err:" + ex.Message);
                logger.WriteLog(LogType.Trace);
            }
            return result;
        }

        protected override DbCommand CreateCommand()
        {
            // By default the Oracle managed driver binds parameters by position; BindByName binds
            // them by name, so parameters added in a different order from their places in the SQL,
            // or a name used twice, still bind correctly.
            DbCommand dbCommand = base.CreateCommand();
            ((OracleCommand)dbCommand).BindByName = true;
            return dbCommand;
        }
    }

    /// <summary>
    /// ADO.NET数据库参数类
    /// 对应SqlParameter
    /// </summary>
    [Serializable]
    public class DbParam
    {
        /// <summary>
        /// DbParam only holds a name, a DbType and a value; nothing here checks them or turns them
        /// into a provider parameter.
        /// </summary>
        private string _paramName;
        private DbType _type;
        private object _value;

        #region 属性
        /// <summary>
        /// 参数名称
        /// </summary>
        public string ParamName
        {
            get { return _paramName; }
            set { _paramName = value; }
        }

        /// <summary>
        /// DbType要使用的参数类型,使用System.Data;
        /// </summary>
        public DbType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// 参数值
        /// </summary>
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion

        #region 构造函数

        public DbParam() { }

        /// <summary>
        /// 构造参数
        /// </summary>
        /// <param name="paramName">参数名称,如@id,:id</param>
        /// <param name="type">参数类型</param>
        /// <param name="value">参数值</param>
        public DbParam(string paramName, DbType type, object value)
        {
            _paramName = paramName;
            _type = type;
            _value = value;
        }

        #endregion
    }

    /// <summary>
    /// ADO.NET数据库参数集合类
    /// </summary>
    [Serializable]
    public class DbParamCollection
    {
        #region 属性
        /// <summary>
        /// 数据库参数
        /// </summary>
        private List<DbParam> _params;
        #endregion

        #region 构造函数
        public DbParamCollection()
        {
            // The list is created here and never replaced, so Count, the indexer and Clear always
            // have a list to work on.
            _params = new List<DbParam>();
        }
        #endregion

        #region 方法
        /// <summary>
        /// Duplicate names are kept as separate entries, because nothing here looks parameters up
        /// by name.
        /// </summary>
        public void AddParam(string paramName, DbType type, object value)
        {
            var param = new DbParam(paramName, type, value);
            _params.Add(param);
        }
        #endregion

        /// <summary>
        /// 获取参数数量
        /// </summary>
        public int Count
        {
            get
            {
                return _params.Count;
            }
        }

        /// <summary>
        /// 索引器
        /// </summary>
        /// <param name="index">参数位置</param>
        public DbParam this[int index]
        {
            get
            {
                // Indexing follows List<T>: an index below zero or not less than Count throws
                // ArgumentOutOfRangeException.
                return _params[index];
            }
        }

        /// <summary>
        /// 清空参数集合
        /// </summary>
        public void Clear()
        {
            if (!ValidationHelper.IsNullOrEmpty(_params))
            {
                if (_params.Count > 0)
                {
                    _params.Clear();
                }
            }
        }
    }

    /// <summary>
    /// ADO.NET数据库查询分页类,可用于存储查询所需参数
    /// 该功能并没有截取任何方法,这里只做参数储存
    /// 如果需要将该参数传入存储过程,请获取SQLParams,并转化为DbParam[]使用,如:
    /// 请使用GetParamArray(params.SQLParams) params物体为当前QueryParams,其他方法为转化DbParamCollection
    /// </summary>
    [Serializable]
    public class QueryParams
    {
        private string _tableNames;
        private string _pkColumnName;
        private string _columnNames;
        private string _where;
        private string _group;
        private int _pageSize;
        private string _sortColumnNames;
        private DbParamCollection _sqlParams;
        private int _rowCount;//查询总行数
        private int _pageCount;//总页数

        private int _currentPageIndex;//当前所在页

        public QueryParams()
        {
            _sqlParams = new DbParamCollection();
            // Row and page counts start at -1, a value no real count takes, while CurrentPageIndex
            // starts at 0.
            _rowCount = -1;//查询总行数
            _pageCount = -1;//总页数
        }

        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get { return _tableNames; }
            set { _tableNames = value; }
        }

        /// <summary>
        /// 主键列名
        /// </summary>
        public string PkColumnName
        {
            get { return _pkColumnName; }
            set { _pkColumnName = value; }
        }

        /// <summary>
        /// 查询字段
        /// </summary>
        public string ColumnNames
        {
            get { return _columnNames; }
            set { _columnNames = value; }
        }

        /// <summary>
        /// 查询条件
        /// </summary>
        public string Where
        {
            get { return _where; }
            set { _where = value; }
        }

        /// <summary>
        /// 分组条件
        /// </summary>
        public string Group
        {
            get { return _group; }
            set { _group = value; }
        }

        /// <summary>
        /// 页面大小
        /// </summary>
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        /// <summary>
        /// 排序条件
        /// </summary>
        public string SortColumnNames
        {
            get { return _sortColumnNames; }
            set { _sortColumnNames = value; }
        }

        /// <summary>
        /// 传递的参数
        /// </summary>
        public DbParamCollection SQLParams
        {
            get { return _sqlParams; }
            set
            {
                // The setter stores what SysHelper.Clone returns for the given collection, not the
                // collection passed in, while the getter hands out the stored instance itself.
                _sqlParams = SysHelper.Clone(value);
            }
        }

        /// <summary>
        /// 总行数
        /// </summary>
        public int RowCount
        {
            get { return _rowCount; }
            set { _rowCount = value; }
        }

        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; }
        }

        /// <summary>
        /// 当前所在页
        /// </summary>
        public int CurrentPageIndex
        {
            get
            {
                return _currentPageIndex;
            }
            set
            {
                _currentPageIndex = value;
            }
        }
    }
}
