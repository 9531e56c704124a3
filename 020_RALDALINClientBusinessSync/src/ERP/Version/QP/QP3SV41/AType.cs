/*
 * Reads rows from the ERP database, either from F_AllTreeA('00001') or from Ac_Items, for a paged
 * list, a lookup by ERP id, and lookups by the shop-side id or name kept in
 * RaldalinAtypeRelations. Each method first adds a select source or parameters to the caller's
 * IDataBase and then runs the query on that same object. The list and both shop lookups share one
 * filter set: Deleted = 0, nTypeid not '00000', nid not '27', SonNum = 0.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    public class AType : Interface.IAType
    {
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // The shop id sits in the LEFT JOIN's ON clause rather than in WHERE. ERP rows without
            // a relation for that shop are therefore kept, with EcShopAID, EcShopANo and
            // EcShopAName null. Every row repeats the same cidfullname taken from CId = 1.
            string filderStr = string.Format(@"(
               SELECT
			    a.nid  as atypeId,
			    a.nid  as arec,
			    nParid as Parid,
			    SonNum sonnum,
			    SonCount,
			    UserCode aUserCode,
			    FullName afullname,
			    Name,
			    CreateBank,
			    BankType,
			    IsBank,
			    PyCode,
			    Deleted,
			    TypeName,
			    XiWaMaxNumber,
			    Sysrow,
			    IsModify,
			    (select top 1 FullName from Ac_Currency where CId=1) as cidfullname,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
		    FROM	F_AllTreeA('00001') a
            left join RaldalinAtypeRelations b  on a.nid=b.ErpAID and b.shopId={0}
		    where Deleted = 0 AND a.nTypeid <> '00000'
			and a.nid<>'27'
			AND SonNum = 0
              ) y
            ", raldalinConfig.shopID);
            // Registers y as the source that GetResultToTable pages over, with y.atypeid given
            // alongside it.
            db.AddSelect(filderStr, "y.atypeid");

            int rowCount = 0;
            int pageCount = 0;
            // PageSize must be set before GetResultToTable, which returns one page and reports the
            // total rows and pages through its out parameters.
            db.PageSize = pageSize;

            var data = db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<AtypeModel>();
            return new QueryListResult<AtypeModel>()
            {
                list = data,
                pageindex = pageIndex,
                count = rowCount,
                pagesize = pageSize,
                pagecount = pageCount,
            };
        }

        public override AtypeModel GetAtypeById(IDataBase db,string rec)
        {
            // Reads Ac_Items directly instead of the tree function and converts nid to varchar for
            // both atypeId and arec. TOP 1 keeps the result to a single row.
            var sqlStr = $@" select top 1 convert(varchar,nid) as atypeId, convert(varchar,nid) as arec,FullName as Afullname,nParid as ParId, SonNum as sonnum from Ac_Items a
                where nid= @arec and Deleted = 0 and SonNum = 0";
            // rec is bound as a parameter rather than spliced into the SQL.
            db.AddInParam("arec", rec);

            var data = db.GetEntity<AtypeModel>(sqlStr);
            return data;
        }

        public override AtypeModel GetAtypeByEcshopPayId(IDataBase db, int shopId,string ecshopPayId)
        {
            // Uses the same columns and filters as GetList, but the b.EcShopAID condition in WHERE
            // drops rows without a relation for this shop, so here the left join acts as an inner
            // join. There is no TOP 1, so several mapped rows can match.
            var filder = $@"
                        SELECT
			            a.nid  as atypeId,
			            a.nid  as arec,
			            nParid as Parid,
			            SonNum sonnum,
			            SonCount,
			            UserCode aUserCode,
			            FullName afullname,
			            Name,
			            CreateBank,
			            BankType,
			            IsBank,
			            PyCode,
			            Deleted,
			            TypeName,
			            XiWaMaxNumber,
			            Sysrow,
			            IsModify,
			            (select top 1 FullName from Ac_Currency where CId=1) as cidfullname,
                        b.EcShopAID,b.EcShopANo,b.EcShopAName
		            FROM	F_AllTreeA('00001') a
                    left join RaldalinAtypeRelations b  on a.nid=b.ErpAID and b.shopId={shopId}
		            where Deleted = 0 AND a.nTypeid <> '00000'
			        and a.nid<>'27'
			        AND SonNum = 0 and b.EcShopAID=@ecshopPayId
               ";

            db.AddInParam("ecshopPayId", ecshopPayId);

            var data = db.GetEntity<AtypeModel>(filder);
            return data;
        }
        
        public override AtypeModel GetAtypeByEcshopPayName(IDataBase db, int shopId,string ecshopPayName)
        {
            // Mirrors the pay-id lookup but needs an exact match on EcShopAName for this shop.
            var filder = $@"
                  SELECT
			            a.nid  as atypeId,
			            a.nid  as arec,
			            nParid as Parid,
			            SonNum sonnum,
			            SonCount,
			            UserCode aUserCode,
			            FullName afullname,
			            Name,
			            CreateBank,
			            BankType,
			            IsBank,
			            PyCode,
			            Deleted,
			            TypeName,
			            XiWaMaxNumber,
			            Sysrow,
			            IsModify,
			            (select top 1 FullName from Ac_Currency where CId=1) as cidfullname,
                        b.EcShopAID,b.EcShopANo,b.EcShopAName
		            FROM	F_AllTreeA('00001') a
                    left join RaldalinAtypeRelations b  on a.nid=b.ErpAID and b.shopId={shopId}
		            where Deleted = 0 AND a.nTypeid <> '00000'
			        and a.nid<>'27'
			        AND SonNum = 0 and b.EcShopAName=@ecshopPayName
               ";

            db.AddInParam("ecshopPayName", ecshopPayName);

            var data = db.GetEntity<AtypeModel>(filder);
            return data;
        }
    }
}
