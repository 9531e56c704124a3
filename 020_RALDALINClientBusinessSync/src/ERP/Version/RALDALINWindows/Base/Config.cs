/*
 * Pages through ERP business partners from the companies table and maps each row to a
 * RaldalinCustomerRelations entity whose e-commerce shop columns hold fixed placeholders. Optional
 * number and name filters become parameterised LIKE clauses on the same database object that later
 * runs the paged query. The totals that query reports are written back onto the caller's query
 * object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK.HH;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base
{
    public  class Config: Interface.IConfig
    {
        #region ///---------------------业务伙伴

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // The filter text must be built first, because it registers @ErpNo and @ErpName on db
            // and the query run below refers to them.
            string w = GetProductWhereByDcWhere(db, query.dicWhere);
            // The shop fields are fixed at 0 or empty, so every row comes back unmatched to a
            // shop. The trailing where 1=1 lets each added filter begin with and.
            string sql = @"
                            SELECT 
                           0 ID,
                           0  EcShopStoreID,
                           ''  EcShopStoreNo,
                           ''  EcShopStoreName,
                            0  IsEcDelete,
                            b.ID as ErpBtypeID,
                            b.pinyin as ErpBtypeNo,
                            b.name as ErpBtypeName,
                            b.addr AS address,
                            b.create_at CreateTime,
                            b.is_del Deleted											 
                            FROM companies b 
                            where 1=1 " + w + "";
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;

            int pageCount, rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Totals go back through the query object because the method returns only the rows.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        #endregion

        protected virtual string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string erpNo = null;
            string erpName = null;
            StringBuilder where = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                db.AddInParam("ErpNo", "%" + erpNo + "%");
                where.Append(" and b.pinyin like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", "%" + erpName + "%");
                where.Append(" and b.name like @ErpName");
            }
            return where.ToString();
        }
    }
}
