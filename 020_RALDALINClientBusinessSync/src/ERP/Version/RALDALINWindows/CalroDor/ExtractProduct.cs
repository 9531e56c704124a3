/*
 * Serves paged product lookups from the ERP's goodtb table. GetPtypeList returns products as flat,
 * non-group entries, with an optional name search. GetPageUnitSkuList returns each product as a
 * SKU with a single unit at rate 1, optionally narrowed to one spno. Both build a SELECT, wrap it
 * as derived table y for db.MultiDb.DB paging, and map the returned page to entities along with
 * the page and row counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Web;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.BelvaLix;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CalroDor
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractProduct 
    {
        #region 原始化数据
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Products with an empty spno are never listed.
            string whereSql = " A.spno<>'' ";
            string whereSqlAppent =string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1)); 
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql += string.Format(" and (a.goods like @ErpProductName)", query.keyword);
                // The keyword reaches SQL only as parameter @ErpProductName, wrapped in % on both
                // sides so it matches anywhere in the product name.
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // The product number doubles as Prec and PtypeID, and Soncount and IsGroup are fixed
            // at '0', so every product comes back as a leaf entry.
            string sqlStart = string.Format(@"select a.spno as Prec,a.spno as PtypeID,a.goods as PFullName,'0' as Soncount,'0' as IsGroup,a.spbm as PUserCode 
                      from  goodtb a 
                      where {1}", query.shopId,  whereSql,whereSqlAppent);

            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect("(" + sqlStart + ")y", "y.PtypeID");
            int rowCount, pageCount;

            // ToEntitiyList turns this page's rows into PtypeInfo objects; the counts come from
            // the same paged query.
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            PageResult<List<PtypeInfo>> result = new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize

            };
            return result;
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {

            string whereSql = "c.spno<>'' ";


            //商品+单位请求通道。
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!String.IsNullOrEmpty(skus))
            {
                // Matches spno exactly through parameter @skus; an empty value adds no filter, so
                // all products qualify.
                whereSql += " and (c.spno = @skus)";
                // This parameter is added through db.MultiDb.DB, the same object that holds the
                // query and page settings.
                db.MultiDb.DB.AddInParam("skus", skus);
            }
            //结果集
                                      
            
               db.MultiDb.DB.PageSize = query.pageSize;
                // Returns one row per product, whose sales unit is its only unit, with rate 1.
                string sqlStart = @"                             
                           select  
                            spno as skuId,
                            goods as skuName,
                            spbm as skuCode,
                            sunit as  skuUnitName,
                            1 as skuUnitRate
                            from  goodtb c
                          WHERE " + whereSql + @"  
                    ";

                db.MultiDb.DB.AddSelect("(" + sqlStart + ")y", "y.SKUID");
                int rowCount, pageCount;

                DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
           

            PageResult<List<ErpSkuUnitInfo>> result = new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize

            };
            return result;
        }
        #endregion




    }
}
