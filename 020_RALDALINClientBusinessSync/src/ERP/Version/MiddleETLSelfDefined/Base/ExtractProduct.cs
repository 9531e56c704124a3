/*
 * Reads ERP SKU and unit rows for one shop by wrapping that shop's configured SQL script as a
 * subquery, optionally filtered to one SKU code. The query runs on the ERP-side database and is
 * paged when that database supports paging. Product-type lookup for black and white lists throws
 * instead of querying.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extends;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETLSelfDefined.Base
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// Reassigned on every call from the query's shop, so it always holds the scripts of the
        /// shop last queried.
        /// </summary>
        SqlGennerParam sqlGennerParam;

        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Queries and parameters go to db.MultiDb.DB, not to db itself, so the parameter added
            // below belongs to the same object that runs the query.
            IDataBase newdb = db.MultiDb.DB;
            sqlGennerParam = GetSqlHelper.GetSqlParam(query.shopId);

            string strSql = sqlGennerParam.sqlGetProductList?.sql;
            if (string.IsNullOrEmpty(strSql)) { throw new Exception("未检测获取商品信息的配置脚本"); }

            // The always-true base condition lets each optional filter be appended as " and ...".
            string strWhere = @" 1=1  ";

            // A null or empty "skus" value means no SKU filter, and every row of the script is
            // returned.
            string goodCode = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(goodCode))
            {
                strWhere += " and (a.skuCode = @skus)";
                newdb.AddInParam("skus", goodCode);
            }

            // The configured script becomes derived table A, so the filter applies to its output;
            // it must expose a skuCode column when a SKU is given.
            string strCmd = $@"
                          
                           SELECT A.* FROM (
                                   {strSql}
                            )      A
                          WHERE {strWhere}  
                    ";
            int rowscount, pagecount;
            DataTable dt;
            if (newdb.IsSupportPaging)
            {
                newdb.PageSize = query.pageSize;
                // The paging helper receives the wrapped command as derived table y, with y.SKUID
                // as its column argument.
                newdb.AddSelect($"({strCmd})y", "y.SKUID");
                dt = newdb.GetResultToTable(query.pageIndex, out rowscount, out pagecount);
            }
            else
            {
                // Without paging the whole result counts as one page, and rowCount is the number
                // of rows returned.
                pagecount = 1;
                dt = newdb.GetDataTable(strCmd);
                rowscount = dt.Rows.Count;
            }
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pagecount,
                rowCount = rowscount,
                pageSize = query.pageSize
            };

        }


        /// <summary>
        /// 自定义抽数版本不支持，黑白名单添加功能
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException("自定义ETL抽数版本，不支持黑白名单选择添加，请手动导入黑白名单");
        }


    }
}
