/*
 * Reads ERP stock rows and warehouse lists, one page at a time, for the sync. GetExtractStockCan
 * runs a stored procedure and turns each returned row into an extract record that holds its raw
 * row as JSON and the shop id. GetWarehousePageList builds a filtered select of ERP warehouses
 * joined to this shop's mappings and lets the db helper page it. Both methods set their parameters
 * on the passed db object before running the query.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.JalveVan;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// 库存同步
    /// </summary>
    public partial class ExtractStock : Interface.IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string ErpProductNo = "";
            // If the key is missing, TryGetValue sets ErpProductNo to null, so null is passed
            // rather than the empty string.
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // isRedo only picks which procedure runs, and both get the same four parameters.
            DataSet ds = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // The procedure must return exactly two tables: the page rows and a single-cell total
            // count. Any other shape, or an empty page, returns zero counts and no data list.
            if (ds == null || ds.Tables == null ||
                ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
                return result;
            List<RaldalinExtractStock> resultList = new List<RaldalinExtractStock>();
            List<RaldalinUploadExtractStock> dataList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var item in dataList)
            {
                var tmp = item.Copy<RaldalinExtractStock>();
                // OriginalInfo keeps the whole source row as JSON, including fields that the
                // extract type may not copy.
                tmp.OriginalInfo = item.GetJsonByObj();
                tmp.ShopId = param.shopId;
                resultList.Add(tmp);
            }
            result.data = resultList;
            // The total comes from the first cell of the second table, and 0 is used if it is
            // null.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }


        /// <summary>
        /// 仓库信息分页列表
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouses with an empty code are always excluded, and the code filter is added only
            // when one is given.
            string sqlWhere = " A.UserCode<>'' ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                sqlWhere += " and (A.UserCode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;
            db.AddInParam("shopId", query.shopId.ToString());
            // The shop condition sits in the LEFT JOIN, so unmapped warehouses stay in the list
            // with empty strings in their ec fields.
            string strSql = @"
                            select
                            a.Kid warehouseId,
                            a.UserCode warehouseCode,
                            a.FullName warehouseName,
                            ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                            ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                            ISNULL(B.EcShopStorageName,'') ecWarehouseName
                            from Stock a
                            LEFT JOIN RaldalinStorageRelations B ON A.Kid=B.ErpStorageID   AND shopID=@shopId
                          WHERE " + sqlWhere + @"  
                    ";
            db.AddSelect("(" + strSql + ")y", "y.warehouseId");
            int totalPage;
            int totalRecord;
            // The total record and page counts come back through out parameters.
            DataTable dt = db.GetResultToTable(query.pageIndex,out totalRecord, out totalPage);
            var result = new PageResult<List<ErpWarehouseInfo>>
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = totalPage,
                rowCount = totalRecord,
                pageSize = query.pageSize
            };
            return result;
        }

    }
}
