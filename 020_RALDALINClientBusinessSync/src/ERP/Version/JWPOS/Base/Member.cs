/*
 * Pages the jbrtab customer rows together with their relation rows for one shop.
 * GetCustomerWhereByDcWhere turns the filter dictionary into "and" clauses and adds their
 * parameters to the same db. GetRaldalinCustomerRelationList appends those clauses after "where
 * 1=1", so the where helper must run before GetResultToTable.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JWPOS.Base
{
    public class Member : IMember
    {
        /// <summary>
        /// 查询客户对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerRelations>> GetRaldalinCustomerRelationList(IDataBase db, QueryPageParam query)
        {
            var whereSql = GetCustomerWhereByDcWhere(db, query.dicWhere);
            // bx# fills both ErpBtypeID and ErpBtypeNo, and Deleted is always 0. The shop id goes
            // into the join condition rather than the where clause, so customers with no relation
            // for this shop still appear, with null qc columns.
            string sql = string.Format(
                            @"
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
                            where 1=1 {1}", query.shopId, whereSql);
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            var data = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            var model = data.ToEntitiyList<RaldalinCustomerRelations>();

            return new PageResult<List<RaldalinCustomerRelations>>() { data = model, pageSize = query.pageSize, rowCount = rowCount, pageCount = pageCount };
        }
        protected string GetCustomerWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary yields no clauses, leaving only "where 1=1".
            if (dicWhere == null || !dicWhere.Any())
                return string.Empty;
            string erpNo = null, erpName = null, relationsType = null, keyword = null;
            var strWhere = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && (!string.IsNullOrWhiteSpace(erpNo)))
            {
                db.AddInParam("ErpNo", erpNo);
                strWhere.Append(" and b.bx# = @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && (!string.IsNullOrWhiteSpace(erpName)))
            {
                db.AddInParam("ErpName", "%" + erpName + "%");
                strWhere.Append(" and b.mc like @ErpName");
            }
            // A keyword matches when mc contains it or bx# equals it exactly; for example "12"
            // matches a name containing "12" or the code "12".
            if (dicWhere.TryGetValue("keyword", out keyword) && (!string.IsNullOrWhiteSpace(keyword)))
            {
                db.AddInParam("keyword", "%" + keyword + "%");
                db.AddInParam("keywordNo", keyword ?? "");
                strWhere.Append(" and (b.mc like @keyword OR b.bx# = @keywordNo)");
            }
            // "1" keeps only customers that have a relation row and "2" only those without one;
            // any other value adds no filter. Both rely on qc being joined in the outer query.
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && (!string.IsNullOrWhiteSpace(relationsType)))
            {
                switch (relationsType)
                {
                    case "1":
                        strWhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        strWhere.Append(" and qc.ID is null");
                        break;
                }
            }
            return strWhere.ToString();
        }
    }
}
