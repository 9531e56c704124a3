/*
 * Records download batches for purchase orders in RaldalinBuyJobbatch: each batch row holds a time
 * window, a data count and success, fail and exist counters, scoped by shop. Add creates the row
 * and returns its Id. UpdateDataCount and UpdateDownData later fill in its counts by that Id.
 * GetLastJob and GetList read batches back for a shop.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
	public class RaldalinBuyJobbatchDal:global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinBuyJobbatchDal
    {
        public override int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            var sql = "insert into raldalin_sys_data..RaldalinBuyJobbatch(BeginTime, EndTime, DataCount,shopID) values(@BeginTime, @EndTime, @DataCount,@shopID);";
            // Times are passed as text in yyyy-MM-dd HH:mm:ss, a 24-hour format to whole seconds,
            // so sub-second parts are dropped.
            db.AddInParam("BeginTime", begin.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndTime", End.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("DataCount", DataCount);
            db.AddInParam("shopID", shopID);
            sql += "select @@IDENTITY;";
            // The appended select returns the new identity, and a null result becomes 0.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        public override bool UpdateDataCount(IDataBase db, int Id, int dataCount)
        {
            string sql = "update raldalin_sys_data..RaldalinBuyJobbatch set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        public override bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
        {
            string sql = "update raldalin_sys_data..RaldalinBuyJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        public override RaldalinBuyJobbatch GetLastJob(IDataBase db, int shopID)
        {
            // Only batches that found data qualify, and the highest Id is taken, so empty runs do
            // not move the returned window.
            var sql = "select top(1) ID,BeginTime,EndTime,DataCount from raldalin_sys_data..RaldalinBuyJobbatch where DataCount>0 and shopID=@shopID order by ID desc;";
            db.AddInParam("shopID", shopID);
            var ds = db.GetDataTable(sql);
            // A missing table or no matching row gives null.
            if (ds == null || ds.Rows.Count == 0) return null;
            return ds.ToEntity<RaldalinBuyJobbatch>();
        }

        public override List<RaldalinBuyJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect(@"raldalin_sys_data..RaldalinBuyJobbatch p ", "p.ID");
            // The counter columns are listed without the p. prefix and take whatever the paged
            // query resolves them to.
            db.ColumnNames = @"p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = @"p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinBuyJobbatch>();
        }
    }
}
