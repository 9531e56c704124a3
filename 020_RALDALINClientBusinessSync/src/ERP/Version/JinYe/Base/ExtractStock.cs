/*
 * Reads one page of ERP stock rows for a shop from a stored procedure in raldalin_sys_data. Each
 * row is copied into a RaldalinExtractStock that carries the shop id and a JSON snapshot of the
 * source row. The procedure returns the rows in its first table and the total count in its second,
 * and these feed the page counts.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JinYe.Base
{
    public class ExtractStock : IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {

            string code = null;
            // The optional ErpProductNo filter stays null when the key is absent.
            param.dicWhere.TryGetValue("ErpProductNo", out code);
            var dbName = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", code);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // When isRedo is set, the _redo procedure is called.
            var ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");

            var result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0,
            };

            // Anything other than exactly two tables, or an empty first table, gives an empty page
            // with zero counts.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }


            var list = new List<RaldalinExtractStock>();
            var items = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var item in items)
            {
                var erpStock = item.Copy<RaldalinExtractStock>();
                // The snapshot is taken from the source row, so the shop id set afterwards on the
                // copy is not part of it.
                erpStock.OriginalInfo = ObjectExtensions.GetJsonByObj(item);
                erpStock.ShopId = param.shopId;
                list.Add(erpStock);
            }

            result.data = list;
            // A null count cell becomes 0, which also makes the page count come from a zero total.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }
    }
}
