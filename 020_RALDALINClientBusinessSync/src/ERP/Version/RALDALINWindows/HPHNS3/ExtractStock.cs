/*
 * Copies current non-zero stock for two product types from DBA.spnamestore into the local
 * RaldalinExtractStockOriginal table. DoWhileStock checks the shop's stock sync state, marks it
 * started, clears the table, runs inserStock, and then records finished or an error message.
 * inserStock loops over GetOriginalStock, but that method reads the whole query without paging and
 * returns pageCount 0, so the loop makes exactly one call. Rows are written as multi-statement
 * INSERT batches, with parameters numbered by row index and bound through db.AddInParam.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HPHNS3
{
    public class ExtractStock : Base.ExtractStock
    {
        /// <summary>
        /// Only rows with a non-zero nowqty and one of the two sptype values are read. The
        /// product's spunit is returned as unitId and later fills both unit columns.
        /// </summary>
        string sql = @"
            select   
                   a.store as WarehouseId,
	               a.spnumber as ErpProductId,
	               a.spnumber as ErpProductNo,
	               b.spname as erpProductName,
	               a.nowqty as qty,
	               b.spunit unitId
               from  DBA.spnamestore a
            INNER JOIN DBA.spname b ON a.spnumber=b.spnumber 
            WHERE  (b.sptype='玛氏' or b.sptype='箭牌') and a.nowqty<>0
          ";

        /// <summary>
        /// 抽取商品库存
        /// </summary>
        /// <param name="param">抽取条件</param>
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            //检查是否可以进行抽取数据
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
                return;
            try
            {
                // Start is marked before the table is cleared; an exception after this point is
                // recorded as an error status and not rethrown.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                //清空原始表
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                //开始抽取商品库存
                inserStock(db,param);

                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }catch(Exception e)
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error,e.Message);
            }
        }

        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="pageParam"></param>
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The incoming parameter object is replaced by a new one that sets only pageIndex 1
            // and pageSize 500, so none of the caller's other fields reach GetOriginalStock.
            pageParam = new ExtractQueryPageParam
            {
                pageIndex = 1,
                pageSize = 500
            };
            var pageIndex = new PageResult<object>();
            // GetOriginalStock returns pageCount 0, so after the first call pageIndex 2 fails the
            // first condition and the loop ends. The pageIndex<20 guard would otherwise cap it at
            // 19 calls.
            do
            {
                pageIndex = GetOriginalStock(db, pageParam); //抽取数据
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= pageIndex.pageCount && pageParam.pageIndex<20);

        }

        /// <summary>
        /// 抽取数据并保存到QctExtractStockOriginal表
        /// </summary>
        /// <param name="pageParam">抽取条件</param>
        /// <returns></returns>
        private PageResult<Object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // pageCount stays 0, and this is what ends the loop in inserStock.
            PageResult<object> pageResult = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
            };

            //查询商品库存
            var stockTable = db.MultiDb.DB.GetDataTable(sql);

            // Accumulates INSERT statements for the current batch; it is reset after each flush.
            string stockSql = "";
            //插入数据库
            for (int i = 0; i < stockTable.Rows.Count; i++)
            {
                // Each row's parameters get the suffix _{i}, so names stay unique within one
                // batch. Because i is never reset, they are also unique across batches.
                stockSql += $@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,
                    qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) 
                    VALUES (@WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@ErpProductId_{i},@ErpProductNo_{i},@ErpProductName_{i},@ErpProductBrandName_{i},
                    @qty_{i},@Price_{i},@UnitId_{i},@UnitName_{i},@UnitBarCode_{i},@JobNumber_{i},@OutFactoryDate_{i},@UsefulEndDate_{i},@EcProductId_{i},@EcProductNo_{i},@EcProductName_{i},@AddTime_{i});";

                // The warehouse id fills WarehouseId, WarehouseNo and WarehouseName.
                db.AddInParam($"WarehouseId_{i}", stockTable.Rows[i]["WarehouseId"]);
                db.AddInParam($"WarehouseNo_{i}", stockTable.Rows[i]["WarehouseId"]);
                db.AddInParam($"WarehouseName_{i}", stockTable.Rows[i]["WarehouseId"]);
                db.AddInParam($"ErpProductId_{i}", stockTable.Rows[i]["ErpProductId"]);
                db.AddInParam($"ErpProductNo_{i}", stockTable.Rows[i]["ErpProductNo"]);
                db.AddInParam($"ErpProductName_{i}", stockTable.Rows[i]["ErpProductName"]);
                db.AddInParam($"ErpProductBrandName_{i}", "");
                db.AddInParam($"qty_{i}", stockTable.Rows[i]["qty"]);
                db.AddInParam($"Price_{i}", 0);
                // UnitId and UnitName both read the same spunit value aliased as unitId.
                db.AddInParam($"UnitId_{i}", stockTable.Rows[i]["UnitId"]);
                db.AddInParam($"UnitName_{i}", stockTable.Rows[i]["unitId"]);
                db.AddInParam($"UnitBarCode_{i}", "");
                db.AddInParam($"JobNumber_{i}", "");
                db.AddInParam($"OutFactoryDate_{i}", "");
                db.AddInParam($"UsefulEndDate_{i}", "");
                db.AddInParam($"EcProductId_{i}", "");
                db.AddInParam($"EcProductNo_{i}", "");
                db.AddInParam($"EcProductName_{i}", "");
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToDateTimeStr());
                // Flushes when i is a multiple of 20, so the first batch holds only row 0. With 45
                // rows the flushes hold row 0, rows 1–20, rows 21–40, and then rows 41–44 at the
                // end.
                if(i % 20 == 0)
                {
                    db.ExecSQL(stockSql);
                    stockSql = "";
                }
            }
            // Runs whatever statements are left after the last multiple-of-20 flush; an empty
            // table runs nothing.
            if (!stockSql.IsNullOrEmpty())
                db.ExecSQL(stockSql);

            return pageResult;
        }


    }
}
