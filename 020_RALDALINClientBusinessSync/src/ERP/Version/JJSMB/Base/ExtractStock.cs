/*
 * Reads ERP stock for a shop through a stored procedure and lists warehouses from Tr_base, both as
 * paged results. GetExtractStockCan leaves paging to the procedure and reads the total from its
 * second result table. GetWarehousePageList pages a SQL subquery through the database helper. Each
 * stock row is copied into an extract record that also keeps its source row as JSON.
 */
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JJSMB.Base
{
    /// <summary>
    /// 抽取库存
    /// </summary>
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// 抽取库存
        /// </summary>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string erpNo = null;
            // When absent, ErpProductNo stays null and is passed to the procedure as null.
            param.dicWhere.TryGetValue("ErpProductNo", out erpNo);
            var dbname = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");
            db.AddInParam("dbname", dbname);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", erpNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            // isRedo picks the _redo variant of the stock procedure.
            var ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");

            var result = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0, 
                rowCount = 0
            };

            // Anything other than exactly two tables, or no stock rows, yields an empty page with
            // data left null.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            var lsStock = new List<RaldalinExtractStock>();
            foreach (var item in ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>())
            {
               // OriginalInfo keeps the uploaded form of the row, and ShopId ties the copy to the
               // requesting shop.
               var ping = item.Copy<RaldalinExtractStock>();
               ping.OriginalInfo = item.GetJsonByObj();
               ping.ShopId = param.shopId;
               lsStock.Add(ping);
            }

          result.data = lsStock;
          // The first cell of the second table is the total row count, from which pageCount is
          // derived.
          result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
          result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        /// <summary>
        /// 获取仓库列表
        /// </summary>
        public override PageResult<List<Model.LANMENEX.ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {

            //关键字搜索
            string wherestr = " A.C_id<>'' ";
            // Rows with an empty C_id are always excluded; a non-empty warehouseCode also requires
            // an exact C_id match.
            string warehouseCode = (query.dicWhere["warehouseCode"]).ToStringIfNull("");

            if (!string.IsNullOrEmpty(warehouseCode))
            {
                wherestr += " and (A.C_id = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.PageSize = query.pageSize;

            // C_id serves as ID, code and name alike, and the ec columns are empty.
            string sql = @"
                                SELECT 
                                C_id AS  warehouseId,
                                C_id AS warehouseCode,
                                C_id AS warehouseName, 
                                '' ecWarehouseId,
                                '' ecWarehouseCode,
                                '' ecWarehouseName
                                FROM dbo.Tr_base  A (NOLOCK)
                                 WHERE " + wherestr + @"                            
                            ";

            // Pages are ordered by warehouseId.
            db.AddSelect("(" + sql + ")y", "y.warehouseId");

            int recordCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount);



            return new PageResult<List<Model.LANMENEX.ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<Model.LANMENEX.ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = recordCount,
                pageSize = query.pageSize
            };
        }
    }
}
