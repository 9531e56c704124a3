/*
 * Runs Firebird queries for the shared DbHelper base: it supplies the Firebird client factory and
 * the @ parameter prefix. It builds paged SELECT statements from the inherited column, table,
 * filter, group and sort members. The AddWhere methods are the filter path: each call appends one
 * " and ( ... )" fragment to SqlWhere and binds its value with AddInParam. CreatePagerSql then
 * places SqlWhere after "where 1=1", so every filter must be added before it runs. CheckConnection
 * opens and disposes one connection to report whether the configured string works.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    public class FireBirdHelper : DbHelper
    {
        DbConnection _con = null;

        public FireBirdHelper(string conStr)
        {
            ConStr = conStr;
        }
        public override string GetParameterPrefix()
        {
            return "@";
        }
        protected override DbProviderFactory CreateProviderFactory()
        {
            return FirebirdClientFactory.Instance;
        }

        /// <summary>
        /// Paging uses Firebird's FIRST/SKIP right after select: with PageSize 20 and a start of 40
        /// from pageHelper, the statement begins "select  FIRST 20 SKIP 40  cols". The text is
        /// appended to Sql, so anything already in Sql stays in front of it.
        /// </summary>
        protected override string CreatePagerSql(int pageIndex)
        {
            // A trailing comma is removed and an empty list becomes *, so "id,name," selects
            // id,name.
            if (ConvertHelper.ToString(SqlColumnNames).EndsWith(","))
            {
                SqlColumnNames = StringHelper.RemoveLastComma(SqlColumnNames);
            }

            SqlColumnNames = string.IsNullOrEmpty(SqlColumnNames) ? "*" : SqlColumnNames;

            int start = pageHelper.getStart(pageIndex, PageSize);

            string TOP = string.Format(" FIRST {0} SKIP {1} ",PageSize,start);

            Sql.Append("select {1} {0}  ", SqlColumnNames, TOP);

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


            return Sql.ToString();
        }

        /// <summary>
        /// A blank column name adds nothing, and control types other than the three listed add no
        /// filter either.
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


            // Dotted names like "t.col" and plain names both go in as written.
            if (columnName.IndexOf('.') >= 0)
            {
                  SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }
            else
            {
                  SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);
            }

            // For Like, single quotes are stripped from the pattern and {0} is replaced by the
            // value. Pattern "'%{0}%'" with value ab binds %ab% as a parameter, not as SQL text.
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
            // A null value, or one matching ignoreValue after trimming and upper-casing (such as "
            // all " against "ALL"), adds no filter.
            if (value == null || value.ToString().Trim().ToUpper() == ignoreValue.Trim().ToUpper())
            {
                return;
            }

            string paramName = GetParamName(columnName);

            // An empty value that is not the ignore value matches rows whose column is empty or
            // null, and binds no parameter.
            if (ValidationHelper.IsNullOrEmpty(value))
            {
                SqlWhere.Append(" and ( {0}='' or {0} is null ) ", columnName);
                return;
            }
            SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);

            AddInParam(paramName, value);
        }

        private void AddWhere_CheckBox(string columnName, object value, QueryOperator queryOperator, bool selected)
        {
            // An unselected box adds no filter; a selected one binds value as given.
            if (!selected)
            {
                return;
            }
            string paramName = GetParamName(columnName);

            SqlWhere.Append(" and ( {0} {1} {2}{3} ) ", columnName, GetOperator(queryOperator), GetParameterPrefix(), paramName);

            AddInParam(paramName, value);
        }

        public override bool CheckConnection()
        {
            bool isOk = false;
            try
            {
                string conStr = GetConnectionString();

                // The using block disposes the connection on success and failure alike, so _con
                // never stays open after this returns.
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
                // Errors are logged as trace entries and turned into false rather than thrown.
                ILog log = LogHelper.GetLogger();
                log.Caption = "数据库链接CheckConnection()";
                log.Content.AppendNewLine("err:" + ex.Message);
                log.WriteLog(LogType.Trace);
            }

            return isOk;

        }

    }
}
