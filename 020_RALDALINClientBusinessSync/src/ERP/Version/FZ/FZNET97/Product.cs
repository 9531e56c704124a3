/*
 * Returns the products still to be linked for this ERP version by passing ProductFZHelper one
 * extra filter.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    /// <summary>
    /// 商品资料
    /// </summary>
    public class Product : ERP.Version.FZ.S_II_topPlus88.Product
    {
        /// <summary>
        /// 获取新增产品关系
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Drops a product when another active leaf product (not deleted, not stopped, sonnum
            // 0) with a different rec shares its usercode.
            string queryWhere = " and NOT EXISTS(select usercode from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.stop=0 and p1.usercode=p.usercode and p1.rec<>p.rec)";
            // A top below 1, such as the default 0, becomes 1000. Only page 1 is fetched, so top
            // caps the row count.
            int topCount = top < 1 ? 1000 : top;
            return new ProductFZHelper().GetAddProduct(db, raldalinConfig, 1, topCount, queryWhere).list;
        }
    }
}
