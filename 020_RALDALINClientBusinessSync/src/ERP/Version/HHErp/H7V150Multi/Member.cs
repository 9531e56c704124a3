/*
 * Multi-account overrides of the H7V150 customer-matching queries. The relation list and
 * not-synced list require db.MultiDb.DB and delegate to the base class. GetCustomerSyncedList
 * instead builds a paged query over RaldalinMultiCustomerRelations on db itself, using
 * GetCustomerWhereByDcWhere to turn the query's dicWhere filters into SQL conditions and bound
 * parameters.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Member : ERP.Version.HHErp.H7V150.Member
    {
        /// <summary>
        /// 查询客户同步匹配关系
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerRelations>> GetRaldalinCustomerRelationList(IDataBase db, QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetRaldalinCustomerRelationList(db.MultiDb.DB, query);
        }

        /// <summary>
        /// 查询未同步客户资料
        /// </summary>
        /// <param name="query">查询实体</param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerRelations>> GetCustomerNotSyncList(IDataBase db, QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetCustomerNotSyncList(db.MultiDb.DB, query);
        }

        protected override string GetCustomerWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            StringBuilder sWhere = new StringBuilder();

            string erpNo = string.Empty;
            string erpName = string.Empty;
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                db.AddInParam("ErpNo", erpNo);
                sWhere.Append(" and qc.ErpBtypeNo=@ErpNo");
            }
            // ErpName is matched as a substring wrapped in % signs, while ErpNo above needs an
            // exact match.
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", "%" + erpName + "%");
                sWhere.Append(" and qc.ErpBtypeName like @ErpName");
            }
            return sWhere.ToString();
        }

        /// <summary>
        /// 查询已匹配客户资料
        /// </summary>
        /// <param name="query">查询参数</param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerRelations>> GetCustomerSyncedList(IDataBase db, QueryPageParam query)
        {
            // Building the filter first registers its parameters on db before AddSelect and the
            // paged fetch run the query.
            string where = GetCustomerWhereByDcWhere(db, query.dicWhere);
            string sbSql = $@"select 
                                qc.ErpBtypeID,
                                qc.ErpBtypeNo,
                                qc.ErpBtypeName,
                                qc.dbName
                            from RaldalinMultiCustomerRelations qc 
                            where qc.shopID={query.shopId} {where}";

            db.AddSelect($"({sbSql})y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount = 0;
            int rowCount = 0;

            var list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            // The returned page records pageSize, rowCount and pageCount but not the requested
            // pageIndex.
            return new PageResult<List<RaldalinCustomerRelations>>
            {
                data = list,
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount
            };
        }
    }
}
