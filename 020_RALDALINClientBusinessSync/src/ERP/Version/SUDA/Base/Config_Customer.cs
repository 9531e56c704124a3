/*
 * Lists ERP customers from the client table one page at a time, joined with any relation rows
 * saved for the requested shop in RaldalinCustomerRelations. GetCustomerWhereByDcWhere registers
 * named parameters on the shared IDataBase object and returns the matching WHERE text. It must
 * therefore run before the paged query that uses those parameters. The row and page totals are
 * written back into the query object.
 */
using RALDALIN.Client.Infrastructure;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base
{
    public partial class Config : IConfig
    {

        #region 获取客户

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            #region 获取条件

            // Must run before AddSelect and GetResultToTable because it adds the @ErpNo and
            // @ErpName parameters to db.
            var wheresql = GetCustomerWhereByDcWhere(db,query.dicWhere);

            #endregion

            #region 查询SQL语句
            // The LEFT JOIN keeps customers with no relation row, whose qc columns come back null.
            // ErpBtypeName falls back to shortname when name is null, and the RelationsType filter
            // relies on the qc alias.
            var sql = $@"select 
                                                qc.ID,
                                                qc.EcShopStoreID,
                                                qc.EcShopStoreNo,
                                                qc.EcShopStoreName,
                                                qc.IsEcDelete,
                                                b.clientid as ErpBtypeID,
                                                b.code as ErpBtypeNo,
                                                isnull(b.name,b.shortname) as ErpBtypeName,
                                                0 as Deleted,
                                                '' as ErpBtypeTel,
                                            	ISNULL(b.address,'') Address
                                            from dbo.client b 
                                            LEFT JOIN RaldalinCustomerRelations qc on b.clientid=qc.ErpBtypeID  and qc.shopID={query.shopId}
                                            where b.clientid > 0 {wheresql}";
            #endregion

            #region 分页查询
            //分页查询
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out  int rowCount, out  int pageCount);

            //分页设置
            query.rowCount = rowCount;
            // Totals are returned through query, since the method result holds only the rows.
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
            #endregion

        }

        protected string GetCustomerWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Null or empty filters add nothing, leaving only the clientid > 0 condition.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string erpCustomerNo;
            string erpCustomerName;
            string relationsType;
            StringBuilder whereSql = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out erpCustomerNo) && !string.IsNullOrWhiteSpace(erpCustomerNo))
            {
                // Wraps the value for a contains match: ErpNo A1 becomes parameter %A1% and adds
                // b.code like @ErpNo.
                db.AddInParam("ErpNo", "%" + erpCustomerNo + "%");
                whereSql.Append(" and b.code like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpCustomerName) && !string.IsNullOrWhiteSpace(erpCustomerName))
            {
                db.AddInParam("ErpName", "%" + erpCustomerName + "%");
                // Filters on name only, even though the selected ErpBtypeName may come from
                // shortname.
                whereSql.Append(" and b.name like @ErpName");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                switch (relationsType)
                {
                    // Value 1 keeps customers that already have a relation row for the shop, and 2
                    // keeps those without one. Any other value adds no filter.
                    case "1":
                        whereSql.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        whereSql.Append(" and qc.ID is null");
                        break;
                    default:
                        break;
                }

            }
            return whereSql.ToString();
        }

        #endregion
    }
}
