/*
 * Reads ERP account rows from the atype table for one shop and pairs each with its matched
 * shop-side ID, number and name from RaldalinAtypeRelations. GetList returns a page of these rows.
 * The two lookups use the same filter and add one condition on the matched shop ID or name.
 * GetAtypeById reads a single row by arec with no filter or join. Each method sets parameters or
 * paging on the IDataBase it is given before it runs the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Log;



namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    public class AType : IAType
    {
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // Only atypeids returned by dbo.fn_Atype are kept. The left join keeps accounts that
            // have no relation row for this shop, and their EcShop columns come back null. The
            // filters keep leaf rows (asonnum = 0) that are not deleted and whose atypeid matches
            // one of the listed prefixes or the exact id. shopID is formatted into the text, not
            // passed as a parameter.
            string sql = string.Format(@"
                ( select atypeid, arec,afullname,parid,ausercode,asonnum AS sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from 
                (SELECT a.* FROM dbo.atype a,dbo.fn_Atype('N','00000',-1) Tright WHERE a.atypeid = Tright.atypeid) temp1
                left join RaldalinAtypeRelations b  on temp1.arec=b.ErpAID and b.shopId={0}
                where asonnum = 0 and deleted = 0 
                and ((atypeid like '0000100003%') or (atypeid = '0000200005') or (left(atypeid, len('0000100004')) = '0000100004'))  
               ) y", raldalinConfig.shopID);
            // The SQL text is a parenthesised derived table with the alias y, so the column passed
            // with it must be qualified as y.atypeid.
            db.AddSelect(sql, "y.atypeid");
            int totalCount = 0;
            int pageCount = 0;
            // PageSize must be set before GetResultToTable. The total row count and the page count
            // come back through the out parameters.
            db.PageSize = pageSize;
            List<AtypeModel> models = db.GetResultToTable(pageIndex, out totalCount, out pageCount).ToEntitiyList<AtypeModel>();
            return new QueryListResult<AtypeModel>() { list = models, pageindex = pageIndex, count = totalCount, pagesize = pageSize, pagecount = pageCount };
        }

        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            // arec is converted to varchar here, while the other queries return it as stored. The
            // EcShop columns are not selected.
            string sql = @"select atypeid, CONVERT(varchar,arec) as arec,afullname,parid,ausercode,asonnum AS sonnum  from atype where arec=@arec";
            db.AddInParam("arec", rec);
           
            return db.GetEntity<AtypeModel>(sql);
        }

        public override AtypeModel GetAtypeByEcshopPayId(IDataBase db, int shopId, string ecshopPayId)
        {
            // The b.EcShopAID condition sits in WHERE, so accounts with no relation row drop out
            // and the left join acts like an inner join. Only accounts mapped for this shop can
            // match.
            string sql = string.Format(@"
                 select atypeid, arec,afullname,parid,ausercode,asonnum AS sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from 
                (SELECT a.* FROM dbo.atype a,dbo.fn_Atype('N','00000',-1) Tright WHERE a.atypeid = Tright.atypeid) temp1
                left join RaldalinAtypeRelations b  on temp1.arec=b.ErpAID and b.shopId={0}
                where asonnum = 0 and deleted = 0 
                and ((atypeid like '0000100003%') or (atypeid = '0000200005') or (left(atypeid, len('0000100004')) = '0000100004'))
                and b.EcShopAID=@ecshopPayId
               ", shopId);
            db.AddInParam("ecshopPayId", ecshopPayId);
            return db.GetEntity<AtypeModel>(sql);
        }

        public override AtypeModel GetAtypeByEcshopPayName(IDataBase db, int shopId, string ecshopPayName)
        {
            // Same query as the lookup by shop ID, but it matches on the stored EcShopAName. The
            // same rule applies: rows without a relation for the shop never match.
            string sql = string.Format(@"
                 select atypeid, arec,afullname,parid,ausercode,asonnum AS sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from 
                (SELECT a.* FROM dbo.atype a,dbo.fn_Atype('N','00000',-1) Tright WHERE a.atypeid = Tright.atypeid) temp1
                left join RaldalinAtypeRelations b  on temp1.arec=b.ErpAID and b.shopId={0}
                where asonnum = 0 and deleted = 0 
                and ((atypeid like '0000100003%') or (atypeid = '0000200005') or (left(atypeid, len('0000100004')) = '0000100004'))
                and b.EcShopAName=@ecshopPayName
               ", shopId);
            db.AddInParam("ecshopPayName", ecshopPayName);
            return db.GetEntity<AtypeModel>(sql);
        }
    }
}
