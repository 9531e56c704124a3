/*
 * Builds PostgreSQL paged queries and parameterised filters on top of DbHelper, using the same
 * flow as the Oracle helper: AddWhere turns control input into " and ( ... ) " fragments on
 * SqlWhere with bound parameters, and CreatePagerSql joins the shared column, table, where, group
 * and sort settings into Sql. Paging uses LIMIT and OFFSET. String parameter values are sent
 * untyped so the server can infer their type. A finalizer disconnects the inherited sshClient if
 * it is still connected.
 */
using System;
using System.Data;
using System.Data.Common;
using Npgsql;
using Renci.SshNet;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    public class PostgreSQLHelper : DbHelper
    {
        private DbConnection _con;
        public PostgreSQLHelper(string strConn)
        {
            ConStr = strConn;
        }

        public override string GetParameterPrefix()
        {
            // Npgsql names parameters with @, so clauses read like " and ( name = @p ) ".
            return "@";
        }

        protected override DbProviderFactory CreateProviderFactory()
        {
            return NpgsqlFactory.Instance;
        }

        /// <summary>
        /// A string value goes untyped, so PostgreSQL reads it as it reads a literal: as the type of
        /// the column or value it meets ("5" against an integer, "2024-05-01" against a timestamp).
        /// </summary>
        public override void AddInParam(string paramName, DbType type, object value)
        {
            // The base adds the parameter first; only after that can it be looked up and retyped.
            base.AddInParam(paramName, type, value);
            // The lookup uses the lower-cased name, so the base must have stored the parameter
            // under that key; a null or empty name is left unchanged.
            if (value is string && !ValidationHelper.IsNullOrEmpty(paramName))
            {
                ((NpgsqlParameter)_sqlParams[paramName.ToLower()]).NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
            }
        }

        /// <summary>
        /// 创建PostgreSQL分页的Sql语句
        /// </summary>
        /// <param name="pageIndex">当前页</param>
        /// <returns>返回分页的SQL语句</returns>
        protected override string CreatePagerSql(int pageIndex)
        {
            if (ConvertHelper.ToString(SqlColumnNames).EndsWith(","))
            {
                SqlColumnNames = StringHelper.RemoveLastComma(SqlColumnNames);
            }
            //分页语句主要分为3部分 SqlColumnNames：col1,col2,col3
            SqlColumnNames = string.IsNullOrEmpty(SqlColumnNames) ? "*" : SqlColumnNames;
            string strSelect = "select {0}  ";
            strSelect = string.Format(strSelect, SqlColumnNames);
            Sql.Append(strSelect);

            string strFrom = "from {0} ";
            strFrom = string.Format(strFrom, TableNames);
            Sql.Append(strFrom);

            //SqlWhere 已经带有and
            if (SqlWhere.Length > 0)
            {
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
            int start = pageHelper.getStart(pageIndex, PageSize);
            // LIMIT takes the page size and OFFSET the number of rows skipped; with PageSize 10
            // and a start of 20, this appends " limit 10 OFFSET 20 " and returns rows 21 to 30.
            Sql.Append(" limit {0} OFFSET {1} ", PageSize, start);
            // The builder's own text is returned with LIMIT and OFFSET appended to it, rather than
            // being wrapped in an outer query.
            return Sql.ToString();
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
            if (ValidationHelper.IsNullOrEmpty(columnName))
            {
                return;
            }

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
                // An empty text box adds no condition.
                return;
            }

            string paramName = GetParamName(columnName);
            if (columnName.IndexOf('.') >= 0)
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            else
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            if (queryOperator == QueryOperator.Like && !string.IsNullOrEmpty(pattern) && pattern.IndexOf("{0}") != -1)
            {
                // For Like, quotes are stripped and {0} is filled before binding: "'%{0}%'" with
                // "ab" binds "%ab%".
                pattern = pattern.Replace("'", "");
                pattern = pattern.Replace("{0}", value.ToString());
                value = pattern;
            }
            AddInParam(paramName, value);
        }

        private void AddWhere_DDL(string columnName, object value, QueryOperator queryOperator, string ignoreValue)
        {
            // The choice equal to ignoreValue, after trimming and ignoring case, adds nothing.
            if (value == null || value.ToString().Trim().ToUpper() == ignoreValue.Trim().ToUpper()) return;
            //下拉选择
            string paramName = GetParamName(columnName);
            //DDL是否选择的字符串,即请选择文字
            if (ValidationHelper.IsNullOrEmpty(value))
            {

                // PostgreSQL keeps an empty string distinct from NULL, so an empty value matches
                // both forms and binds no parameter.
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
                // An unchecked box adds no condition.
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
            // Any failure to build or open the connection is logged at trace level and reported as
            // false instead of being thrown.
            bool result = false;
            try
            {
                string connectionString = GetConnectionString();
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

        /// <summary>
        /// The finalizer runs when the garbage collector finalizes this helper, at no fixed time;
        /// it closes the SSH session only if the session is still connected.
        /// </summary>
        ~PostgreSQLHelper()
        {
            if (sshClient != null && sshClient.IsConnected)
            {
                sshClient.Disconnect();
            }
        }
    }
}
