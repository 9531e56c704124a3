/*
 * Writes the SQLite side of product-share warnings and share-log cleanup through an IDataBase
 * handle. The three protected warning methods split their list into pages of 10 and, for each
 * page, register numbered parameters on the handle and run a single SQL text: one multi-row
 * INSERT, or a run of semicolon-ended UPDATEs matched by row Id. Parameter names restart at index
 * 0 on every page, and a page-wide opTime parameter supplies the timestamps. ClearShareLog first
 * reads the oldest CreateTime across three log tables and empties them only when that entry is old
 * enough.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Sqlite
{
    public class RaldalinExtractDataDal : IRaldalinExtractDataDal
    {
        /// <summary>
        /// Adds no behaviour of its own; it hands the same database handle and list to the base
        /// implementation.
        /// </summary>
        public override void SyncWarningProducts(IDataBase db, List<RaldalinExtractProductShareWarning> warningProducts)
        {
            base.SyncWarningProducts(db, warningProducts);
        }
        /// <summary>
        /// 批量插入预警数据
        /// </summary>
        protected override void BatchInserWarningData(IDataBase db, List<RaldalinExtractProductShareWarning> needInsertList)
        {
            // Pages are 1-based here: with 23 items, page 1 skips 0, page 2 skips 10, page 3 skips
            // 20 and takes 3, and page 4 is empty and ends the loop.
            int pageIndex = 1;
            int pageSize = 10;

            try
            {
                while (true)
                {
                    List<RaldalinExtractProductShareWarning> datas = needInsertList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    // An empty page ends the loop, so an empty input list runs no SQL at all.
                    if (datas is null || !datas.Any()) break;
                    // One opTime per page, so every row in the page gets the same CreateTime and
                    // UpdateTime.
                    db.AddInParam("opTime", DateTime.Now);
                    var insertWarning = new StringBuilder($@"insert into {DBName}RaldalinExtractProductShareWarning(ShopId,ErpProductId,ErpProductNo,ErpProductName,ShareRuleType,ShareRemark,WarningType,WarningRemark,IsNoticeAgent,IsNoticeBrand,IsIgnore,CreateTime,UpdateTime)  VALUES");
                    for (int i = 0; i < datas.Count; i++)
                    {
                        var warningProduct = datas[i];

                        db.AddInParam($"ShopId{i}", warningProduct.ShopId);
                        db.AddInParam($"ErpProductId{i}", warningProduct.ErpProductId);
                        db.AddInParam($"ErpProductNo{i}", warningProduct.ErpProductNo);
                        db.AddInParam($"ErpProductName{i}", warningProduct.ErpProductName);
                        db.AddInParam($"ShareRuleType{i}", warningProduct.ShareRuleType);
                        db.AddInParam($"ShareRemark{i}", warningProduct.ShareRemark);
                        db.AddInParam($"WarningType{i}", warningProduct.WarningType);
                        db.AddInParam($"WarningRemark{i}", warningProduct.WarningRemark);

                        // The three literal zeros store IsNoticeAgent, IsNoticeBrand and IsIgnore
                        // as 0 for every new warning, and each tuple ends in a comma.
                        insertWarning.Append($@"(@ShopId{i},@ErpProductId{i},@ErpProductNo{i},@ErpProductName{i},@ShareRuleType{i},@ShareRemark{i},@WarningType{i},@WarningRemark{i},0,0,0,@opTime,@opTime ),");
                    }
                    // The comma left after the last tuple is trimmed so the page runs as one
                    // INSERT with up to 10 value tuples.
                    db.ExecSQL(insertWarning.TrimEnd(",").ToString());
                    pageIndex++;
                }


            }
            catch (Exception ex)
            {
                // The exception is rethrown, so a failed page reaches the caller; pages already
                // executed stay inserted.
                throw;
            }

        }
        /// <summary>
        /// 需要更新预警类型
        /// </summary>
        protected override void NeedWaningTypeChangeUpdateList(IDataBase db, List<RaldalinExtractProductShareWarning> needWaningTypeChangeUpdateList)
        {
            int pageIndex = 1;
            int pageSize = 10;

            try
            {
                while (true)
                {
                    // Same 1-based paging as the insert: item k lands on page k/10+1 and uses
                    // index k%10 in its parameter names.
                    List<RaldalinExtractProductShareWarning> datas = needWaningTypeChangeUpdateList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (datas is null || !datas.Any()) break;
                    StringBuilder updateSql = new StringBuilder();
                    db.AddInParam("opTime", DateTime.Now);
                    for (int i = 0; i < datas.Count; i++)
                    {
                        var warningProduct = datas[i];
                        db.AddInParam($"ErpProductId{i}", warningProduct.ErpProductId);
                        db.AddInParam($"ErpProductNo{i}", warningProduct.ErpProductNo);
                        db.AddInParam($"ErpProductName{i}", warningProduct.ErpProductName);
                        db.AddInParam($"ShareRuleType{i}", warningProduct.ShareRuleType);
                        db.AddInParam($"ShareRemark{i}", warningProduct.ShareRemark);
                        db.AddInParam($"WarningType{i}", warningProduct.WarningType);
                        db.AddInParam($"WarningRemark{i}", warningProduct.WarningRemark);
                        db.AddInParam($"WarningCount{i}", warningProduct.WarningCount);
                        // A row whose warning type changed also has IsNoticeAgent, IsNoticeBrand
                        // and IsIgnore reset to 0, together with the new WarningCount. Id is
                        // written into the text as a literal rather than bound as a parameter.
                        updateSql.AppendLine($@"UPDATE {DBName}RaldalinExtractProductShareWarning SET ErpProductNo = @ErpProductNo{i},ErpProductName=@ErpProductName{i},ShareRuleType=@ShareRuleType{i},
                                    ShareRemark=@ShareRemark{i},WarningType=@WarningType{i},WarningRemark=@WarningRemark{i},IsNoticeAgent=0,IsNoticeBrand=0,IsIgnore=0,WarningCount=@WarningCount{i},
                                    UpdateTime=@opTime WHERE Id={warningProduct.Id};");
                    }
                    // All UPDATE statements of the page, separated by newlines, go to the database
                    // in a single ExecSQL call.
                    db.ExecSQL(updateSql.ToString());
                    pageIndex++;
                }


            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 批量更新没修改预警类型的数据(更新预警数量)
        /// </summary>
        protected override void OperateUpdateList(IDataBase db, List<RaldalinExtractProductShareWarning> needUpdateList)
        {
            int pageIndex = 1;
            int pageSize = 10;

            try
            {
                while (true)
                {
                    List<RaldalinExtractProductShareWarning> datas = needUpdateList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (datas is null || !datas.Any()) break;
                    StringBuilder updateSql = new StringBuilder();
                    db.AddInParam("opTime", DateTime.Now);
                    for (int i = 0; i < datas.Count; i++)
                    {
                        var warningProduct = datas[i];
                        db.AddInParam($"ErpProductId{i}", warningProduct.ErpProductId);
                        db.AddInParam($"ErpProductNo{i}", warningProduct.ErpProductNo);
                        db.AddInParam($"ErpProductName{i}", warningProduct.ErpProductName);
                        db.AddInParam($"ShareRuleType{i}", warningProduct.ShareRuleType);
                        db.AddInParam($"ShareRemark{i}", warningProduct.ShareRemark);
                        db.AddInParam($"WarningRemark{i}", warningProduct.WarningRemark);
                        db.AddInParam($"WarningCount{i}", warningProduct.WarningCount);
                        // Unlike the warning-type update, this one leaves WarningType and the
                        // notice and ignore flags as stored. It rewrites only the descriptive
                        // fields, WarningCount and UpdateTime.
                        updateSql.AppendLine($"UPDATE {DBName}RaldalinExtractProductShareWarning SET ErpProductNo=@ErpProductNo{i},ErpProductName=@ErpProductName{i},WarningRemark=@WarningRemark{i},ShareRuleType=@ShareRuleType{i},ShareRemark=@ShareRemark{i},WarningCount=@WarningCount{i},UpdateTime=@opTime WHERE Id={warningProduct.Id};");
                    }
                    // An exception here is caught by the empty handler below, so the caller is not
                    // told that a page failed.
                    db.ExecSQL(updateSql.ToString());
                    pageIndex++;
                }


            }
            catch (Exception ex)
            {
            }
        }

        #region 清除分享日志
        /// <summary>
        /// 清除分享日志
        /// </summary>
        public override void ClearShareLog(IDataBase db)
        {
            // Each inner SELECT yields its own table's earliest CreateTime, and the outer MIN
            // picks the earliest of the three.
            string minDateSql = $@"
                        SELECT MIN(a.createTime) FROM (				
                            SELECT MIN(CreateTime) createTime   FROM   {DBName}RaldalinExtractOrderItemShareLog
                            UNION 
                            SELECT MIN(CreateTime) createTime   FROM   {DBName}RaldalinExtractOrderShareLog 
                            UNION			
                            SELECT MIN(CreateTime) createTime   FROM   {DBName}RaldalinExtractStockShareLog 
                        ) a 			               
                    ";
            var mindate = db.GetDateTime(minDateSql);
            // The cutoff is 65 days before today's midnight. An oldest entry 30 days old returns
            // here with nothing deleted; one 70 days old falls through to the delete.
            if (mindate > DateTime.Now.Date.AddDays(-65)) return;

            // Once the cutoff is reached, every row of all three tables is deleted, recent ones
            // included.
            var sql = $@"
                                DELETE FROM {DBName}RaldalinExtractOrderItemShareLog;		 
                                DELETE FROM {DBName}RaldalinExtractOrderShareLog;
                                DELETE FROM {DBName}RaldalinExtractStockShareLog;             
                            ";
            db.ExecSQL(sql);
        }
        #endregion
    }
}
