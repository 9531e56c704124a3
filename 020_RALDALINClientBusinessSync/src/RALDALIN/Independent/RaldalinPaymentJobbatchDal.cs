/*
 * Records batches of payment download jobs for each shop in RaldalinPaymentJobbatch. Add inserts a
 * batch with its time window and count and returns the new ID. UpdateDataCount and UpdateDownData
 * take that ID to fill in the count and the success, fail and exist tallies. GetLastJob finds the
 * newest batch that had data, and GetList pages through one shop's batches.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinPaymentJobbatchDal: Sync.RALDALIN.InterFace.RaldalinPaymentJobbatchDal
    {
        public override int Add(IDataBase db,int shopID, DateTime begin, DateTime End, int DataCount)
        {
            // Values are formatted straight into the SQL text rather than added as parameters;
            // times use "yyyy-MM-dd HH:mm:ss", so the window is kept to whole seconds.
            string sql = string.Format(@"insert into " + ConstantSet.RaldalinSysDataTablePrefix + "RaldalinPaymentJobbatch(BeginTime, EndTime, DataCount,shopID) values('{0}', '{1}', '{2}','{3}');",
                        begin.ToString("yyyy-MM-dd HH:mm:ss"), End.ToString("yyyy-MM-dd HH:mm:ss"), DataCount,shopID);
            sql += "select @@IDENTITY;";
            // Returns the new batch ID, or 0 when the identity query yields null.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        public override bool UpdateDataCount(IDataBase db, int Id, int dataCount)
        {
            string sql = "update " + ConstantSet.RaldalinSysDataTablePrefix + "RaldalinPaymentJobbatch set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        public override bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
        {
            string sql = "update " + ConstantSet.RaldalinSysDataTablePrefix + "RaldalinPaymentJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }
        public override RaldalinPaymentJobbatch GetLastJob(IDataBase db, int shopID)
        {
            // Only batches with DataCount above zero qualify, so a run that found nothing never
            // becomes the last job; the highest ID is taken as the newest batch.
            string strSql = "select top(1) ID,BeginTime,EndTime,DataCount from " + ConstantSet.RaldalinSysDataTablePrefix + "RaldalinPaymentJobbatch where DataCount>0 and shopID=@shopID order by ID desc;";
            db.AddInParam("shopID", shopID);
            DataTable dt = db.GetDataTable(strSql);
            // A null table or one with no rows means no qualifying batch, and the method returns
            // null.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt.ToEntity<RaldalinPaymentJobbatch>();
            }
        }
        public override List<RaldalinPaymentJobbatch> GetList(IDataBase db,int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect(ConstantSet.RaldalinSysDataTablePrefix + "RaldalinPaymentJobbatch p ", "p.ID");
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            // Limits the page to the given shop; failCount, successCount and existCount are listed
            // without the p alias.
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPaymentJobbatch>();
        }
    }
}
