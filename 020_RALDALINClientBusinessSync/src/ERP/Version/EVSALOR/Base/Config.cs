/*
 * Lists ERP customers from t_bp_cust, one page at a time, beside any stored link row for one shop.
 * GetRaldalinCustomerRelations takes an extra WHERE fragment from GetProductWhereByDcWhere. That
 * helper also registers its named parameters on the same IDataBase, so the filter must be built on
 * that db before the paged read runs. GetAccounting returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.EVSALOR.Base
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Interface.IConfig
    {
        #region 客商档案管理对照界面

        /// <summary>
        /// 获取客商档案对照关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            //获取客商列表的过滤条件
            string wheresql = this.GetProductWhereByDcWhere(db, query.dicWhere);


            // The LEFT JOIN keeps unlinked customers, whose qc columns are null, and the
            // RelationsType filter tests exactly that; custid fills both ErpBtypeID and
            // ErpBtypeNo.
            string sql = string.Format(@"
                            select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.custid as ErpBtypeID,
                                b.custid as ErpBtypeNo,
                                b.name_full as ErpBtypeName,
	                            b.addr AS address,
                                qc.CreateTime
                            from t_bp_cust b  
                            LEFT JOIN {0}RaldalinCustomerRelations qc on b.custid=qc.ErpBtypeID and qc.shopID={1}
                            where 1=1 {2}"
                , "raldalin_sys_data.."  //dbName
                , query.shopId
                , wheresql
                );

            // Wrapping the query as derived table y lets the paging helper read one flat row set,
            // with y.ErpBtypeID given as its column argument.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int rowCount;
            int pageCount;
            var table = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // The paging totals go back on the caller's query object, beside the returned page.
            query.rowCount = rowCount;
            query.pageCount = pageCount;


            return table.ToEntitiyList<RaldalinCustomerRelations>();

        }


        /// <summary>
        /// 获取客商的查询sql字符
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {

            //获取过滤客商的参数
            if (dicWhere == null || !dicWhere.Any())
            {
                // No filters means no fragment and no parameters, so every row of the join is
                // listed.
                return string.Empty;
            }
            string erpNo = null, erpName = null, relationsType = null;
            StringBuilder wheresql = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                // Text filters match anywhere in the field: an ErpNo of A01 becomes the pattern
                // %A01%.
                db.AddInParam("ErpNo", "%" + erpNo + "%");
                wheresql.Append(" and b.custid like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", "%" + erpName + "%");
                wheresql.Append(" and b.name_full like @ErpName");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // 1 keeps customers that already have a link row, 2 keeps those without one; any
                // other value leaves the list unfiltered.
                switch (relationsType)
                {
                    case "1":
                        wheresql.Append(" and qc.ID is not null");

                        break;
                    case "2":
                        wheresql.Append(" and qc.ID is null");
                        break;
                    default:
                        break;
                }
            }
            return wheresql.ToString();
        }

        /// <summary>
        /// Ignores the server, user and password and gives back a new empty list.
        /// </summary>
        public override List<Model.ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return new List<ZTModel>();
        }
        #endregion
    }
}
