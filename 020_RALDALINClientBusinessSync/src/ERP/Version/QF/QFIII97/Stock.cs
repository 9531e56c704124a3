/*
 * Three overrides of QFIII95.Stock each return one GoodsStocks row for a product (PRec from
 * param.ptypeId) in a storage (KRec from param.ktypeId), mapped to GoodsBatchQuery through column
 * aliases. They differ only in the ORDER BY that decides which row top 1 returns: earliest
 * ValidityPeriod, lowest GoodsId, or largest qty. Each method adds both named parameters to db
 * before calling GetDataTable.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII97
{
    /// <summary>
    /// 启非CRM3.0 正式库存打点用
    /// </summary>
    public class Stock : QFIII95.Stock
    {
        /// <summary>
        /// 按效期最近的获取商品信息
        /// </summary>
        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(Client.Infrastructure.DataBase.IDataBase db, Client.Model.QueryParam.QueryGoodsBatchParam param)
        {
            // Ascending order puts the nearest ValidityPeriod first. SQL Server sorts nulls first
            // in ascending order, so a row with a null ValidityPeriod is chosen ahead of dated
            // rows.
            var sqlstr = @"select  top 1 
                                a.GRec as CargoId,
	                            a.Price,
	                            JobNumber,
	                            OutFactoryDate,
	                            ValidityPeriod  AS UsefulEndDate,
	                            a.GermJobNumber,
	                            a.CheckReportNo,
	                            ProviderId  as GoodsOrderID,
	                            StockUniqueid AS GoodsBatchID 
                             from [dbo].[GoodsStocks] a 
                             Where PRec=@PRec and KRec=@KRec 
                             order by a.ValidityPeriod ASC ";
            // The names match @PRec and @KRec in the SQL text, and both must be added before
            // GetDataTable runs it.
            db.AddInParam("PRec", param.ptypeId);
            db.AddInParam("KRec", param.ktypeId);
            var _dt = db.GetDataTable(sqlstr);
            return _dt.ToEntity<GoodsBatchQuery>();
        }

        /// <summary>
        /// 按记录先后取最早的商品信息
        /// </summary>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(Client.Infrastructure.DataBase.IDataBase db, Client.Model.QueryParam.QueryGoodsBatchParam param)
        {
            // The lowest GoodsId is taken as the earliest recorded row for this product and
            // storage.
            var sqlstr = @"select  top 1 
                                a.GRec as CargoId,
	                            a.Price,
	                            JobNumber,
	                            OutFactoryDate,
	                            ValidityPeriod  AS UsefulEndDate,
	                            a.GermJobNumber,
	                            a.CheckReportNo,
	                            ProviderId  as GoodsOrderID,
	                            StockUniqueid AS GoodsBatchID 
                             from [dbo].[GoodsStocks] a 
                             Where PRec=@PRec and KRec=@KRec 
                             order by a.GoodsId ASC ";
            db.AddInParam("PRec", param.ptypeId);
            db.AddInParam("KRec", param.ktypeId);
            var _dt = db.GetDataTable(sqlstr);
            return _dt.ToEntity<GoodsBatchQuery>();
        }

        /// <summary>
        /// 按库存倒序取数据
        /// </summary>
        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(Client.Infrastructure.DataBase.IDataBase db, Client.Model.QueryParam.QueryGoodsBatchParam param)
        {
            // The largest quantity wins; when quantities tie, SQL Server may return any one of the
            // tied rows.
            var sqlstr = @"select  top 1 
                                a.GRec as CargoId,
	                            a.Price,
	                            JobNumber,
	                            OutFactoryDate,
	                            ValidityPeriod  AS UsefulEndDate,
	                            a.GermJobNumber,
	                            a.CheckReportNo,
	                            ProviderId  as GoodsOrderID,
	                            StockUniqueid AS GoodsBatchID 
                             from [dbo].[GoodsStocks] a 
                             Where PRec=@PRec and KRec=@KRec 
                             order by a.qty desc ";
            db.AddInParam("PRec", param.ptypeId);
            db.AddInParam("KRec", param.ktypeId);
            // Calling ToString on a string returns the same text, so this executes the query
            // exactly like the other two methods.
            var _dt = db.GetDataTable(sqlstr.ToString());
            return _dt.ToEntity<GoodsBatchQuery>();
        }
    }
}
