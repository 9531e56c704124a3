/*
 * Stages the shop's raw ERP stock into RaldalinExtractStockOriginal page by page, then returns the
 * staged rows that are new or changed compared with RaldalinExtractStock, or all staged rows for a
 * full redo. It also lists stock rows that no longer appear in the staged data and marks them with
 * IsSync=-1. Staging and the delete lookup both read or rewrite the staging table, so each waits
 * in a one-second poll until the other's static flag is clear. GetWarehousePageList or
 * GetExtractStockCan must run first on an instance so that shopId and the SQL scripts are set
 * before any staging insert.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows;
using System.Threading;
using RALDALIN.Client.Infrastructure.Log;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETLSelfDefined.Base
{
    /// <summary>
    /// Stages raw ERP stock into RaldalinExtractStockOriginal, diffs it against RaldalinExtractStock to
    /// find changes, and marks vanished stock for deletion; staging and delete lookup are kept
    /// apart by two static flags shared across instances.
    /// </summary>
    public class ExtractStock : IExtractStock
    {
        bool isPostFirst = true;
        SqlGennerParam sqlGennerParam;
        /// <summary>
        /// InsertIntoOriginalV2 needs this value and throws while it is still 0.
        /// </summary>
        int shopId;//存储最新得ShopId


        /// <summary>
        /// 抽数成功后，是否需要执行删除抽数反馈得操作
        /// </summary>
        public override bool isDescExecDeleteTask => true;

        /// <summary>
        /// This lock object is static, so the two flags coordinate every instance in the process.
        /// The wait loops read and set the backing fields inside one lock, so the check and the set
        /// happen as one atomic step.
        /// </summary>
        private static object lockKey = new object();



        /// <summary>
        /// 是否正在执行删除任务
        /// 执行删除任务得时候，暂停获取数据得操作
        /// </summary>
        private static bool IsExcuseGetDel
        {
            get
            {
                lock (lockKey)
                {
                    return _isExcuseGetDel;
                }
            }
            set
            {
                lock (lockKey)
                {
                    _isExcuseGetDel = value;
                }

            }
        }

        /// <summary>
        /// 是否获取过原始数据
        /// 如果为true,则执行删除任务得时候，暂停获取，否则
        /// 直接执行删除任务
        /// </summary>
        private static bool IsGetOriginalData
        {
            get
            {
                lock (lockKey)
                {
                    return _isGetOriginalData;
                }
            }
            set
            {
                lock (lockKey)
                {
                    _isGetOriginalData = value;
                }

            }
        }




        //是否正在获取原始数据数据得时候，执行删除任务
        static bool _isExcuseGetDel = false;
        //是否正在获取原始库存数据
        static bool _isGetOriginalData = false;


        /// <summary>
        /// 获取Erp仓库信息
        /// </summary>
        /// <param name="db">当前数据对象</param>
        /// <param name="query">查询参数</param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouse rows come from the ERP-side connection, and the script is looked up per
            // shop.
            IDataBase newdb = db.MultiDb.DB;

            sqlGennerParam = GetSqlHelper.GetSqlParam(query.shopId);
            string strSql = sqlGennerParam.sqlGetWarehouse?.sql;

            // The shop is recorded here so later staging inserts on this instance have a non-zero
            // shopId.
            this.shopId = query.shopId;

            if (string.IsNullOrEmpty(strSql)) { throw new Exception("未检测获取仓库信息的配置脚本"); }


            DataTable dt;

            int rowscount, pagecount;
            if (newdb.IsSupportPaging)
            {
                // The prefix comes from the database object, so the parameter placeholder matches
                // that engine's syntax.
                var prefix = newdb.GetParameterPrefix();
                string strWhere =
                    @" A.warehouseId<>'' ";

                var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
                if (!string.IsNullOrEmpty(warehouseCode))
                {
                    strWhere += $" and (A.warehouseId = {prefix}warehouseCode)";
                    newdb.AddInParam("warehouseCode", warehouseCode);
                }

                newdb.PageSize = query.pageSize;

                string strCmd = $@"
                             SELECT 
                               A.*
                              FROM (
                                   {strSql}
                              ) AS A 
                              WHERE {strWhere}                            
                            ";
                // The wrapped query is passed as derived table y, with y.warehouseId as the column
                // argument of the paging helper.
                newdb.AddSelect($"({strCmd})y", "y.warehouseId");

                dt = newdb.GetResultToTable(query.pageIndex, out rowscount, out pagecount);
            }
            else
            {
                // On this path the raw script runs as is, so the blank-id exclusion and the
                // warehouseCode filter apply only when paging is supported; the result counts as
                // one page.
                dt = newdb.GetDataTable(strSql);
                rowscount = dt.Rows.Count;
                pagecount = 1;
            }
            PageResult<List<ErpWarehouseInfo>> result = new PageResult<List<ErpWarehouseInfo>>
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pagecount,
                rowCount = rowscount,
                pageSize = query.pageSize
            };
            return result;
        }


        /// <summary>
        /// 获取要执行得删除库存信息
        /// </summary>
        /// <param name="db">数据对象</param>
        /// <param name="pageParam">分页参数</param>
        /// <returns></returns>
        public override List<RaldalinExtractDeleteStockInfo> GetDeleteStockInfo(IDataBase db, QueryPageParam pageParam)
        {
            //如果正在获取原始数据得时候，阻塞(通过对象锁)
            // The flag is set under the same lock as the check, before the query, so a staging
            // run starting now waits, rather than clearing RaldalinExtractStockOriginal while this
            // join reads it.
            while (true)
            {
                lock (lockKey) { if (!_isGetOriginalData) { _isExcuseGetDel = true; break; } }//告诉，需要先执行删除得任务，去处理原始数据表
                Thread.Sleep(1000);
            }
            // Here the flag is already set, so staging cannot clear the staging table while this
            // join runs.
            try
            {
                //这里左关联条件中多了一个UsefulEndDate
                //如果不添加，则在原始数据中，用户先输入原始数据A,执行删除后，如何用户再编辑A数据中得选项，也不会被删除，这里多加个关联条件
                //这样就避免了，在数据发生变化得时候，构成原始数据其中得一部分，原始数据不存在了，和源数据关联不上的情况
                //这样就不会被遗漏去删除
                string strSql = $@"SELECT 
		                    a.ID,
			                a.WarehouseId,
			                a.WarehouseNo,
			                a.WarehouseName,
			                a.ErpProductId,
			                a.ErpProductNo,
			                a.ErpProductName,
			                0 Qty,
			                a.Price,
			                a.UnitId,
			                a.UnitName,		
			                a.JobNumber,
			                a.OutFactoryDate,
			                a.UsefulEndDate
                            from RaldalinExtractStock a
                            LEFT JOIN RaldalinExtractStockOriginal B ON A.WAREHOUSEID=B.WarehouseId AND A.ERPPRODUCTID=B.ErpProductId AND A.JOBNUMBER=B.JobNumber AND A.OUTFACTORYDATE=B.OutFactoryDate AND A.USEFULENDDATE=B.UsefulEndDate
                            where b.WarehouseId is null and a.issync>=0
                            ";
                // The join reads local tables through db, not the ERP connection. A row returns
                // when no staged row matches all five key columns and its IsSync is not negative.
                // Example: a stock row with IsSync 0 that is missing from the latest staging comes
                // back with Qty 0.
                return db.GetEntityList<RaldalinExtractDeleteStockInfo>(strSql);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The flag is cleared in finally, so a failed query still lets waiting staging
                // runs continue.
                IsExcuseGetDel = false;//执行完删除，需要继续通知获取任务再次执行
            }

        }

        /// <summary>
        /// 删除QCT抽数得库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="deleInfos"></param>
        /// <returns></returns>
        public override bool DeleteRaldalinExtractStockInfo(IDataBase db, int shopId, List<RaldalinExtractDeleteStockInfo> deleInfos)
        {
            // An empty list returns true without any database call, which also avoids an "in ()"
            // clause with nothing in it.
            if (!deleInfos.Any()) { return true; }
            // This is a soft delete: matched rows get IsSync=-1, which keeps them out of the next
            // delete lookup (issync>=0). Ids 5 and 8 produce "id in (5,8)".
            string strSql = $@" UPDATE  RaldalinExtractStock SET IsSync=-1,UPDATETIME='{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}' where shopid={shopId}  
                and id in ({string.Join(",", deleInfos.Select(n => n.Id))}
            ) ";

            // The method returns true only when at least one row was updated; a null result from
            // ExecSQL counts as 0.
            return (db.ExecSQL(strSql).ToInt32IfNull(0)) > 0;

        }

        /// <summary>
        ///获取QCT抽数库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {

            // A full fetch happens only on a redo with neither a product number nor a warehouse
            // limit. A redo limited to one product still gets only changed rows.
            bool isGetFull = param.isRedo && string.IsNullOrEmpty(param.erpExtractRedoParam?.limitParam?.erpProductNo) && string.IsNullOrEmpty(param.erpExtractRedoParam?.limitParam?.wareHouseNo);
            sqlGennerParam = GetSqlHelper.GetSqlParam(param.shopId);
            shopId = param.shopId;

            //如果是第一次获取数据
            if (this.isPostFirst && QueryStatusHelper.getQueryStatus(EnumQueryType.stockQuery, shopId.ToString()) == EnumQueryStatus.noPageQuery)
            {
                PageOperateOrignalStockInfo(db, param);
            }

            var list = GetChangeStockList(db, param, isGetFull);
            //查询完毕之后，更新查询状态，和最大页码（避免在查询得过程中，发生变更）
            //这样就是吧查询得最大页码定在了一个时间点上，不再发歌那个
            //避免分批查询到数据不一致得情况
            QueryStatusHelper.setQueryStatus(this.GetMaxPageIndex(), list.pageCount, EnumQueryType.stockQuery, shopId.ToString());
            return list;
        }

        /// <summary>
        /// 获取变化列表（如果是重抽，则获取整个原始数据）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="isGetFull"></param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractStock>> GetChangeStockList(IDataBase db, ExtractQueryPageParam param, bool isGetFull)
        {



            //分页获取数据
            string sku = null;
            // The value read into sku is not used by the query below.
            param.dicWhere.TryGetValue(nameof(RaldalinUploadExtractStock.ErpProductNo), out sku);

            int totalCount, pagecount;
            PageResult<List<RaldalinExtractStock>> reslut = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            List<RaldalinExtractStock> changeListStock = new List<RaldalinExtractStock>();
            // Paging and the shopId parameter apply to the local db, which holds both staging and
            // stock tables.
            db.PageSize = param.pageSize;
            db.AddInParam("shopId", param.shopId);

            string fullCmd = "";
            if (isGetFull == false)
            {
                // A staged row counts as changed when it has no stock match for this shop, or
                // differs in Qty, UnitName or ErpProductName, or its match was soft-deleted
                // (IsSync < 0). Rows with an empty UnitName are always excluded. Example: staged
                // Qty 10 against stored Qty 8 is returned.
                fullCmd = $@" 
                    LEFT JOIN RaldalinExtractStock B ON A.WAREHOUSEID=B.WarehouseId AND A.ERPPRODUCTID=B.ErpProductId AND A.JOBNUMBER=B.JobNumber AND A.OUTFACTORYDATE=B.OutFactoryDate AND A.USEFULENDDATE=B.UsefulEndDate AND B.ShopId={param.shopId}
                    WHERE A.UnitName<>'' AND ( B.ID IS NULL OR A.Qty<>B.QTY OR A.UnitName<>B.UNITNAME OR A.ErpProductName<>B.ERPPRODUCTNAME OR B.ISSYNC < 0)";
            }

            // When isGetFull is true, fullCmd is empty and the whole staging table is returned
            // unfiltered.
            string strSql = $@"SELECT 
			        A.*
                    from RaldalinExtractStockOriginal  a{fullCmd}                   
                    ";
            // The query is wrapped as derived table y, with y.ErpProductId as the column argument
            // of the paging helper.
            db.AddSelect($"({strSql})y", "y.ErpProductId");


            var dt = db.GetResultToTable(param.pageIndex, out totalCount, out pagecount);
            var data = dt.ToEntitiyList<RaldalinUploadExtractStock>();

            foreach (var item in data)
            {
                // Each row is copied into the stock model, and OriginalInfo keeps the JSON of the
                // staged row as it was read.
                var raldalinStock = item.Copy<RaldalinExtractStock>();
                raldalinStock.OriginalInfo = item.GetJsonByObj();
                raldalinStock.ShopId = param.shopId;
                changeListStock.Add(raldalinStock);
            }
            reslut.data = changeListStock;
            reslut.rowCount = totalCount.ToInt32IfNull(0);
            reslut.pageCount = pagecount;
            return reslut;
        }


        /// <summary>
        /// 如果是第一次查询，则分页导坏数据，并做操作
        /// </summary>
        private void PageOperateOrignalStockInfo(IDataBase db, ExtractQueryPageParam param)
        {
            // Source pages are numbered from 1.
            int pageIndex = 1;
            //如果正在执行删除任务，则暂停获取任务，只有等删除任务执行完，才能获取接下来的任务
            while (true)
            {
                // This is the mirror of the delete wait: staging starts only when no delete lookup
                // holds its flag, and it raises its own flag under the same lock.
                lock (lockKey) { if (!_isExcuseGetDel) { _isGetOriginalData = true; break; } }//执行获取原始数据任务，如果正在执行删除任务，则等删除任务执行完再执行
                Thread.Sleep(1000);
            }
            try
            {
                int rowCount, pageCount;

                // The loop ends on the first empty page or once pageIndex passes pageCount. A
                // non-paging source reports pageCount 0, so after page 1, pageIndex 2 > 0 stops
                // it.
                do
                {
                    var exsitSqlSql = GetOrignalStockInfo(db, param, pageIndex, out rowCount, out pageCount);
                    if (exsitSqlSql == false) { break; }
                    // Clearing the flag after the first page keeps later pages from wiping the
                    // rows already staged.
                    this.isPostFirst = false;
                    pageIndex++;
                    // The loop pauses 10 ms between pages.
                    Thread.Sleep(10);//手动睡眠10毫秒
                } while (pageIndex <= pageCount);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The flag is cleared in finally, so an exception still releases a waiting delete
                // lookup.
                IsGetOriginalData = false;//执行获取原始数据任务完成，如果有pending的删除任务，执行删除任务

            }

        }

        /// <summary>
        ///获取原始数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="pageIndex"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private bool GetOrignalStockInfo(IDataBase db, ExtractQueryPageParam param, int pageIndex, out int rowCount, out int pageCount)
        {
            DataTable dt;
            bool? boolResult = GetOriginalDatas(db, pageIndex, out rowCount, out pageCount, out dt);
            // A null table or one with no columns signals a script error and throws. An empty page
            // returns false before anything is deleted or inserted.
            if (boolResult == null)
            {
                throw new Exception("查询异常，SQL 脚本执行错误");
            }
            if (boolResult.Value == false) { return boolResult.Value; }

            // The staging table is cleared only when the first page has rows, so an empty source
            // leaves the previous staging in place.
            if (this.isPostFirst)
            {
                //如果是第一次抽数，执行删除

                db.ExecSQL($"delete from RaldalinExtractStockOriginal");
            }
            this.InsertIntoOriginalV2(dt, db);
            return boolResult.Value;
        }

        /// <summary>
        /// 执行获取数据得sql
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageIndex"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private bool? GetOriginalDatas(IDataBase db, int pageIndex, out int rowCount, out int pageCount, out DataTable dt)
        {
            string strSql = sqlGennerParam.sqlGetGoodsStocks?.sql;
            IDataBase newdb = db.MultiDb.DB;
            if (string.IsNullOrEmpty(strSql)) { throw new Exception("未检测获取仓库信息的配置脚本"); }

            if (newdb.IsSupportPaging)
            {
                // Page size comes from the stock script's own configuration, not from the caller's
                // query.
                newdb.PageSize = sqlGennerParam.sqlGetGoodsStocks.pageSize;
                // The script is wrapped as derived table y, with y.warehouseId as the column
                // argument of the paging helper.
                newdb.AddSelect($"({strSql})y", "y.warehouseId");
                dt = newdb.GetResultToTable(pageIndex, out rowCount, out pageCount);
            }
            else
            {
                dt = newdb.GetDataTable(strSql);
                // A pageCount of 0 makes the caller's loop stop after this single page.
                pageCount = 0;
                rowCount = dt.Rows.Count;
            }
            if (dt == null || dt.Columns.Count <= 0)
                return null;
            if (dt.Rows.Count <= 0)
                return false;

            return true;
        }

        private void InsertIntoOriginal(DataTable dt, IDataBase db)
        {
            List<RaldalinUploadExtractStock> items = dt.ToList<RaldalinUploadExtractStock>(true);

            int batchCount = 100;
            int count = 0;

            //拼接批量插入得SQl语句,分批插入原始数据表
            string insertSql = @"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,
                            ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime)
                          values";

            while (true)
            {
                // Batch n skips n*100 rows, so the second batch (count 1) takes rows 100 to 199,
                // and an empty slice ends the loop.
                var itemLists = items.Skip(count * batchCount).Take(batchCount)?.ToList();
                if (itemLists == null || !itemLists.Any()) { break; }

                StringBuilder insertUpdateSql = new StringBuilder(insertSql);

                for (int i = 0; i < itemLists.Count; i++)
                {
                    RaldalinUploadExtractStock item = itemLists[i];
                    this.AddInParams(db, i, item);

                    insertUpdateSql.AppendLine($@"(@WarehouseId{i},@WarehouseNo{i},@WarehouseName{i},
                                @ErpProductId{i},@ErpProductNo{i},@ErpProductName{i},
                                @ErpProductBrandName{i},@qty{i},@Price{i},@UnitId{i},
                                @UnitName{i},@UnitBarCode{i},@JobNumber{i},@OutFactoryDate{i},@UsefulEndDate{i},
                                @EcProductId{i},@EcProductNo{i},@EcProductName{i},
                                @AddTim{i}),");
                }

                db.ExecSQL(insertUpdateSql.ToString().TrimEnd(','));
                count++;
            }
        }

        /// <summary>
        /// 新版批量插入quickl得原始数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="db"></param>
        private void InsertIntoOriginalV2(DataTable dt, IDataBase db)
        {
            // shopId is set only by GetWarehousePageList or GetExtractStockCan, so one of them
            // must run on this instance first.
            if (this.shopId == 0)
            {
                throw new Exception("未检测到shopID");
            }
            List<RaldalinUploadExtractStock> items = dt.ToList<RaldalinUploadExtractStock>(true);
            var helper = new ETLSQLiteHelper(db);
            string insertSql = @"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,
                            ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime)
                          values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";

            // Each row becomes an array of 19 values in the same order as the column list and the
            // 19 "?" placeholders. Null strings become "" and AddTime is the current time.
            List<object[]> pars = new List<object[]>();
            items.ForEach(item =>
            {
                pars.Add(new object[] {
                    item.WarehouseId.IfNull(""),item.WarehouseNo.IfNull(""),item.WarehouseName.IfNull(""),
                      item.ErpProductId.IfNull(""), item.ErpProductNo.IfNull(""),item.ErpProductName.IfNull(""),
                      item.ErpProductBrandName.IfNull(""), item.Qty,item.Price,item.UnitId.IfNull(""),
                      item.UnitName.IfNull(""),item.UnitBarCode.IfNull(""),item.JobNumber.IfNull(""),item.OutFactoryDate.IfNull(""),item.UsefulEndDate.IfNull(""),
                      item.EcProductId.IfNull(""),item.EcProductNo.IfNull(""),item.EcProductName.IfNull(""),
                      DateTime.Now.ToDateTimeStr()//这个参数为手动添加得
                });
            });

            // All rows are handed to ETLSQLiteHelper at once to run the single-row insert for each
            // array.
            helper.SubmitSqliteListDataFast(insertSql, pars);
        }




        /// <summary>
        /// These names match the placeholders built in InsertIntoOriginal for row i. Null strings
        /// are bound as "" and the timestamp is taken at bind time.
        /// </summary>
        private void AddInParams(IDataBase db, int i, RaldalinUploadExtractStock item)
        {
            db.AddInParam($"@WarehouseId{i}", item.WarehouseId.IfNull(""));
            db.AddInParam($"@WarehouseNo{i}", item.WarehouseNo.IfNull(""));
            db.AddInParam($"@WarehouseName{i}", item.WarehouseName.IfNull(""));
            db.AddInParam($"@ErpProductId{i}", item.ErpProductId.IfNull(""));
            db.AddInParam($"@ErpProductNo{i}", item.ErpProductNo.IfNull(""));
            db.AddInParam($"@ErpProductName{i}", item.ErpProductName.IfNull(""));
            db.AddInParam($"@ErpProductBrandName{i}", item.ErpProductBrandName.IfNull(""));
            db.AddInParam($"@qty{i}", item.Qty);
            db.AddInParam($"@Price{i}", item.Price);
            db.AddInParam($"@UnitId{i}", item.UnitId.IfNull(""));
            db.AddInParam($"@UnitName{i}", item.UnitName.IfNull(""));
            db.AddInParam($"@UnitBarCode{i}", item.UnitBarCode.IfNull(""));
            db.AddInParam($"@JobNumber{i}", item.JobNumber.IfNull(""));
            db.AddInParam($"@OutFactoryDate{i}", item.OutFactoryDate.IfNull(""));
            db.AddInParam($"@UsefulEndDate{i}", item.UsefulEndDate.IfNull(""));

            db.AddInParam($"@EcProductId{i}", item.EcProductId.IfNull(""));
            db.AddInParam($"@EcProductNo{i}", item.EcProductNo.IfNull(""));
            db.AddInParam($"@EcProductName{i}", item.EcProductName.IfNull(""));

            db.AddInParam($"@AddTim{i}", DateTime.Now.ToDateTimeStr());

        }





    }
}
