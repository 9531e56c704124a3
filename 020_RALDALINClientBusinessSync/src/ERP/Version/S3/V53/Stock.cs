/*
 * Overrides the V53 available-stock lookup, returning one page of StockInfo with its totals.
 * Parameters from QueryStockCanParam are queued on the db object, then the stored procedure runs.
 * The output value is read and the parameters are cleared, in that order.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.Immutable;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V53
{
    /// <summary>
    /// 库存变化服务类
    /// </summary>
    public class Stock : V50.Stock
    {
        /// <summary>
        /// 获取店铺商品可用库存
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // Reads the stock status page by page through the stored procedure
            // RALDALIN_VirtualStockStatus; the output parameter carries the total row count, not a
            // column count.
            PageResult<List<StockInfo>> resultList = new PageResult<List<StockInfo>>();
            // The VirtualQtySQL setting is forwarded to the procedure as virtualqtysql, and a null
            // result is sent as an empty string.
            string virtualqtysql = db.GetString("select [Value] from Sys_Userconfig where ConfigName='VirtualQtySQL'");
            int colCount = 0;
            // Only product number and name, storage number and name, shop and paging come from
            // param; every other procedure input is a fixed value or an empty string.
            db.AddInParam("Parid", "00000");
            db.AddInParam("OperatorID", "2");
            db.AddInParam("KID", "");
            db.AddInParam("PID", "");
            db.AddInParam("StockTypeID", "");
            db.AddInParam("EntryCode", "");
            db.AddInParam("Standard", "");
            db.AddInParam("Type", "");
            db.AddInParam("Area", "");
            db.AddInParam("usercode", param.ErpProductNo);
            db.AddInParam("fullname", param.ErpProductName);
            db.AddInParam("SID", "");
            db.AddInParam("virtualqtysql", virtualqtysql ?? "");
            db.AddInParam("unitconvert", "3");
            db.AddInParam("PCID", "");
            db.AddInParam("showstop", "1");
            db.AddInParam("showzeroqty", "1");
            db.AddInParam("BrandID", "");
            db.AddInParam("OrderBy", "");
            db.AddInParam("PageNo", param.pageCurrent);
            db.AddInParam("PageSize", param.pageSize);
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("kusercode", param.ErpStorageNo);
            db.AddInParam("kfullname", param.ErpStorageName);
            // The output parameter starts at colCount (0) with size 11 and has to be registered
            // before the procedure runs.
            db.AddOutParam("StockColumnCount", DbType.Int32, 11, colCount);
            DataSet ds = db.GetDataSetByProc("RALDALIN_VirtualStockStatus");
            int rowCount = 0;
            rowCount = db.GetOutParamValue<Int32>("StockColumnCount");
            // Parameters are cleared only after the output value has been read, so the next
            // command on this db starts with none queued.
            db.ClearParam();

            // Only the first result table is mapped. pageCount comes from pageHelper.getPageCount,
            // applied to the total and param.pageSize.
            resultList.data = ds.Tables[0].ToEntitiyList<StockInfo>();
            resultList.pageSize = param.pageSize;
            resultList.rowCount = rowCount;
            resultList.pageCount = pageHelper.getPageCount(rowCount, param.pageSize);

            return resultList;
        }
    }
}
