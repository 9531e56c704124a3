/*
 * Serves paged item lookups against the TIGER ERP item table. GetPtypeList lists items that have
 * not yet been selected for a shop. GetPageUnitSkuList lists each item twice: once in its base
 * unit from ba_unit_info at rate 1, and once as '箱' using in_stock_factor as the rate. Both
 * methods register parameters with AddInParam, wrap their SQL as derived table y, set db.PageSize
 * and call GetResultToTable.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Collections.Generic;

using System.Linq;
using System.Data;

using RALDALIN.Client.Business.Sync.ERP.Interface;

using RALDALIN.Client.Infrastructure.Extension;

using RALDALIN.Client.Model;

using RALDALIN.Client.Model.LANMENEX;
using QueryParam = RALDALIN.Client.Model.QueryParam;



namespace RALDALIN.Client.Business.Sync.ERP.Version.TIGER.Base
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// Lists ERP items not yet selected for this shop. Items already in
        /// RaldalinExtractProductSelect for the same shop and IsIncludeReverse value are left out.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryParam.QueryPageParam query)
        {
            string whr = " "; //条件
            // Indexing dicWhere directly requires the IsIncludeReverse key to be present. Its
            // value is compared inside the not-exists subquery, so a selection made under a
            // different IsIncludeReverse value does not hide the item.
            string wh = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));

            // A non-blank keyword filters on item_name. @ErpProductName gives a contains match and
            // @erpNo an equality match on the same column.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            { //关键查询词
                whr += string.Format(" and (a.item_name like @ErpProductName or a.item_name = @erpNo )", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("erpNo", query.keyword ?? "");
            }
            // item_no fills Prec, PtypeID and PUserCode. Soncount and IsGroup are constant 0, so
            // every row is a leaf item.
            string strSql = string.Format(@"  select a.item_no as Prec,a.item_no as PtypeID,a.item_name as PFullName,
                            0 Soncount,0 IsGroup, a.item_no as PUserCode 
                            from item a (NOLOCK)
                            where not exists(select b.erpproductid from {0}RaldalinExtractProductSelect b where a.item_no = b.erpProductId and b.shopId = {1} {2}) {3} ", ConStr.sysdb, query.shopId, wh, whr
                 );

            db.PageSize = query.pageSize;
            db.AddSelect("(" + strSql + ")y", "y.PtypeID");
            int pageCount;
            int rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out pageCount, out rowCount);
            return new PageResult<List<PtypeInfo>>() { data = dt.ToEntitiyList<PtypeInfo>(), pageCount = rowCount, rowCount = pageCount, pageSize = query.pageSize };
        }



        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryParam.QueryPageParam query)
        {
            // The "1=1" base lets the optional filter be appended with "and".
            string whrSql = " 1=1  ";
            // The skus key must be present in dicWhere. An empty value lists every item.
            string skus = query.dicWhere["skus"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(skus))
            {
                // The whole string is compared with skuCode for equality, so one code is matched
                // per call.
                whrSql += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            // An item with in_stock_factor 12 yields two rows: its base unit at rate 1 and '箱' at
            // rate 12. Because of the inner join, an item whose unit_no has no ba_unit_info row
            // gets only the '箱' row.
            var strSql = $@"
                          
                           SELECT A.* FROM (
                                SELECT 
                                a.item_no    skuId ,
                                a.item_no  skuCode ,
                                a.item_name  skuName,
                                b.unit_name  skuUnitName,
                                1       skuUnitRate,
                                ''      ecSkuId,
                                ''      ecSkuCode,
                                ''      ecSkuName,
                                a.item_subno AS barCode
                                FROM  dbo.item a (NOLOCK) 
                                INNER JOIN dbo.ba_unit_info b (NOLOCK) ON a.unit_no= b.unit_no
                                UNION ALL 
                                SELECT 
                                a.item_no  skuId ,
                                a.item_no  skuCode ,
                                a.item_name  skuName,
                                '箱'  skuUnitName,
                                a.in_stock_factor    skuUnitRate,
                                ''      ecSkuId,
                                ''      ecSkuCode,
                                ''      ecSkuName,
                                a.item_subno AS barCode
                                FROM  dbo.item a  (NOLOCK) 
                            )
                          A
                          WHERE {whrSql}  
                    ";

            // SKUID is shared by the two unit rows of one item, so paging sorts on unit name and
            // rate as well.
            db.AddSelect("(" + strSql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate");
            int pageCount;
            int rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out pageCount, out rowCount);
            return new PageResult<List<ErpSkuUnitInfo>>() { data = dt.ToEntitiyList<ErpSkuUnitInfo>(), pageCount = rowCount, rowCount = pageCount, pageSize = query.pageSize };

        }






    }
}
