/*
 * Reads the ERP account table atypecw to map payment methods to accounts. GetList pages through
 * the accounts allowed by GetAtypeWhere, left-joined to this shop's RaldalinAtypeRelations rows.
 * The two EcShop lookups use the same filter and join but keep only mapped rows. GetAtypeById and
 * GetAtypeByErpPayCode read atypecw alone. Every query aliases rec to a varchar arec and renames
 * the other columns to the AtypeModel names.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    public class AType : global::RALDALIN.Client.Business.Sync.ERP.Interface.IAType
    {
        /// <summary>
        /// Shared filter appended after "where 1=1". It keeps leaf accounts (sonnum=0) that are not
        /// deleted and that either sit under a parid starting with 00001 or have 预存 or 预收 in the
        /// full name. Overriding it changes GetList and both EcShop lookups together.
        /// </summary>
        protected virtual string GetAtypeWhere()
        {
            return @" and (
                                    '00001'=LEFT(a.parid,5) 
                                    or a.FullName like '%预存%' 
                                    or a.FullName like '%预收%' 
                                ) and a.sonnum=0 and a.deleted=0";
        }

        #region 科目设置

        #region 获取科目List
        /// <summary>
        /// 获取科目List
        /// </summary>
        /// <returns></returns>
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // shopID is formatted straight into the join condition, so each shop sees only its own
            // relations. Accounts with no relation row still appear, with null EcShop fields.
            string sqlwhere = string.Format(@"
                ( 
                 select CONVERT(varchar,rec) as arec,typeId as atypeid,parid, UserCode as ausercode,FullName as afullname,sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from atypecw a
                left join RaldalinAtypeRelations b  on a.rec=b.ErpAID and b.shopId={0}
                where 1=1 {1}
               ) y", raldalinConfig.shopID, GetAtypeWhere());
            // The derived table y is handed to the paging helper with y.atypeid as the second
            // argument. PageSize is set before GetResultToTable fetches the page and returns the
            // total row and page counts through its out parameters.
            db.AddSelect(sqlwhere, "y.atypeid");

            int count = 0;
            int page_count = 0;
            db.PageSize = pageSize;
            var list = db.GetResultToTable(pageIndex, out count, out page_count).ToEntitiyList<AtypeModel>();
            return new QueryListResult<AtypeModel>
            {
                list = list,
                pageindex = pageIndex,
                count = count,
                pagesize = pageSize,
                pagecount = page_count
            };
        }

        #endregion

        #region 根据Erp科目ID得到科目


        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            // Looks up by rec with no GetAtypeWhere filter, so it can return deleted or parent
            // accounts, and it returns no EcShop fields.
            string sql = "select typeId as  atypeid, CONVERT(varchar,rec) as arec,parid, UserCode as ausercode,FullName as afullname,sonnum  from atypecw where rec=@arec";
            db.AddInParam("arec", rec);
            return db.GetEntity<AtypeModel>(sql);
        }

        #endregion


        #region 根据电商科目Id查找是否存在
        /// <summary>
        /// 根据电商科目Id查找是否存在
        /// </summary>
        /// <returns></returns>
        public override AtypeModel GetAtypeByEcshopPayId(IDataBase db, int shopId, string ecshopPayId)
        {

            // Filtering on b.EcShopAID in the where clause drops accounts with no relation row, so
            // only accounts mapped for this shop can match.
            string sql = string.Format(@"
                
                 select CONVERT(varchar,rec) as arec,typeId as atypeid,parid, UserCode as ausercode,FullName as afullname,sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName
                from atypecw a
                left join RaldalinAtypeRelations b  on a.rec=b.ErpAID and b.shopId={0}
                where 1=1 {1}
                 and b.EcShopAID=@ecshopPayId
               ", shopId, GetAtypeWhere());

            db.AddInParam("ecshopPayId", ecshopPayId);

            return db.GetEntity<AtypeModel>(sql);
        }

        /// <summary>
        /// 根据电商科目名称查找是否存在
        /// </summary>
        /// <returns></returns>
        public override AtypeModel GetAtypeByEcshopPayName(IDataBase db, int shopId, string ecshopPayName)
        {

            // Works like the id lookup, but matches on the stored e-commerce payment name instead.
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
        #endregion

        #region 根据Erp科目Code查找是否存在
        /// <summary>
        /// 根据ERP科目Code查找是否存在
        /// </summary>
        /// <returns></returns>
        public override List<AtypeModel> GetAtypeByErpPayCode(IDataBase db, int shopId, List<string> erpPayCodes)
        {
            // Unlike the other queries, this one keeps only the leaf and not-deleted conditions.
            // UserCode is matched against the code list, which is bound through the helper's table
            // parameter.
            string sql = @"select CONVERT(varchar,a.rec) as arec,a.typeId as atypeid,a.parid,a.UserCode as ausercode,a.FullName as afullname,a.sonnum
                from atypecw a where a.sonnum=0 and a.deleted=0 and a.UserCode in (" + Utils.RaldalinTableParamHelper.getDefaultInSql() + ")";
            Utils.RaldalinTableParamHelper.addRaldalinParamTable(db, erpPayCodes);

            return db.GetEntityList<AtypeModel>(sql);
        }
        #endregion
        #endregion
    }

}
