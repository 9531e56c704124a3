/*
 * Pulls stock rows and warehouse lists for the stock-scoped ERP variant. GetExtractStockCan passes
 * the shop's database name and the stock ids from DistributorCode to a stored procedure. That
 * procedure must return two tables: a page of stock rows and a total count. Each row is copied and
 * stamped with the shop id and a JSON snapshot. GetWarehousePageList builds a paged query over the
 * ck table directly.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.YSRJDiffByStock
{
    public class ExtractStock : IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            // Without stock ids there is nothing to query, so an empty PageResult is returned
            // before any database call.
            if (string.IsNullOrEmpty(param.DistributorCode))
            {
                return new PageResult<List<RaldalinExtractStock>>();
            }
            string ErpProductNo;
            //查询条件
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);//商品编码或简称
            // The database name is read from app settings under the shop id key, so each shop can
            // point at its own ERP database.
            string mapperName = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");
            db.AddInParam("dbName", mapperName);//对应distributorCode
            // For example, DistributorCode "01,02" yields stock ids 01 and 02, which are joined
            // into a single parameter string.
            string[] stockIds = param.DistributorCode.Split(',');
            db.AddInParam("StockIds", stockIds.ToJoinSqlString());
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            //执行存储过程
            DataSet ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0,
            };
            // Anything other than exactly two tables, or an empty first table, yields the
            // zero-count result, because the total is read from the second table below.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            
            List<RaldalinUploadExtractStock> temp = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            
            List<RaldalinExtractStock> list = new List<RaldalinExtractStock>();
            foreach (var item in temp)
            {
                RaldalinExtractStock obj = item.Copy();
                //原始信息
                obj.OriginalInfo = item.GetJsonByObj();
                obj.ShopId = param.shopId;
                list.Add(obj);
            }
            result.data = list;
            // The total comes from the first cell of the second table, not from the rows on this
            // page, and the page count is derived from it and the page size.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string sWhere = " 1=1 ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");//仓库编码
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                sWhere = sWhere + " and (a.ckbh = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            //每页显示数量;
            db.PageSize = query.pageSize;
            string strSql = @"                        
                        SELECT a.ckbh warehouseId ,a.ckbh warehouseCode,a.ckmc warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
                        from ck a 
                        WHERE " + sWhere;
            db.AddSelect("(" + strSql + ")y", "y.warehouseId");
            int total = 0;
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(query.pageIndex, out total, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = total,
                pageSize = query.pageSize
            };
        }
    }
}
