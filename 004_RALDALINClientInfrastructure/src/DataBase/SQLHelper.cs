/*
 * Builds and runs SQL Server statements for a DbHelper. Catalog queries over sys.databases,
 * sys.objects and sys.columns read names and column metadata. Existence checks and database
 * creation send escaped literal SQL. The filter methods append " and (...)" fragments to the
 * shared SqlWhere builder and register matching "@" parameters through AddInParam, so they have to
 * run before the paging SQL is built. CreatePagerSql then wraps the columns, tables, filters and
 * grouping in a ROW_NUMBER common table expression and selects one page. Column names containing a
 * dot are written unbracketed, and all other names are wrapped in square brackets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using RALDALIN.Client.Infrastructure.Struct;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// Microsoft SQLHelper
    /// </summary>
    [System.Serializable]
    public class SQLHelper : DbHelper
    {
        #region 构造函数

        /// <summary>
        /// Creates a helper with no connection string assigned here.
        /// </summary>
        public SQLHelper() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="conStr">连接字符串</param>
        public SQLHelper(string conStr)
        {
            this.ConStr = conStr;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="conStr">连接字符串；conStr_r查询</param>
        public SQLHelper(string conStr, string conStr_r)
        {
            // Keeps two connection strings: ConStr from the first argument and ConStrRead from the
            // second, which the parameter note marks for queries.
            this.ConStr = conStr;
            this.ConStrRead = conStr_r;
        }
        #endregion

        #region DB操作--基本
       
        #region 参数
        /// <summary>
        /// 获取数据库参数前缀
        /// </summary>
        /// <returns></returns>
        public override string GetParameterPrefix()
        {
            // Every generated condition joins this prefix to a parameter name, so a parameter n
            // appears in the SQL as @n.
            return "@";
        }

        /// <summary>
        /// 创建数据提供程序工厂
        /// </summary>
        /// <returns></returns>
        protected override System.Data.Common.DbProviderFactory CreateProviderFactory()
        {
            // Looks up the SqlClient provider by its invariant name;
            // DbProviderFactories.GetFactory throws if that name is not registered.
            return System.Data.Common.DbProviderFactories.GetFactory("System.Data.SqlClient");
        }

        #endregion

        #region 获取数据库对象

        /// <summary>
        /// 获取数据库下所有数据库名
        /// </summary>
        /// <returns></returns>
        public override string[] GetDatabaseList()
        {
            // Reads each name through a SafeDataReader in name order, and the using block closes
            // the reader after the loop. When no rows come back, the result is an empty array.
            List<string> obj = new List<string>();
            StringHelper strHelper = new StringHelper();
            strHelper.Append("select [name] from sys.databases order by [name]");
            using (SafeDataReader sdr = this.GetSafeReader(strHelper))
            {
                while (sdr.Read())
                {
                    obj.Add(sdr.GetString("name"));
                }
            }
            return obj.ToArray();
        }

        /// <summary>
        /// 获取指定数据库下所有表名
        /// </summary>
        /// <returns></returns>
        public override string[] GetTableList()
        {
            // Type 'U' limits sys.objects to user tables. The names come back sorted, or as an
            // empty array when there are none.
            List<string> obj = new List<string>();
            StringHelper strHelper = new StringHelper();
            #region strHelper
            strHelper.Append("select [name] from sys.objects ");
            strHelper.Append("where type='U' ");
            strHelper.Append("order by [name]");
            #endregion
            using (SafeDataReader sdr = this.GetSafeReader(strHelper))
            {
                while (sdr.Read())
                {
                    obj.Add(sdr.GetString("name"));
                }
            }
            return obj.ToArray();
        }

        /// <summary>
        /// 获取指定数据库下所有视图名
        /// </summary>
        /// <returns></returns>
        public override string[] GetViewList()
        {
            // Same query as GetTableList, but type 'V' selects views.
            List<string> obj = new List<string>();
            StringHelper strHelper = new StringHelper();
            #region strHelper
            strHelper.Append("select [name] from sys.objects ");
            strHelper.Append("where type='V' ");
            strHelper.Append("order by [name]");
            #endregion
            using (SafeDataReader sdr = this.GetSafeReader(strHelper))
            {
                while (sdr.Read())
                {
                    obj.Add(sdr.GetString("name"));
                }
            }
            return obj.ToArray();
        }

        /// <summary>
        /// 获取指定数据库 指定表 的列信息
        /// </summary>
        /// <returns></returns>
        public override ColumnInfo[] GetColumnInfos(string tableName)
        {
            // One batch first resolves the object id of the table or view named @name. It then
            // reads that object's columns joined with type names, default definitions, primary-key
            // membership and extended-property text. If no table or view has that name, @object_id
            // stays null, no column matches and the array comes back empty.
            List<ColumnInfo> obj = new List<ColumnInfo>();
            StringHelper strHelper = new StringHelper();
            #region strHelper
            strHelper.Append(" declare @object_id int;");
            strHelper.Append(" select @object_id=[object_id] from sys.objects");
            strHelper.Append(" where [name]=@name and (type='v' or type='u' );");
            strHelper.Append(" select a.column_id ColumnID,a.[name] ColumnName,b.[name] ColumnType,");
            strHelper.Append(" a.max_length ColumnLength,a.[precision] ColumnPrecision,");
            strHelper.Append(" a.scale ColumnScale,a.is_nullable AllowNull,");
            strHelper.Append(" a.is_identity IsIdentity,c.definition DefaultValue,");
            strHelper.Append(" isnull(d.is_primary_key,0) IsPK,f.[value] Comment ");
            strHelper.Append(" from sys.columns a");
            strHelper.Append(" left join sys.types b on a.user_type_id=b.user_type_id");
            strHelper.Append(" left join sys.default_constraints  c on a.default_object_id=c.[object_id]");
            // IsPK comes from the primary key index that holds this column. Any other column gets 0
            // through isnull.
            strHelper.Append(" left join sys.indexes d on d.[object_id]=@object_id and d.is_primary_key=1 and d.index_id in (");
            strHelper.Append("\tselect e.index_id from sys.index_columns e");
            strHelper.Append("\twhere e.[object_id]=@object_id and e.column_id=a.column_id");
            strHelper.Append(" )");
            strHelper.Append(" left join sys.extended_properties f on f.major_id=a.[object_id]");
            strHelper.Append(" and f.minor_id=a.column_id");
            strHelper.Append(" where a.[object_id] = @object_id");
            strHelper.Append(" order by column_id");
            #endregion
            // The @name parameter must be registered before GetSafeReader runs the batch that
            // refers to it.
            this.AddInParam("name", System.Data.DbType.String, tableName);
            using (SafeDataReader sdr = this.GetSafeReader(strHelper))
            {
                while (sdr.Read())
                {
                    ColumnInfo col = new ColumnInfo();
                    col.ColumnID = sdr.GetInt32("ColumnID");
                    col.AllowNull = sdr.GetBoolean("AllowNull");
                    col.ColumnLength = sdr.GetInt32("ColumnLength");
                    col.ColumnName = sdr.GetString("ColumnName");
                    col.ColumnPrecision = sdr.GetInt32("ColumnPrecision");
                    col.ColumnScale = sdr.GetInt32("ColumnScale");
                    col.ColumnType = sdr.GetString("ColumnType");
                    // Line breaks in the extended-property comment are removed so the text stays
                    // on one line.
                    col.Comment = sdr.GetString("Comment").Replace("\r\n", "");
                    // Parentheses and single quotes are stripped from the default definition, so
                    // ((0)) becomes 0 and ('abc') becomes abc.
                    col.DefaultValue = sdr.GetString("DefaultValue").Replace("(", "").Replace(")", "").Replace("'", "");
                    col.IsIdentity = sdr.GetBoolean("IsIdentity");
                    col.IsPK = sdr.GetBoolean("IsPK");
                    obj.Add(col);
                }
            }
            return obj.ToArray();
        }
        #endregion

        #region 与数据库有关的操作

        /// <summary>
        /// 判断指定数据库是否存在
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns>true或false</returns>
        public override bool HasDataBase(string databaseName)
        {
            // The name is embedded as an N'' literal with each single quote doubled, so a'b
            // becomes N'a''b'. A null name is treated as an empty one.
            string strSql = "select name from sys.databases where name = N'" + (databaseName ?? "").Replace("'", "''") + "';";
            return this.HasData(strSql);
        }

        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="databaseName">新数据库名称</param>
        public override void CreateDataBase(string databaseName)
        {
            // Creation runs only when HasDataBase finds no database of that name, so a repeated
            // call does nothing.
            if (!this.HasDataBase(databaseName))
            {
                StringHelper strHelper = new StringHelper();
                // Inside the square-bracket identifier each ']' is doubled, so a]b becomes [a]]b].
                strHelper.Append("create database [{0}]", (databaseName ?? "").Replace("]", "]]"));
                this.ExecSQL(strHelper);
            }
        }

        /// <summary>
        /// 获取所有Database
        /// </summary>
        /// <returns></returns>
        public override string[] GetDatabaseNames()
        {
            // Unlike GetDatabaseList, this reads the whole result into a DataTable, takes the
            // first column of each row and applies no ordering.
            StringHelper strHelper = new StringHelper();
            strHelper.Append("select name from sys.databases ");
            List<string> list = new List<string>();
            DataTable tb = this.GetDataTable(strHelper);
            foreach (DataRow item in tb.Rows)
            {
                list.Add(item[0].ToString());
            }
            return list.ToArray();
        }

        /// <summary>
        /// 判断指定表是否存在
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>true或false</returns>
        public override bool HasTable(string tableName)
        {
            StringHelper strHelper = new StringHelper();
            // The table name is quoted with its single quotes doubled, and only user tables (type
            // 'U') count. HasData reports whether any row came back.
            strHelper.Append("select * from  sys.objects where  name = '{0}' and type = 'U'", (tableName ?? "").Replace("'", "''"));
            return this.HasData(strHelper);
        }
        #endregion

        #region DB操作--查询
        #region 条件筛选
        /// <summary>
        /// 添加一筛选项
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="value">值</param>
        /// <param name="queryOperator">查询类型</param>
        /// <param name="pattern">样式</param>
        /// <param name="ignoreValue">无视的值</param>
        internal override void AddWhere(string columnName, object value, QueryOperator queryOperator, string pattern, string ignoreValue, bool selected, ControlType controlType)
        {
            // An empty column name adds nothing. Otherwise the control type picks the rule for
            // when a value becomes a filter, and a control type other than these three adds
            // nothing.
            if (ValidationHelper.IsNullOrEmpty(columnName))
                return;
            switch (controlType)
            {
                case ControlType.TextBox:
                    this.AddWhere_TextBox(columnName, value, queryOperator, pattern);
                    break;
                case ControlType.DropDownList:
                    this.AddWhere_DDL(columnName, value, queryOperator, ignoreValue);
                    break;
                case ControlType.CheckBox:
                    this.AddWhere_CheckBox(columnName, value, queryOperator, selected);
                    break;
            }
        }

        /// <summary>
        /// 添加一筛选项[查询控件为TextBox]
        /// </summary>
        private void AddWhere_TextBox(string columnName, object value, QueryOperator queryOperator, string pattern)
        {
            // An empty text-box value adds no condition and no parameter.
            if (ValidationHelper.IsNullOrEmpty(value))
                return;
            string pValueName = GetParamName(columnName);
            // A dotted name such as t.Col is written as-is so the table prefix stays valid, while
            // a plain name is written as [Col].
            if (columnName.IndexOf('.') >= 0)
            {
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), pValueName);
            }
            else
            {
                SqlWhere.Append(" and ( [{0}] {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), pValueName);
            }
            // For Like with a pattern holding {0}, the pattern's single quotes are removed and the
            // value takes the place of {0}. Pattern %{0}% with value ab binds the parameter to
            // %ab%. Without {0}, the raw value is bound.
            if (queryOperator == QueryOperator.Like && !string.IsNullOrEmpty(pattern) && pattern.IndexOf("{0}") != -1)
            {
                pattern = pattern.Replace("'", "");
                pattern = pattern.Replace("{0}", value.ToString());
                value = pattern;
            }
            this.AddInParam(pValueName, value);
        }

        /// <summary>
        /// 添加一筛选项[查询控件为DropDownList]
        /// </summary>
        private void AddWhere_DDL(string columnName, object value, QueryOperator queryOperator, string ignoreValue)
        {
            // A null value, or one equal to ignoreValue after trimming and ignoring case, adds
            // nothing.
            if (value == null || value.ToString().Trim().ToUpper() == ignoreValue.Trim().ToUpper())
                return;
            string pValueName = GetParamName(columnName);
            // An empty value that got past that check filters for rows where the column is an
            // empty string or null, and binds no parameter.
            if (ValidationHelper.IsNullOrEmpty(value))
            {
                if (columnName.IndexOf('.') >= 0)
                {
                    SqlWhere.Append(" and ( {0}='' or {0} is null ) ", columnName);
                }
                else
                {
                    SqlWhere.Append(" and ( [{0}]='' or {0} is null ) ", columnName);
                }
                return;
            }
            // Any other value compares the column to a parameter using the chosen operator.
            if (columnName.IndexOf('.') >= 0)
            {
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), pValueName);
            }
            else
            {
                SqlWhere.Append(" and ( [{0}] {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), pValueName);
            }
            this.AddInParam(pValueName, value);
        }

        /// <summary>
        /// 添加一筛选项[查询控件为CheckBox]
        /// </summary>
        private void AddWhere_CheckBox(string columnName, object value, QueryOperator queryOperator, bool selected)
        {
            // Only a selected check box adds a condition, and its value is bound as given, even
            // when empty.
            if (!selected)
                return;
            string pValueName = GetParamName(columnName);
            if (columnName.IndexOf('.') >= 0)
            {
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), pValueName);
            }
            else
            {
                SqlWhere.Append(" and ( [{0}] {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), pValueName);
            }
            this.AddInParam(pValueName, value);
        }

        /// <summary>
        /// 添加日期筛选条件
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="beginDate">开始（参照用户输入，不做修改）</param>
        /// <param name="endDate">结束（参照用户输入，不做修改）</param>
        public override void AddDate(string columnName, string beginDate, string endDate)
        {
            // Nothing is added without a column name, or when both dates are empty.
            if (ValidationHelper.IsNullOrEmpty(columnName))
                return;
            if (ValidationHelper.IsNullOrEmpty(beginDate) && ValidationHelper.IsNullOrEmpty(endDate))
                return;
            if (!ValidationHelper.IsNullOrEmpty(beginDate) && !ValidationHelper.IsNullOrEmpty(endDate))
            {
                #region 两个日期都不为空
                DateTime bd = ConvertHelper.ToDateTime(beginDate);
                DateTime ed = ConvertHelper.ToDateTime(endDate);
                // Reversed dates are swapped so that the earlier one becomes the start.
                if (bd > ed)
                {
                    ed = ConvertHelper.ToDateTime(beginDate);
                    bd = ConvertHelper.ToDateTime(endDate);
                }
                this.AddWhereByTextBox(columnName, ConvertHelper.ToString(bd), QueryOperator.GreaterEqual);
                // The length of the trimmed endDate text picks the end rule. A date-only
                // yyyy-MM-dd string has 10 characters and yields "< end day plus one", so the
                // whole end day is included. A yyyy-MM-dd HH:mm:ss string has 19 characters and is
                // bound with <=. The test reads the endDate argument even after a swap.
                if (endDate.Trim().Length > 15)  //带时分秒
                {
                    this.AddWhereByTextBox(columnName, ConvertHelper.ToString(ed), QueryOperator.LessEqual);
                }
                else
                {
                    this.AddWhereByTextBox(columnName, ed.AddDays(1).ToString(), QueryOperator.Less);
                }
                #endregion
            }
            else if (!ValidationHelper.IsNullOrEmpty(beginDate) && ValidationHelper.IsNullOrEmpty(endDate))
            {
                // With only a start date, its text is bound unchanged with >=.
                AddWhereByTextBox(columnName, beginDate, QueryOperator.GreaterEqual);
            }
            else if (ValidationHelper.IsNullOrEmpty(beginDate) && !ValidationHelper.IsNullOrEmpty(endDate))
            {
                // With only an end date, the same length rule chooses between <= and "< next day".
                if (endDate.Trim().Length > 15)  //带时分秒
                {
                    this.AddWhereByTextBox(columnName, endDate, QueryOperator.LessEqual);
                }
                else
                {
                    this.AddWhereByTextBox(columnName, ConvertHelper.ToDateTime(endDate).AddDays(1).ToString(), QueryOperator.Less);
                }
            }
        }

        /// <summary>
        /// 添加日期分段式筛选条件
        /// </summary>
        /// <param name="beginDateColumnName">开始日期列名</param>
        /// <param name="endDateColumnName">结束日期列名</param>
        /// <param name="beginDate">开始（参照用户输入，不做修改）</param>
        /// <param name="endDate">结束（参照用户输入，不做修改）</param>
        public override void AddDateSegment(string beginDateColumnName, string endDateColumnName, string beginDate, string endDate)
        {
            // Each row holds a period between two columns. Nothing is added without both column
            // names, or when neither date is given.
            if (ValidationHelper.IsNullOrEmpty(beginDateColumnName) || ValidationHelper.IsNullOrEmpty(endDateColumnName)
                || (ValidationHelper.IsNullOrEmpty(beginDate) && ValidationHelper.IsNullOrEmpty(endDate)))
            {
                return;
            }
            // With only a start date, rows whose period ends on or after it match.
            if (ValidationHelper.IsNullOrEmpty(endDate))
            {
                this.AddWhereByTextBox(endDateColumnName, beginDate, QueryOperator.GreaterEqual);
            }
            // With only an end date, rows whose period starts on or before it match.
            if (ValidationHelper.IsNullOrEmpty(beginDate))
            {
                this.AddWhereByTextBox(beginDateColumnName, endDate, QueryOperator.LessEqual);
            }
            if (!ValidationHelper.IsNullOrEmpty(beginDate) && !ValidationHelper.IsNullOrEmpty(endDate))
            {
                #region 两个日期都不为空
                // If the start date is after the end date, only the condition "period starts on or
                // before endDate" is kept, and the method returns.
                if (ConvertHelper.ToDateTime(beginDate) > ConvertHelper.ToDateTime(endDate))
                {
                    this.AddWhereByTextBox(beginDateColumnName, endDate, QueryOperator.LessEqual);
                    return;
                }
                // Otherwise three alternatives are joined with or: the period contains the start
                // date, the period contains the end date, or the period lies strictly inside the
                // range.
                string db = GetParamName(beginDateColumnName);
                string de = GetParamName(endDateColumnName);
                StringHelper strHelper = new StringHelper();
                if (beginDateColumnName.IndexOf('.') >= 0)
                {
                    strHelper.Append("( {0} <= {1}{2}", beginDateColumnName, this.GetParameterPrefix(), db);
                    strHelper.Append(" and {0} >= {1}{2} )", endDateColumnName, this.GetParameterPrefix(), db);
                    strHelper.Append(" or ( {0} <= {1}{2} ", beginDateColumnName, this.GetParameterPrefix(), de);
                    strHelper.Append(" and {0} >= {1}{2} )", endDateColumnName, this.GetParameterPrefix(), de);
                    strHelper.Append(" or ( {0} > {1}{2} ", beginDateColumnName, this.GetParameterPrefix(), db);
                    strHelper.Append(" and {0} < {1}{2} )", endDateColumnName, this.GetParameterPrefix(), de);
                }
                else
                {
                    strHelper.Append("( [{0}] <= {1}{2}", beginDateColumnName, this.GetParameterPrefix(), db);
                    strHelper.Append(" and [{0}] >= {1}{2} )", endDateColumnName, this.GetParameterPrefix(), db);
                    strHelper.Append(" or ( [{0}] <= {1}{2} ", beginDateColumnName, this.GetParameterPrefix(), de);
                    strHelper.Append(" and [{0}] >= {1}{2} )", endDateColumnName, this.GetParameterPrefix(), de);
                    strHelper.Append(" or ( [{0}] > {1}{2} ", beginDateColumnName, this.GetParameterPrefix(), db);
                    strHelper.Append(" and [{0}] < {1}{2} )", endDateColumnName, this.GetParameterPrefix(), de);
                }
                // The whole or-expression goes to AddFilter as one filter, and both dates are then
                // bound as string parameters.
                this.AddFilter(strHelper.ToString());
                this.AddInParam(db, System.Data.DbType.String, beginDate);
                this.AddInParam(de, System.Data.DbType.String, endDate);
                #endregion
            }
        }

        /// <summary>
        /// 添加数字段筛选条件
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public override void AddNumberSegment(string columnName, string min, string max)
        {
            // Nothing is added without a column name, or when both bounds are empty.
            if (ValidationHelper.IsNullOrEmpty(columnName))
                return;
            if (ValidationHelper.IsNullOrEmpty(min) && ValidationHelper.IsNullOrEmpty(max))
                return;
            if (!ValidationHelper.IsNullOrEmpty(min) && !ValidationHelper.IsNullOrEmpty(max))
            {
                #region 最小值、最大值都不为空
                decimal sd = ConvertHelper.ToDecimal(min);
                decimal ed = ConvertHelper.ToDecimal(max);
                // Reversed bounds are swapped, so min 10 and max 5 give >= 5 and <= 10.
                if (sd > ed)
                {
                    ed = ConvertHelper.ToDecimal(min);
                    sd = ConvertHelper.ToDecimal(max);
                }
                this.AddWhereByTextBox(columnName, ConvertHelper.ToString(sd, true), QueryOperator.GreaterEqual);
                this.AddWhereByTextBox(columnName, ConvertHelper.ToString(ed, true), QueryOperator.LessEqual);
                #endregion
            }
            else if (!ValidationHelper.IsNullOrEmpty(min) && ValidationHelper.IsNullOrEmpty(max))
            {
                // A single bound is bound as its raw text, without decimal conversion.
                this.AddWhereByTextBox(columnName, min, QueryOperator.GreaterEqual);
            }
            else if (ValidationHelper.IsNullOrEmpty(min) && !ValidationHelper.IsNullOrEmpty(max))
            {
                this.AddWhereByTextBox(columnName, max, QueryOperator.LessEqual);
            }
        }

        /// <summary>
        /// 全字查询
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="value">要查询的值</param>
        public override void AddFullTextByContains(string columnName, string value)
        {
            // Quotes are stripped and whitespace runs split the terms. "a  b" gives two Contains
            // conditions, each on its own parameter. This needs a full-text index on the column.
            value = value.Trim().Replace("'", "").Replace("\"", "");
            value = RegexHelper.Replace(value, @"(\s)+", "|");
            // If nothing is left after stripping, the split yields no terms and no condition is
            // added.
            string[] valueArr = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < valueArr.Length; i++)
            {
                string pName = GetParamName(columnName);
                if (columnName.IndexOf('.') >= 0)
                {
                    SqlWhere.Append(" and Contains( {0}, {1}{2} )", columnName, GetParameterPrefix(), pName);
                }
                else
                {
                    SqlWhere.Append(" and Contains( [{0}], {1}{2} )", columnName, GetParameterPrefix(), pName);
                }
                this.AddInParam(pName, System.Data.DbType.String, valueArr[i]);
            }
        }
        #endregion
        #region 分页1
        /// <summary>
        /// 创建分页SQL
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        protected override string CreatePagerSql(int pageIndex)
        {
            // Appends the paging statement to Sql and returns the whole builder text.
            CreateSqlByRowNumber(pageIndex);
            return Sql.ToString();
        }

        private void CreateSqlByRowNumber(int pageIndex)
        {
            // A trailing comma in the column list is removed before the list goes into the select.
            if (ConvertHelper.ToString(SqlColumnNames).EndsWith(","))
            {
                SqlColumnNames = StringHelper.RemoveLastComma(SqlColumnNames);
            }
            // Page bounds are 1-based row numbers: pageIndex 3 with PageSize1 20 gives rows 41
            // through 60.
            int min = (pageIndex - 1) * PageSize1 + 1;
            int max = pageIndex * PageSize1;

            Sql.Append("with temp as ( ");
            // An empty column list selects all columns.
            SqlColumnNames = string.IsNullOrEmpty(SqlColumnNames) ? "*" : SqlColumnNames;
            // Rows are numbered in SqlSortColumnNames order. ROW_NUMBER needs an ORDER BY, so that
            // value must not be empty.
            Sql.Append("select {0}, row_number() over( order by {1} ) as 序号 ", SqlColumnNames, SqlSortColumnNames);
            Sql.Append("from {0} ", TableNames);
            if (SqlWhere.Length > 0)
            {
                // Each SqlWhere fragment begins with " and", so 1=1 gives them a leading term.
                Sql.Append("where 1=1 {0} ", SqlWhere.ToString());
            }
            if (!ValidationHelper.IsNullOrEmpty(SqlGroup))
            {
                // Grouping happens inside the common table expression, so the numbering counts
                // groups rather than raw rows.
                Sql.Append("group by {0} ", SqlGroup);
            }
            Sql.Append(") ");
            // The outer query keeps only rows numbered min to max, in numbering order, and the
            // result includes the 序号 column.
            Sql.Append(" select * from temp where 序号 between {0} and {1} order by 序号 asc ", min, max);
        }
        #endregion
        #endregion

        #endregion
    }
}
