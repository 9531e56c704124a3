/*
 * Stores and reads RaldalinOrderJobbatch rows, each carrying a shop's begin and end time plus
 * data, success, fail and exist counts. Add creates a row and returns its Id, and UpdateDataCount
 * and UpdateDownData later fill in counts by that Id. GetLastJob finds the shop's newest row with
 * DataCount above zero, and GetList pages the shop's rows.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 数据访问类:RaldalinOrderJobbatch
    /// </summary>
    public abstract class RaldalinOrderJobbatchDal
    {
        public RaldalinOrderJobbatchDal()
        { }
        #region  BasicMethod
        /// <summary>
        /// 插入一个QctOrderJobbatch对象
        /// </summary>
        /// <returns></returns>
        public virtual int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            // Times are written as year-month-day hour:minute:second text. The select @@IDENTITY
            // result is converted with ToInt32IfNull(0) to give the new Id.
            string strSql = string.Format("insert into RaldalinOrderJobbatch(BeginTime, EndTime, DataCount,shopID) values('{0}', '{1}', '{2}','{3}');",
                                          begin.ToString("yyyy-MM-dd HH:mm:ss"), End.ToString("yyyy-MM-dd HH:mm:ss"), DataCount, shopID);
            strSql += "select @@IDENTITY;";
            return db.ExecSQLReturnObj(strSql).ToInt32IfNull(0);
        }
        /// <summary>
        /// 更新一个QctOrderJobbatch对象
        /// </summary>
        /// <returns></returns>
        public virtual bool UpdateDataCount(IDataBase db, int Id, int dataCount)
        {
            string strSql = "update RaldalinOrderJobbatch set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(strSql);
        }
        public virtual bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
        {
            // Writes all three outcome counters at once, replacing earlier values rather than
            // adding to them.
            string strSql = "update RaldalinOrderJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(strSql);
        }
        public virtual RaldalinOrderJobbatch GetLastJob(IDataBase db, int shopID)
        {
            // Rows with DataCount 0 or below are skipped, so a batch whose count was never raised
            // is not returned. With no matching row, or a null table, the method returns null.
            string strSql = "select top(1) ID,BeginTime,EndTime,DataCount from RaldalinOrderJobbatch where DataCount>0 and shopID=@shopID order by ID desc;";
            db.AddInParam("shopID", shopID);
            var dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt.ToEntity<RaldalinOrderJobbatch>();
            }
        }

        public virtual List<RaldalinOrderJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("RaldalinOrderJobbatch p ", "p.ID");
            // Pages the shop's rows with the highest Id first; unlike the full-batch list,
            // existCount is included.
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOrderJobbatch>();
        }


        #endregion  BasicMethod
    }
}
