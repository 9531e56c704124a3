/*
 * Pages ERP product data for binding. Each method builds a SQL derived table, wraps it as "(...)y"
 * for AddSelect together with a sort column, and lets GetResultToTable page it with the PageSize
 * set just before. The matching row and page counts come back through out parameters. GetPtypeList
 * lists leaf products that are not yet selected for the shop. GetPageUnitSkuList lists one row per
 * product unit, with the shop's e-commerce mapping where one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public class ExtractProduct : IExtractProduct
    {
        //要绑定商品，请使用这个
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Only products with sonnum=0 and a non-empty user code are listed.
            string whereSql = " AND sonnum=0 AND  A.usercode<>'' ";

            //是否包含已作废商品
            string strIsIncludeReverseWhere = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            // The keyword is bound as a parameter and wrapped in % on both sides, so "ab" matches
            // any full name containing "ab".
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql += string.Format(" and (a.fullname like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // The IsIncludeReverse condition sits inside the NOT EXISTS subquery. It narrows which
            // selection rows exclude a product, not which products are listed.
            string strDataSource =
                string.Format(@"select Pid as Prec,Pid as PtypeID,fullname as PFullName,0 Soncount,0 IsGroup,usercode as PUserCode 
                      from ptype a with (nolock)
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.Pid = b.erpProductId and b.shopId = {0} {2}) {1} "
                    , query.shopId, whereSql, strIsIncludeReverseWhere);



            // PageSize has to be set before GetResultToTable, which pages using it and
            // query.pageIndex.
            db.PageSize = query.pageSize;

            // Pages are ordered by PtypeID.
            db.AddSelect($"({strDataSource})y", "y.PtypeID");
            var table = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);

            return new PageResult<List<PtypeInfo>>()
            {
                data = table.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        /// <summary>
        /// Returns one row per product and unit pair from PType_Units_Ext. The LEFT JOIN keeps
        /// products that have no relation for this shop, and ISNULL turns their e-commerce columns
        /// into empty strings.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string whereSql = "c.UserCode<>'' ";
            var skus = query.dicWhere["skus"].ToStringIfNull();
          
            // A non-empty skus value is an exact match on one user code, not a list or a pattern.
            if (!string.IsNullOrEmpty(skus))
            {
                whereSql += string.Concat(" and (c.UserCode = @skus)");
                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;
            string strDataSource = @"
                            SELECT
                            c.Pid skuId,
                            c.UserCode skuCode,
                            c.FullName skuName,
                            e.FullName skuUnitName,
                            d.Rate skuUnitRate,
                            ISNULL(R.EcShopSkuID,'') ecSkuId,
                            ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                            ISNULL(R.EcShopSkuName,'') ecSkuName
                            FROM ptype C
                            inner join PType_Units_Ext d on c.typeId=d.PtypeID
                            inner join PType_Units e on d.UnitsId=e.UnitsId
                            LEFT JOIN RaldalinProductRelations R WITH (NOLOCK) ON  C.Pid=R.ErpProductID  AND R.ShopId='" + query.shopId.ToString() + @"'
                          WHERE " + whereSql + @"  
                    ";
            // Ordering by SKUID, then unit name, rate and ecSkuId, keeps the unit rows of one
            // product in a fixed order across pages.
            db.AddSelect($"({strDataSource})y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            var table = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);

            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = table.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
