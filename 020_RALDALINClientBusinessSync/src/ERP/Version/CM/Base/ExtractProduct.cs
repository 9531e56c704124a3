/*
 * Pages through ERP products and categories for shop selection lists. GetPtypeList lists products
 * under one parent group, and getPtypeCategory lists parent categories; each leaves out ids
 * already stored in RaldalinExtractProductSelect for the shop. GetPageUnitSkuList expands products
 * into one row per unit and attaches the shop's linked platform SKU. Each method adds its
 * parameters to db, sets PageSize, wraps its query as derived table y through AddSelect, and lets
 * GetResultToTable return the page with row and page counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    public class ExtractProduct : IExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            string pareId = "";

            var keyword = query.keyword;
            var pageSize = (query.pageSize);
            var pageIndex = (query.pageIndex);
            var shopId = (query.shopId);
            // pareId is taken only when the key exists and its value is not empty; otherwise the
            // fixed value below is used.
            if (query.dicWhere.Keys.Contains("pareId") && !string.IsNullOrEmpty(query.dicWhere["pareId"].ToString()))
            {
                pareId = query.dicWhere["pareId"].ToString();
            }
           

            string strWhere = "";

            if (pareId.IsNullOrEmpty())
            {
                // Without a parent id the query lists the direct children of "00000".
                pareId = "00000";
            }
            db.AddInParam("pareId", pareId);
            // Stopped or deleted products are left out, and only direct children of pareId are
            // listed.
            strWhere = " and a.StopSale=0 and a.deleted=0 and ParId=@pareId ";    //根据分组id查询商品信息

            if (!keyword.IsNullOrEmpty())
            {
                // The keyword is bound as a parameter wrapped in %, so it matches anywhere in
                // fullname.
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                strWhere += " and fullname like @ErpProductName";
            }
            // A null value becomes -1. The exclusion below only drops products selected with this
            // same IsIncludeReverse value.
            var isIncludeReverse = query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1);
            string sql = @"select 
                                a.rec as Prec,
                                typeid as PtypeID,
                                ParId as ParID,
                                sonnum as Soncount,
                                case when sonnum>0 then 1 else 0 end IsGroup,
                                fullname as PFullName,
                                usercode as PUserCode 
                            from ptype a 
                            where not exists(select erpproductid from RaldalinExtractProductSelect where a.rec = erpProductId and IsIncludeReverse={0} and shopId={1} ) 
                            {2} ";
            // The format puts IsIncludeReverse and shopId into the NOT EXISTS check and appends
            // the filters. Products are matched to selections by rec, while getPtypeCategory
            // matches by typeId. IsGroup is 1 for any row whose sonnum is above 0.
            sql = string.Format(sql, isIncludeReverse, shopId, strWhere);
            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = pageSize;

            // The query runs as derived table y keyed on PtypeID. Its named parameters are already
            // on db, because they were added before this call.
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            DataTable dc = db.GetResultToTable(pageIndex, out rowCount, out pageCount);

            return new PageResult<List<PtypeInfo>>
            {
                data = dc.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Rows whose skuCode is blank or a single '-', '_' or '.' are excluded for every unit
            // slot, since the filter applies to the outer union alias a.
            string whereSql = " a.skuCode<>'' and a.skuCode<>'-' and a.skuCode<>'_' and a.skuCode<>'.'  ";   //默认过滤手动输入的商品----将编码设置为默认符号
            // "skus" holds one code matched exactly, not a list.
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                whereSql += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize=query.pageSize;
            // Each product gives one row for each filled unit slot: unit 1 at rate 1, then units 2
            // and 3 at their UnitRate values. Rows of one product share skuId, so paging uses a row
            // number ordered by skuId and unit slot.
            string sql = @"
                            select A.*,
                                ROW_NUMBER() OVER (ORDER BY A.skuId, A.unitNo) pageKey,
                                ISNULL(R.EcShopSkuID,'') ecSkuId,
                                ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                                ISNULL(R.EcShopSkuName,'') ecSkuName
                                from (
	                            select
	                            a.Rec skuId,
	                            a.UserCode skuCode,
	                            a.FullName skuName,
	                            a.Unit1 skuUnitName,
	                            1 skuUnitRate,
	                            1 unitNo
	                            from ptype a
	                            where Unit1<>''
	                            union all
	                            select
	                            a.Rec skuId,
	                            a.UserCode skuCode,
	                            a.FullName,
	                            a.Unit2 ,
	                            a.UnitRate1 ,
	                            2 unitNo
	                            from ptype a
	                            where Unit2<>''
	                            union all
	                            select
	                            a.Rec skuId,
	                            a.UserCode skuCode,
	                            a.FullName,
	                            a.Unit3 ,
	                            a.unitrate2 ,
	                            3 unitNo
	                            from ptype a
	                            where Unit3<>''
                            ) a
                            LEFT JOIN RaldalinProductRelations R  ON A.skuId=ErpProductID AND R.ShopId='" + query.shopId.ToString() + @"'
                          WHERE " + whereSql + @"  
                    ";
            // For a product with Unit1 and Unit2 filled and UnitRate1 = 12, the page holds a row
            // with unitNo 1 and rate 1 and a row with unitNo 2 and rate 12. Products without a
            // relation for the shop get empty ecSkuId, ecSkuCode and ecSkuName from ISNULL.
            db.AddSelect("(" + sql + ")y", "y.pageKey");
            int rowCount, pageCount = 0;
            var data = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data=data.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount=rowCount,
                pageSize=query.pageSize
            };
        }

        public override PageResult<List<PtypeInfo>> getPtypeCategory(IDataBase db, QueryPageParam query)
        {
            //添加下【USERCODE】非空判断，由于品类中文转英文符号后，母品类【USERCODE】会为空
            string whereSql = " AND A.usercode<>'' ";

            // Only selections with IsIncludeReverse 2 hide a category, the same value
            // ValidateCategory looks for in share rules.
            string whereSql2 = " and b.IsIncludeReverse =2";
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql += string.Format(" and (a.fullname like @ErpProductName)", query.keyword);
                // The LIKE pattern is bound as a parameter with % on both sides.
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // Only rows with children (sonnum above 0) and a parent other than '0' are listed, and
            // they are matched to selections by typeId. Each row reports typeId as both Prec and
            // PtypeID, and 0 for Soncount and IsGroup. {0} is the shop id, {2} adds the
            // IsIncludeReverse test inside NOT EXISTS, and {1} adds the name filters after it.
            string sql = string.Format(@"select typeId as Prec,typeId as PtypeID,FullName as PFullName,0 Soncount,0 IsGroup,UserCode as PUserCode
                      from ptype a with (nolock)
                      where
                      sonnum>0 and parId<>'0' and 
                      not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.typeId = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, whereSql, whereSql2);
            db.PageSize = query.pageSize;
            // Paging is keyed on PtypeID.
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            int rowCount, pageCount = 0;
            var data = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = data.ToEntitiyList<PtypeInfo>(),
                pageCount=pageCount,
                rowCount=rowCount,
                pageSize=query.pageSize
            };
        }
    }
}
