/*
 * Answers the report queries for the Oracle variant with fixed values and never touches db: each
 * statistic method returns a new empty result, and the column check always says yes.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Report;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Oracle
{
    public class RaldalinReportDal : InterFace.RaldalinReportDal
    {
        /// <summary>
        /// 获取订单来源统计
        /// </summary>
        public override RaldalinGetOrderSourceResult GetOrderSource(IDataBase db, RaldalinConfig cfg, DateTime start,
            DateTime end)
        {
            // No query runs; cfg, start and end are unused.
            return new RaldalinGetOrderSourceResult();
        }

        /// <summary>
        /// 获取电商店铺单据数量统计
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetECShopOrderCount(IDataBase db, int shopId, DateTime start,
            DateTime end)
        {
            // Empty dictionary for any shop and date range.
            return new Dictionary<string, int>();
        }


        /// <summary>
        /// Returns true for any table and column name without querying db.
        /// </summary>
        public override bool IsExistColumn(IDataBase db, string tableName, string colName)
        {
            return true;
        }

        /// <summary>
        /// 获取撤销待办统计个数
        /// </summary>
        /// <returns></returns>
        public override RaldalinGetTodoStatisticResult GetTodoStatistic(IDataBase db, int shopId)
        {
            // A new default result, whatever shopId is passed.
            return new RaldalinGetTodoStatisticResult();
        }
    }
}
