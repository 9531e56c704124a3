/*
 * Runs queries through an ODBC DSN and pages results with TOP and a NOT IN subquery on the key
 * column. CreatePagerSql delegates to CreateSqlByRowNumber, which appends to the inherited Sql
 * builder. That method reads PageSize1, PkColumnName, TableNames, SqlWhere, SqlGroup and
 * SqlSortColumnNames, so all of these must be set first.
 */
using System;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    public class ODBCHelper : DbHelper
    {
        public ODBCHelper(string conStr)
        {
            ConStr = conStr;
        }

        protected override DbProviderFactory CreateProviderFactory()
        {
            return OdbcFactory.Instance;
        }
        protected override string CreatePagerSql(int pageIndex)
        {
            CreateSqlByRowNumber(pageIndex);
            return Sql.ToString();
        }
        private void CreateSqlByRowNumber(int pageIndex)
        {
            if (ConvertHelper.ToString(SqlColumnNames).EndsWith(","))
            {
                SqlColumnNames = StringHelper.RemoveLastComma(SqlColumnNames);
            }
            if (string.IsNullOrEmpty(SqlColumnNames))
            {
                SqlColumnNames = "*";
            }
            Sql.Append(" select top {0} {1} from {2} ", PageSize1, SqlColumnNames, TableNames);

            // Rows before the page are excluded by key. PageSize1 20 and pageIndex 3 give 40, so
            // the outer query takes the top 20 rows whose key is not among the first 40 under the
            // same filter and order. Page 1 gives 0 and skips the subquery.
            int indexStart = PageSize1 * (pageIndex - 1);
            if (indexStart > 0)
            {
                Sql.Append(" where {0} not in (", PkColumnName);
                Sql.Append("  select top {0} {1}", indexStart, PkColumnName);
                Sql.Append("  from {0} ", TableNames);
                if (SqlWhere.Length > 0)
                {
                    Sql.Append("  where 1=1 {0} ", SqlWhere.ToString());
                }
                if (!ValidationHelper.IsNullOrEmpty(SqlGroup))
                {
                    Sql.Append(" group by {0} ", SqlGroup);
                }
                Sql.Append("  order by {0}", SqlSortColumnNames);
                Sql.Append(" ) ");
            }
            else
            {
                Sql.Append("  where 1=1 ");
            }

            // The filter follows either the NOT IN clause or "where 1=1", so SqlWhere must begin
            // with a connective such as and.
            if (SqlWhere.Length > 0)
            {
                Sql.Append(" {0} ", SqlWhere);
            }
            if (!ValidationHelper.IsNullOrEmpty(SqlGroup))
            {
                Sql.Append(" group by {0} ", SqlGroup);
            }

            // The same sort is used inside the subquery, so the excluded keys and the returned
            // page follow one order.
            Sql.Append(" order by {0}", SqlSortColumnNames);
        }
    }
}
