/*
 * Lists suppliers from the Dm_Gys table as customer-relation entities, one page at a time,
 * optionally filtered by supplier code or name. GetRaldalinCustomerRelations first asks
 * GetProductWhereByDcWhere for an extra WHERE fragment. That call also registers the matching
 * parameters on the same db object. The query is then wrapped as a derived table, db pages it, and
 * the paging totals are written back onto the query object.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.ChaoWangSYGLXT
{
    /// <summary>
    /// 配置项
    /// </summary>
    public class Config : Base.Config
    {
        /// <summary>
        /// 往来单位接口
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(Infrastructure.DataBase.IDataBase db, QueryPageParam query)
        {
            // This call must come before GetResultToTable, because it adds the @ErpNo and @ErpName
            // parameters to db that the fragment refers to.
            string ProductWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            // The constant 0 and '' columns fill entity fields that have no source in this table.
            // ErpBtypeID and ErpBtypeNo both come from Trade_no. Only suppliers whose Ty_flag is
            // '正常' are listed.
            string sql = $@"
                            SELECT 
                                0  ID,
                                0  EcShopStoreID,
                                '' EcShopStoreNo,
                                '' EcShopStoreName,
                                0  IsEcDelete,
                                b.Trade_no as ErpBtypeID,
                                b.Trade_no as ErpBtypeNo,
                                b.Trader as ErpBtypeName,
                                '' AS address,
                                '' CreateTime,
                                0 as Deleted							 
                            FROM Dm_Gys b 
                            where 1=1 and Ty_flag='正常' {ProductWhere}";
            // The query becomes derived table y, sorted by y.ErpBtypeID, so pages come out in
            // supplier-code order.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int recordCount, pageCount;
            // Fetches only the page named by query.pageIndex and reports the total row and page
            // counts through the out parameters.
            var tableSource = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount);

            // The totals go back through the query object, so the caller reads them there instead
            // of from the returned list.
            query.rowCount = recordCount;
            query.pageCount = pageCount;

            return tableSource.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 根据查询条件获取查询的where条件
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected override string GetProductWhereByDcWhere(Infrastructure.DataBase.IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary gives no filter and adds no parameters.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string erpNo = null;
            string erpName = null;
            StringBuilder sbProductWhere = new StringBuilder();
            // Blank or whitespace values are ignored. For example, ErpNo "A1" becomes the
            // parameter "%A1%", which matches any Trade_no containing A1.
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                db.AddInParam("ErpNo", $"%{erpNo}%");
                sbProductWhere.Append(" and b.Trade_no like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", $"%{erpName}%");
                sbProductWhere.Append(" and b.Trader like @ErpName");
            }
            // Each clause starts with " and", so the fragment can follow "1=1" directly. It is
            // empty when neither key has a value.
            return sbProductWhere.ToString();
        }
    }
}
