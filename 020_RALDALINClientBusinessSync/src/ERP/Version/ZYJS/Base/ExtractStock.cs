/*
 * Reads stock and warehouse data from the ERP for the sync client, one page per call.
 * GetExtractStockCan runs a stock procedure for the shop and turns each row into a
 * RaldalinExtractStock that keeps the raw row as JSON. GetWarehousePageList pages the Storages
 * table, optionally for one warehouse code. Unlike order extraction, neither method loops over
 * pages; the caller picks pageIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.SDK.AlneRix;
using RALDALIN.Client.Model.LANMENEX;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Interface.IExtractStock
    {

        /// <summary>
        /// The procedure must return exactly two tables: stock rows in Tables[0] and the total row
        /// count in the first cell of Tables[1]. Any other shape, or an empty first table, gives an
        /// empty result with zero counts.
        /// </summary>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string ErpProductNo = null;//指定的商品编码
            // A missing ErpProductNo key leaves the value null, and that null is passed on to the
            // procedure; isRedo picks the _redo variant.
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            DataSet orderSetOrder = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> pageResult = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            if (orderSetOrder == null || orderSetOrder.Tables == null || orderSetOrder.Tables.Count != 2 || orderSetOrder.Tables[0].Rows.Count == 0) return pageResult;

            var list = orderSetOrder.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            List<RaldalinExtractStock> ret = new List<RaldalinExtractStock>();
            foreach (var orderItem in list)
            {
                RaldalinExtractStock order = orderItem.Copy<RaldalinExtractStock>();
                // OriginalInfo keeps the source row serialized to JSON, and ShopId is taken from
                // the request, not from the row.
                order.OriginalInfo = orderItem.GetJsonByObj();
                order.ShopId = param.shopId;
                ret.Add(order);
            }

            pageResult.data = ret;
            pageResult.rowCount = orderSetOrder.Tables[1].Rows[0][0].ToInt32IfNull();
            pageResult.pageCount = pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);
            return pageResult;
        }





        /// <summary>
        /// storage_id serves as both warehouseId and warehouseCode, and the three ec fields are
        /// always empty strings. A non-empty warehouseCode limits the page to the exact storage_id.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string where = " 1=1  ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if(!string.IsNullOrEmpty(warehouseCode))
            {
                where += " and (a.storage_id = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
           

            db.PageSize = query.pageSize;
            string sql = $@"      
                            select storage_id warehouseId,storage_id warehouseCode,name warehouseName, 
                             '' as ecWarehouseId,'' as ecWarehouseCode,'' as ecWarehouseName 
                            from Storages a  with(nolock)
                         WHERE {where}  
                    ";

            db.AddSelect("(" +sql+")y", "y.warehouseId");
                 
            int rows, pageCounts;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rows, out pageCounts);

            var pageResult = new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCounts,
                rowCount = rows,
                pageSize = query.pageSize,
            };
            return pageResult;
        }
    }
}
