/*
 * Lists ERP products and product units for one shop as paged results by building SQL over the
 * ptype table. GetPtypeList browses one level of the product tree and hides products already
 * recorded in RaldalinExtractProductSelect for the shop. GetPageUnitSkuList expands each product
 * into one row per unit and attaches any shop mapping from RaldalinProductRelations. Both register
 * parameters, set db.PageSize, call AddSelect and then GetResultToTable, in that order.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFSP.V94
{
    public class ExtractProduct : IExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            string pareId = "";
            string keyword = query.keyword;
            int pageSize = query.pageSize;
            int pageIndex = query.pageIndex;
            int shopId = query.shopId;
            // A missing or empty pareId falls back to "00000", so with no filter only children of
            // that ParId are listed.
            if (query.dicWhere.Keys.Contains("pareId") && !string.IsNullOrEmpty(query.dicWhere["pareId"].ToString()))
            {
                pareId = query.dicWhere["pareId"].ToString();
            }
            string whereSql = "";
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            db.AddInParam("ParId", pareId);
            // Stopped-sale and deleted products are always excluded; a keyword is wrapped in % so
            // it matches anywhere in fullname.
            whereSql = " and a.StopSale=0 and a.deleted=0 and ParId=@ParId ";

            if (!keyword.IsNullOrEmpty())
            {
                db.AddInParam("ErpProductName", $"%{query.keyword}%");
                whereSql += " and fullname like @ErpProductName";
            }
            // dicWhere must contain IsIncludeReverse, as the indexer is used; a null value becomes
            // -1 and goes into the SQL text.
            var IsIncludeReverse = query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1);
            // IsGroup is 1 when sonnum is above 0, else 0.
            string sql = $@"select 
                                a.rec as Prec,
                                typeid as PtypeID,
                                ParId as ParID,
                                sonnum as Soncount,
                                case when sonnum>0 then 1 else 0 end IsGroup,
                                fullname as PFullName,
                                usercode as PUserCode 
                            from ptype a 
                            where not exists(select erpproductid from RaldalinExtractProductSelect where a.rec = erpProductId and IsIncludeReverse={IsIncludeReverse} and shopId={shopId} ) 
                            {whereSql} ";
            int rowCount =  0;
            int pageCount = 0;
            db.PageSize = pageSize;
            // The query is wrapped as derived table y with y.PtypeID given to AddSelect;
            // GetResultToTable returns page pageIndex and fills both counts.
            db.AddSelect($"({sql})y", "y.PtypeID");
            var table = db.GetResultToTable(pageIndex, out rowCount, out pageCount);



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
            // Codes that are empty or a lone "-", "_" or "." are skipped; "skus" must exist in
            // dicWhere and is matched as one exact code.
            string skuSql = " a.skuCode<>'' and a.skuCode<>'-' and a.skuCode<>'_' and a.skuCode<>'.'  ";
            var skus = query.dicWhere["skus"].ToStringIfNull();
            if (!string.IsNullOrEmpty(skus))
            {
                skuSql += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }
           
            db.PageSize = query.pageSize;

            // Each product yields one row per non-empty unit name: Unit1 at rate 1, Unit2 at
            // UnitRate1, Unit3 at unitrate2. A product with Unit1 and Unit2 set and Unit3 empty
            // gives two rows. The left join keeps unmapped units, with ec fields as ''.
            var mainSql = $@"
                            select A.*,
                                ISNULL(R.EcShopSkuID,'') ecSkuId,
                                ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                                ISNULL(R.EcShopSkuName,'') ecSkuName
                                from (
	                            select
	                            a.Rec skuId,
	                            a.UserCode skuCode,
	                            a.FullName skuName,
	                            a.Unit1 skuUnitName,
	                            1 skuUnitRate
	                            from ptype a
	                            where Unit1<>''
	                            union all
	                            select
	                            a.Rec skuId,
	                            a.UserCode skuCode,
	                            a.FullName,
	                            a.Unit2 ,
	                            a.UnitRate1 
	                            from ptype a
	                            where Unit2<>''
	                            union all
	                            select
	                            a.Rec skuId,
	                            a.UserCode skuCode,
	                            a.FullName,
	                            a.Unit3 ,
	                            a.unitrate2 
	                            from ptype a
	                            where Unit3<>''
                            ) a
                            LEFT JOIN RaldalinProductRelations R  ON A.skuId=ErpProductID AND R.ShopId='{query.shopId.ToString() }'
                          WHERE {skuSql}  
                    ";
            // skuId repeats across a product's unit rows, so unit name, rate and ecSkuId are
            // passed with it.
            db.AddSelect($"({mainSql})y", "y.skuId,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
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
