/*
 * Overrides product picking for SSTD3000 with a SQL Server query over the goods table. It pages
 * through the shared IDataBase state: bound parameter, page size, AddSelect, then
 * GetResultToTable.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.SSTD3000
{
    public class ExtractProduct : Base.ExtractProduct
    {
        /// <summary>
        /// 获取商品分页列表
        /// </summary>
        /// <param name="db">DB</param>
        /// <param name="query">商品关键字</param>
        /// <returns>返回查询商品列表</returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Goods with an empty code are never listed, since the code serves as both Prec and
            // PtypeID.
            var whereStr = " AND A.code<>'' ";
            var isIncludeReverse = query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1);//1、勾选 2、不勾选 0、全部
            // The flag goes into the subquery that hides goods already selected for this shop.
            // That subquery compares codes under the binary Chinese_PRC_BIN collation, so codes
            // that differ only in letter case count as different.
            var otherWhere = String.Format(" and b.IsIncludeReverse ={0}", isIncludeReverse);

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword searches only the name, bound as the @ErpProductName parameter with
                // wildcards on both sides.
                whereStr += String.Format(" and ([name] like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            //////////防止重复输出
            var sqlFormat = string.Format(@"select code as Prec,code as PtypeID,[name] as PFullName,0 Soncount,0 IsGroup,code as PUserCode 
                      from goods a WITH(NOLOCK)
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where  a.code COLLATE Chinese_PRC_BIN = b.erpProductId COLLATE Chinese_PRC_BIN and b.shopId = {0} {2}) {1}", query.shopId, whereStr, otherWhere);

          


            db.PageSize = query.pageSize;
            // Pages are ordered by PtypeID, which here is the goods code.
            db.AddSelect("(" + sqlFormat + ")y", "y.PtypeID");

            int listCount, pageCount;
            var table = db.GetResultToTable(query.pageIndex, out listCount, out pageCount);

            return new PageResult<List<PtypeInfo>>
            {
                data = table.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = listCount,
                pageSize = query.pageSize
            };
        }
    }
}
