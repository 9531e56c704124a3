/*
 * Pages through the goods table for product extraction and for SKU listing. GetPtypeList returns
 * goods with a non-empty code that have no RaldalinExtractProductSelect row for the shop under the
 * requested IsIncludeReverse value. That list can also be narrowed by a name keyword.
 * GetPageUnitSkuList returns goods with their type-0 unit and any shop SKU linked in
 * RaldalinProductRelations. Both wrap their SQL as a subquery for the paged helper on the given
 * IDataBase.
 */
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base
{
    public class ExtractProduct : IExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            var whereSql = " AND A.code<>'' ";
            // Reads IsIncludeReverse through the dictionary indexer, so the key must be present in
            // dicWhere. The value is converted by ToInt32IfNull with -1.
            var filterLinkSql = $" and b.IsIncludeReverse ={query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1)}"; //是否已转换过滤
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql += $" and ([name] like @ErpProductName)";
                db.AddInParam("ErpProductName", $"%{query.keyword}%");
            }

            // Prec, PtypeID and PUserCode all take the goods code, and every row reports Soncount
            // 0 and IsGroup 0.
            var tempSql = $@"select code as Prec,code as PtypeID,[name] as PFullName,0 Soncount,0 IsGroup,code as PUserCode 
                      from goods a WITH(NOLOCK)
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.code = b.erpProductId and b.shopId = {query.shopId} {filterLinkSql}) {whereSql} ";

            db.PageSize = query.pageSize;
            // y.PtypeID, which is the goods code, is the column passed to the paging helper.
            db.AddSelect($"({tempSql})y", "y.PtypeID");
            var dt = db.GetResultToTable(query.pageIndex, out var rowCount, out var pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Has no leading AND because this text follows WHERE directly.
            var whereSql = "  a.code <>'' and a.name <>'' ";
            var skus = query.dicWhere["skus"].ToStringIfNull();
            if (!string.IsNullOrEmpty(skus))
            {
                // Compares the code exactly against the whole skus value.
                whereSql += " and a.code = @skus";
                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;

            // The left joins keep goods that have no type-0 unit or no shop link. Unit fields then
            // come back null, while isnull turns the ec fields into empty strings.
            var tempSql = $@"
                    SELECT 
                    a.goodsid skuId,
                    a.code skuCode, 
                    a.name  skuName,
                    b.unitname skuUnitName,
                    b.rate skuUnitRate,
                    isnull(c.EcShopSkuID,'') ecSkuId ,
                    isnull(c.EcShopSkuNo,'') ecSkuCode ,
                    isnull(c.EcShopSkuName,'') ecSkuName 
                    from goods a left join goodsunit b on a.goodsid = b.goodsid  and b.unittype = '0' 
					left join RaldalinProductRelations c on c.ErpProductID = a.goodsid AND c.shopId = {query.shopId}  
                    where {whereSql} ";

            db.AddSelect($"({tempSql})y", "y.skuId");
            var dt = db.GetResultToTable(query.pageIndex, out var rowCount, out var pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
