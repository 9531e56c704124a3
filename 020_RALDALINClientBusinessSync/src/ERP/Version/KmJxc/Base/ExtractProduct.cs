/*
 * Pages items from the item table. Each query is wrapped as derived table y and handed to the
 * paging call on db. One listing hides items already saved in the extraction selection for the
 * shop. The other lists each item as a single-unit SKU alongside any e-commerce SKU linked to it
 * in that shop.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KmJxc.Base
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// Lists items not yet recorded in RaldalinExtractProductSelect for this shop, so
        /// already-extracted items drop out of later pages.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            var where = " AND A.item_no<>'' ";
            // Only selection records with the same IsIncludeReverse value hide an item: an item
            // saved with 1 still appears when this query asks for 0. The value is converted with
            // -1 as the fallback, so an integer is spliced into the SQL.
            var where2 = $" and b.IsIncludeReverse ={query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1)}";

            // The keyword is a contains match on the item name only, not its code.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where += $" and (a.item_name like @ErpProductName)";
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // The item code fills Prec, PtypeID and PUserCode alike, and Soncount and IsGroup are
            // fixed at 0.
            var sql = $@"select item_no as Prec,item_no as PtypeID,item_name as PFullName,0 Soncount,0 IsGroup,item_no as PUserCode 
                      from bi_t_item_info a with (nolock)
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.item_no = b.erpProductId and b.shopId = {query.shopId} {where2}) {where} ";

            db.PageSize = query.pageSize;
            db.AddSelect($"({sql})y", "y.PtypeID");

            int rowCount, pageCount;
            var table = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<PtypeInfo>>
            {
                data = table.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            var where = "  a.item_no <>'' and a.item_name <>'' ";
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            // Despite the key name, skus is compared for exact equality with item_name.
            if (!string.IsNullOrEmpty(skus))
            {
                where += " and a.item_name = @skus";
                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;
            // The left join keeps unlinked items with empty ec fields. An item linked to several
            // ec SKUs in this shop appears once per link.
            var sql = $@"
                    SELECT 
                    a.item_no skuId,
                    a.item_no skuCode, 
                    a.item_name  skuName,
                    a.unit_no skuUnitName,
                    1 skuUnitRate,
                    isnull(c.EcShopSkuID,'') ecSkuId ,
                    isnull(c.EcShopSkuNo,'') ecSkuCode ,
                    isnull(c.EcShopSkuName,'') ecSkuName  
                    from bi_t_item_info a 
					left join RaldalinProductRelations c on c.ErpProductID = a.item_no AND c.shopId = {query.shopId}  
                    where {where} ";

            db.AddSelect($"({sql})y", "y.skuId");

            int rowCount, pageCount;
            var table = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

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
