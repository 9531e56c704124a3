/*
 * Keeps a log of download batches in RaldalinOtherBillJobbatch, one row per run for a shop and
 * bill type, with its time window and counts. Add creates the row and returns its identity.
 * UpdateDataCount and UpdateDownData later use that ID to fill in the number of fetched rows and
 * the success, fail and already-existing tallies. GetLastJob reads back the newest batch that had
 * data, and GetList pages through all batches.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinOtherBillJobbatchDal : InterFace.RaldalinOtherBillJobbatchDal
    {
        public override int Add(IDataBase db, int shopID, Model.Enum.EOtherBill BillType, DateTime begin, DateTime End, int DataCount)
        {
            string sql = @"insert into raldalin_sys_data..RaldalinOtherBillJobbatch(
                                ShopId,
                                BillType,
                                BeginTime,
                                EndTime,
                                DataCount
                            ) values (
                                @ShopId,
                                @BillType,
                                @BeginTime,
                                @EndTime,
                                @DataCount
                            );select @@IDENTITY;";
            db.AddInParam("ShopId", shopID);
            db.AddInParam("BillType", BillType.ToString());
            // The window bounds are stored as text to the whole second.
            db.AddInParam("BeginTime", begin.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndTime", End.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("DataCount", DataCount);
            return db.ExecSQLReturnObj(sql).ToInt32IfNull();
        }


        public override bool UpdateDataCount(IDataBase db, int Id, int dataCount)
        {
            string sql = @"update raldalin_sys_data..RaldalinOtherBillJobbatch set DataCount=@dataCount where Id=@Id";

            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }


        /// <summary>
        /// Overwrites all three tallies at once, so callers pass final totals, not increments.
        /// </summary>
        public override bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
        {
            string sql = @"update raldalin_sys_data..RaldalinOtherBillJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";

            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Only batches with DataCount above zero qualify, so an empty run never becomes the
        /// latest. Returns null when no such batch exists. Only ID, BeginTime, EndTime and
        /// DataCount are loaded.
        /// </summary>
        public override RaldalinOtherBillJobbatch GetLastJob(IDataBase db, int shopID, Model.Enum.EOtherBill billType)
        {
            string sql = @"select top 1 ID,BeginTime,EndTime,DataCount from raldalin_sys_data..RaldalinOtherBillJobbatch where DataCount>0 and ShopId=@ShopId and BillType=@BillType order by ID desc;";
            db.AddInParam("ShopId", shopID);
            db.AddInParam("BillType", billType.ToString());
            System.Data.DataTable dt = db.GetDataTable(sql);
            if (null == dt || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.ToEntity<Model.RaldalinOtherBillJobbatch>();
        }


        /// <summary>
        /// Pages every batch for the shop and bill type, with y.Id desc set as the sort columns,
        /// and returns the totals through rowCount and pageCount.
        /// </summary>
        public override List<RaldalinOtherBillJobbatch> GetList(IDataBase db, int shopID, Model.Enum.EOtherBill billType, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddInParam("ShopId", shopID);
            db.AddInParam("BillType", billType.ToString());
            string sql = @"select * from raldalin_sys_data..RaldalinOtherBillJobbatch where ShopId=@ShopId and BillType=@BillType";
            db.AddSelect("(" + sql + ") y", "y.ID");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<Model.RaldalinOtherBillJobbatch>();
        }
    }
}
