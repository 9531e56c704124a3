/*
 * Reads ERP accounts from atypecw, some of them joined to their mapping onto shop payment methods
 * in RaldalinAtypeRelations for one shop. GetAtypeWhere supplies the filter shared by the paged
 * list and the two mapping lookups, while the lookups by rec and by code use their own conditions.
 * Rows are mapped onto AtypeModel, with rec converted to varchar as arec.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    public class AType : IAType
    {
        /// <summary>
        /// Keeps leaf accounts (sonnum=0) that are not deleted and whose parid starts with 00001 or
        /// whose FullName contains one of two fixed fragments. The text starts with "and" so it can
        /// follow "where 1=1". A subclass can override it for all three queries that use it.
        /// </summary>
        protected virtual string GetAtypeWhere()
        {
            return @" and (
                                    '00001'=LEFT(a.parid,5) 
                                    or a.FullName like '%预存%' 
                                    or a.FullName like '%预收%' 
                                ) and a.sonnum=0 and a.deleted=0";
        }
        /// <summary>
        /// 获取科目列表
        /// </summary>
        /// <returns></returns>
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // The query is wrapped as derived table y so the paging helper can sort by y.atypeid.
            // The left join keeps accounts with no mapping, whose EcShop fields are then null.
            string sql = string.Format(@"
                ( 
                 select CONVERT(varchar,rec) as arec,typeId as atypeid,parid, UserCode as ausercode,FullName as afullname,sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from atypecw a
                left join RaldalinAtypeRelations b  on a.rec=b.ErpAID and b.shopId={0}
                where 1=1 {1}
               ) y", raldalinConfig.shopID, GetAtypeWhere());
            db.AddSelect(sql, "y.atypeid");
            int totalcount = 0;
            int pagecount = 0;
            db.PageSize = pageSize;
            // PageSize must be set before GetResultToTable, which also returns the total row count
            // and page count through its out parameters.
            var dt = db.GetResultToTable(pageIndex, out totalcount, out pagecount);
            List<AtypeModel> list = dt.ToEntitiyList<AtypeModel>();
            return new QueryListResult<AtypeModel>()
            {
                list = list,
                pageindex = pageIndex,
                count = totalcount,
                pagesize = pageSize,
                pagecount = pagecount
            };
        }
        /// <summary>
        /// 根据ID获取科目实体
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            // Looks up by rec without the shared filter, so deleted or non-leaf accounts are
            // returned too.
            string sql = "select typeId as  atypeid, CONVERT(varchar,rec) as arec,parid, UserCode as ausercode,FullName as afullname,sonnum  from atypecw where rec=@arec";
            db.AddInParam("arec", rec);
            return db.GetEntity<AtypeModel>(sql);
        }
        /// <summary>
        /// 根据电商平台支付方式ID获取科目实体
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ecshopPayId"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeByEcshopPayId(IDataBase db, int shopId, string ecshopPayId)
        {
            // The condition on b in the WHERE clause drops unmapped accounts, so only accounts
            // mapped for this shop to the given payment ID match.
            string sql = string.Format(@"
                
                 select CONVERT(varchar,rec) as arec,typeId as atypeid,parid, UserCode as ausercode,FullName as afullname,sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from atypecw a
                left join RaldalinAtypeRelations b  on a.rec=b.ErpAID and b.shopId={0}
                where 1=1 {1}
                 and b.EcShopAID=@ecshopPayId
               ",shopId,GetAtypeWhere());
            db.AddInParam("ecshopPayId", ecshopPayId);
            return db.GetEntity<AtypeModel>(sql);
        }
        /// <summary>
        /// 根据电商平台支付方式【名称】获取科目实体
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ecshopPayName"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeByEcshopPayName(IDataBase db, int shopId, string ecshopPayName)
        {
            // Same as the lookup by payment ID, but matches the mapped payment method name
            // instead.
            string sql = string.Format(@"
                
                 select CONVERT(varchar,rec) as arec,typeId as atypeid,parid, UserCode as ausercode,FullName as afullname,sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from atypecw a
                left join RaldalinAtypeRelations b  on a.rec=b.ErpAID and b.shopId={0}
                where 1=1 {1}
                and b.EcShopAName=@ecshopPayName
               ", shopId, GetAtypeWhere()); 
            db.AddInParam("ecshopPayName", ecshopPayName);
            return db.GetEntity<AtypeModel>(sql);
        }

        /// <summary>
        /// 根据代码获取科目
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="erpPayCodes"></param>
        /// <returns></returns>
        public override List<AtypeModel>  GetAtypeByErpPayCode(IDataBase db,int shopId,List<string> erpPayCodes)
        {
            // Matches leaf accounts that are not deleted by UserCode against the given codes,
            // without the GetAtypeWhere filter.
            string sql = @"select CONVERT(varchar,a.rec) as arec,a.typeId as atypeid,a.parid,a.UserCode as ausercode,a.FullName as afullname,a.sonnum
                from atypecw a where a.sonnum=0 and a.deleted=0 and a.UserCode in ("+RaldalinTableParamHelper.getDefaultInSql()+")";
            // The code list is added as a table parameter after the SQL text is built and before
            // GetEntityList runs it.
            RaldalinTableParamHelper.addRaldalinParamTable(db, erpPayCodes);
            return db.GetEntityList<AtypeModel>(sql);
        }
    }
}
