/*
 * Overrides the V97 stock queries that read actual stock, virtual stock and warehouse lists for a
 * shop. The three stock methods share one pattern: turn the comma-separated SKU id filter into a
 * joined integer list, bind named parameters on the IDataBase, call a stored procedure, and map
 * table 0 to StockInfo rows with the total count read from table 1. The warehouse list uses
 * IDataBase's query builder instead, with AddSelect, AddFilter and AddWhereByTextBox, and lets
 * GetResultToTable do the paging. Parameters are added to the db object just before execution, so
 * each call needs a db whose parameter state belongs to that call.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V97;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
    /// <summary>
    /// 库存
    /// </summary>
    public class Stock : V97.Stock
    {
        /// <summary>
        /// Returns one page of actual stock rows from Raldalin_GetUnSyncActualStock; the procedure
        /// must return the page in table 0 and a one-row total count in table 1, or the indexing
        /// below throws.
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // Stays empty unless the input parses into at least one integer, so a null, empty or
            // unparseable filter reaches the procedure as an empty string.
            var ecshopSkuIds = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                // The raw text is rebuilt from parsed integers rather than passed through, so only
                // values that parse as integers reach the procedure.
                var list = param.EcshopSkuIds.ToInt32List();
                if (list != null && list.Any())
                    ecshopSkuIds = list.ToJoinString<int>();
            }

            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", ecshopSkuIds);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("isSyncTask", param.isSyncTask);
            // Every AddInParam above must be bound before this call, because the procedure
            // receives the whole parameter set in one execution.
            var allDataset = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock");
            DataTable _dt = allDataset.Tables[0];
            // The count comes from the first cell of the second result table and is used for both
            // rowCount and pageCount.
            int totalCount = allDataset.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            var entityList = _dt.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>
            {
                data = entityList,
                pageSize = param.pageSize,
                rowCount = totalCount,
                pageCount = pageHelper.getPageCount(totalCount, param.pageSize)
            };
        }

        /// <summary>
        /// Returns one page of virtual stock from RALDALIN_VirtualStockStatus, with the same
        /// two-table result shape as the actual-stock query.
        /// </summary>
        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            var ecshopSkuIds = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                var list = param.EcshopSkuIds.ToInt32List();
                if (list != null && list.Any())
                    ecshopSkuIds = list.ToJoinString<int>();
            }

            // These names follow the virtual-stock procedure's signature: kusercode and kfullname
            // take the storage filters, while usercode and fullname take the product filters.
            db.AddInParam("Parid", "");
            db.AddInParam("EcShopSkuIDs", ecshopSkuIds);
            db.AddInParam("kusercode", param.ErpStorageNo);
            db.AddInParam("kfullname", param.ErpStorageName);
            db.AddInParam("usercode", param.ErpProductNo);
            db.AddInParam("fullname", param.ErpProductName);
            // Fixed options: showzeroqty "1" together with empty Parid, EntryCode, Standard, Type
            // and Area leaves those filters unapplied, as the procedure reads them.
            db.AddInParam("showzeroqty", "1");
            db.AddInParam("EntryCode", "");
            db.AddInParam("Standard", "");
            db.AddInParam("Type", "");
            db.AddInParam("Area", "");
            // SQL expression text for the virtual quantity, with nulls counted as 0; for example
            // qty 10, buyorderqty 5, saleorderqty 3, rqty null and cqty 2 give 10+5-3+0-2 = 10.
            db.AddInParam("virtualqtysql", "isnull(qty,0)+isnull(buyorderqty,0)-isnull(saleorderqty,0)+isnull(rqty,0)-isnull(cqty,0)");
            // Fixed bill-type id list handed to the procedure as one comma-separated string.
            db.AddInParam("billtype", "11,45,305,160,140,142,141,215");
            // The window starts on day 01 of the month three months back, so a call made in month
            // M covers month M-3 up to today.
            string startdate = DateTime.Now.AddMonths(-3).ToString("yyyy-MM-01");
            db.AddInParam("startdate", startdate);
            db.AddInParam("enddate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("page", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("isSyncTask", param.isSyncTask);

            var allDataset = db.GetDataSetByProc("RALDALIN_VirtualStockStatus");
            PageResult<List<StockInfo>> result = new PageResult<List<StockInfo>>();
            var count = 0;
            // The total count is read from table 1 before table 0 is mapped, so a result set
            // missing either table throws here.
            count = allDataset.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            result.data = allDataset.Tables[0].ToEntitiyList<StockInfo>();
            result.pageSize = param.pageSize;
            result.rowCount = count;
            result.pageCount = pageHelper.getPageCount(count, param.pageSize);
            return result;
        }

        /// <summary>
        /// Same flow as GetActualStockCan, but it calls the Total procedure and sends no storage
        /// filters.
        /// </summary>
        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            var ecshopSkuIds = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                var list = param.EcshopSkuIds.ToInt32List();
                if (list != null && list.Any())
                    ecshopSkuIds = list.ToJoinString<int>();
            }

            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", ecshopSkuIds);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("isSyncTask", param.isSyncTask);
            var allDataset = db.GetDataSetByProc("Raldalin_GetUnSyncActualStockTotal");
            DataTable _dt = allDataset.Tables[0];
            int totalCount = allDataset.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            var entityList = _dt.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>
            {
                data = entityList,
                pageSize = param.pageSize,
                rowCount = totalCount,
                pageCount = pageHelper.getPageCount(totalCount, param.pageSize)
            };
        }

        /// <summary>
        /// 获取仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<KtypeInfo>> GetKtypePageList(IDataBase db, QueryKtypeInfoParam param)
        {

            // Reads only warehouses that are not deleted and have no children (sonnum=0), with the
            // columns aliased to the KtypeInfo property names.
            var sql = $@"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID 
                     from stock 
                      where  deleted=0 and sonnum=0  ";
            // PageSize is set here and the page index is passed later to GetResultToTable, which
            // uses both.
            db.PageSize = param.pageSize;
            db.AddSelect($@"
                ({sql.ToString()}) y", "y.Krec");
            if (!string.IsNullOrEmpty(param.KIds))
            {
                // excludeKIds switches the filter from keeping the listed warehouses to dropping
                // them.
                string kOprerator = param.excludeKIds ? " not in " : "in";
                // Each id is trimmed, has its single quotes doubled and is wrapped in quotes, so
                // the input "a, b'c" becomes 'a','b''c'.
                string kIds = string.Join(",", param.KIds.Split(',').Select(k => "'" + k.Trim().Replace("'", "''") + "'"));
                db.AddFilter($" y.krec {kOprerator} ({kIds}) ");
            }
            if (!string.IsNullOrEmpty(param.keyword))
            {
                // The keyword filter matches any warehouse whose full name contains it.
                db.AddWhereByTextBox("y.kfullname", param.keyword, QueryOperator.Contains);
            }

            int count = 0, pageCount = 0;
            // GetResultToTable returns the total row count and page count through the out
            // parameters, and these go straight into the result.
            var _dt = db.GetResultToTable(param.pageIndex, out count, out pageCount);
            return new PageResult<List<KtypeInfo>>()
            {
                data = _dt.ToEntitiyList<KtypeInfo>(),
                rowCount = count,
                pageCount = pageCount,
                pageSize = param.pageSize
            };
        }
    }
}
