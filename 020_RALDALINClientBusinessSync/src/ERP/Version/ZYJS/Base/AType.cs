/*
 * Reads ERP accounts into AtypeModel objects through the caller's IDataBase: GetList returns the
 * whole list from the ts_L_SelProducts procedure, and GetAtypeById returns a single account by id
 * from the Account table.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    /// <summary>
    /// 科目处理类
    /// </summary>
    public class AType : IAType
    {
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // The procedure arguments are fixed, and pageIndex and pageSize are not passed, so the
            // whole result set is read.
            string strSql = "exec ts_L_SelProducts 'Account','000001000004','CASHBACKPREAR',default,default,default,0";
            int pageCount = 0;

            var dset = db.GetDataSet(strSql);

            List<AtypeModel> atypeList = new List<AtypeModel>();
            // A null data set gives an empty list; otherwise rows are read only from the first
            // table.
            if (dset != null)
            {
                foreach (DataRow row in dset.Tables[0].Rows)
                {
                    // aRec and aTypeId both take ACCOUNT_ID.
                    AtypeModel atype = new AtypeModel()
                    {
                        sonnum = row["CHILD_NUMBER"].ToInt32IfNull(),
                        parid = row["PARENT_ID"].ToString(),
                        aFullname = row["NAME"].ToString(),
                        aRec = row["ACCOUNT_ID"].ToString(),
                        aUserCode = row["SERIAL_NUMBER"].ToString(),
                        aTypeId = row["ACCOUNT_ID"].ToString()
                    };
                    atypeList.Add(atype);
                }
            }
            // pageCount stays 0 and count is the number of rows read. pageIndex and pageSize are
            // echoed back unchanged.
            return new QueryListResult<AtypeModel>()
            {
                list = atypeList,
                pageindex = pageIndex,
                count = atypeList.Count,
                pagesize = pageSize,
                pagecount = pageCount
            };
        }


        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            // account_id is converted to text for both atypeId and arec, matching GetList. Rows
            // flagged Deleted are skipped, and top 1 limits the result to one entity.
            string strSql = @" select top 1 convert(VARCHAR,a.account_id) as atypeId, convert(VARCHAR,a.account_id) as arec,Name as Afullname,a.parent_id as ParId, a.child_count as sonnum 
                               from Account a
                               where account_id= @arec and Deleted = 0 ";
            db.AddInParam("arec", rec);
            return db.GetEntity<AtypeModel>(strSql);
        }
    }
}
