/*
 * Tracks download batches of purchase orders per shop in RaldalinBuyJobbatch. Add opens a batch
 * for a time window and returns its Id. UpdateDataCount and UpdateDownData later write the total
 * and the success, fail and exist counts against that Id. GetLastJob returns the shop's newest
 * batch that had data, and GetList pages through a shop's batches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class RaldalinBuyJobbatchDal : InterFace.RaldalinBuyJobbatchDal
    {
        public override int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            // The times are written into the SQL text as yyyy-MM-dd HH:mm:ss literals together
            // with the count and shop id. No db parameters are added here, and select @@IDENTITY
            // returns the new Id.
            string raldalinBuyJobbatchSql = string.Format("insert into {0}RaldalinBuyJobbatch(BeginTime, EndTime, DataCount,shopID) values('{1}', '{2}', '{3}','{4}');", "raldalin_sys_data.", begin.ToString("yyyy-MM-dd HH:mm:ss"), End.ToString("yyyy-MM-dd HH:mm:ss"), DataCount, shopID);
            raldalinBuyJobbatchSql += "select @@IDENTITY;";
            int companyJobbatchID = db.ExecSQLReturnObj(raldalinBuyJobbatchSql).ToInt32IfNull();
            return companyJobbatchID;
        }

        public override bool UpdateDataCount(IDataBase db, int Id, int dataCount)
        {
            string updateSql = "update raldalin_sys_data.RaldalinBuyJobbatch set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(updateSql);
        }

        public override bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
        {
            string updateSql = "update raldalin_sys_data.RaldalinBuyJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(updateSql);
        }

        public override RaldalinBuyJobbatch GetLastJob(IDataBase db, int shopID)
        {
            // Batches with DataCount 0 are skipped, and order by ID desc limit 1 picks the highest
            // remaining Id for the shop.
            string sqlSelect = "select ID,BeginTime,EndTime,DataCount from raldalin_sys_data.RaldalinBuyJobbatch where DataCount>0 and shopID=@shopID order by ID desc limit 1;";
            db.AddInParam("shopID", shopID);
            DataTable dataTable = db.GetDataTable(sqlSelect);
            // Returns null when no table is returned or the shop has no batch with data.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dataTable.ToEntity<RaldalinBuyJobbatch>();
            }
        }

        public override List<RaldalinBuyJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data.RaldalinBuyJobbatch p ", "p.ID");
            // failCount, successCount and existCount are unqualified, but they resolve to p
            // because this query reads only one table.
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinBuyJobbatch>();
        }
    }
}
