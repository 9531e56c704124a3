/*
 * Serves ERP product data to the shop sync layer: price column maps, a paged list of ERP products
 * with their shop links, lookup by shop SKU ids, and maintenance of the link table's IsEcDelete
 * flag. The paged query first calls GetProductWhereByDicWhere, which registers LIKE parameters on
 * the shared IDataBase and returns a where fragment. The query is then wrapped and paged through
 * the same IDataBase. LogicDeleteRaldalinProductRelationByEcShopSkuId calls
 * ResetAllIsEcDeleteRaldalinProductRelation before it sets flags. That way the flag is first
 * cleared for every link in the shop and then set for the SKUs passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HYSW.Base
{
    /// <summary>
    /// ERP-side product queries for this ERP version; SQL goes straight at the SPXX table and at
    /// the RaldalinProductRelations link table in the raldalin_sys_data database.
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Cache for PriceFiledList: price index 0–5 maps to SPXX columns xsj1–xsj6.
        /// </summary>
        private Dictionary<int, string> _priceFileList;
        /// <summary>
        /// Built on first read and the same instance is reused after that, so a change a caller
        /// makes to the dictionary shows up in later reads.
        /// </summary>
        public Dictionary<int, string> PriceFiledList
        {
            get
            {
                if (_priceFileList == null)
                {
                    _priceFileList = new Dictionary<int, string>()
                    {
                        { 0,"xsj1"},
                        { 1,"xsj2"},
                        { 2,"xsj3"},
                        { 3,"xsj4"},
                        { 4,"xsj5"},
                        { 5,"xsj6"},
                    };
                }
                return _priceFileList;
            }
        }
        /// <summary>
        /// Returns the cached column map itself, not a copy.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceFiledList;
        }

        /// <summary>
        /// Display labels for the same indices as PriceFiledList, cached in _priceFieldName after
        /// the first read. Example: index 2 pairs column xsj3 with label 销售价3.
        /// </summary>
        public override Dictionary<int, string> PriceFieldNameList
        {
            get
            {
                if (_priceFieldName != null)
                {
                    return _priceFieldName;
                }
                var dic = new Dictionary<int, string>();
                dic[0] = "销售价1";
                dic[1] = "销售价2";
                dic[2] = "销售价3";
                dic[3] = "销售价4";
                dic[4] = "销售价5";
                dic[5] = "销售价6";
                _priceFieldName = dic;
                return _priceFieldName;
            }
        }

        /// <summary>
        /// LEFT JOIN from SPXX, so every ERP product appears once per matching link. Products with
        /// no link for this shop come back with null link columns. shopId is formatted into the SQL
        /// text rather than passed as a parameter.
        /// </summary>
        public override List<Model.RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, Model.QueryParam.QueryPageParam query)
        {
            // The fragment uses the aliases p and qp, so it only fits queries shaped like this
            // one.
            string otherWhere = GetProductWhereByDicWhere(db, query.dicWhere);
            string sql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.[YZ-ID] as ErpProductID,
                                p.sp_ID as ErpProductNo,
                                p.PMGG as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsEcDelete
                            from SPXX p 
                            LEFT JOIN {0}RaldalinProductRelations qp on p.[YZ-ID]=qp.ErpProductID and qp.shopID={1}
                            where 1=1 {2}", "raldalin_sys_data..", query.shopId, otherWhere);

            // Pages on the wrapped query ordered by ErpProductID and ID; filter parameters were already
            // added to db by GetProductWhereByDicWhere, so it must run first.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID,y.ID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            // Row and page totals are written back onto the query object, which is where callers
            // read them.
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Returns an empty string, or a fragment starting with " and" that is meant to follow
        /// "where 1=1". Any text filter becomes a parameter on db rather than being inlined.
        /// </summary>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string value = null;
            string value2 = null;

            var strBlder = new StringBuilder();
            if (dicWhere.TryGetValue("EcShopSkuNo", out value) && !string.IsNullOrWhiteSpace(value))
            {
                // One parameter is matched against four columns as a substring. For example "A1"
                // becomes "%A1%", which matches an sp_ID of "XA12" or a shop SKU name containing
                // "A1".
                db.AddInParam("EcShopSkuNo", "%" + value + "%");
                strBlder.Append(" and (p.sp_ID like @EcShopSkuNo or p.PMGG like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }

            if (dicWhere.TryGetValue("RelationsType", out value2) && !string.IsNullOrWhiteSpace(value2))
            {
                // Because of the LEFT JOIN, a null qp.ID means no link for this shop. "1" keeps
                // linked products, "2" keeps unlinked ones, and any other value adds no filter.
                switch (value2)
                {
                    case "1":
                        strBlder.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        strBlder.Append(" and qp.ID is null");
                        break;

                }

            }


            return strBlder.ToString();

        }


        /// <summary>
        /// Returns null, not an empty result, when skuIds is null or empty. The where clause
        /// repeats the join condition, so only products actually linked to the shop and listed SKUs
        /// come back.
        /// </summary>
        public override Model.QueryResult.PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            int shopID = queryParam.shopID;
            var skuIds = queryParam.skuIds;
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            string ecshopSkuIds = skuIds.ToJoinSqlString();
            string sql = string.Format(@"
            select a.SP_ID as ptypeid,a.[YZ-ID] as prec,a.PMGG as pfullname,b.EcShopSkuID,b.EcShopProductID
           from 
            SPXX a
            left JOIN {0}RaldalinProductRelations b on a.[YZ-ID]=b.ErpProductID and b.shopID='{1}'
            where a.[YZ-ID]=b.ErpProductID and b.shopID='{2}' and b.EcShopSkuID in ({3});
           ", "raldalin_sys_data..", shopID, shopID, ecshopSkuIds);

            var dt = db.GetDataSet(sql);
            // Only the first result table is used.
            return new Model.QueryResult.PtypeQuery() { ptype = dt.Tables[0] };
        }

        /// <summary>
        /// Clears every IsEcDelete=1 flag for the shop and returns ExecSQL's result.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            string sql = string.Format("update {0}RaldalinProductRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 根据电商SkuID,将对应关联标记为逻辑删除(IsEcDelete=1)
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="skuIdList"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // An empty or null list, or one holding only zero ids, returns false before any flag is reset.
            if (skuIdList == null || !skuIdList.Any())
                return false;
            bool result = false;
            // RemoveAll changes the caller's own list. Distinct then makes a new local list, so
            // later steps do not touch the caller's list.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            if (!skuIdList.Any())
                return false;
            //先将其余的IsEcDelete=1在改回来
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);

            // Fewer than 100 ids produce one UPDATE. Otherwise the ids are split into pages of
            // 100, and each page's UPDATE is appended into one batch that runs in a single ExecSQL
            // call.
            if (skuIdList.Count < 100)
            {
                string sql = string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});"
                                         , "raldalin_sys_data..", shopId, skuIdList.ToJoinString(','));
                result = db.ExecSQL(sql);
            }
            else
            {
                var sqlBlder = new StringBuilder(1000);
                int pageIndex = 1, pageSize = 100;
                while (true)
                {
                    // Example: 250 ids give pages of 100, 100 and 50. Page 4 is empty and ends the
                    // loop, leaving three UPDATE statements.
                    List<int> skuIdPages = skuIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (skuIdPages == null || !skuIdPages.Any())
                        break;
                    sqlBlder.Append(string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});"
                                         , "raldalin_sys_data..", shopId, skuIdPages.ToJoinString(',')));
                    pageIndex++;
                }

                // The result reflects the whole combined batch.
                result = db.ExecSQL(sqlBlder.ToString());
            }
            return result;
        }


        /// <summary>
        /// 获得店铺对应关联的所有商品SkuID
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            // Includes links of every IsEcDelete state. ToIntList converts the single-column table
            // into integers.
            string sql = string.Format("select distinct EcShopSkuID from {0}RaldalinProductRelations where shopId={1};"
                                    , "raldalin_sys_data..", shopId);

            return db.GetDataTable(sql).ToIntList();

        }
    }
}
