/*
 * Reads batch stock rows for a product through Web_StockGoodsNumber and picks one batch in one of
 * three ways. The choice is the first row as returned, the earliest validDate, or the largest qty.
 * All three share getGoodsBatch and BatchToEntity, and each returns null when no rows come back.
 */
using System;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V989;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    public class Stock : V989.Stock
    {
        /// <summary>
        /// "Earliest" depends on the row order returned by the procedure, since nothing is sorted
        /// here.
        /// </summary>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            var dt = getGoodsBatch(db, param);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
 
            var row = dt.Rows[0];

            return BatchToEntity(row);
        }
        /// <summary>
        /// Copies the batch columns as strings. CargoId is read only when the result set contains
        /// that column.
        /// </summary>
        protected virtual GoodsBatchQuery BatchToEntity(DataRow dr)
        {
            var item = new GoodsBatchQuery();

            item.OutFactoryDate = dr["produceDate"].ToString();
            item.UsefulEndDate = dr["validDate"].ToString();
            item.JobNumber = dr["GoodsNumber"].ToString();
            item.GoodsCostPrice = dr["Price"].ToString();

            if (dr.Table.Columns.Contains("CargoId"))
            {
                item.CargoId = dr["CargoId"].ToString();
            }

            return item;

        }

        /// <summary>
        /// Only ptypeId, ktypeId and stypeid come from param. Every other procedure argument is a
        /// fixed value passed as a string.
        /// </summary>
        protected virtual DataTable getGoodsBatch(IDataBase db, QueryGoodsBatchParam param)
        {
            var sql = @"exec Web_StockGoodsNumber @OperatorID,@Ktypeid,@PtypeId,
                        @isgoodsnumber,@billtypeid,@btypeid,@cargoid,@wxproperty,
                        @itemid,@iscombined,@stypeid,@isall,@filterStr,@AllowNegative";


            db.AddInParam("PtypeId", param.ptypeId);
            db.AddInParam("Ktypeid", param.ktypeId);
            db.AddInParam("stypeid", param.stypeid);
            db.AddInParam("OperatorID", "00001");
            
            db.AddInParam("isgoodsnumber", "0");
            
            db.AddInParam("billtypeid", "11");
            db.AddInParam("btypeid", "");
            
            db.AddInParam("cargoid", "-1");
            
            db.AddInParam("wxproperty", "0");
            db.AddInParam("itemid", "0");
            db.AddInParam("iscombined", "0");
            db.AddInParam("isall", "0");
            db.AddInParam("filterStr", "");
            db.AddInParam("AllowNegative", "0");
            
            var dt = db.GetDataTable(sql);

            return dt;
        }

        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {
            var dt = getGoodsBatch(db, param);

            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            // Sorts through DefaultView and copies the result to a new table, so row 0 is the
            // batch with the smallest validDate.
            dt.DefaultView.Sort = "validDate ASC";
            dt = dt.DefaultView.ToTable();
            var dr = dt.Rows[0];

            return BatchToEntity(dr);
        }

        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {
            var dt = getGoodsBatch(db, param);

            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }

            // Descending qty puts the batch with the most stock first. Ties keep no particular
            // order.
            dt.DefaultView.Sort = "qty desc";
            dt = dt.DefaultView.ToTable();

            var dr = dt.Rows[0];

            return BatchToEntity(dr);
        }
    }
}
