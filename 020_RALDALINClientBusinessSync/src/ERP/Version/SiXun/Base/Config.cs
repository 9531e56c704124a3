/*
 * Lists ERP customer records from t_bd_supcust_info for the customer relation settings, with
 * optional filters on customer number and name. GetRaldalinCustomerRelations builds its filter
 * through GetProductWhereByDcWhere, which registers the SQL parameters on the same IDataBase, and
 * then fetches one page. Because it returns a plain list, the row and page counts are written back
 * onto the query object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SiXun.Base
{
    public class Config : IConfig
    {

        /// <summary>
        /// 获取客户关联设置
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            var sqlWhere = GetProductWhereByDcWhere(db, query.dicWhere);

            // ID, the shop-side store fields and the flags are constant zeros or empty strings, so
            // every record comes back unmapped.
            var sqlcmd = @"
                            SELECT 
                            0 ID,
                            0  EcShopStoreID,
                            ''  EcShopStoreNo,
                            ''  EcShopStoreName,
                            0  IsEcDelete,
                            b.supcust_no as ErpBtypeID,
                            b.supcust_no as ErpBtypeNo,
                            b.sup_name as ErpBtypeName,
                            ISNULL(b.sup_addr,'') AS address,             
                            0 Deleted						 
                            FROM t_bd_supcust_info b  (NOLOCK)
                            where 1=1 " + sqlWhere;

            // Pages are ordered by customer number.
            db.AddSelect("(" + sqlcmd + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);


            // The caller reads the totals from query, since the return value carries only the
            // rows.
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return dt.ToEntitiyList<RaldalinCustomerRelations>();

        }

        #region 公用SQL组装
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no filter and registers no parameters.
            if (dicWhere == null || !dicWhere.Any())
                return string.Empty;

            string temp;
            string temp2;
            var sb = new System.Text.StringBuilder();
            // Blank values are ignored. With ErpNo "S01" and ErpName "tea" the result is " and
            // b.supcust_no = @ErpNo and b.sup_name like @ErpName", with @ErpName set to "%tea%".
            if (dicWhere.TryGetValue("ErpNo", out temp) && !string.IsNullOrWhiteSpace(temp))
            {
                db.AddInParam("ErpNo", temp ?? "");
                sb.Append(" and b.supcust_no = @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out temp2) && !string.IsNullOrWhiteSpace(temp2))
            {
                db.AddInParam("ErpName", "%" + temp2 + "%");
                sb.Append(" and b.sup_name like @ErpName");
            }

            return sb.ToString();
        }
        #endregion

    }
}
