/*
 * Rebuilds RaldalinExtractStockOriginal with a stock figure for each product and warehouse,
 * computed from ERP document tables. DoWhileStock checks the shop's extract state, marks the stock
 * sync as started, empties the table, runs inserStock and marks it finished; if any step throws,
 * it records the exception message as an error. inserStock pages through every product and
 * warehouse pair 500 rows at a time. For each page, GetOriginalStock runs one query per document
 * kind limited to that page's product ids, nets the quantities per pair and inserts the rows as
 * one parameterised batch. The date cut-off in the movement queries is fixed when the instance is
 * built, because the field initialisers call DateTime.Now.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;
using System.Web;
using System.Threading;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.WKWMS
{
    public class ExtractStock : Base.ExtractStock
    {
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            
            var flag = ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock);
            // If getSyncExtractState returns false, the method leaves both the sync status and the
            // table untouched.
            if (!flag)
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // The table is emptied once before the first page is read. If a later page throws,
                // the rows inserted for earlier pages stay, and the status is set to error.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
          
        }


        /// <summary>
        /// The comma join pairs every product with every warehouse, so 3 products and 2 warehouses
        /// give 6 rows. qty starts at 0, and the batch, date and e-commerce columns are blank
        /// placeholders. The real quantity is added up later in GetOriginalStock.
        /// </summary>
        string sqlBase = @"SELECT   b.Id AS WarehouseId, a.Id AS ErpProductId, a.Code AS ERPProductNo, a.Name AS erpProductName, a.Unit AS unitId, 
                                a.Unit AS unitName, a.Brand AS ErpProductBrandName, 0 AS qty, '' AS JobNumber, '' AS OutFactoryDate, 
                                '' AS UsefulEndDate, '' AS EcProductId, '' AS EcProductNo, '' AS EcProductName, '' AS UnitBarCode
                                FROM      ware a, warehouse b ";

        /// <summary>
        /// {0} is replaced with the page's comma-joined product ids. The matching carrydl rows are
        /// added to the net quantity.
        /// </summary>
        string sql = @" 
                    Select 
                        *  
	                  FROM carrydl a
	                  where a.WareId in ({0});";

        /// <summary>
        /// Sums the putindl quantity times signId per product and warehouse for documents dated up
        /// to the construction date, which is inlined between # date delimiters. The result is
        /// added.
        /// </summary>
        string sql2 = @"                          
                    SELECT sum(a.qty*signId) AS qty,a.WareId,b.HouseId FROM putindl a
                     INNER JOIN putin b ON a.MastId=b.Id 
                    where a.WareId in ({0}) AND b.BizDate <= #" + DateTime.Now.ToString("yyyy-MM-dd") + @"# group by a.WareId,b.HouseId;";

        /// <summary>
        /// In this interpolated verbatim string, the doubled braces become a literal {0} for the
        /// later string.Format. The takeoutdl sum is subtracted.
        /// </summary>
        string sql3 = $@"SELECT sum(qty*signId) AS qty,a.WareId,b.HouseId  FROM  takeoutdl a
                        INNER JOIN takeout b ON a.MastId=b.Id 
                        where a.WareId in ({{0}})    AND b.BizDate <= #" + DateTime.Now.ToString("yyyy-MM-dd") + @"# group by a.WareId,b.HouseId;";

        /// <summary>
        /// Move lines grouped by destination warehouse (InId) are added.
        /// </summary>
        string sql4 = $@"SELECT sum(qty) AS qty,a.WareId , b.InId as HouseId FROM  movedl a
                        INNER JOIN move b ON a.MastId=b.Id
                        where a.WareId in ({{0}})    AND b.BizDate <= #" + DateTime.Now.ToString("yyyy-MM-dd") + @"# group by  a.WareId,b.InId;";

        /// <summary>
        /// The same move lines grouped by source warehouse (OutId) are subtracted. A move of 5
        /// units from warehouse 1 to warehouse 2 therefore nets +5 at warehouse 2 and -5 at
        /// warehouse 1.
        /// </summary>
        string sql5 = $@"SELECT sum(qty) AS qty,a.WareId , b.OutId as HouseId  FROM  movedl a
                        INNER JOIN move b ON a.MastId=b.Id
                        where a.WareId in ({{0}})     AND b.BizDate <= #" + DateTime.Now.ToString("yyyy-MM-dd") + @"# group by  a.WareId,b.OutId; ";

        /// <summary>
        /// The regulatedl inqty sum is added and, in sql7, the outqty sum is subtracted, both for
        /// the header's HouseId.
        /// </summary>
        string sql6 = $@"SELECT sum(inqty) AS qty,a.WareId , b.HouseId  FROM regulatedl  a
                        INNER JOIN regulate b ON a.MastId=b.Id
                        where a.WareId in ({{0}})    AND b.BizDate <= #" + DateTime.Now.ToString("yyyy-MM-dd") + @"# group by  a.WareId,b.houseId ;";

        string sql7 = $@"SELECT sum(outqty) AS qty,a.WareId , b.HouseId  FROM regulatedl  a
                         INNER JOIN regulate b ON a.MastId=b.Id
                        where a.WareId in ({{0}})    AND b.BizDate <= #" + DateTime.Now.ToString("yyyy-MM-dd") + @"# group by  a.WareId,b.houseId; ";

        /// <summary>
        /// The pageParam passed in is replaced with a new one that starts at page 1 with 500 rows,
        /// so the caller's paging has no effect. The warehouse table is read once here and shared
        /// by every page for name lookups.
        /// </summary>
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            DataTable dtWareHose = db.MultiDb.DB.GetDataTable($@" select * from warehouse");
            pageParam = new ExtractQueryPageParam() { pageIndex = 1, pageSize = 500 };
            PageResult<object> result = new PageResult<object>();
            // Page 1 is always read. The loop then goes on while the raised index does not exceed
            // the pageCount from the last page: with a pageCount of 3 it reads pages 1 to 3 and
            // stops at index 4.
            do
            {
                result = GetOriginalStock(db, dtWareHose, pageParam);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);
        }

        /// <summary>
        /// Reads one page of the product-warehouse query, writes its computed rows and returns a
        /// PageResult that holds only pageSize and pageCount. The rows themselves are not returned.
        /// </summary>
        private PageResult<object> GetOriginalStock(IDataBase db, DataTable dtWareHose, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            PageResult<object> finshedJsons = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,

            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            db.MultiDb.DB.AddSelect($@"({sqlBase})y", "y.ErpProductId");
            int recordCount; int pageCount;
            var ds = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out recordCount, out pageCount);
            // Each product shows up once per warehouse on a page, so the ids are trimmed and
            // de-duplicated before being joined unquoted into every IN list.
            var erpProductIds = ds.ToEntitiyList<RaldalinUploadExtractStock>().Select(p => p.ErpProductId.Trim()).Distinct().ToList();
            DataTable dtAdd = db.MultiDb.DB.GetDataTable(string.Format(sql, $"{erpProductIds.ToJoinString(',')}"));
            DataTable dtPutInDl = db.MultiDb.DB.GetDataTable(string.Format(sql2, $"{erpProductIds.ToJoinString(',')}"));
            DataTable dtTakeOutDl = db.MultiDb.DB.GetDataTable(string.Format(sql3, $"{erpProductIds.ToJoinString(',')}"));
            DataTable dtDistributionInDl = db.MultiDb.DB.GetDataTable(string.Format(sql4, $"{erpProductIds.ToJoinString(',')}"));
            DataTable dtDistributionOutDl = db.MultiDb.DB.GetDataTable(string.Format(sql5, $"{erpProductIds.ToJoinString(',')}"));
            DataTable dtinAdjustment = db.MultiDb.DB.GetDataTable(string.Format(sql6, $"{erpProductIds.ToJoinString(',')}"));
            DataTable dtoutAdjustment = db.MultiDb.DB.GetDataTable(string.Format(sql7, $"{erpProductIds.ToJoinString(',')}"));

            finshedJsons.pageCount = pageCount;

            string strSql = "";
            // For each row, qty starts from the 0 in sqlBase. It then adds receipts, subtracts
            // issues, adds moves in, subtracts moves out, adds inqty, subtracts outqty and adds
            // carrydl qty. Example: 10 in, 3 out, 2 moved in and 1 moved out gives 8. Each lookup
            // uses only its first matching row, and the grouped queries yield at most one row per
            // pair.
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                var wareHouseNO = ds.Rows[i]["WarehouseId"].ToString();
                var erpProductId = ds.Rows[i]["ErpProductId"].ToString();
                var qty = ds.Rows[i]["qty"].ToDecimalIfNull();
                var Indl = dtPutInDl.Select($@" WareId={erpProductId} and HouseId ={wareHouseNO}");
                if (Indl.Length > 0)
                {
                    qty += Indl[0]["qty"].ToDecimalIfNull();
                }

                var outdl = dtTakeOutDl.Select($@" WareId={erpProductId} and HouseId ={wareHouseNO}");
                if (outdl.Length > 0)
                {
                    qty -= outdl[0]["qty"].ToDecimalIfNull();
                }

                var inDlD = dtDistributionInDl.Select($@" WareId={erpProductId} and HouseId ={wareHouseNO}");
                if (inDlD.Length > 0)
                {
                    qty += inDlD[0]["qty"].ToDecimalIfNull();
                }

                var outDlD = dtDistributionOutDl.Select($@" WareId={erpProductId} and HouseId ={wareHouseNO}");
                if (outDlD.Length > 0)
                {
                    qty -= outDlD[0]["qty"].ToDecimalIfNull();
                }

                var inAdjustment = dtinAdjustment.Select($@" WareId={erpProductId} and HouseId ={wareHouseNO}");
                if (inAdjustment.Length > 0)
                {
                    qty += inAdjustment[0]["qty"].ToDecimalIfNull();
                }

                var outAdjustment = dtoutAdjustment.Select($@" WareId={erpProductId} and HouseId ={wareHouseNO}");
                if (outAdjustment.Length > 0)
                {
                    qty -= outAdjustment[0]["qty"].ToDecimalIfNull();
                }

                var inDl = dtAdd.Select($@" WareId={erpProductId} and HouseId ={wareHouseNO}");
                if (inDl.Length > 0)
                {
                    qty += inDl[0]["qty"].ToDecimalIfNull();
                }

                // Every row appends its own INSERT, with parameter names suffixed by the row index
                // i so that one batch can hold a whole page. i restarts at 0 on each page, and
                // each page's batch is run before the next page is built.
                strSql+= $@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@ErpProductId_{i},@ErpProductNo_{i},@ErpProductName_{i},@ErpProductBrandName_{i},@qty_{i},@Price_{i},@UnitId_{i},@UnitName_{i},@UnitBarCode_{i},@JobNumber_{i},@OutFactoryDate_{i},@UsefulEndDate_{i},@EcProductId_{i},@EcProductNo_{i},@EcProductName_{i},@AddTime_{i});";
               
                // If no warehouse row matches, ware[0] throws and DoWhileStock records the error.
                // WarehouseNo is given the same id as WarehouseId.
                var ware = dtWareHose.Select(" Id='" + wareHouseNO + "' ");             
                // These parameters go on db, which runs ExecSQL. The paging parameters were set on
                // db.MultiDb.DB.
                db.AddInParam($@"WarehouseId_{i}", wareHouseNO);
                db.AddInParam($@"WarehouseNo_{i}", wareHouseNO);
                db.AddInParam($@"WarehouseName_{i}", ware[0]["Name"]);
                db.AddInParam($@"ErpProductId_{i}", erpProductId);
                db.AddInParam($@"ErpProductNo_{i}", ds.Rows[i]["ErpProductNo"]);
                db.AddInParam($@"ErpProductName_{i}", ds.Rows[i]["ErpProductName"]);
                db.AddInParam($@"ErpProductBrandName_{i}", ds.Rows[i]["ErpProductBrandName"]);
                db.AddInParam($@"qty_{i}", qty);
                // Price is always written as "0".
                db.AddInParam($@"Price_{i}", "0");
                db.AddInParam($@"UnitId_{i}", ds.Rows[i]["UnitId"]);
                db.AddInParam($@"UnitName_{i}", ds.Rows[i]["UnitName"]);
                db.AddInParam($@"UnitBarCode_{i}", ds.Rows[i]["UnitBarCode"]);
                db.AddInParam($@"JobNumber_{i}", ds.Rows[i]["JobNumber"]);
                db.AddInParam($@"OutFactoryDate_{i}", ds.Rows[i]["OutFactoryDate"]);
                db.AddInParam($@"UsefulEndDate_{i}", ds.Rows[i]["UsefulEndDate"]);
                db.AddInParam($@"EcProductId_{i}", ds.Rows[i]["EcProductId"]);
                db.AddInParam($@"EcProductNo_{i}", ds.Rows[i]["EcProductNo"]);
                db.AddInParam($@"EcProductName_{i}", ds.Rows[i]["EcProductName"]);
                db.AddInParam($@"AddTime_{i}", DateTime.Now.ToDateTimeStr());
            }
            // A page with no rows builds no SQL, so nothing is run.
            if(!strSql.IsNullOrEmpty())
            {
                db.ExecSQL(strSql);
            }
           
            return finshedJsons;
        }
    }

}
