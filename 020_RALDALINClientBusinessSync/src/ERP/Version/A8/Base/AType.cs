/*
 * Reads account records from the ERP database through an IDataBase handle and returns them as
 * single AtypeModel objects or paged results. The paged methods hand a derived-table query named y
 * to AddSelect, set PageSize, then call GetResultToTable, which returns the page and also gives
 * back the total row count and page count. The single-record lookups register a named parameter
 * with AddInParam before calling GetEntity with the SQL that uses it. Account rows are joined to
 * the RaldalinAtypeRelations mapping for one shop. The shop-type list is filled in from a JSON
 * setting held in the shop configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public class AType : IAType
    {
        /// <summary>
        /// 获取账套列表(非分页)
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // Only leaf accounts (SonNum = 0) are returned, and rows that are deleted, have
            // nTypeid '00000' or have nid '27' are left out. The left join keeps accounts with no
            // mapping for this shop, and for those EcShopAID, EcShopANo and EcShopAName come back
            // null. The shop id is written into the SQL text rather than passed as a parameter.
            // The currency name comes from the first Ac_Currency row with CId 1, so it is the same
            // on every row.
            string sql = $@"(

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
            left join RaldalinAtypeRelations b  on a.nid=b.ErpAID and b.shopId={raldalinConfig.shopID}
		    where Deleted = 0 AND a.nTypeid <> '00000'
			and a.nid<>'27'
			AND SonNum = 0
              ) y
            ";
            // The query is wrapped as derived table y so the pager can select from it, and it is
            // passed with the key column y.atypeid.
            db.AddSelect(sql, "y.atypeid");
            var count = 0;
            var pagecount = 0;
            // PageSize is set on the db object before fetching, so the page read uses the size
            // requested in this call.
            db.PageSize = pageSize;
            var list = db.GetResultToTable(pageIndex, out count, out pagecount).ToEntitiyList<AtypeModel>();
            // The requested pageIndex and pageSize are returned unchanged, along with the counts
            // the pager reported.
            return new QueryListResult<AtypeModel>()
            {
                list = list,
                pageindex = pageIndex,
                count = count,
                pagesize = pageSize,
                pagecount = pagecount
            };
        }

        /// <summary>
        /// 根据Rec获取单据账套详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            // nid is converted to varchar for both atypeId and arec. A deleted or non-leaf account
            // yields no matching row.
            var sql = " select top 1 convert(varchar,nid) as atypeId, convert(varchar,nid) as arec,FullName as Afullname,nParid as ParId, SonNum as sonnum from Ac_Items a" +
                        @" where nid= @arec and Deleted = 0 and SonNum = 0";
            db.AddInParam("arec", rec);
            var model = db.GetEntity<AtypeModel>(sql);
            return model;
        }

        /// <summary>
        ///  根据ecshopPayID获取账套对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ecshopPayId"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeByEcshopPayId(IDataBase db, int shopId, string ecshopPayId)
        {
            // Runs the same account query as GetList, without paging, narrowed to the shop's
            // EcShopAID. Because that condition tests the joined table, an account with no mapping
            // for this shop can never match here, unlike in GetList.
            var sql = $@"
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
            // Only ecshopPayId is a parameter, because shopId is already part of the SQL text.
            db.AddInParam("ecshopPayId", ecshopPayId);

            // The query has no ORDER BY, so if several accounts share the mapped id, the order of
            // the rows given to GetEntity is not defined.
            return db.GetEntity<AtypeModel>(sql);
        }

        /// <summary>
        /// 根据ecshopPayName获取账套对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ecshopPayName"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeByEcshopPayName(IDataBase db, int shopId, string ecshopPayName)
        {
            // Works the same as GetAtypeByEcshopPayId, except that it matches on the mapped
            // EcShopAName, so unmapped accounts are again excluded.
            var sql = $@"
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

            return db.GetEntity<AtypeModel>(sql);
        }

        /// <summary>
        /// 获取店铺类型绑定账套对应关系列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<StypeAtypeModel> GetStypeAtypeList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // The bindings between shop types and accounts are stored as JSON under the
            // STypeATypeRelation keyword in the config's ExtInfo, and only the first entry with
            // that keyword is used.
            var temp = raldalinConfig.ExtInfo.FirstOrDefault(e => e.KeyWord == EnumIdentification.STypeATypeRelation.ToString());
            var extinfo = temp?.KeyValue?.ParseFormJson<List<StypeAtypeModel>>();
            // A missing entry, a null value or a null parse result all fall back to an empty list,
            // so the merge below binds no rows.
            if (extinfo == null)
            {
                extinfo = new List<StypeAtypeModel>();
            }

            // Only shop types whose parid is '00000' are listed.
            db.AddInParam("parid", "00000");

            string sql = " ( select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sid as Srec FROM stype where deleted=0 and parid=@parid and parid!='root' ) y ";
            db.AddSelect(sql, "y.Stypeid");
            var count = 0;
            var pagecount = 0;
            db.PageSize = pageSize;
            var list = db.GetResultToTable(pageIndex, out count, out pagecount).ToEntitiyList<StypeAtypeModel>();
            // Bindings are merged only into the rows of the requested page. When several bindings
            // share an sTypeId, the first one wins. A row with no binding keeps the account fields
            // that the query left unset.
            foreach (var item in list)
            {
                //配置的设置
                var setting = extinfo.FirstOrDefault(d => d.sTypeId == item.sTypeId);
                // All four account fields are copied from the same binding, so a bound row shows
                // one consistent account.
                if (setting != null)
                {
                    item.aRec = setting.aRec;
                    item.aFullname = setting.aFullname;
                    item.aTypeId = setting.aTypeId;
                    item.aUsercode = setting.aUsercode;
                }
            }
            return new QueryListResult<StypeAtypeModel>()
            {
                list = list,
                pageindex = pageIndex,
                count = count,
                pagesize = pageSize,
                pagecount = pagecount
            };
        }
    }
}
