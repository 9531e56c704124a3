/*
 * Serves paged ERP inventory queries for product distribution and SKU mapping. Both methods build
 * a SELECT over AA_Inventory and wrap it as derived table y for the database helper's paging,
 * keyed by the item ID. The resulting page is converted into entity lists together with the record
 * and page counts the helper reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V190
{
    /// <summary>
    /// 铺货商品信息业务层
    /// </summary>
    public class ExtractProduct : V120.ExtractProduct
    {

        /// <summary>
        ///  返回(存在并且未铺货 )
        ///  铺货部分
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // IsIncludeReverse is read from the filters with -1 passed as the fallback and is
            // matched against the selection table's column of the same name.
            int IsIncludeReverse = query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1);

            // The keyword is wrapped in % so it matches anywhere in the item code or name; an
            // empty keyword matches every item whose code or name is not null.
            db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            //添加不存在商品表的数据
            string sql = string.Format(@"SELECT CAST (a.id AS varchar(50)) Prec,a.id PtypeID,a.name PFullName,0 Soncount ,
                                0 IsGroup,a.code PUserCode 
						   FROM AA_Inventory A (nolock) 
                      where (a.code like @ErpProductName or a.name like @ErpProductName) 
                            and not exists(select b.erpproductid from {0}RaldalinExtractProductSelect b where a.id = b.erpProductId 
                            and b.IsIncludeReverse={1} and b.shopId = {2}) ", "raldalin_sys_data..", IsIncludeReverse, query.shopId);

            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            int records, pageIndex;
            // The out value named pageIndex is what the result reports as pageCount.
            var data = db.GetResultToTable(query.pageIndex, out records, out pageIndex);

            PageResult<List<PtypeInfo>> result = new PageResult<List<PtypeInfo>>
            {
                data = data.ToEntitiyList<PtypeInfo>(),
                pageCount = pageIndex,
                rowCount = records,
                pageSize = query.pageSize
            };
            return result;
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Items with an empty code or name never appear.
            string where = "  a.code <>'' and a.name <>'' ";

            // An empty skus value applies no extra filter; otherwise the item code must equal it
            // exactly.
            string skus = query.dicWhere["skus"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(skus))
            {
                where += " and a.code = @skus";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            // Left joins keep items that have no unit or no relation row for this shop, and
            // missing EC fields come back as empty strings.
            var tableName = string.Format(@"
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
                    LEFT JOIN {0}RaldalinProductRelations d ON d.ErpProductID = a.id AND d.shopId = {1} 
                    where {2} ", "raldalin_sys_data..", query.shopId, where);

            db.AddSelect("(" + tableName + ")y", "y.skuId");
            int records, pageIndex;
            var data = db.GetResultToTable(query.pageIndex, out records, out pageIndex);

            PageResult<List<ErpSkuUnitInfo>> result = new PageResult<List<ErpSkuUnitInfo>>
            {
                data = data.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageIndex,
                rowCount = records,
                pageSize = query.pageSize
            };
            return result;
        }
   
    }
}
