/*
 * Builds a paged list of ERP customers from T_customer, optionally filtered by code and by part of
 * the name. GetProductWhereByDcWhere adds its parameters to the shared db object and returns
 * matching SQL fragments. GetRaldalinCustomerRelations appends those fragments to a fixed SELECT
 * and runs the paged query. It then writes the row and page counts back into the query object and
 * maps the rows to entities. The parameters must be on db before GetResultToTable runs, which the
 * call order here ensures.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JJSMB.Base
{
    /// <summary>
    /// 金蝶SMB数据轻卡行业：配置管理接口
    /// </summary>
    public class Config : IConfig
    {
        /// <summary>
        /// 将配置检索条件转成SQL语句where条件
        /// </summary>
        /// <param name="dicWhere">检索条件</param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no filter, so the outer "where 1=1" returns every
            // customer.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string ErpNo = null, ErpName = null;

            StringBuilder sbWhere = new StringBuilder();
            // A blank value is skipped just like a missing key, so it never narrows the result.
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", ErpNo ?? "");
                sbWhere.Append(" and b.C_gbcode = @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                // The value is wrapped for a substring match, so "abc" becomes "%abc%".
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sbWhere.Append(" and b.c_name like @ErpName");
            }

            // Each fragment starts with " and ", so the result can follow "where 1=1" directly,
            // for example " and b.C_gbcode = @ErpNo and b.c_name like @ErpName".
            return sbWhere.ToString();
        }
        /// <summary>
        /// 查找往来单位列表
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // This must run before AddSelect and GetResultToTable, because it adds the filter
            // parameters to the same db instance.
            var where = GetProductWhereByDcWhere(db, query.dicWhere);

            // Shop-side columns are fixed placeholders so rows map onto RaldalinCustomerRelations;
            // only the ErpBtype columns carry ERP data.
            string strSql = @"
                         SELECT 
                               0 ID,
                               0  EcShopStoreID,
                              ''  EcShopStoreNo,
                              ''  EcShopStoreName,
                               0  IsEcDelete,
                               b.c_id as ErpBtypeID,
                               b.C_gbcode as ErpBtypeNo,
                               b.c_name as ErpBtypeName,
                               '' AS address,
                               b.Dt_begin CreateTime,
                               0  Deleted						 
                               FROM T_customer b (NOLOCK)
                            where 1=1 " + where;

            // The whole query is wrapped as a derived table aliased y, so the paging call sees a
            // single source; y.ErpBtypeID is passed with it.
            db.AddSelect("(" + strSql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out int rowCount, out pageCount);
            // The totals go back into the caller's query object so it can show paging information.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
    }
}
