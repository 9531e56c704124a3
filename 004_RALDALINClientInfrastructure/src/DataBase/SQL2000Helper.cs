/*
 * Implements the SQL Server side of DbHelper: catalog queries that list databases, tables, views
 * and columns, filter builders that turn form input into SQL fragments with bound parameters, and
 * the text of a paged select. Metadata methods build a StringHelper query, register any parameters
 * through AddInParam first, and then run it through GetSafeReader, GetDataTable or HasData. Filter
 * methods append " and ( ... )" fragments to SqlWhere, or pass them to AddFilter, and add one
 * parameter per placeholder. CreatePagerSql then joins SqlWhere, SqlGroup and SqlSortColumnNames
 * into Sql, so every filter has to be added before the page query is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Struct;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// SQL2000数据帮助类
    /// </summary>
    [Serializable]
    public class SQL2000Helper : DbHelper
    {
        /// <summary>
        /// 无参数构造函数
        /// </summary>
        public SQL2000Helper()
        {

        }

        /// <summary>
        /// 构造函数，设置连接字符串
        /// </summary>
        /// <param name="conStr">连接字符串</param>
        public SQL2000Helper(string conStr)
        {
            // Only stores the string. The provider factory comes from CreateProviderFactory, not
            // from anything in the string.
            this.ConStr = conStr;
        }

        /// <summary>
        /// 获取参数前缀
        /// </summary>
        /// <returns>"@"</returns>
        public override string GetParameterPrefix()
        {
            // Every placeholder the filter builders write is this prefix followed by the name from
            // GetParamName, for example "@" + name, and it must match how AddInParam names the
            // bound parameter.
            return "@";
        }

        /// <summary>
        /// 创建数据工厂类
        /// </summary>
        /// <returns>名称为 System.Data.SqlClient.SqlClientFactory的工厂类</returns>
        protected override DbProviderFactory CreateProviderFactory()
        {
            // Resolves the SqlClient factory by its invariant name through DbProviderFactories, so
            // the base class creates SqlConnection and SqlCommand objects from it.
            return DbProviderFactories.GetFactory("System.Data.SqlClient");
        }

        /// <summary>
        /// 获取数据库名称列表
        /// </summary>
        /// <returns>返回数据库名称列表</returns>
        public override string[] GetDatabaseList()
        {
            List<string> dbList = new List<string>();
            StringHelper sqlHelper = new StringHelper();
            // sys.databases lists every database on the server, sorted here by name.
            // GetDatabaseNames reads the same view without the ordering.
            sqlHelper.Append("select [name] from sys.databases order by [name]");
            // The using block disposes the reader even if a read throws, so the names collected so
            // far are discarded and nothing is returned.
            using (SafeDataReader sdr = GetSafeReader(sqlHelper))
            {
                while (sdr.Read())
                {
                    dbList.Add(sdr.GetString("name"));
                }
            }
            return dbList.ToArray();
        }

        /// <summary>
        /// 获取数据表名称集合
        /// </summary>
        /// <returns>返回数据表名称集合</returns>
        public override string[] GetTableList()
        {
            List<string> tableList = new List<string>();
            StringHelper sqlHelper = new StringHelper();
            // In sys.objects, type 'U' marks user tables. System tables and views are left out.
            sqlHelper.Append("select [name] from sys.objects where type='U' order by [name]");
            using (SafeDataReader sdr = GetSafeReader(sqlHelper))
            {
                while (sdr.Read())
                {
                    tableList.Add(sdr.GetString("name"));
                }
            }
            return tableList.ToArray();
        }

        /// <summary>
        /// 获取视图名称列表
        /// </summary>
        /// <returns>返回视图名称集合</returns>
        public override string[] GetViewList()
        {
            List<string> viewList = new List<string>();
            StringHelper sqlHelper = new StringHelper();
            // Type 'V' marks views. The query has the same shape as GetTableList, so the two lists
            // can be shown side by side.
            sqlHelper.Append("select [name] from sys.objects where type='V' order by [name]");
            using (SafeDataReader sdr = GetSafeReader(sqlHelper))
            {
                while (sdr.Read())
                {
                    viewList.Add(sdr.GetString("name"));
                }
            }
            return viewList.ToArray();
        }

        /// <summary>
        /// 获取列信息
        /// </summary>
        /// <param name="tableName">数据表名称</param>
        /// <returns></returns>
        public override ColumnInfo[] GetColumnInfos(string tableName)
        {
            List<ColumnInfo> colList = new List<ColumnInfo>();

            StringHelper sqlHelper = new StringHelper();
            // The batch first resolves the name to an object_id for either a table or a view. If
            // nothing matches, @object_id stays NULL, the final where matches no column, and the
            // method returns an empty array.
            sqlHelper.Append(" declare @object_id int;");
            sqlHelper.Append(" select @object_id=[object_id] from sys.objects");
            sqlHelper.Append(" where [name]=@name and (type='v' or type='u' );");
            // The column aliases must match the names read back below. Renaming one on either side
            // breaks the mapping.
            sqlHelper.Append(" select a.column_id ColumnID,a.[name] ColumnName,b.[name] ColumnType,");
            // max_length is SQL Server's storage length in bytes, so an nvarchar(50) column
            // reports 100 and a (max) column reports -1.
            sqlHelper.Append(" a.max_length ColumnLength,a.[precision] ColumnPrecision,");
            sqlHelper.Append(" a.scale ColumnScale,a.is_nullable AllowNull,");
            sqlHelper.Append(" a.is_identity IsIdentity,c.definition DefaultValue,");
            sqlHelper.Append(" isnull(d.is_primary_key,0) IsPK,f.[value] Comment ");
            sqlHelper.Append(" from sys.columns a");
            // Joining on user_type_id rather than system_type_id gives the declared type name,
            // including user-defined alias types.
            sqlHelper.Append(" left join sys.types b on a.user_type_id=b.user_type_id");
            sqlHelper.Append(" left join sys.default_constraints  c on a.default_object_id=c.[object_id]");
            // IsPK comes from the primary key index that holds this column, if any. A column with no index row
            // gets NULL here, which is turned into 0 by isnull in the select list.
            sqlHelper.Append(" left join sys.indexes d on d.[object_id]=@object_id and d.is_primary_key=1 and d.index_id in (");
            sqlHelper.Append("	select e.index_id from sys.index_columns e");
            sqlHelper.Append("	where e.[object_id]=@object_id and e.column_id=a.column_id");
            sqlHelper.Append(" )");
            // Extended properties are matched on the table id (major_id) and the column id
            // (minor_id), so only column-level descriptions end up in Comment.
            sqlHelper.Append(" left join sys.extended_properties f on f.major_id=a.[object_id]");
            sqlHelper.Append(" and f.minor_id=a.column_id");
            sqlHelper.Append(" where a.[object_id] = @object_id");
            // Sorting by column_id returns the columns in their declared order.
            sqlHelper.Append(" order by column_id");

            // The name is bound as the @name parameter used in the first select, not spliced into
            // the SQL. It must be registered before GetSafeReader runs the batch.
            this.AddInParam("name", DbType.String, tableName);
            using (SafeDataReader sdr = GetSafeReader(sqlHelper))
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
                    // Line breaks are removed so a multi-line description fits on one line.
                    col.Comment = sdr.GetString("Comment").Replace("\r\n", "");
                    // SQL Server stores default definitions wrapped in parentheses, and string
                    // defaults also in quotes. For example, "((0))" becomes "0" and "('abc')"
                    // becomes "abc". Parentheses and quotes inside the value are stripped as well,
                    // so "(getdate())" becomes "getdate".
                    col.DefaultValue = sdr.GetString("DefaultValue").Replace("(", "").Replace(")", "").Replace("'", "");
                    col.IsIdentity = sdr.GetBoolean("IsIdentity");
                    col.IsPK = sdr.GetBoolean("IsPK");
                    colList.Add(col);
                }
            }
            return colList.ToArray();
        }

        /// <summary>
        /// 判睬是否存在指定的数据库
        /// </summary>
        /// <param name="databaseName">数据库名称</param>
        /// <returns>true存在，false不存在</returns>
        public override bool HasDataBase(string databaseName)
        {
            StringHelper sqlHelper = new StringHelper();
            sqlHelper.Append("select name from sys.databases where name = @databaseName;");
            // The parameter must be added before HasData executes the query. The result depends
            // only on whether the query returns a row.
            this.AddInParam("databaseName", DbType.String, databaseName);
            return this.HasData(sqlHelper);
        }

        /// <summary>
        /// 数据库创建，如果没有，就创建一个
        /// </summary>
        /// <param name="databaseName">数据库名</param>
        public override void CreateDataBase(string databaseName)
        {
            // Skips creation when a database with this name already exists, so repeated calls are
            // harmless.
            if (!this.HasDataBase(databaseName))
            {
                StringHelper sqlHelper = new StringHelper();
                // DDL cannot take the database name as a parameter, so the name goes inside square
                // brackets with each "]" doubled. For example, a]b becomes [a]]b]. A null name
                // becomes an empty string.
                sqlHelper.Append("create database [{0}]", (databaseName ?? "").Replace("]", "]]"));
                ExecSQL(sqlHelper);
            }
        }

        /// <summary>
        /// 返回数据库中的名称集合
        /// </summary>
        /// <returns></returns>
        public override string[] GetDatabaseNames()
        {
            StringHelper sqlHelper = new StringHelper();
            sqlHelper.Append("select name from sys.databases ");
            List<string> list = new List<string>();
            // Reads the first column of every row through a DataTable. Unlike GetDatabaseList, the
            // order is whatever the server returns.
            foreach (DataRow dr in this.GetDataTable(sqlHelper).Rows)
            {
                list.Add(dr[0].ToString());
            }
            return list.ToArray();
        }

        /// <summary>
        /// 许判是否存在制定的数据库表
        /// </summary>
        /// <param name="tableName">数据库表名</param>
        /// <returns>true存在，false不存在</returns>
        public override bool HasTable(string tableName)
        {
            StringHelper sqlHelper = new StringHelper();
            // Matches user tables only (type 'U'), so a view with the same name gives false.
            sqlHelper.Append(@"select * from  sys.objects where  name = @tableName and type = 'U'");
            this.AddInParam("tableName", DbType.String, tableName);
            return this.HasData(sqlHelper);
        }

        /// <summary>
        /// 添加Where查询条件
        /// </summary>
        /// <param name="columnName">字段名：支持table.column</param>
        /// <param name="value">字段值，不要加单引号</param>
        /// <param name="queryOperator">查询操作符</param>
        /// <param name="pattern">匹配模式</param>
        /// <param name="ignoreValue">忽略值</param>
        /// <param name="selected">选中</param>
        /// <param name="controlType">控件类型</param>
        /// <remarks>
        /// GridView、Repeater等数据绑定控件，可以用此方法添加列查询
        /// </remarks>
        internal override void AddWhere(string columnName, object value, QueryOperator queryOperator, string pattern, string ignoreValue, bool selected, ControlType controlType)
        {
            // An empty column name adds no condition and no parameter.
            if (ValidationHelper.IsNullOrEmpty(columnName))
            {
                return;
            }
            // Control types other than the three handled here are ignored and leave SqlWhere
            // unchanged.
            switch (controlType)
            {
                case ControlType.TextBox://文本框
                    this.AddWhere_TextBox(columnName, value, queryOperator, pattern);
                    break;
                case ControlType.DropDownList://下拉框
                    this.AddWhere_DDL(columnName, value, queryOperator, ignoreValue);
                    break;
                case ControlType.CheckBox://复选框
                    this.AddWhere_CheckBox(columnName, value, queryOperator, selected);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 文本框查询控件
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        /// <param name="queryOperator"></param>
        /// <param name="pattern"></param>
        private void AddWhere_TextBox(string columnName, object value, QueryOperator queryOperator, string pattern)
        {
            //如果为空，就忽略
            if (ValidationHelper.IsNullOrEmpty(value))
            {
                return;
            }
            // GetParamName produces the parameter name from the column name, and the same name is
            // used both in the fragment and in AddInParam below.
            string paramName = GetParamName(columnName);
            // A name containing a dot, such as t.col, is written as given so the table prefix
            // still works. A plain name is wrapped in brackets.
            if (columnName.IndexOf('.') >= 0)
            {
                this.SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }
            else
            {
                this.SqlWhere.Append(" and ( [{0}] {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }
            if (queryOperator == QueryOperator.Like)
            {
                // A pattern such as "%{0}%" with the value abc binds "%abc%". Quotes are removed
                // from the pattern first. Without a {0} the value is bound unchanged.
                if (!string.IsNullOrEmpty(pattern) && pattern.IndexOf("{0}") != -1)
                {
                    pattern = pattern.Replace("'", "");
                    pattern = pattern.Replace("{0}", value.ToString());
                    value = pattern;
                }
            }
            this.AddInParam(paramName, value);
        }

        /// <summary>
        /// 下拉框查询控件
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        /// <param name="queryOperator"></param>
        /// <param name="ignoreValue"></param>
        private void AddWhere_DDL(string columnName, object value, QueryOperator queryOperator, string ignoreValue)
        {
            // No filter is added when the value is null or equals ignoreValue after trimming both
            // and ignoring case. For example, a value of " all " matches an ignoreValue of "ALL",
            // and the condition is dropped.
            if (value == null || value.ToString().Trim().ToUpper() == ignoreValue.Trim().ToUpper())
            {
                return;
            }
            string paramName = GetParamName(columnName);
            // An empty selection that is not the ignore value matches rows where the column is
            // empty or NULL. This branch adds no parameter.
            if (ValidationHelper.IsNullOrEmpty(value))
            {
                if (columnName.IndexOf('.') >= 0)
                {
                    this.SqlWhere.Append(" and ( {0}='' or {0} is null ) ", columnName);
                }
                else
                {
                    this.SqlWhere.Append(" and ( [{0}]='' or {0} is null ) ", columnName);
                }
            }
            else
            {
                if (columnName.IndexOf('.') >= 0)
                {
                    this.SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
                }
                else
                {
                    this.SqlWhere.Append(" and ( [{0}] {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
                }
                this.AddInParam(paramName, value);
            }
        }

        /// <summary>
        /// 复选框查询控件
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        /// <param name="queryOperator"></param>
        /// <param name="selected"></param>
        private void AddWhere_CheckBox(string columnName, object value, QueryOperator queryOperator, bool selected)
        {
            // An unticked box adds nothing. A ticked box compares the column with value using the
            // given operator.
            if (!selected)
            {
                return;
            }
            string paramName = GetParamName(columnName);
            if (columnName.IndexOf('.') >= 0)
            {
                this.SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }
            else
            {
                this.SqlWhere.Append(" and ( [{0}] {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }
            this.AddInParam(paramName, value);
        }

        /// <summary>
        /// 添加日期查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="beginDate">起始日期</param>
        /// <param name="endDate">截至日期</param>
        public override void AddDate(string columnName, string beginDate, string endDate)
        {
            // Nothing is added without a column name or without at least one bound.
            if (ValidationHelper.IsNullOrEmpty(columnName) || (ValidationHelper.IsNullOrEmpty(beginDate) && ValidationHelper.IsNullOrEmpty(endDate)))
            {
                return;
            }
            if (!ValidationHelper.IsNullOrEmpty(beginDate) && !ValidationHelper.IsNullOrEmpty(endDate))
            {
                DateTime beginDateTime = ConvertHelper.ToDateTime(beginDate);
                DateTime endDateTime = ConvertHelper.ToDateTime(endDate);
                // When the bounds are reversed, both strings are parsed again into the opposite
                // variables, so the range always runs from the earlier to the later value.
                if (beginDateTime > endDateTime)//交换值
                {
                    endDateTime = ConvertHelper.ToDateTime(beginDate);
                    beginDateTime = ConvertHelper.ToDateTime(endDate);
                }
                this.AddWhereByTextBox(columnName, ConvertHelper.ToString(beginDateTime), QueryOperator.GreaterEqual);
                // The length test tells a date-only string from one with a time. A yyyy-MM-dd
                // value has 10 characters, while yyyy-MM-dd HH:mm:ss has 19. A date-only end
                // becomes "less than the next day", so rows at any time on the end date still
                // match.
                if (endDate.Trim().Length > 15)//精确到时分秒
                {
                    this.AddWhereByTextBox(columnName, ConvertHelper.ToString(endDateTime), QueryOperator.LessEqual);//时间信息可能存括时间部分，用小于等于
                }
                else
                {
                    this.AddWhereByTextBox(columnName, endDateTime.AddDays(1).ToString(), QueryOperator.Less);//仅精确到年月日时，用小于
                }
            }
            else if (!ValidationHelper.IsNullOrEmpty(beginDate) && ValidationHelper.IsNullOrEmpty(endDate))
            {
                // With one bound only, the original string is passed on as given, without parsing
                // or reformatting.
                this.AddWhereByTextBox(columnName, beginDate, QueryOperator.GreaterEqual);
            }
            else if (ValidationHelper.IsNullOrEmpty(beginDate) && !ValidationHelper.IsNullOrEmpty(endDate))
            {
                if (endDate.Trim().Length > 15)//精确到时分秒
                {
                    this.AddWhereByTextBox(columnName, endDate, QueryOperator.LessEqual);//时间信息可能存括时间部分，用小于等于
                }
                else
                {
                    // A date-only end bound is parsed and moved forward one day with a strict
                    // less-than, as in the two-bound case above.
                    this.AddWhereByTextBox(columnName, ConvertHelper.ToDateTime(endDate).AddDays(1).ToString(), QueryOperator.Less);//仅精确到年月日时，用小于
                }
            }
        }

        /// <summary>
        /// 添加日期段查询条件
        /// </summary>
        public override void AddDateSegment(string beginDateColumnName, string endDateColumnName, string beginDate, string endDate)
        {
            // Both column names are needed, because the filter compares each record's own start
            // and end columns with the searched range.
            if (ValidationHelper.IsNullOrEmpty(beginDateColumnName) || ValidationHelper.IsNullOrEmpty(endDateColumnName))
            {
                return;
            }
            if (ValidationHelper.IsNullOrEmpty(beginDate) && ValidationHelper.IsNullOrEmpty(endDate))
            {
                return;
            }
            // With only a start given, the filter keeps records whose end column is on or after
            // it, meaning records still open at that time.
            if (ValidationHelper.IsNullOrEmpty(endDate))
            {
                this.AddWhereByTextBox(endDateColumnName, beginDate, QueryOperator.GreaterEqual);
            }
            // With only an end given, the filter keeps records whose start column is on or before
            // it.
            if (ValidationHelper.IsNullOrEmpty(beginDate))
            {
                this.AddWhereByTextBox(beginDateColumnName, endDate, QueryOperator.LessEqual);
            }
            if (!ValidationHelper.IsNullOrEmpty(beginDate) && !ValidationHelper.IsNullOrEmpty(endDate))
            {
                // When the start is later than the end, only the start column is compared against
                // endDate, and the overlap test below is skipped.
                if (ConvertHelper.ToDateTime(beginDate) > ConvertHelper.ToDateTime(endDate))
                {
                    this.AddWhereByTextBox(beginDateColumnName, endDate, QueryOperator.LessEqual);
                    return;
                }

                string beginDateParam = GetParamName(beginDateColumnName);
                string endDateParam = GetParamName(endDateColumnName);

                StringHelper sb = new StringHelper();
                if (beginDateColumnName.IndexOf('.') >= 0)
                {
                    // The three OR'd groups describe overlap. Group one is a record spanning the
                    // searched start, group two is a record spanning the searched end, and group
                    // three is a record lying strictly inside the range. For example, a record
                    // running from day 5 to day 8 matches a search from day 1 to day 10 through
                    // group three only.
                    sb.Append("( {0} <= {1}{2}", beginDateColumnName, GetParameterPrefix(), beginDateParam);
                    sb.Append(" and {0} >= {1}{2} )", endDateColumnName, GetParameterPrefix(), beginDateParam);

                    sb.Append(" or ( {0} <= {1}{2} ", beginDateColumnName, GetParameterPrefix(), endDateParam);
                    sb.Append(" and {0} >= {1}{2} )", endDateColumnName, GetParameterPrefix(), endDateParam);

                    sb.Append(" or ( {0} > {1}{2} ", beginDateColumnName, GetParameterPrefix(), beginDateParam);
                    sb.Append(" and {0} < {1}{2} )", endDateColumnName, GetParameterPrefix(), endDateParam);

                }
                else
                {
                    sb.Append("( [{0}] <= {1}{2}", beginDateColumnName, GetParameterPrefix(), beginDateParam);
                    sb.Append(" and [{0}] >= {1}{2} )", endDateColumnName, GetParameterPrefix(), beginDateParam);

                    sb.Append(" or ( [{0}] <= {1}{2} ", beginDateColumnName, GetParameterPrefix(), endDateParam);
                    sb.Append(" and [{0}] >= {1}{2} )", endDateColumnName, GetParameterPrefix(), endDateParam);

                    sb.Append(" or ( [{0}] > {1}{2} ", beginDateColumnName, GetParameterPrefix(), beginDateParam);
                    sb.Append(" and [{0}] < {1}{2} )", endDateColumnName, GetParameterPrefix(), endDateParam);
                }
                // The whole overlap expression is passed as one unit to AddFilter instead of being
                // appended to SqlWhere directly. Both bounds are then bound as strings under the
                // names used in the fragment.
                this.AddFilter(sb.ToString());
                this.AddInParam(beginDateParam, DbType.String, beginDate);
                this.AddInParam(endDateParam, DbType.String, endDate);
            }
        }

        /// <summary>
        /// 添加数字段查询条件
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public override void AddNumberSegment(string columnName, string min, string max)
        {
            if (ValidationHelper.IsNullOrEmpty(columnName) || (ValidationHelper.IsNullOrEmpty(min) && ValidationHelper.IsNullOrEmpty(max)))
            {
                return;
            }
            if (!ValidationHelper.IsNullOrEmpty(min) && !ValidationHelper.IsNullOrEmpty(max))
            {
                decimal minValue = ConvertHelper.ToDecimal(min);
                decimal maxValue = ConvertHelper.ToDecimal(max);
                // Reversed bounds are swapped by parsing again, so min 10 and max 3 become the
                // range 3 to 10.
                if (minValue > maxValue)
                {
                    maxValue = ConvertHelper.ToDecimal(min);
                    minValue = ConvertHelper.ToDecimal(max);
                }

                // Both bounds are formatted back to strings with ConvertHelper.ToString and added
                // as separate >= and <= conditions through AddWhereByTextBox.
                this.AddWhereByTextBox(columnName, ConvertHelper.ToString(minValue, true), QueryOperator.GreaterEqual);
                this.AddWhereByTextBox(columnName, ConvertHelper.ToString(maxValue, true), QueryOperator.LessEqual);
            }
            else if (!ValidationHelper.IsNullOrEmpty(min) && ValidationHelper.IsNullOrEmpty(max))
            {
                // A single bound is passed as the raw input string, without decimal parsing.
                this.AddWhereByTextBox(columnName, min, QueryOperator.GreaterEqual);
            }
            else if (ValidationHelper.IsNullOrEmpty(min) && !ValidationHelper.IsNullOrEmpty(max))
            {
                this.AddWhereByTextBox(columnName, max, QueryOperator.LessEqual);
            }
        }

        /// <summary>
        /// 添加SQLServer全文匹配查询
        /// </summary>
        /// <param name="columnName">字段名</param>
        /// <param name="value">查询值 "word1" or "word2"</param>
        public override void AddFullTextByContains(string columnName, string value)
        {
            // Both quote characters are removed so they cannot break the CONTAINS search
            // condition. Each run of whitespace is then turned into one "|" so the input splits
            // into words. For example, "red  blue" becomes "red|blue".
            value = value.Trim().Replace("'", "").Replace("\"", "");
            value = RegexHelper.Replace(value, @"(\s)+", "|");
            string[] values = value.Split('|');
            // Each word gets its own CONTAINS test joined by "and", so a row must match every
            // word. The parameters are named p0, p1 and so on by position.
            for (int i = 0; i < values.Length; i++)
            {
                if (columnName.IndexOf('.') >= 0)
                {
                    this.SqlWhere.Append(" and Contains( {0}, @p{1} )", columnName, i);
                }
                else
                {
                    this.SqlWhere.Append(" and Contains( [{0}], @p{1} )", columnName, i);
                }
                this.AddInParam("p" + i, DbType.String, values[i]);
            }
        }

        /// <summary>
        /// 通过row_number创建SQL语句
        /// </summary>
        /// <returns></returns>
        protected override string CreatePagerSql(int pageIndex)
        {
            // The paging text is appended to Sql by CreateSqlByRowNumber, and the whole builder is
            // then returned as a string.
            this.CreateSqlByRowNumber(pageIndex);
            return Sql.ToString();
        }

        /// <summary>
        /// 通过SQL99标准的SQL语句
        /// </summary>
        /// <returns></returns>
        private void CreateSqlByRowNumber(int pageIndex)
        {
            // A trailing comma left in the column list is removed. An empty list falls back to
            // "*".
            if (ConvertHelper.ToString(this.SqlColumnNames).EndsWith(","))
            {
                this.SqlColumnNames = StringHelper.RemoveLastComma(this.SqlColumnNames);
            }
            if (string.IsNullOrEmpty(this.SqlColumnNames))
            {
                this.SqlColumnNames = "*";
            }
            // The outer select takes one page of rows. For example, with PageSize1 at 20 and
            // pageIndex 3, startIndex is 40, so it returns 20 rows whose key is not among the
            // first 40 under the same filter and order.
            this.Sql.Append(" select top {0} {1} from {2} ", PageSize1, this.SqlColumnNames, this.TableNames);

            int startIndex = PageSize1 * (pageIndex - 1);
            // Page 1 gives startIndex 0, and a pageIndex below 1 gives a negative value. In both
            // cases the key exclusion is skipped and the first PageSize1 rows are returned.
            if (startIndex > 0)
            {
                this.Sql.Append(" where {0} not in (", PkColumnName);

                // The inner query repeats the table, filter, grouping and sort of the outer one,
                // so the excluded keys are exactly the rows of the earlier pages. If the two
                // differ, pages overlap or skip rows.
                this.Sql.Append("  select top {0} {1}", startIndex, PkColumnName);
                this.Sql.Append("  from {0} ", this.TableNames);

                if (this.SqlWhere.Length > 0)
                {
                    this.Sql.Append("  where 1=1 {0} ", this.SqlWhere.ToString());
                }
                if (!ValidationHelper.IsNullOrEmpty(this.SqlGroup))
                {
                    this.Sql.Append(" group by {0} ", this.SqlGroup);
                }
                this.Sql.Append("  order by {0}", this.SqlSortColumnNames);
                this.Sql.Append(" ) ");
            }
            else
            {
                // Every SqlWhere fragment starts with " and", so a leading predicate is needed.
                // That predicate is either this 1=1 or the "not in" clause above.
                this.Sql.Append("  where 1=1 ");
            }
            if (this.SqlWhere.Length > 0)
            {
                this.Sql.Append(" {0} ", this.SqlWhere);
            }
            if (!ValidationHelper.IsNullOrEmpty(this.SqlGroup))
            {
                this.Sql.Append(" group by {0} ", this.SqlGroup);
            }
            // SqlSortColumnNames is written without a check, so it has to be set before paging.
            // The inner query relies on it as well.
            this.Sql.Append(" order by {0}", this.SqlSortColumnNames);
        }
    }
}
