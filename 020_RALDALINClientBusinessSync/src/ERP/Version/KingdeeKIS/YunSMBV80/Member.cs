/*
 * Lists ERP customer records for a shop with any existing link to an e-commerce store, paged
 * through the select helper. GetRaldalinCustomerRelationList asks GetCustomerWhereByDcWhere for
 * extra conditions, which binds its values as parameters on the same db object before the paged
 * select is run. Rows from t_Item of the class in Config.BtypeItemClassID are left-joined to the
 * relation table for the shop.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV80
{
    public class Member : IMember
    {
        #region 获取ERP的往来单位(会员)列表
        public override PageResult<List<RaldalinCustomerRelations>> GetRaldalinCustomerRelationList(IDataBase db, QueryPageParam query)
        {
            // Must run before GetResultToTable, because it binds the filter parameters the
            // appended conditions refer to.
            var sqlWhere = GetCustomerWhereByDcWhere(db, query.dicWhere);
            // A customer without a relation row still appears, with null relation columns;
            // Deleted, CreateTime and Address are constants, and item id 0 is excluded.
            var sql = $@"
                            select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.FItemID as ErpBtypeID,
                                b.FShortNumber as ErpBtypeNo,
                                b.FFullName as ErpBtypeName,
                                0 Deleted,
                                GETDATE() CreateTime,
                                '' Address
                            from dbo.t_Item b
                            LEFT JOIN raldalin_sys_data.dbo.RaldalinCustomerRelations qc on b.FItemID=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where b.FItemClassID={Config.BtypeItemClassID} and b.FItemID <>0 {sqlWhere}"; ;
            // Pages are ordered by the ERP customer id.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");

            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            var list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();

            var result = new PageResult<List<RaldalinCustomerRelations>>()
            {
                data = list,
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount,
            };
             return result;
        }
        #endregion

        #region 客户查询过滤
        /// <summary>
        /// Returns zero or more " and ..." fragments over t_Item (b) and the relation table (qc); a
        /// null or empty dictionary returns an empty string.
        /// </summary>
        protected string GetCustomerWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ErpNo;
            string ErpName;
            string keyword;
            string RelationsType;
            var sbWhere = new StringBuilder();
            // Number filter is an exact match on the short number.
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", ErpNo);
                sbWhere.Append(" and b.FShortNumber = @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sbWhere.Append(" and b.FFullName like @ErpName");
            }
            // The keyword matches a name containing it or a short number equal to it, e.g. "12"
            // finds name "A12" and number "12".
            if (dicWhere.TryGetValue("keyword", out keyword) && !string.IsNullOrWhiteSpace(keyword))
            {
                db.AddInParam("keyword", "%" + keyword + "%");
                db.AddInParam("keywordNo", keyword ?? "");
                sbWhere.Append(" and (b.FFullName like @keyword OR b.FShortNumber = @keywordNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps only customers with a relation, "2" only those without; any other
                // value adds no filter.
                switch (RelationsType)
                {
                    case "1":
                        sbWhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sbWhere.Append(" and qc.ID is null");
                        break;
                }
            }

            return sbWhere.ToString();
        }
        #endregion

    }
}
