/*
 * Reads customer records from SO_CUSTOMERS one page at a time for sync publishing.
 * GetRaldalinCustomerRelations first calls GetProductWhereByDcWhere, which registers LIKE
 * parameters on the shared IDataBase and returns the matching clause text. It then wraps the query
 * as a subquery, runs it paged and writes the totals back into the query object. GetAccounting
 * returns an empty list.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CALDERIX.Base
{
    public class Config : IConfig
    {
        #region 发布同步数据

        #region 客户基础信息表
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // This must run before GetResultToTable, because the :ErpNo and :ErpName placeholders
            // in the returned clause refer to parameters it adds to db.
            string ProductWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            string sql = @"
                            select 
                                b.CUSTOMER_ID  ErpBtypeID,
                                b.CUSTOMER_NUM  ErpBtypeNo,
                                b.CUSTOMER_NAME ErpBtypeName,
	                            B.PROVINCE_NAME||B.CITY_NAME||B.VILLAGE_NAME  ADDRESS
                            from SO_CUSTOMERS B  
                            where 1=1 " + ProductWhere + "";

            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID"); db.PageSize = query.pageSize;
            // The totals come back through out parameters and are copied onto query, so the caller
            // can page.
            int pageCount; int rowCount; DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount); query.rowCount = rowCount; query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// 组织where查询条件
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no filter and registers no parameters, so every
            // customer matches.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            StringBuilder productWhere = new StringBuilder();
            string _ErpNo = string.Empty;
            if (dicWhere.TryGetValue("ErpNo", out _ErpNo) && !string.IsNullOrWhiteSpace(_ErpNo))
            {
                // The value is wrapped in % so it matches anywhere in the number, e.g. "12"
                // becomes "%12%". Blank or whitespace values are skipped.
                db.AddInParam("ErpNo", "%" + _ErpNo + "%"); productWhere.Append(" and B.CUSTOMER_NUM like :ErpNo");
            }
            string _ErpName = string.Empty;
            if (dicWhere.TryGetValue("ErpName", out _ErpName) && !string.IsNullOrWhiteSpace(_ErpName))
            {
                db.AddInParam("ErpName", "%" + _ErpName + "%"); productWhere.Append(" and B.CUSTOMER_NAME like :ErpName");
            }
            return productWhere.ToString();
        }
        #endregion

        
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return new List<ZTModel> { };
        }
        #endregion
    }
}
