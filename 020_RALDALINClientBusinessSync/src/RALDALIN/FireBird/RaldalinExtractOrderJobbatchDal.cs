/*
 * Stores and pages through the per-shop batch records of order extraction runs in Firebird. Insert
 * writes one batch row and reads back its ID, and GetLastJob finds the newest batch that carried
 * data. GetList and Update hand their results over to the base class.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.FireBird
{
    public class RaldalinExtractOrderJobbatchDal : InterFace.RaldalinExtractOrderJobbatchDal
    {

        public override RaldalinExtractOrderJobbatch GetLastJob(IDataBase db, int shopID)
        {
            // Batches with DataCount 0 are skipped, and ID desc with FIRST 1 picks the most recent
            // remaining one.
            string strsql = "select FIRST 1 ID,BeginTime,EndTime,DataCount from RaldalinExtractOrderJobbatch where DataCount>0 and shopID=@shopID order by ID desc";
            db.AddInParam("shopID", shopID);
            DataTable dataTable = db.GetDataTable(strsql);
            // A null table or no rows returns null, so callers must handle a shop that has never
            // extracted anything.
            if (dataTable == null || dataTable.Rows.Count == 0) {
                return null;
            }
            return dataTable.ToEntity<RaldalinExtractOrderJobbatch>();
        }
        public override List<RaldalinExtractOrderJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Firebird's FIRST/SKIP does the paging, with pages counted from 1, so pageSize 20 and
            // pageCurrent 3 give FIRST 20 SKIP 40.
            String skipString = string.Format(" FIRST {0} SKIP {1}", pageSize, (pageCurrent - 1) * pageSize);
            string strSql = string.Format("SELECT {0} p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount FROM RaldalinExtractOrderJobbatch P where SHOPID={1} ORDER BY P.ID DESC",skipString,shopID);
            string strCountSql = string.Format("SELECT COUNT(1)  FROM RaldalinExtractOrderJobbatch P where SHOPID={0}", shopID);

            DataTable dtGetList = db.GetDataTable(strSql);
            rowCount = db.GetString(strCountSql).ToInt32IfNullOrEmpty();
            // The page count rounds up, so 45 rows at pageSize 20 gives 45/20 = 2.25 and therefore
            // 3 pages.
            pageCount = Math.Ceiling(rowCount / (pageSize.ToDecimalIfNull(0))).ToInt32IfNull();

            // The returned list, and the final rowCount and pageCount, are the values set by
            // base.GetList, which is called with the same arguments.
            return base.GetList(db, shopID, pageSize, pageCurrent, out rowCount, out pageCount);
        }
        public override int Insert(IDataBase db, RaldalinExtractOrderJobbatch model)
        {
            // Both times are written as yyyy-MM-dd HH:mm:ss literals, which drops fractions of a
            // second, and every other value is formatted into the SQL text.
            string strSql = string.Format(@"insert into RaldalinExtractOrderJobbatch(
                                                    ShopId, 
                                                    BeginTime, 
                                                    EndTime, 
                                                    DataCount, 
                                                    SuccessCount, 
                                                    FailCount
                                        ) values (
                                                    {0}, 
                                                    '{1}', 
                                                    '{2}',
                                                    {3},
                                                    {4},
                                                    {5}
                                                    )"
                                                , model.ShopId
                                                , model.BeginTime.ToString("yyyy-MM-dd HH:mm:ss")
                                                , model.EndTime.ToString("yyyy-MM-dd HH:mm:ss")
                                                , model.DataCount
                                                , model.SuccessCount
                                                , model.FailCount
                                                );
            bool isAddJob = db.ExecSQL(strSql);

            int iJobId = -1;
            if (isAddJob)
            {
                // After a successful insert, the new ID is taken to be the highest ID for the
                // shop, so no other batch for that shop may be inserted between these two
                // statements.
                strSql = string.Format(@"SELECT FIRST 1 ID FROM RaldalinExtractOrderJobbatch where ShopId={0} ORDER BY ID DESC",model.ShopId);
                iJobId = db.GetString(strSql).ToInt32IfNullOrEmpty();
            }
            // -1 is returned when the insert fails.
            return iJobId;
        }

        public override bool Update(IDataBase db, RaldalinExtractOrderJobbatch model)
        {
            // Update adds nothing to the base implementation.
            return base.Update(db,model);
        }
    }
}
