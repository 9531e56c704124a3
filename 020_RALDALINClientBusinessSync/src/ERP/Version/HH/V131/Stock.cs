/*
 * Picks one goods batch for a ptypeId and ktypeId, overriding the V130 stock rules. Three methods
 * run the same fn_GoodsStocks query and differ only in their ordering. A fourth method calls a
 * stored procedure and filters its rows in memory. Each method adds named parameters to the passed
 * IDataBase before the call that runs the query.
 */
using System;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V130.Stock
    {
        #region 操作单据业务回调
        /// <summary>
        /// 获取指定条码最早入庫的批次资料
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            // The left join subtracts the quantities held by draft bakdly rows of a fixed voucher
            // type and atypeid from each batch. Rows are then ordered by lowest GoodsOrderID, then
            // by largest remaining quantity. For example, a batch of 10 with drafts totalling 3
            // ranks as 7.
            var sql = @"select  top 1 zg.ptypeid as ptypeId,zg.ktypeid,zg.JobNumber,zg.OutFactoryDate,zg.UsefulEndDate,zg.qty,zg.price,zg.total,Convert(varchar,zg.GoodsOrderID) as GoodsOrderID,zg.pgholInqty,zg.GoodsBatchID  
            from Dbo.fn_GoodsStocks() as zg left join (
			select a.PtypeId,a.goodsorderID,ISNULL(SUM(a.Qty),0) Qty from bakdly a inner join Dlyndx b on a.Vchcode=b.Vchcode and b.VchType=11 and b.draft=1 and  a.atypeid='0000100001' and a.PtypeId=@ptypeid and a.ktypeid=@ktypeId
			group by a.PtypeId,a.goodsorderID
			) b on zg.ptypeid=b.PtypeId and zg.GoodsOrderID=b.goodsorderID
            where zg.ktypeid=@ktypeId and zg.ptypeid=@ptypeid
            order by zg.GoodsOrderID asc,(zg.qty-ISNULL(b.Qty,0)) desc";
            // Each parameter appears in both the draft subquery and the outer filter, so only
            // drafts for the same ptypeId and ktypeId are subtracted.
            db.AddInParam("ptypeid", param.ptypeId);
            db.AddInParam("ktypeId", param.ktypeId);
            return db.GetEntity<GoodsBatchQuery>(sql);
        }


        /// <summary>
        /// 数量最多的批次
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db,QueryGoodsBatchParam param)
        {
            // Uses the same query as the earliest-batch lookup but orders only by remaining
            // quantity. A batch of 8 with nothing drafted beats a batch of 10 with 5 drafted.
            var sql = @"select top 1 zg.ptypeid as ptypeId,zg.ktypeid,zg.JobNumber,zg.OutFactoryDate,zg.UsefulEndDate,zg.qty,zg.price,zg.total,Convert(varchar,zg.GoodsOrderID) as GoodsOrderID,zg.pgholInqty,zg.GoodsBatchID  
            from Dbo.fn_GoodsStocks() as zg left join (
			select a.PtypeId,a.goodsorderID,ISNULL(SUM(a.Qty),0) Qty from bakdly a inner join Dlyndx b on a.Vchcode=b.Vchcode and b.VchType=11 and b.draft=1 and  a.atypeid='0000100001' and a.PtypeId=@ptypeid and a.ktypeid=@ktypeId
			group by a.PtypeId,a.goodsorderID
			) b on zg.ptypeid=b.PtypeId and zg.GoodsOrderID=b.goodsorderID
            where zg.ktypeid=@ktypeId and zg.ptypeid=@ptypeid
            order by (zg.qty-ISNULL(b.Qty,0)) desc";
            db.AddInParam("ptypeid", param.ptypeId);
            db.AddInParam("ktypeId", param.ktypeId);
            return db.GetEntity<GoodsBatchQuery>(sql);
        }
        /// <summary>
        /// 最早到期的批次
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {
            // Orders by UsefulEndDate first, so the soonest-expiring batch wins; remaining
            // quantity only breaks ties on the same end date.
            var sql = @"select top 1 zg.ptypeid as ptypeId,zg.ktypeid,zg.JobNumber,zg.OutFactoryDate,zg.UsefulEndDate,zg.qty,zg.price,zg.total,Convert(varchar,zg.GoodsOrderID) as GoodsOrderID,zg.pgholInqty,zg.GoodsBatchID  
            from Dbo.fn_GoodsStocks() as zg left join (
			select a.PtypeId,a.goodsorderID,ISNULL(SUM(a.Qty),0) Qty from bakdly a inner join Dlyndx b on a.Vchcode=b.Vchcode and b.VchType=11 and b.draft=1 and  a.atypeid='0000100001' and a.PtypeId=@ptypeid and a.ktypeid=@ktypeId
			group by a.PtypeId,a.goodsorderID
			) b on zg.ptypeid=b.PtypeId and zg.GoodsOrderID=b.goodsorderID
            where zg.ktypeid=@ktypeId and zg.ptypeid=@ptypeid
            order by UsefulEndDate asc,(zg.qty-ISNULL(ISNULL(b.Qty,0),0)) desc";
            db.AddInParam("ptypeid", param.ptypeId);
            db.AddInParam("ktypeId", param.ktypeId);
            return db.GetEntity<GoodsBatchQuery>(sql);
        }

        /// <summary>
        /// Matches a batch by its dates, and also by job number when one is given, against the rows
        /// returned by p_hh_ROnePKGoodsStock.
        /// </summary>
        public override GoodsBatchQuery GetGoodsBatchInfoByPtype(IDataBase db, QueryGoodsBatchParam param)
        {
            //获取商品批次信息
            db.AddInParam("tosltype", 0);
            db.AddInParam("cmode", "R");
            db.AddInParam("szdbname", "GoodsStocks");
            db.AddInParam("szptypeid", param.ptypeId);
            db.AddInParam("szbtypeid", "");
            db.AddInParam("szktypeid", param.ktypeId);
            db.AddInParam("szkwtypeid", "");
            db.AddInParam("custom1", "");
            db.AddInParam("operatorid", "00000");
            db.AddInParam("szsltypeid", "");

            // A missing or empty result table ends the lookup with null before any filtering.
            var dt = db.GetDataTableByProc("p_hh_ROnePKGoodsStock");
            if (dt == null || dt.Rows.Count == 0) return null;

            DataRow row = null;
            if (!param.jobNumber.IsNullOrEmpty())
            {
                // This is a DataTable.Select filter expression. Each value goes through
                // EscapeFilterValue so that a quote inside it stays within its literal, and only
                // the first match is kept.
                row = dt.Select("JobNumber='" + EscapeFilterValue(param.jobNumber) + "' and OutfactoryDate='" + EscapeFilterValue(param.outFactoryDate) + "' and UsefulEndDate='" + EscapeFilterValue(param.usefulEndDate) + "' ").FirstOrDefault();
            }
            else
            {
                // Without a job number, only the two dates are matched, so the first of several
                // batches sharing them is returned.
                row = dt.Select("UsefulEndDate='" + EscapeFilterValue(param.usefulEndDate) + "' and OutfactoryDate='" + EscapeFilterValue(param.outFactoryDate) + "'").FirstOrDefault();
            }
            if (row.IsNull()) return null;
            var entity = row.ToEntity<GoodsBatchQuery>();
            // The ids are copied from the request, so the entity carries the ptypeId and ktypeId
            // that were asked for, whatever the row held.
            entity.ptypeId = param.ptypeId;
            entity.ktypeId = param.ktypeId;
            return entity;
        }

        private static string EscapeFilterValue(object value)
        {
            // Doubling single quotes follows the DataTable expression rule for string literals, so
            // a'b becomes a''b.
            return Convert.ToString(value).Replace("'", "''");
        }

        #endregion
    }
}
