/*
 * Reads stock rows and warehouse lists for a KmJxc shop. GetExtractStockCan pages through a stock
 * stored procedure and turns each row into an extract record tagged with the shop id and its raw
 * JSON. GetWarehousePageList builds a query over the branch table, filtered optionally by
 * warehouse code, and pages it through the database helper's select methods.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version.D9;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KmJxc.Base
{
    public class ExtractStock : ERP.Interface.IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string sku;
            // If no ErpProductNo filter is given, sku stays null and is still passed to the
            // procedure.
            param.dicWhere.TryGetValue("ErpProductNo", out sku);
            
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", sku);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            DataSet ds = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> m = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0,
            };
            // The result must contain exactly two tables, the rows and then a count. Anything
            // else, or an empty first table, returns an empty page with pageCount 0.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return m;
            }
            List<RaldalinUploadExtractStock> list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            List<RaldalinExtractStock> returnList = new List<RaldalinExtractStock>();
            foreach (RaldalinUploadExtractStock raldalinEstock in list)
            {
                // Each copy gets the source row's JSON as OriginalInfo and the shop id from the
                // query.
                RaldalinExtractStock st = raldalinEstock.Copy<RaldalinExtractStock>();
                st.OriginalInfo = raldalinEstock.GetJsonByObj();
                st.ShopId = param.shopId;
                returnList.Add(st);
            }
            m.data = returnList;
            // As with orders, the total count is read from the first cell of the second table.
            m.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            m.pageCount = pageHelper.getPageCount(m.rowCount, m.pageSize);
            return m;
        }

        public override   PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {


            string where = " 1=1 ";
            var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            // The code filter is added only when a non-empty code is supplied, and the value is
            // bound as a parameter rather than written into the SQL text.
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                where += " and (a.branch_no = @warehouseCode)"; db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;
            // branch_no fills both warehouseId and warehouseCode, and the three ec columns always
            // come back as empty strings.
            var strSql = $@"                        
                        SELECT a.branch_no warehouseId ,a.branch_no warehouseCode,a.branch_name warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
                        from bi_t_branch_info a  
                        WHERE {where}";
            // The query is wrapped as the derived table y, with y.warehouseId given as the second
            // argument.
            db.AddSelect("(" + strSql + ")y", "y.warehouseId");
            int pageIndex, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out pageIndex, out pageCount);
            // rowCount takes the value GetResultToTable returns through its out parameter named
            // pageIndex.
            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = pageIndex,
                pageSize = query.pageSize

            };
        }
    }
}
