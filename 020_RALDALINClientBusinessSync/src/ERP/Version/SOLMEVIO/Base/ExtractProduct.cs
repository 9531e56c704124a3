/*
 * Reads goods from the ERP database into paged lists for one shop. GetPtypeList returns goods that
 * are not yet recorded in the shop's extract-selection table. GetPageUnitSkuList returns each
 * goods with its units and any shop SKU it is linked to. Both methods build a SQL subquery, wrap
 * it as y for IDataBase.AddSelect, and set the page size. They then read one page with
 * GetResultToTable, which also reports the total row and page counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RALDALIN.Client.Business.Sync.ERP.Version.SOLMEVIO.Base
{
    /// <summary>
    /// 提取商品
    /// </summary>
    public class ExtractProduct : IExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int count = 0, pageCount = 0;
            string strwhere = " A.Goods_Id<>'' ";
            string strProductWhere = "";
            // The reverse flag from dicWhere goes into the NOT EXISTS clause, so only selection
            // rows with that IsIncludeReverse value hide a goods. The value passes through
            // ToInt32IfNull with -1 as the fallback.
            strProductWhere = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                strwhere += string.Format(" and (a.Goods_name like @ErpProductName)", query.keyword);
                // The keyword is bound as a parameter wrapped in % signs, so it matches anywhere
                // in the goods name. For the keyword tea, the pattern is %tea%.
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // Goods already present in RaldalinExtractProductSelect for this shop are left out.
            // Every returned row carries Soncount 0 and IsGroup 0.
            string strSql = string.Format(@"SELECT  a.GOODS_ID Prec,a.GT_ID PtypeID,GOODS_NAME PFullName,0 Soncount ,0 IsGroup,a.GOODS_CODE PUserCode
                    FROM goods a
                      where not exists(select b.erpproductid from {3}RaldalinExtractProductSelect b where a.Goods_Id = b.erpProductId and b.shopId = {0} {2}) and {1} ", query.shopId, strwhere, strProductWhere, "raldalin_sys_data.");
            db.PageSize = query.pageSize;
            db.AddSelect("(" + strSql + ")y", "y.PtypeID");
            var dt = db.GetResultToTable(query.pageIndex, out count, out pageCount);
            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = count,
                pageSize = query.pageSize
            };

        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string strwhere = "  a.GOODS_CODE <>'' and a.GOODS_NAME <>'' ";
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                // The skus value is matched whole against one goods code with an equality test,
                // not split into a list.
                strwhere += " and (a.GOODS_CODE = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            // The left joins keep a goods even when it has no unit or no shop link, giving one row
            // per goods-unit pair. IFNULL turns missing shop SKU fields into empty strings.
            string strSql = string.Format(@"
                    SELECT 
                    a.GOODS_ID skuId,
                    a.GOODS_CODE skuCode, 
                    a.GOODS_NAME  skuName,
                    c.MEAS_NAME skuUnitName,
                    b.CONV_RATIO skuUnitRate,
                    IFNULL(d.EcShopSkuID,'') ecSkuId ,
                    IFNULL(d.EcShopSkuNo,'') ecSkuCode ,
                    IFNULL(d.EcShopSkuName,'') ecSkuName 
                    FROM goods  a LEFT JOIN goods_measurement b ON a.GOODS_ID = b.GOODS_ID 
                    LEFT JOIN measurement c ON b.MEAS_ID = c.MEAS_ID   
                    LEFT JOIN {0}qctproductrelations d ON d.ErpProductID = a.Goods_Id AND d.shopId = {1} 
                    where {2} ", "raldalin_sys_data.", query.shopId, strwhere);
            // Rows are ordered by skuId, then unit name, rate and shop SKU id, so the units of one
            // goods keep a fixed order across pages.
            db.AddSelect("(" + strSql + ")y", "y.skuId,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            int count = 0, pageCount = 0;
            var dt = db.GetResultToTable(query.pageIndex, out count, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = count,
                pageSize = query.pageSize
            };

        }



    }
}
