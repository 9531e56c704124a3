/*
 * Lists ERP products in pages for share selection. GetPtypeListByRoute reads IsIncludeReverse from
 * the query's dicWhere. Value 2 goes to getPtypeCategory, which throws here unless a version
 * overrides it; every other value goes to GetPtypeList. GetPtypeList builds a filtered SQL query,
 * lets the db helper page it, and maps the rows to PtypeInfo.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public class IExtractProduct
    {
        /// <summary>
        /// 获取erp的商品有效期列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }

        public PageResult<List<PtypeInfo>> GetPtypeListByRoute(IDataBase db, QueryPageParam query)
        {
            // ToInt32IfNull supplies -1 as the default, and that value routes to the plain product
            // list.
            if (query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1) == 2)
            {
                return  getPtypeCategory(db, query);
            }
            return GetPtypeList(db, query);
            
        }

        /// <summary>
        /// 获取ptype列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            string filter = string.Format("and ShopId={0} ", query.shopId);
            // filter1 sits inside the NOT EXISTS subquery, so a product is hidden only if it is
            // already selected for this shop under the same IsIncludeReverse value.
            string filter1 = string.Format(" and IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword is matched anywhere in the name through a bound parameter wrapped in
                // % on both sides.
                filter += string.Format(" and (ErpProductName like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // With a non-empty pareId, the children of that parent are listed; otherwise rows
            // whose PID is '0000' are listed.
            if (query.dicWhere.Keys.Contains("pareId") && !string.IsNullOrEmpty(query.dicWhere["pareId"].ToString()))
            {
                filter += " and PID=@PID";
                db.AddInParam("PID", query.dicWhere["pareId"].ToString().ToString());
            }
            else
            {
                filter += " and PID='0000' ";
            }

            // Columns are aliased to PtypeInfo property names so ToEntitiyList can map them, and
            // IsHasChild feeds both IsHasChild and IsGroup.
            string selSql = string.Format(@"select ErpProductId as Prec,ErpProductId as PtypeID,ErpProductName as PFullName,IsHasChild,IsHasChild IsGroup,ErpProductNo as PUserCode 
                     from RaldalinExtractProduct a
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.ErpProductId = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, filter, filter1);

            db.PageSize = query.pageSize;
            // The query is wrapped as derived table y for the db helper, which pages it by
            // pageIndex and returns the total row and page counts through out parameters.
            db.AddSelect("(" + selSql + ")y", "y.PtypeID");
            int num, pageCount;
            DataTable table = db.GetResultToTable(query.pageIndex, out num, out pageCount);
            PageResult<List<PtypeInfo>> result = new PageResult<List<PtypeInfo>>
            {
                data = table.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = num,
                pageSize = query.pageSize
            };
            return result;
        }
        public virtual PageResult<List<PtypeInfo>> getPtypeCategory(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException("此系列erp不支持根据分类进行数据分享");
        }
    }
}
