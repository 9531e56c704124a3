/*
 * Records each collection-bill pull as a batch row in RaldalinABillJobbatch per shop. Add inserts
 * the time window and row count and returns the new Id. UpdateDataCount and UpdateDownData take
 * that Id to set the pulled count and the success, fail and exist tallies. GetLastJob finds the
 * shop's most recent batch that pulled any data, and GetList pages a shop's batches newest first.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// 收款单批次
    /// </summary>
    public class RaldalinABillJobbatchDal : InterFace.RaldalinABillJobbatchDal
    {
        public override int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {

            string strSql = "insert into raldalin_sys_data..RaldalinABillJobbatch(BeginTime, EndTime, DataCount,shopID) values(@BeginTime, @EndTime, @DataCount,@shopID);";
            strSql += "select @@IDENTITY;";
            db.AddInParam("BeginTime", begin);
            db.AddInParam("EndTime", End);
            db.AddInParam("DataCount", DataCount);
            db.AddInParam("shopID", shopID);
            // The identity from select @@IDENTITY is passed through ToInt32IfNull(0) to form the
            // returned Id.
            return db.ExecSQLReturnObj(strSql).ToInt32IfNull(0);
        }
        #region 更新拉去数据数量
        /// <summary>
        /// 更新拉去数据数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Id"></param>
        /// <param name="dataCount"></param>
        /// <returns></returns>
        public override bool UpdateDataCount(IDataBase db, int Id, int dataCount)
        {
            var strSql = "update raldalin_sys_data..RaldalinABillJobbatch set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(strSql);
        }
        #endregion
        /// <summary>
        /// Overwrites the three counters instead of adding to them, so callers pass the batch's
        /// totals.
        /// </summary>
        public override bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
        {
            var strSql = "update raldalin_sys_data..RaldalinABillJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(strSql);
        }


        /// <summary>
        /// Only batches with DataCount above 0 qualify, so a batch that pulled nothing is skipped.
        /// For example, batches 5 (DataCount 10) and 6 (DataCount 0) yield batch 5. Returns null
        /// when the shop has no such batch.
        /// </summary>
        public override RaldalinABillJobbatch GetLastJob(IDataBase db, int shopID)
        {
            var strSql = "select top(1) ID,BeginTime,EndTime,DataCount from raldalin_sys_data..RaldalinABillJobbatch where DataCount>0 and shopID=@shopID order by ID desc;";
            db.AddInParam("shopID", shopID);
            var dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.ToEntity<RaldalinABillJobbatch>();
        }
        public override List<RaldalinABillJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data..RaldalinABillJobbatch p ", "p.ID");
            // failCount, successCount and existCount are left unqualified and resolve against the
            // single table p.
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinABillJobbatch>();
        }
    }
}
