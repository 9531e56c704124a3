/*
 * Rebuilds the stock staging table for one shop from an ERP database. DoWhileStock checks the
 * shop's stock sync switch, records the start, empties the staging table and calls inserStock,
 * then records either finished or the error message. inserStock loads the product and warehouse
 * lists once, then pages through a query that nets inbound quantities against sales per product
 * and warehouse. GetOriginalStock writes each page's matching rows as one batch of parameterised
 * inserts.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.XGJJXC
{
    /// <summary>
    /// 同步库存类
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        /// <summary>
        /// Does nothing when stock extraction is switched off for the shop.
        /// </summary>
        public override void DoWhileStock(IDataBase db, Model.QueryParam.ExtractQueryPageParam param)
        {          
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                // Marks the start, then clears every staging row before refilling it, so a run
                // that fails midway leaves the table partly filled.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                //每次清零重建
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);
                // Reached only when clearing and every page insert succeed.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // The exception is swallowed; only its message is recorded with the error status.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }
        /// <summary>
        /// The incoming page parameter is replaced at once, so callers cannot change the page size
        /// of 500 or the starting page.
        /// </summary>
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            pageParam = new ExtractQueryPageParam()
            {
                pageIndex = 1,
                pageSize = 500,
            };

            // Lookup tables loaded once per run and searched for every staged row.
            DataTable dtProduct = db.MultiDb.DB.GetDataTable("SELECT 商品编码, 商品名称, 单位, 商品条码 FROM 商品档案");
            DataTable dtStore = db.MultiDb.DB.GetDataTable("SELECT * FROM 仓库档案");

            PageResult<object> result = new PageResult<object>();
            // The loop stops after the last page reported by the query, so every page is staged.
            do
            {
                // The do-while loop always fetches page 1, even if the query reports 0 pages. For
                // example, with pageCount 3, pages 1, 2 and 3 are fetched, and the loop ends when
                // pageIndex reaches 4.
                result = GetOriginalStock(db, pageParam, dtStore, dtProduct);
                pageParam.pageIndex++;
                //暂停10毫秒
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);
        }
        /// <summary>
        /// Fetches one page of net stock, keeps only rows whose warehouse and product both exist in
        /// the lookup tables, and inserts them. Returns only the page size and the page count, not
        /// the rows.
        /// </summary>
        private PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam, DataTable dtK, DataTable dtP)
        {
            // Paging values go to the ERP connection, while the insert parameters below go to db
            // itself.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            PageResult<object> response = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // 组合sql
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.ErpProductId");
            // Filled by the paged query: the total row count, which is not used, and the page
            // count that drives the loop.
            int dataCount, pageCount;
            // 获取数据
            DataTable dataTable = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out dataCount, out pageCount);
            response.pageCount = pageCount;
            // Collects all insert statements for the page so that they run as one batch.
            string tempSql = "";
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
               
                // Single quotes are doubled so that a code such as A'1 stays a valid literal in
                // the DataTable filter expression.
                DataRow[] rowTem = dtK.Select(string.Format("编号='{0}'", Convert.ToString(dataTable.Rows[i]["WarehouseId"]).Replace("'", "''")));
                DataRow[] rowTem2 = dtP.Select(string.Format("商品编码='{0}'", Convert.ToString(dataTable.Rows[i]["ErpProductId"]).Replace("'", "''")));

                // Rows with no matching warehouse or product are dropped without any record.
                if (rowTem.Length > 0 && rowTem2.Length > 0)
                {

                    // All placeholders in a statement share the row index i, which keeps parameter
                    // names unique within the batch, for example WarehouseId_0 and WarehouseId_1.
                    tempSql = tempSql + string.Format("INSERT INTO RaldalinExtractStockOriginal (" + " WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime" + ")" + " VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                    db.AddInParam(string.Format("WarehouseId_{0}", i), dataTable.Rows[i]["WarehouseId"]);
                    db.AddInParam(string.Format("WarehouseNo_{0}", i), dataTable.Rows[i]["WarehouseNo"]);
                    // The query returns an empty warehouse name, so the name is taken from the
                    // warehouse table instead.
                    db.AddInParam(string.Format("WarehouseName_{0}", i), rowTem[0]["仓库名称"]);
                    db.AddInParam(string.Format("ErpProductId_{0}", i), dataTable.Rows[i]["ErpProductId"]);
                    db.AddInParam(string.Format("ErpProductNo_{0}", i), dataTable.Rows[i]["ErpProductNo"]);
                    // The product name, unit and barcode come from the first matching product row,
                    // not from the query.
                    db.AddInParam(string.Format("ErpProductName_{0}", i), rowTem2[0]["商品名称"]);
                    db.AddInParam(string.Format("ErpProductBrandName_{0}", i), dataTable.Rows[i]["ErpProductBrandName"]);
                    db.AddInParam(string.Format("qty_{0}", i), dataTable.Rows[i]["qty"]);
                    db.AddInParam(string.Format("Price_{0}", i), dataTable.Rows[i]["Price"]);
                    db.AddInParam(string.Format("UnitId_{0}", i), dataTable.Rows[i]["UnitId"]);
                    db.AddInParam(string.Format("UnitName_{0}", i), rowTem2[0]["单位"]);
                    db.AddInParam(string.Format("UnitBarCode_{0}", i), rowTem2[0]["商品条码"]);
                    db.AddInParam(string.Format("JobNumber_{0}", i), dataTable.Rows[i]["JobNumber"]);
                    db.AddInParam(string.Format("OutFactoryDate_{0}", i), dataTable.Rows[i]["OutFactoryDate"]);
                    db.AddInParam(string.Format("UsefulEndDate_{0}", i), dataTable.Rows[i]["UsefulEndDate"]);
                    db.AddInParam(string.Format("EcProductId_{0}", i), dataTable.Rows[i]["EcProductId"]);
                    db.AddInParam(string.Format("EcProductNo_{0}", i), dataTable.Rows[i]["EcProductNo"]);
                    db.AddInParam(string.Format("EcProductName_{0}", i), dataTable.Rows[i]["EcProductName"]);
                    // Every row of a page gets the current time as text.
                    db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());

                }


            }

            // Nothing is executed when no row on the page matched.
            if (!tempSql.IsNullOrEmpty())
            {
                db.ExecSQL(tempSql);
            }

            return response;
        }

        /// <summary>
        /// Net stock per product and warehouse is the inbound quantity minus the sold quantity. For
        /// example, receipts of 10 and 5 and a sale of 3 give qty 12, and a product that was only
        /// sold gives a negative value. The other columns are placeholders for the output shape.
        /// </summary>
        string sql = @"
                    SELECT 
                    仓库 as WarehouseId,
                    仓库 as WarehouseNo,
                    '' as WarehouseName,
                    商品编码 as ErpProductId,
                    商品编码 as ErpProductNo,
                    '' as erpProductName,
                    '' as erpProductCategoryId,
                    '' as ErpProductBrandName,
                    sum(总数) as qty,
                    0 as unitId,
                    '' as unitName,
                    '0' as price,
                    '' as UnitBarCode,
                    '' as JobNumber,
                    ''  as OutFactoryDate,
                    '' as UsefulEndDate,
                    '' as EcProductId,
                    '' as EcProductNo,
                    '' as EcProductName
                    FROM  (
                    SELECT 商品编码,sum(数量)*1  as 总数,收货仓库 AS 仓库 FROM 商品入库  
                    GROUP BY 商品编码,收货仓库
                    UNION all        
                    SELECT 商品编码,sum(数量)*-1 as 总数,发货仓库 AS 仓库 FROM 商品销售 
                    GROUP BY 商品编码,发货仓库
                    ) a
                    GROUP BY 商品编码,仓库
                ";
    }
}
