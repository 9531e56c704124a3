/*
 * Pages through the enabled ERP warehouses for selection, reusing the V120 stock logic for
 * everything else. GetKtypePageList wraps the warehouse query as subquery y, places the page size,
 * select, id filter and keyword filter on the db helper, and only then asks it for one page. The
 * order of calls matters, because GetResultToTable reads the state set before it.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
	public class Stock : V120.Stock
    {
        public override PageResult<List<KtypeInfo>> GetKtypePageList(IDataBase db, QueryKtypeInfoParam param)
        {
            // Maps each enabled warehouse to the KtypeInfo column names. id fills both ktypeid and
            // Krec, and the parent and child counts are fixed at 0.
            string condition = @"select id as ktypeid,code as kusercode,name as kfullname,0 as Soncount,0 as parid,id as Krec 
                      from AA_Warehouse 
                      where disabled=0 ";
            db.PageSize = param.pageSize;
            db.AddSelect(string.Format(@"
                ({0}) y", condition.ToString()), "y.Krec");
            if (!string.IsNullOrEmpty(param.KIds))
            {
                // excludeKIds switches the filter to NOT IN. Ids are kept only if they parse as
                // long after trimming spaces and quotes, so "3,'7',a" becomes "3,7".
                string byfilter = param.excludeKIds ? " not in " : "in";
                string safeKIds = string.Join(",", param.KIds.Split(',').Select(s => s.Trim().Trim('\'')).Where(s => long.TryParse(s, out _)));
                db.AddFilter(" y.krec " + byfilter +" (" + safeKIds + ") ");
            }
            if (!string.IsNullOrEmpty(param.keyword))
            {
                // The keyword is matched against the warehouse name with LIKE.
                db.AddWhereByTextBox("y.kfullname", param.keyword, QueryOperator.Like);
            }

            //分页
            int totalRow = 0, totalPageCount = 0;
            // The total row and page counts come back through the out parameters and are copied
            // into the result together with the page size.
            DataTable dt = db.GetResultToTable(param.pageIndex, out totalRow, out totalPageCount);
            return new PageResult<List<KtypeInfo>>
            {
                data = dt.ToEntitiyList<KtypeInfo>(),
                rowCount = totalRow,
                pageCount = totalPageCount,
                pageSize = param.pageSize,
            };
        }
    }
}
