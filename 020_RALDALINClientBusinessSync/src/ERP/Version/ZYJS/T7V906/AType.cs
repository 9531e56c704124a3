/*
 * Reads account rows from the CW_Account data into AtypeModel objects through a caller-supplied
 * IDataBase. GetList runs one fixed stored-procedure call and maps every row of its first result
 * table. GetAtypeById fetches a single undeleted account by id with a parameterized query. In
 * GetAtypeById, the parameter must be registered on the IDataBase before the query that uses it
 * runs.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    public class AType : Base.AType
    {
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // The procedure call takes only literal arguments. pageIndex and pageSize are not
            // applied to the query; they are only copied into the result.
            string sql = "exec ts_L_SelProducts 'CW_Account','CASHBACKPREAR','',2,NULL,'','0',NULL,'CASHBACKPREAR',NULL,NULL,NULL";
            int rowCount = 0;
            var ds = db.GetDataSet(sql);
            List<AtypeModel> list = new List<AtypeModel>();
            // When no data set comes back, the result still carries an empty list and a count of 0
            // rather than null.
            if (ds != null)
            {
                // Only the first table is read. aRec and aTypeId both take CWACCOUNT_ID, so the
                // two fields always hold the same value.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    var m = new AtypeModel()
                    {
                        sonnum = dr["CHILD_NUMBER"].ToInt32IfNull(),
                        parid = dr["PARENT_ID"].ToString(),
                        aFullname = dr["NAME"].ToString(),
                        aRec = dr["CWACCOUNT_ID"].ToString(),
                        aUserCode = dr["SERIAL_NUMBER"].ToString(),
                        aTypeId = dr["CWACCOUNT_ID"].ToString()
                    };
                    list.Add(m);
                }
            }
            // count is the number of rows mapped, which is every row returned, since nothing is
            // paged here.
            return new QueryListResult<AtypeModel>
            {
                list = list,
                pageindex = pageIndex,
                count = list.Count,
                pagesize = pageSize,
                pagecount = rowCount
            };
        }

        /// <summary>
        /// 根据ID获取数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            // top 1 together with the Deleted = 0 filter yields at most one live account. The ids
            // are converted to VARCHAR so they map onto the model's string fields.
            var sql = @" select top 1 convert(VARCHAR,a.cwaccount_id) as atypeId, convert(VARCHAR,a.cwaccount_id) as arec,Name as Afullname,a.parent_id as ParId, a.child_count as sonnum 
                               from CW_Account a
                               where cwaccount_id= @arec and Deleted = 0 ";
            // This must run before GetEntity, because the query text refers to @arec.
            db.AddInParam("arec", rec);

            return db.GetEntity<AtypeModel>(sql);
        }
    }
}
