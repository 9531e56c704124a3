/*
 * Picks one stock batch for a product in a warehouse by one of three rules, all fed by a single
 * call to the Web_StockGoodsNumber procedure. Each public method fetches rows through
 * getGoodsBatch, returns null when there are none, chooses one row and converts it with
 * BatchToEntity. The first-row rule keeps the procedure's own row order. The other two rules first
 * re-sort a view, by validDate ascending or by qty descending.
 */
using System;
using System.Data;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V98;

using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    public class Stock : V984.Stock
    {

        /// <summary>
        /// 获取 最近 入库日期  最近的入库批次
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable dt = getGoodsBatch(db, param);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            // Takes row 0 exactly as the procedure returned it, so the choice depends on the
            // procedure's ordering.
            DataRow dr = dt.Rows[0];

            return BatchToEntity(dr);
        }
        /// <summary>
        /// produceDate, validDate and GoodsNumber must be present in the row, and each is copied as
        /// text. Price and CargoId are optional and left unset on the result when the procedure
        /// returns no such column.
        /// </summary>
        protected virtual GoodsBatchQuery BatchToEntity(DataRow dr)
        {
            GoodsBatchQuery batch = new GoodsBatchQuery();
            batch.OutFactoryDate = dr["produceDate"].ToString();
            batch.UsefulEndDate = dr["validDate"].ToString();
            batch.JobNumber = dr["GoodsNumber"].ToString();
            if (dr.Table.Columns.Contains("Price"))
            {
                batch.GoodsCostPrice = dr["Price"].ToString();
            }
            if (dr.Table.Columns.Contains("CargoId"))
            {
                batch.CargoId = dr["CargoId"].ToString();
            }

            return batch;
        }
        /// <summary>
        /// Only ptypeId, ktypeId and stypeid come from the query; every other procedure argument is
        /// fixed. Parameters are bound by name, so their order of addition does not matter.
        /// </summary>
        protected virtual DataTable getGoodsBatch(IDataBase db, QueryGoodsBatchParam param)
        {
            string sql = @"exec Web_StockGoodsNumber @OperatorID,@Ktypeid,@PtypeId,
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
            return db.GetDataTable(sql);
        }
        /// <summary>
        ///获取 最快过期批次
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable dt = getGoodsBatch(db, param);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            // Sorting the default view and calling ToTable yields a sorted copy, whose first row
            // has the earliest validDate.
            dt.DefaultView.Sort = "validDate ASC";
            dt = dt.DefaultView.ToTable();
            DataRow dr = dt.Rows[0];

            return BatchToEntity(dr);
        }
        /// <summary>
        ///获取 大库存批次
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable dt = getGoodsBatch(db, param);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            // After sorting by qty descending, the first row is the batch with the largest
            // quantity.
            dt.DefaultView.Sort = "qty desc";
            dt = dt.DefaultView.ToTable();
            DataRow dr = dt.Rows[0];

            return BatchToEntity(dr);
        }
    }
}
