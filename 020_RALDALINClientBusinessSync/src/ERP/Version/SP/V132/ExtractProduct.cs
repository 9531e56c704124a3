/*
 * Builds paged lists of ERP products for extraction. Each method wraps a SQL query as the derived
 * table y and hands it to the database helper for paging. GetPtypeList and getPtypeCategory return
 * products or categories that have no row yet in RaldalinExtractProductSelect for the shop.
 * GetPageUnitSkuList returns leaf products once per unit, along with any shop SKU mapping. Each
 * method adds its parameters to db and sets PageSize before the paged query runs.
 */
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    public class ExtractProduct : Interface.IExtractProduct
    {
        /// <summary>
        /// Lists products with a user code that are not yet recorded in RaldalinExtractProductSelect
        /// for this shop and reverse flag.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            var where = " AND A.pusercode<>'' ";
            // An IsIncludeReverse value that does not convert to an integer becomes -1.
            string strIsIncludeReverse = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            // The keyword is bound as a parameter wrapped in % signs, so it matches anywhere in
            // the full name; a blank keyword adds no filter.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where += string.Format(" and (a.pfullname like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // A product is left out once a selection row exists for its prec with the same shop
            // and reverse flag.
            string builder = string.Format(@"select prec as Prec,ptypeid as PtypeID,pfullname as PFullName,0 Soncount,0 IsGroup,pusercode as PUserCode 
                      from ptype a with (nolock)
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.prec = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, where, strIsIncludeReverse);
            db.PageSize = query.pageSize;
            db.AddSelect("(" + builder + ")y", "y.PtypeID");
            int rowCount = 0, pageCount = 0;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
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
            // Only leaf products (soncount = 0) that have a user code are listed.
            string sqlWhere = "c.pusercode<>'' and  c.soncount=0  ";

            string skus = query.dicWhere["skus"].ToStringIfNull("");

            // A skus value is matched exactly against a single user code, not split as a list.
            if (!string.IsNullOrEmpty(skus))
            {
                sqlWhere += " and (c.pusercode = @skus)";
                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;

            // The inner join drops products with no row in xw_PtypeUnit and repeats a product once
            // for each unit. The left join keeps products with no mapping for the shop, returning
            // empty strings for the shop fields.
            string sqlSkus = @"
                             SELECT 
                            c.prec skuId,
                            c.pusercode skuCode,
                            c.pfullname skuName,
                            d.Unit1 skuUnitName,
                            d.URate skuUnitRate,
                            ISNULL(R.EcShopSkuID,'') ecSkuId,
                            ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                            ISNULL(R.EcShopSkuName,'') ecSkuName
                            FROM ptype C
                            inner join xw_PtypeUnit d on c.ptypeid=d.PtypeID
                            LEFT JOIN RaldalinProductRelations R WITH (NOLOCK) ON  c.prec=R.ErpProductID AND R.ShopId='" + query.shopId.ToString() + @"'
                          WHERE " + sqlWhere + @"  
                    ";

            // The page key is the skuId alias, then unit name, rate and shop SKU id, since products
            // with several units share one skuId.
            db.AddSelect("(" + sqlSkus + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }


        /// <summary>
        /// 获取类别商品数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> getPtypeCategory(IDataBase db, QueryPageParam query)
        {
            var where = " AND A.pusercode<>'' ";
            // Categories are always matched against selection rows with the flag fixed at 2.
            string strIsIncludeReverse = " and b.IsIncludeReverse =2";
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where += string.Format(" and (a.pfullname like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // Only rows that have children (psonnum > 0) and a parent other than '0' are returned.
            // Prec carries ptypeid here, so the exclusion compares ptypeid with erpProductId.
            string builder = string.Format(@"select ptypeid as Prec,ptypeid as PtypeID,pfullname as PFullName,0 Soncount,0 IsGroup,pusercode as PUserCode 
                      from ptype a with (nolock)
                      where 
                      psonnum>0 and parId<>'0' and
                      not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.PtypeID = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, where, strIsIncludeReverse);
            db.PageSize = query.pageSize;
            db.AddSelect("(" + builder + ")y", "y.PtypeID");
            int rowCount = 0, pageCount = 0;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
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
