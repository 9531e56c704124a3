/*
 * Returns paged product data read from the ERP tables for one shop. GetPtypeList lists ItemClass
 * categories when no pareId is given. When pareId is given, it lists the Item rows whose cInvCCode
 * equals it, leaving out those already in RaldalinExtractProductSelect for the shop.
 * GetPageUnitSkuList turns each Item into one row per unit that is set and attaches the shop's
 * product relations. Both methods add parameters to the shared db, set PageSize, wrap their SQL as
 * a subquery with a sort column in AddSelect, then call GetResultToTable. The parameters must be
 * added before that call.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JRSPRJ.Base
{
    public class ExtractProduct : IExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int rowCount = 0;
            int pageCount = 0;
            // The empty-cInvCode exclusion is kept only on the item branch; the category branch
            // overwrites it.
            var whereSql = " A.cInvCode<>'' ";
            // A pareId that is present and non-empty selects the item branch; otherwise the method
            // returns categories and never reaches the code below the if/else.
            if (query.dicWhere.Keys.Contains("pareId") && (!string.IsNullOrEmpty(query.dicWhere["pareId"].ToString())))
            {
                whereSql += " and A.cInvCCode=@PID";
                db.AddInParam("PID", query.dicWhere["pareId"].ToString());
            }
            else
            {
                // This replaces the item filter with 1=1 so the optional keyword clause can still
                // start with "and".
                whereSql = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(query.keyword))
                {
                    // The keyword is wrapped in % on both sides, so "ab" becomes "%ab%" and
                    // matches any cCCName containing it.
                    whereSql += " and (a.cCCName like @ErpProductName)";
                    db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                }
                // Category rows put cCCCode into Prec, PtypeID and PUserCode, and are marked with
                // Soncount 1 and IsGroup 1.
                string cateSql = @"    SELECT a.cCCCode Prec,a.cCCCode PtypeID,a.cCCName PFullName,1 Soncount ,
						  1 IsGroup,a.cCCCode PUserCode
						   FROM [ItemClass] A with (nolock) where " + whereSql;
                db.PageSize = query.pageSize;
                db.AddSelect("(" + cateSql + ")y", "y.PtypeID");
                var cateTable = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
                return new PageResult<List<PtypeInfo>>()
                {
                    data = cateTable.ToEntitiyList<PtypeInfo>(),
                    pageCount = pageCount,
                    rowCount = rowCount,
                    pageSize = query.pageSize
                };
            }
            // -1 is the fallback passed to ToInt32IfNull, and the resulting number is formatted
            // straight into the exclusion subquery.
            string selectWhere = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The ErpProductName parameter name is also used on the category branch, but only
                // one branch runs per call, so it is added once.
                whereSql += " and (a.cInvName like @ErpProductName)";
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // NOT EXISTS drops items already recorded for this shop with the same IsIncludeReverse
            // value; {3} supplies the raldalin_sys_data.. database prefix, and shopId is formatted
            // in as text.
            string dataSql = string.Format(@"
                        SELECT a.cInvCode Prec,a.cInvCode PtypeID,a.cInvName PFullName,0 Soncount ,
                        0 IsGroup,a.cInvCode PUserCode
                        FROM Item a with (nolock)
                      where not exists(select b.erpproductid from {3}RaldalinExtractProductSelect b where a.cInvCode = b.erpProductId and b.shopId = {0} {2}) and {1} ",
                query.shopId, whereSql, selectWhere, "raldalin_sys_data..");
            db.PageSize = query.pageSize;
            db.AddSelect("(" + dataSql + ")y", "y.PtypeID");
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// 分页获取规格单位数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty skuCode are always excluded, and the skus filter below may narrow
            // the result further.
            string whereSql = " a.skuCode<>'' ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                // skus is compared with = as one value, so it matches a single code exactly.
                whereSql += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            // The three UNION ALL parts give the cUnit row with rate 1, a cAssUnit row with
            // cUnitRate and a cUnitZ row with cUnitRateZ. An item with all three units set yields
            // three rows sharing one skuId. The relation join uses only skuId and ShopId, so every
            // unit row of an item gets the same relation. The LEFT JOIN keeps unlinked rows, and
            // ISNULL turns their ec fields into empty strings.
            var dataSql = @"
                            select A.*,
                                ISNULL(R.EcShopSkuID,'') ecSkuId,
                                ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                                ISNULL(R.EcShopSkuName,'') ecSkuName
                                from (
	                           select 
                                    a.cInvCode skuId,
                                    a.cInvCode skuCode,
                                    a.cInvName skuName,
                                    a.cUnit skuUnitName,
                                    1 skuUnitRate
                                    from 
                                    Item a with (nolock)
                                    where a.cUnit<>''
                                    union all
                                    select 
                                    a.cInvCode skuId,
                                    a.cInvCode skuCode,
                                    a.cInvName skuName,
                                    a.cAssUnit skuUnitName,
                                    a.cUnitRate skuUnitRate
                                    from 
                                    Item a with (nolock)
                                    where ISNULL(a.cAssUnit,'')<>''
                                    union all
                                    select 
                                    a.cInvCode skuId,
                                    a.cInvCode skuCode,
                                    a.cInvName skuName,
                                    a.cUnitZ skuUnitName,
                                    a.cUnitRateZ skuUnitRate
                                    from 
                                    Item a with (nolock)
                                    where  ISNULL(a.cUnitZ,'') <>''
                            ) a
                            LEFT JOIN raldalin_sys_data..RaldalinProductRelations R  ON A.skuId=ErpProductID AND R.ShopId='" + query.shopId.ToString() + @"'
                          WHERE " + whereSql + @"  
                    ";
            // Paging sorts on skuId, then unit name, rate and shop SKU id, so the unit rows of an
            // item keep a fixed order across pages.
            db.AddSelect("(" + dataSql + ")y", "y.skuId,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            int rowCount = 0, pageCount = 0;
            var data = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = data.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
