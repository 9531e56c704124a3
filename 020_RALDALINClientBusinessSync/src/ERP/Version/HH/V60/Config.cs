/*
 * Lists ERP customer rows from btype together with their mapping rows in RaldalinCustomerRelations
 * for one shop, one page at a time, filtered by the criteria in the query dictionary.
 * GetRaldalinCustomerRelations first asks GetProductWhereByDcWhere for the filter text, which also
 * adds that filter's parameters to the same db object. It then wraps the combined SELECT as a
 * derived table for db to page. Both methods depend on the aliases b and qc meaning the same
 * tables.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V60
{
    /// <summary>
    /// HH60 Config
    /// </summary>
    public class Config : ERP.Version.HH.Base.Config
    {


        /// <summary>
        /// 获取mpos与erp客户关系列表，mpos的客户列表为异步获取
        /// </summary>
        /// <param name="query">查询参数</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // The filter is built first so that its parameters are already on db when the paged
            // query runs. It is empty text when no filters apply.
            var  producwherestr = GetProductWhereByDcWhere(db, query.dicWhere);

            // The LEFT JOIN keeps every non-deleted leaf (sonnum=0) btype row even when it has no
            // mapping for this shop, and leaves the qc columns null. That is what lets
            // RelationsType 2 find unmapped rows through qc.ID is null.
            var erpSQL = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                qc.CreateTime,
                                b.rec as ErpBtypeID,
                                b.usercode as ErpBtypeNo,
                                b.fullname as ErpBtypeName,
                                b.isStop as Deleted,
                                b.Area as Address
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID={0}
                            where deleted=0 and sonnum=0 {1}", query.shopId,producwherestr);

            // Paging is ordered by ErpBtypeID, and the totals are written back into query for the
            // caller.
            db.AddSelect("(" + erpSQL + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();


        }

        /// <summary>
        /// 根据查询条件转换成Wherebuild
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected override string GetProductWhereByDcWhere(IDataBase db,Dictionary<string, string> dicWhere)
        {
            // Null or empty criteria give an empty string, so the caller's WHERE clause stays as
            // it is.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string erpNo = null, erpNoQueryOperator = null, erpName = null, relationsType = null, parId = null;

            var sbWhere = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                // An exact match needs a non-blank operator that converts to QueryOperator.等于. A
                // missing or blank operator, or any other operator, gives a contains match wrapped
                // in %.
                if (dicWhere.TryGetValue("ErpNoQueryOperator", out erpNoQueryOperator) && !string.IsNullOrWhiteSpace(erpNoQueryOperator) && erpNoQueryOperator.ToEnum<QueryOperator>(QueryOperator.等于) == QueryOperator.等于)
                {
                    db.AddInParam("ErpNo", erpNo);
                    sbWhere.Append(" and b.usercode = @ErpNo");
                }
                else
                {
                    db.AddInParam("ErpNo", "%" + erpNo + "%");
                    sbWhere.Append(" and b.usercode like @ErpNo");
                }
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", "%" + erpName + "%");
                sbWhere.Append(" and b.fullname like @ErpName");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // A value of 1 keeps mapped customers and 2 keeps unmapped ones; any other value
                // adds no condition.
                switch (relationsType)
                {
                    case "1"://已关联

                        sbWhere.Append(" and qc.ID is not null");
                        break;
                    case "2"://未关联
                        sbWhere.Append(" and qc.ID is null");
                        break;
                    default:

                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out parId) && !string.IsNullOrWhiteSpace(parId))
            {
                //只有一个父类id
                db.AddInParam("ParID", parId);
                // This is a prefix match on the parent path. For example, ParID 0001 gives
                // left(b.parid,4)=@ParID, which selects every row whose parid starts with 0001.
                sbWhere.Append(string.Format(" and left(b.parid,{0})=@ParID", parId.Length));

            }
            return sbWhere.ToString();

        }


    }



}
