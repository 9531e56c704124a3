/*
 * Reads accounts from the atype table for mapping to shop payment methods. Each query keeps only
 * leaf (asonnum = 0), non-deleted accounts matching three fixed atypeid tests, and three of the
 * four queries left-join RaldalinAtypeRelations for one shop. GetList pages the result. The two
 * lookups filter the joined relation on the shop's payment ID or name.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class AType : HH.V133.AType
    {
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {

            // Because the join is a left join, accounts with no relation for this shop still
            // appear with null EcShop columns. The shop ID is interpolated into the text.
            string sql = $@"
                ( select atypeid, arec,afullname,parid,ausercode,asonnum AS sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from atype temp1
                left join RaldalinAtypeRelations b  on temp1.arec=b.ErpAID::int and b.shopId={raldalinConfig.shopID}
                where asonnum = 0 and deleted = 0 
                and ((atypeid like '0000100003%') or (atypeid = '0000200005') or (left(atypeid, length('0000100004')) = '0000100004'))  
               ) y";
            // The query is wrapped as subquery y for AddSelect. Record and page counts come back
            // through the out parameters.
            db.AddSelect(sql, "y.atypeid");
            int recordCount = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            var list = db.GetResultToTable(pageIndex, out recordCount, out pageCount).ToEntitiyList<AtypeModel>();
            return new QueryListResult<AtypeModel>()
            {
                list = list,
                pageindex = pageIndex,
                count = recordCount,
                pagesize = pageSize,
                pagecount = pageCount
            };
        }


        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            string sql = @"select atypeid,arec,afullname,parid,ausercode,asonnum AS sonnum  from atype where arec=@arec";
            // rec arrives as a string and is compared to arec as an integer.
            db.AddInParam("arec", rec.ToInt32IfNullOrEmpty());
            return db.GetEntity<AtypeModel>(sql);
        }

        public override AtypeModel GetAtypeByEcshopPayId(IDataBase db, int shopId, string ecshopPayId)
        {
            string sql = $@"
                 select atypeid, arec,afullname,parid,ausercode,asonnum AS sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from atype temp1
                left join RaldalinAtypeRelations b  on temp1.arec=b.ErpAID::int and b.shopId={shopId}
                where asonnum = 0 and deleted = 0 
                and ((atypeid like '0000100003%') or (atypeid = '0000200005') or (left(atypeid, length('0000100004')) = '0000100004'))
                and b.EcShopAID=@ecshopPayId
               ";
            db.AddInParam("ecshopPayId", ecshopPayId);
            return db.GetEntity<AtypeModel>(sql);
        }

        public override AtypeModel GetAtypeByEcshopPayName(IDataBase db, int shopId, string ecshopPayName)
        {
            string sql = $@"
                 select atypeid, arec,afullname,parid,ausercode,asonnum AS sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from atype temp1
                left join RaldalinAtypeRelations b  on temp1.arec=b.ErpAID::int and b.shopId={shopId}
                where asonnum = 0 and deleted = 0 
                and ((atypeid like '0000100003%') or (atypeid = '0000200005') or (left(atypeid, length('0000100004')) = '0000100004'))
                and b.EcShopAName=@ecshopPayName
               ";
            db.AddInParam("ecshopPayName", ecshopPayName);
            return db.GetEntity<AtypeModel>(sql);
        }
    }
}
