/*
 * Serves two paged queries against the ERP database. The first returns pickup-stock rows from a
 * stored procedure and tags each row with the shop id. The second lists warehouses together with
 * their shop-specific storage mappings. Both build their parameters on the supplied db before
 * running the query, and both wrap the rows in a PageResult with row and page counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V60
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// 可取货明细查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string code = null;
            // If dicWhere has no ErpProductNo entry, code stays null and is still passed to the
            // procedure as a parameter.
            param.dicWhere.TryGetValue("ErpProductNo", out code);
            db.AddInParam("ErpProductNo", code);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("shopId", param.shopId);
            // The isRedo flag chooses between the two procedure names. Both are expected to return
            // a row table followed by a count table.
            var ds = db.GetDataSetByProc(param.isRedo?"RALDALIN_Extract_StockList_redo_v60": "RALDALIN_ExtractStockList_v60");//获取返回的记录集

            var result = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // If the procedure does not return exactly two tables, or the first table has no rows,
            // the method returns the empty result with zero counts and no data.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }

            var data = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            var list = new List<RaldalinExtractStock>();
            foreach (var item in data)
            {
                var stock = item.Copy<RaldalinExtractStock>();
                // OriginalInfo keeps the whole source row serialized as JSON, alongside the copied
                // fields.
                stock.OriginalInfo = item.GetJsonByObj();
                stock.ShopId = param.shopId;
                list.Add(stock);
            }
            result.data = list;
            // The total comes from the first cell of the second table, converted by ToInt32IfNull
            // with 0 as its argument.
            result.rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }


        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouses whose kusercode is an empty string are always excluded.
            var condition = " A.kusercode<>'' ";

            var kusercode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            // A blank warehouseCode adds no filter; a non-blank one narrows the list to an exact
            // code match through a parameter.
            if (!string.IsNullOrEmpty(kusercode))
            {
                condition += " and (A.kusercode = @warehouseCode)";
                db.AddInParam("warehouseCode", kusercode);
            }

            db.PageSize = query.pageSize;
            db.AddInParam("shopId", query.shopId.ToString());
            // The LEFT JOIN keeps warehouses that have no mapping for this shop; in that case the
            // ec columns are returned as empty strings through ISNULL.
            var sql = $@"
                        select 
                        krec warehouseId,
                        kusercode warehouseCode,
                        kfullname warehouseName,
                        ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                        ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                        ISNULL(B.EcShopStorageName,'') ecWarehouseName
                        from stock A
                        LEFT JOIN RaldalinStorageRelations B ON A.krec=B.ErpStorageID AND shopID=@shopId
                        WHERE {condition}  
                    ";
            // The query becomes a derived table aliased y, and y.warehouseId is passed to
            // AddSelect with it. PageSize must be set before GetResultToTable returns the
            // requested page and the totals.
            db.AddSelect($"({sql})y", "y.warehouseId");
            int rowCount = 0;//记录总行数
            int pageCount = 0;//总页数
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
