/*
 * Provides stock and warehouse extraction for this ERP. GetExtractStockCan runs a stock-list
 * stored procedure for one page and wraps each row with the shop id and its JSON;
 * GetWarehousePageList pages through the stock table, attaching any e-commerce warehouse mapping
 * saved for the shop.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LSPJB
{
    public class ExtractStock : Interface.IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            #region 获取参数
            string erpProductNo = null;
            param.dicWhere.TryGetValue("ErpProductNo", out erpProductNo);
            // ErpProductNo is optional; when absent, null is passed.
            db.AddInParam("ErpProductNo", erpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("shopId", param.shopId);
            #endregion

            //执行存储过程
            DataSet dts = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");

            #region 返回实体
            var pageResult = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            #endregion
            // Exactly two tables are expected, rows in table 0 and the total count in table 1;
            // otherwise an empty page with zero counts is returned.
            if (dts == null || dts.Tables == null || dts.Tables.Count != 2 || dts.Tables[0].Rows.Count == 0)
            {
                return pageResult;
            }
            var lstError = new List<RaldalinExtractStock>();
            var lstStocks = dts.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var item in lstStocks)
            {
                // Every row is kept: its copy gets the shop id, and the source row is serialised
                // into OriginalInfo.
                var po = item.Copy<RaldalinExtractStock>();
                po.OriginalInfo = item.GetJsonByObj();
                po.ShopId = param.shopId;
                lstError.Add(po);
            }
            pageResult.data = lstError;
            // The total is the first cell of table 1, and pageCount follows from it and pageSize.
            pageResult.rowCount = dts.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            pageResult.pageCount = pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);
            return pageResult;
        }	

        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            #region sql
            // Only warehouses with a user code; the optional warehouseCode filter matches usercode
            // exactly through a parameter.
            var where = " A.usercode<>'' ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");  
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                where += " and (A.usercode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;
            // The LEFT JOIN keeps warehouses with no mapping for this shop, and ISNULL turns their
            // ec fields into empty strings; the shop id is written into the join as a quoted
            // literal.
            var sql = $@"
                        select 
                        rec warehouseId,
                        usercode warehouseCode,
                        fullname warehouseName,
                        ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                        ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                        ISNULL(B.EcShopStorageName,'') ecWarehouseName
                        from stock A
                        LEFT JOIN RaldalinStorageRelations B ON A.rec=B.ErpStorageID AND shopID='" + query.shopId.ToString() + $@"'
                        WHERE {where}  
                    ";

            #endregion
            db.AddSelect($"({sql})y", "y.warehouseId");
            int rowCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };

        }
    }
}
