/*
 * Pages through partner records with SQL taken from the shop's decrypted script configuration, not
 * from a fixed query. GetRaldalinCustomerRelations loads that configuration through GetSqlHelper.
 * It then wraps the configured partner SQL in an outer query with optional number and name
 * filters. Finally it runs the query through the database object's paging and writes the row and
 * page counts back onto the query object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETLSelfDefined.Base
{
    public class Config : IConfig
    {
        /// <summary>
        /// Set on every call to GetRaldalinCustomerRelations, so calls on the same instance
        /// overwrite one another's value.
        /// </summary>
        private SqlGennerParam sqlGennerParam; 
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
   
            // The passed-in database is replaced by db.MultiDb.DB, so the parameters and paging
            // below act on that object.
            db = db.MultiDb.DB;
            sqlGennerParam = GetSqlHelper.GetSqlParam(query.shopId);
            // GetSqlParam returns null when the shop has no script file or the decrypted content
            // parses to nothing; either case is reported as an exception.
            if (sqlGennerParam == null)
            {
                throw new Exception("未检测到脚本配置信息，请联系QCT技术人员处理");
            }
            var objSql = sqlGennerParam.sqlGetPartner;
            if (string.IsNullOrEmpty(objSql?.sql))
            {
                throw new Exception("未检测获取门店信息的配置脚本");
            }

            var dicWhere = query.dicWhere;
            string filter = "";
            string key;
            // The number is bound as a parameter and matched exactly; a missing or blank value
            // adds no clause.
            if (dicWhere.TryGetValue("ErpNo", out key) && !String.IsNullOrWhiteSpace(key))
            {
                db.AddInParam("ErpNo", key ?? "");
                filter += " and b.ErpBtypeNo = @ErpNo";
            }

            string value;
            // The name is bound as a parameter and wrapped for a contains match; for example, abc
            // becomes %abc%.
            if (dicWhere.TryGetValue("ErpName", out value) && !String.IsNullOrWhiteSpace(value))
            {
                db.AddInParam("ErpName", "%" + value + "%");
                filter += "  and b.ErpBtypeName like @ErpName";
            }

            // The configured SQL is wrapped as derived table B, so the filters can refer to its
            // output columns ErpBtypeNo and ErpBtypeName. "WHERE 1=1" lets each filter begin with
            // "and".
            var query_SqlRow = @"
                          select * from (
                                 " + objSql.sql+ @"
                            )  B WHERE 1=1 " + filter;
            // The filtered query is wrapped again as y, and y.ErpBtypeID is handed to AddSelect
            // for paging, so the configured SQL must return an ErpBtypeID column.
            db.AddSelect("(" + query_SqlRow + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int rowCount; int pageCount;
            // The row and page counts come back through out parameters and are copied onto query
            // for the caller.
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
    }
}
