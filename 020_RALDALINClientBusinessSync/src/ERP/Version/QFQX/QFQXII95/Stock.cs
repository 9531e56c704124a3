/*
 * Overrides three batch lookups, each of which takes one row from GoodsStocks for a given product
 * (PRec) and warehouse (KRec) and maps it onto GoodsBatchQuery. All three select the same columns.
 * Aliases such as CargoId, UsefulEndDate, GoodsOrderID and GoodsBatchID match the GoodsBatchQuery
 * property names. The three differ only in the ORDER BY that decides which row TOP 1 returns. The
 * parameters are added before GetDataTable because the SQL refers to @PRec and @KRec.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Common;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII95
{
    /// <summary>
    /// 起凡11.5
    /// </summary>
    public class Stock:Version.QFQX.QFQXII93.Stock
    {
        /// <summary>
        /// 根据商品ID，获取商品的批次信息(默认取对应仓库的有效期最早的批次)
        /// </summary>
        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {

            // Sorts by ValidityPeriod ascending. In SQL Server, ascending order puts NULL first,
            // so a row without a validity date wins over dated ones. Rows with equal dates come
            // back in no fixed order.
            string strSQL = @"select  top 1 
                                a.GRec as CargoId,
	                            a.Price,
	                            JobNumber,
	                            OutFactoryDate,
	                            ValidityPeriod  AS UsefulEndDate,
	                            a.GermJobNumber,
	                            a.CheckReportNo,
	                            ProviderId  as GoodsOrderID,
	                            StockUniqueid AS GoodsBatchID, 
                                a.JobCode
                             from [dbo].[GoodsStocks] a 
                             Where PRec=@PRec and KRec=@KRec 
                             order by a.ValidityPeriod ASC ";
            // ptypeId is bound to PRec; the order import fills it with the product's Prec.
            db.AddInParam("PRec", param.ptypeId);
            db.AddInParam("KRec", param.ktypeId);
            return db.GetDataTable(strSQL).ToEntity<GoodsBatchQuery>();
        }

        /// <summary>
        /// 根据商品ID，获取商品的批次信息(默认取对应仓库最早生产的批次)
        /// </summary>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            // Sorts by GoodsId ascending, so the row with the lowest GoodsId for this product and
            // warehouse is returned, whatever its dates.
            string strSQL = @"select  top 1 
                                a.GRec as CargoId,
	                            a.Price,
	                            JobNumber,
	                            OutFactoryDate,
	                            ValidityPeriod  AS UsefulEndDate,
	                            a.GermJobNumber,
	                            a.CheckReportNo,
	                            ProviderId  as GoodsOrderID,
	                            StockUniqueid AS GoodsBatchID , 
                                a.JobCode
                             from [dbo].[GoodsStocks] a 
                             Where PRec=@PRec and KRec=@KRec 
                             order by a.GoodsId ASC ";
            db.AddInParam("PRec", param.ptypeId);
                db.AddInParam("KRec", param.ktypeId);
            return db.GetDataTable(strSQL).ToEntity<GoodsBatchQuery>();
        }

        /// <summary>
        /// 根据商品ID，获取商品的批次信息(默认取对应仓库库存数量最多的批次)
        /// </summary>
        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {
            // Sorts by qty descending, so the batch with the largest stock quantity is chosen;
            // rows with equal quantities come back in no fixed order.
            string strSQL = @"select  top 1 
                                a.GRec as CargoId,
	                            a.Price,
	                            JobNumber,
	                            OutFactoryDate,
	                            ValidityPeriod  AS UsefulEndDate,
	                            a.GermJobNumber,
	                            a.CheckReportNo,
	                            ProviderId  as GoodsOrderID,
	                            StockUniqueid AS GoodsBatchID , 
                                a.JobCode
                             from [dbo].[GoodsStocks] a 
                             Where PRec=@PRec and KRec=@KRec 
                             order by a.qty desc ";
           db.AddInParam("PRec", param.ptypeId);
                db.AddInParam("KRec", param.ktypeId);
            return db.GetDataTable(strSQL.ToString()).ToEntity<GoodsBatchQuery>();
        }
    }
}
