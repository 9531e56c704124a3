/*
 * Lists ERP customers from t_bp_cust one page at a time, each joined to its customer relation row
 * for a shop, and reports no accounting sets for this ERP. GetRaldalinCustomerRelations first asks
 * GetProductWhereByDcWhere for extra conditions. That helper registers LIKE parameters on the same
 * db object and returns a SQL fragment, so it must run before the paged query executes. The record
 * and page totals are written back into the query object beside the returned list.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
namespace RALDALIN.Client.Business.Sync.ERP.Version.Macola.Base
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Interface.IConfig
    {
        /// <summary>
        /// 获取会员管理 客户关系数据信息（BaseMember=1）
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Built first so that the @ErpNo and @ErpName parameters are already on db when the
            // paged select runs.
            string sqlWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            // The left join keeps every ERP customer even when no relation row exists, and the qc
            // columns are then null, which the RelationsType filter relies on; custid fills both
            // ErpBtypeID and ErpBtypeNo.
            string sql = $@"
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
                            LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.custid=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where 1=1 {sqlWhere}";
            // The query is wrapped as derived table y so paging works on its output columns, with
            // y.ErpBtypeID passed alongside it.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out var recordCount, out var pageCount);
            // Totals are copied back into query so the caller can build paging controls.
            query.rowCount = recordCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 根据前端筛选条件，得出sql条件语句
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no conditions and registers no parameters.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ErpNo = null;
            string ErpName = null;
            string RelationsType = null;

            var sb = new System.Text.StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                // Wildcards on both sides make this a contains match; for example, "12" matches
                // custid "A1203".
                db.AddInParam("ErpNo", "%" + ErpNo + "%");//这样安全
                sb.Append(" and b.custid like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");//这样安全
                sb.Append(" and b.name_full like @ErpName");
            }
            // Only "1" and "2" narrow the result; any other value adds nothing, so both linked and
            // unlinked customers appear.
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1"://已关系的
                        sb.Append(" and qc.ID is not null");
                        break;
                    case "2"://未关联的
                        sb.Append(" and qc.ID is null");
                        break;
                }
            }
            return sb.ToString(); ;
        }

        /// <summary>
        /// Macola ERP无此数据，这里获取不到数据
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Always returns an empty list; the connection arguments are not used.
            List<ZTModel> ArrayType = new List<ZTModel>();

            return ArrayType;
        }
    }
}
