/*
 * Pages ERP products, product units and end-level product categories for selection lists. Each
 * query is wrapped as the derived table y through db.AddSelect and paged with db.PageSize and
 * query.pageIndex. The product and category lists leave out ids already recorded in
 * RaldalinExtractProductSelect for the shop, while the unit list left-joins existing product
 * relations.
 */
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    public class ExtractProduct : IExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int rowCount;
            int pageCount;
            // Used to filter the exclusion subquery; it defaults to -1 when the value cannot be
            // read as an integer.
            var InReverse = query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1);

            // The keyword is wrapped for a contains-match on code or name; "tea" becomes "%tea%",
            // and an empty keyword gives "%%", which matches every non-null value.
            db.AddInParam("ErpProductName", $"%{query.keyword}%");

            // A product is left out only when a selection row exists for the same product id, the
            // same IsIncludeReverse value and the same shop.
            string PtypeSql = string.Format(@"SELECT CAST (a.id AS varchar(50)) Prec,a.id PtypeID,a.name PFullName,0 Soncount ,
                                0 IsGroup,a.code PUserCode 
						   FROM AA_Inventory A (nolock) 
                      where (a.code like @ErpProductName or a.name like @ErpProductName) 
                            and not exists(select b.erpproductid from {0}RaldalinExtractProductSelect b where a.id = b.erpProductId 
                            and b.IsIncludeReverse={1} and b.shopId = {2}) ", "raldalin_sys_data..", InReverse, query.shopId);
            db.PageSize = query.pageSize;
            // The paging helper selects from the wrapped query, using y.PtypeID as its key column.
            db.AddSelect($"({PtypeSql})y", "y.PtypeID");
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        public override PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Products with an empty code or name are always excluded, and a non-empty skus value
            // narrows the list to one exact product code.
            string skuSql = "  a.code <>'' and a.name <>'' ";
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))//sku同步
            {
                skuSql += " and a.code = @skus";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            // The left joins keep products that have no unit or relation; a missing relation
            // appears as empty strings in the ec fields.
            string sql = $@"
                    SELECT 
                    CAST (a.id AS varchar(50)) skuId,
                    a.code skuCode, 
                    a.name  skuName,
                    b.name skuUnitName,
                    b.changeRate skuUnitRate,
                    isnull(d.EcShopSkuID,'') ecSkuId ,
                    isnull(d.EcShopSkuNo,'') ecSkuCode ,
                    isnull(d.EcShopSkuName,'') ecSkuName 
                    from AA_Inventory a LEFT JOIN AA_Unit b ON a.idunit = b.id 
                    LEFT JOIN raldalin_sys_data..RaldalinProductRelations d ON d.ErpProductID = a.id AND d.shopId = {query.shopId} 
                    where {skuSql} ";
            db.AddSelect($"({sql})y", "y.skuId");
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);

            return new PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<Model.LANMENEX.ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }





        /// <summary>
        /// erp2.0的分类对应推送选中的分类
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> getPtypeCategory(IDataBase db, QueryPageParam query)
        {
            // Only leaf categories that are enabled and have a non-empty code are listed.
            string whereSql = " AND A.code<>'' ";
            // Category selections are stored with IsIncludeReverse 2, so only those rows hide a
            // category.
            string reverse = " and b.IsIncludeReverse =2";

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The format string has no placeholder, so the keyword reaches SQL only through
                // the ErpProductName parameter.
                whereSql += string.Format($" and (a.name like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", $"%{query.keyword}%");
            }

            string sql = string.Format(@"select a.id as Prec,a.id as PtypeID,a.name as PFullName,0 Soncount,0 IsGroup,a.code as PUserCode 
                      from AA_InventoryClass a with (nolock)
                      where 
                      disabled =0 and isEndNode = 1 AND
                      not exists(select b.erpproductid from {0}RaldalinExtractProductSelect b where a.id = b.erpProductId and b.shopId = {1} {2}) {3} ",
                "raldalin_sys_data..", query.shopId, reverse, whereSql);

            db.PageSize = query.pageSize;
            db.AddSelect($"({sql})y", "y.PtypeID");

            // rowCount and pageCount come back from the paging helper and are copied into the
            // result along with the requested page size.
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }



    }
}
