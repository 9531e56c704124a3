/*
 * Lists ERP customer records from jbrtab one page at a time, each joined to its stored relation
 * row for one shop, so a row shows whether the ERP record is linked. GetRaldalinCustomerRelations
 * gets a filter from GetProductWhereByDcWhere, which also registers named parameters on the same
 * db object. It then wraps the query as a derived table for paging. Any parameters must be in
 * place on db before GetResultToTable runs, and the total counts go back onto the caller's query
 * object.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
namespace RALDALIN.Client.Business.Sync.ERP.Version.JWPOS.Base
{
    public class Config : IConfig
    {
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            string sqlwhere = GetProductWhereByDcWhere(db, query.dicWhere);
            // The LEFT JOIN keeps every jbrtab row: where the shop has no relation, the qc columns
            // come back null. bx# fills both ErpBtypeID and ErpBtypeNo, and Deleted is always 0.
            string sql = string.Format(@"
                        select 
                            qc.ID,
                            qc.EcShopStoreID,
                            qc.EcShopStoreNo,
                            qc.EcShopStoreName,
                            qc.IsEcDelete,
                            b.bx# as ErpBtypeID,
                            b.bx# as ErpBtypeNo,
                            b.mc as ErpBtypeName,
                            0 Deleted,
                            bxg CreateTime,
                            b.dz Address
                        from jbrtab b
                        LEFT JOIN raldalin_sys_data.dbo.RaldalinCustomerRelations qc on b.bx#=qc.ErpBtypeID and qc.shopID={0}
                            where 1=1 {1}", query.shopId, sqlwhere);
            // The SQL becomes derived table y so the paging helper can treat it as one source,
            // with y.ErpBtypeID passed as its key column.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Only the current page is returned; the totals reach the caller through the query
            // object it passed in.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no filter, so the outer query keeps only its "where
            // 1=1".
            if (dicWhere == null || !dicWhere.Any())
                return string.Empty;

            string erpNo = null, erpName = null, relationsType = null;
            StringBuilder sqlwhere = new StringBuilder();
            // Blank or whitespace values are treated like a missing key. Each clause starts with "
            // and " so it can follow "1=1".
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                db.AddInParam("ErpNo", erpNo);
                sqlwhere.Append(" and b.bx# = @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                // The value is wrapped in wildcards, so ErpName "abc" becomes "%abc%" and matches
                // any b.mc that contains it.
                db.AddInParam("ErpName", "%" + erpName + "%");
                sqlwhere.Append(" and b.mc like @ErpName");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // "1" keeps only linked rows (qc.ID is non-null only where the LEFT JOIN found a
                // relation), and "2" keeps only unlinked ones. Any other value adds nothing. The
                // clauses rely on the qc alias in the caller's SQL.
                switch (relationsType)
                {
                    case "1":
                        sqlwhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sqlwhere.Append(" and qc.ID is null");
                        break;
                }
            }
            return sqlwhere.ToString();
        }
    }
}
