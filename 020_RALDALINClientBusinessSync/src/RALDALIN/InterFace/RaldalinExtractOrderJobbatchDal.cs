using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 数据访问类:RaldalinExtractOrderJobbatch
    /// </summary>
    public abstract class RaldalinExtractOrderJobbatchDal
    {
        /// <summary>
        /// 表名前缀(系统库)
        /// </summary>
        protected virtual string dbName => "";

        /// <summary>
        /// 插入一个批次，返回新批次ID，失败返回-1
        /// </summary>
        public virtual int Insert(IDataBase db, RaldalinExtractOrderJobbatch model)
        {
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("BeginTime", model.BeginTime);
            db.AddInParam("EndTime", model.EndTime);
            db.AddInParam("DataCount", model.DataCount);
            db.AddInParam("SuccessCount", model.SuccessCount);
            db.AddInParam("FailCount", model.FailCount);
            string strSql = $"insert into {dbName}RaldalinExtractOrderJobbatch(ShopId,BeginTime,EndTime,DataCount,SuccessCount,FailCount) values(@ShopId,@BeginTime,@EndTime,@DataCount,@SuccessCount,@FailCount)";
            if (!db.ExecSQL(strSql))
            {
                return -1;
            }
            db.AddInParam("ShopId", model.ShopId);
            // The new ID is read as the highest ID of the shop. An empty or unreadable result
            // gives -1.
            return db.GetString($"select max(ID) from {dbName}RaldalinExtractOrderJobbatch where ShopId=@ShopId").ToInt32IfNullOrEmpty(-1);
        }

        public virtual bool Update(IDataBase db, RaldalinExtractOrderJobbatch model)
        {
            db.AddInParam("EndTime", model.EndTime);
            db.AddInParam("DataCount", model.DataCount);
            db.AddInParam("SuccessCount", model.SuccessCount);
            db.AddInParam("FailCount", model.FailCount);
            db.AddInParam("Id", model.Id);
            db.AddInParam("ShopId", model.ShopId);
            // Only the end time and counts change; BeginTime stays as inserted.
            return db.ExecSQL($"update {dbName}RaldalinExtractOrderJobbatch set EndTime=@EndTime,DataCount=@DataCount,SuccessCount=@SuccessCount,FailCount=@FailCount where ID=@Id and ShopId=@ShopId");
        }

        /// <summary>
        /// 最近一个有数据的批次，没有返回null
        /// </summary>
        public virtual RaldalinExtractOrderJobbatch GetLastJob(IDataBase db, int shopID)
        {
            db.AddInParam("shopID", shopID);
            // Batches with DataCount 0 are skipped, so a run that found nothing does not become
            // the last job.
            DataTable dt = db.GetDataTable($"select ID,ShopId,BeginTime,EndTime,DataCount,SuccessCount,FailCount from {dbName}RaldalinExtractOrderJobbatch where ID=(select max(ID) from {dbName}RaldalinExtractOrderJobbatch where DataCount>0 and ShopId=@shopID)");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.ToEntity<RaldalinExtractOrderJobbatch>();
        }

        public virtual List<RaldalinExtractOrderJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Pages are ordered newest batch first and limited to one shop.
            db.AddSelect(dbName + "RaldalinExtractOrderJobbatch p ", "p.ID");
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount,p.FailCount,p.SuccessCount";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.ID desc";
            db.AddInWhere("p.ShopId", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinExtractOrderJobbatch>();
        }
    }
}
