/*
 * Adapts the shared DbHelper query builder to MySQL: the MySQL client factory, @ parameters,
 * LIMIT-based paging and backtick quoting of plain column names. Filter calls append " and ( ...
 * )" fragments to SqlWhere and bind values through AddInParam. CreatePagerSql later places those
 * fragments after "where 1=1", so filters must be added before it runs. CheckConnection opens and
 * disposes a single connection to test the configured string.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    public class MySqlHelper : DbHelper
    {
        DbConnection _con = null;

        public MySqlHelper(string conStr)
        {
            ConStr = conStr;
        }

        public override string GetParameterPrefix()
        {
            return "@";
        }
        protected override DbProviderFactory CreateProviderFactory()
        {
            return new MySqlClientFactory();
        }

        /// <summary>
        /// Clauses are appended in SQL order (columns, from, where, group by, order by) with LIMIT
        /// last, so sorting happens before the page is cut. With start 40 and PageSize 20 the tail
        /// is " limit 40,20 ", which skips 40 rows and returns 20. Sql is appended to, not cleared.
        /// </summary>
        protected override string CreatePagerSql(int pageIndex)
        {
            // A trailing comma is removed and an empty list becomes *.
            if (ConvertHelper.ToString(SqlColumnNames).EndsWith(","))
            {
                SqlColumnNames = StringHelper.RemoveLastComma(SqlColumnNames);
            }

            SqlColumnNames = string.IsNullOrEmpty(SqlColumnNames) ? "*" : SqlColumnNames;

            Sql.Append("select {0}  ",SqlColumnNames);

            Sql.Append("from {0} ",TableNames);

            if (SqlWhere.Length > 0)
            {
                Sql.Append(" where 1=1 {0} ",SqlWhere.ToString());
            }

            if (!ValidationHelper.IsNullOrEmpty(SqlGroup))
            {
                Sql.Append(" group by {0} ",SqlGroup);
            }

            if (!ValidationHelper.IsNullOrEmpty(SqlSortColumnNames))
            {
                Sql.Append(" Order By {0} ",SqlSortColumnNames);
            }

            int start = pageHelper.getStart(pageIndex, PageSize);

            Sql.Append(" limit {0},{1} ", start, PageSize);


            return Sql.ToString();
        }

        /// <summary>
        /// A blank column name adds nothing, and control types other than the three listed add no
        /// filter.
        /// </summary>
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
            if (ValidationHelper.IsNullOrEmpty(value))
            {
                return;
            }

            string paramName = GetParamName(columnName);

            // Plain names get backticks, so reserved words such as order work as column names.
            // Dotted names like t.col stay bare because `t.col` would be read as a single
            // identifier.
            if (columnName.IndexOf('.') >= 0)
            {

                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }
            else
            {
                SqlWhere.Append(" and ( `{0}` {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }

            // For Like, quotes are stripped and {0} is replaced by the value, so "'%{0}%'" with ab
            // binds %ab% as the parameter.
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
            // A null value, or one equal to ignoreValue after trimming and upper-casing, adds no
            // filter.
            if (value == null || value.ToString().Trim().ToUpper() == ignoreValue.Trim().ToUpper())
            {
                return;
            }

            string paramName = GetParamName(columnName);

            // An empty value that passed the ignore check matches empty or null columns and binds
            // no parameter.
            if (ValidationHelper.IsNullOrEmpty(value))
            {
                if (columnName.IndexOf('.') >= 0)
                {
                    SqlWhere.Append(" and ( {0}='' or {0} is null ) ", columnName);
                }
                else
                {
                    SqlWhere.Append(" and ( `{0}`='' or {0} is null ) ", columnName);
                }
                return;
            }
            if (columnName.IndexOf('.') >= 0)
            {
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }
            else
            {
                SqlWhere.Append(" and ( `{0}` {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }


            AddInParam(paramName, value);
        }

        private void AddWhere_CheckBox(string columnName, object value, QueryOperator queryOperator, bool selected)
        {
            // Only a selected box adds a filter, binding value unchanged.
            if (!selected)
            {
                return;
            }
            string paramName = GetParamName(columnName);


            if (columnName.IndexOf('.') >= 0)
            {
                SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }
            else
            {
                SqlWhere.Append(" and ( `{0}` {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }
            AddInParam(paramName, value);
        }


        public override bool CheckConnection()
        {
            bool isOk = false;
            try
            {
                string conStr = GetConnectionString();

                // The using block disposes the connection before returning; errors are logged as
                // trace entries and reported as false.
                using (_con = CreateConnection(conStr))
                {
                    _con.Open();

                    if (ConnectionState.Open == _con.State)
                    {
                        isOk = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "数据库链接CheckConnection()";
                log.Content.AppendNewLine("err:" + ex.Message);
                log.WriteLog(LogType.Trace);
            }

            return isOk;

        }


    }
}
