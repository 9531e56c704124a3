/*
 * Forwards report queries to the implementation that FactoryQCTDB returns for the shop: statistics
 * for the sync home page and order source data.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Report;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinReportDal
    {
        /// <summary>
        /// 获取同步页首页统计的数据
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public RaldalinGetTodoStatisticResult GetTodoStatistic(IDataBase db, int shopId)
        {
            // shopId both chooses the implementation and is passed into the query.
            return FactoryQCTDB.GetRaldalinReportDal(shopId).GetTodoStatistic(db, shopId);
        }

        /// <summary>
        /// 获取订单来源数据统计
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public RaldalinGetOrderSourceResult GetOrderSource(IDataBase db, RaldalinConfig cfg, DateTime start, DateTime end)
        {
            // cfg.shopID chooses the implementation, and the whole config is passed on with start
            // and end unchanged.
            return FactoryQCTDB.GetRaldalinReportDal(cfg.shopID).GetOrderSource(db, cfg, start, end);
        }
    }
}
