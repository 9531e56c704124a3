/*
 * Serves the product picker and the new-product feed for shops of this ERP version. GetPtypeList
 * pages through one level of the ptype tree and leaves out products already selected for the shop.
 * GetAddProduct passes ProductFZHelper a filter that keeps products with a unique usercode that
 * fall under an entry of qctproductSelect.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    /// <summary>
    /// 商品资料2.0
    /// </summary>
    public class Product2 : ERP.Version.FZ.S_II_topPlus88.Product2
    {
        /// <summary>
        /// 宜定2.0/集派(不需要型号)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pareId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            if (pareId.IsNullOrEmpty())
            {
                // A null or empty pareId browses the children of 00000 instead of matching
                // nothing.
                pareId = "00000";
            }
            // Only direct children of the parent that are not deleted, not stopped and have
            // typeflag 0 are listed. Both pareId and keyword go through parameters.
            string sqlWhere = " and ParId=@pareId and p.deleted=0 and p.stop=0 and p.typeflag=0 ";
            db.AddInParam("pareId", pareId);
            if (!keyword.IsNullOrEmpty())
            {
                sqlWhere += " and fullname like @keyword";
                // Wrapping the keyword in % signs lets it match anywhere in the full name.
                db.AddInParam("keyword", "%" + keyword + "%");
            }
            // Products already in RaldalinProductSelect for the shop are hidden, so each one can
            // be picked only once per shop.
            string sql = string.Format(@"select 
                                typeid as PtypeID,
                                ParId as ParID,
                                sonnum as Soncount,
                                fullname as PFullName,
                                usercode as PUserCode 
                            from ptype p 
                            where not exists(select erpproductid from RaldalinProductSelect where p.typeid = erpProductId and shopId={0}) 
                            {1} ", shopId, sqlWhere);
            var count = 0;
            var pageCount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            var dt = db.GetResultToTable(pageIndex, out count, out pageCount);
            return new QueryListResult<PtypeInfo>
            {
                list = dt.ToEntitiyList<PtypeInfo>(),
                count = count,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// 获取新增商品信息-集派专用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // Keeps a product only if no other active leaf product shares its usercode. Its
            // typeid, or the prefix of its ParId as long as a stored id, must also appear in
            // qctproductSelect for the shop, so selecting a category brings in every product under
            // it.
            string queryWhere = string.Format(@" and not EXISTS( select usercode as num from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.stop=0 and p1.usercode=p.usercode and p1.rec!=p.rec )
                                 and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.typeid or erpProductId=LEFT(p.ParId,len(erpProductId)) ) and shopId={0}
                                )", raldalinConfig.shopID);
            // Paging is left to the helper, and its whole result, counts included, is returned
            // unchanged.
            return new ProductFZHelper().GetAddProduct(db, raldalinConfig, pageIndex, pageSize, queryWhere);
        }

    }
}
