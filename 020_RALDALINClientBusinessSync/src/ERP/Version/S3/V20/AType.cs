/*
 * Reads account types from the ERP database. GetList pages through bank accounts for receipt bills
 * by calling a stored procedure, and GetAtypeById loads one leaf account by its aid. Both methods
 * add parameters to the shared db object immediately before the command that consumes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    public class AType : IAType
    {
        /// <summary>
        /// Filters are fixed to bank accounts for receipt bills; only the paging values come from
        /// the caller.
        /// </summary>
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            db.AddInParam("chvQueryType", "bank"); //查询类型（bank-资金帐户、fee-费用科目、nosubject-非工业明细账科目、not1-非一级科目、resourceallot-工资分摊表科目）
            db.AddInParam("pretype", "ar"); //账户类型（ar-收款）
            db.AddInParam("billtype", "4"); //单据类型（4-收款单）
            db.AddInParam("chvParid", ""); //ParId（默认）
            db.AddInParam("chvPOS", ""); //pos账户（默认）
            db.AddInParam("intPageNo", pageIndex);
            db.AddInParam("intPageSize", pageSize);
            // The operator and store ids are fixed at 2 for every call, not taken from
            // raldalinConfig.
            db.AddInParam("chvOperatorID", 2); //操作员ID
            db.AddInParam("sid", 2); //门店ID
            db.AddInParam("typename", ""); //typename（默认）
            db.AddInParam("cid", 1); //CID（默认）
            db.AddInParam("denominated", 4); //默认
            db.AddInParam("ifType", 1); //默认
            db.AddInParam("gathertag", ""); //gathertag（默认）
            // The total row count comes back in this output parameter and is read only after the
            // procedure runs. It drives count and pagecount, while list holds just the current
            // page.
            db.AddOutParam("intRowCount", DbType.Int32, 11);
            DataTable dt = db.GetDataTableByProc("Web_SearchOneACarpa");

            int rowcount = db.GetOutParamValue<int>("intRowCount");

            List<AtypeModel> models = new List<AtypeModel>();
            foreach (DataRow dr in dt.Rows)
            {
                // Column names map TypeId to aTypeId and aid to aRec; 0 is passed as the fallback
                // when converting sonnum.
                models.Add(new AtypeModel
                {
                    aTypeId = dr["TypeId"].ToString(),
                    aRec = dr["aid"].ToString(),
                    aFullname = dr["FullName"].ToString(),
                    parid = dr["parid"].ToString(),
                    aUserCode = dr["UserCode"].ToString(),
                    sonnum = dr["sonnum"].ToString().ToInt32IfNull(0),
                });
            }

            // pagecount is derived by pageHelper from the total row count and page size, not from
            // the rows returned.
            return new QueryListResult<AtypeModel>
            {
                list = models,
                pageindex = pageIndex,
                count = rowcount,
                pagesize = pageSize,
                pagecount = pageHelper.getPageCount(rowcount, pageSize)
            };
        }
        /// <summary>
        /// Matches only non-deleted accounts with no children, so a parent or deleted account is
        /// not returned.
        /// </summary>
        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            //金蝶字段转固定别名    TypeId==atypeId , aid=arec ,fullname= afullname
            string sql = @"
              select 
                top 1 convert(varchar,typeId) as atypeId, convert(varchar,aid) as arec,
                FullName as Afullname,Parid as ParId, SonNum as sonnum 
              from Ac_Items a
                where aid= @arec and Deleted = 0 and SonNum = 0";
            // rec is matched against aid, not typeId.
            db.AddInParam("arec", rec);
            return db.GetEntity<AtypeModel>(sql);
        }
    }
}
