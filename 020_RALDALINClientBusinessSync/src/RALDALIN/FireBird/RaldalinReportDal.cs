/*
 * Supplies the report queries for order sources, shop order counts and to-do statistics, and each
 * override returns a fixed value without touching the database.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Report;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.FireBird
{
    public class RaldalinReportDal:InterFace.RaldalinReportDal
    {
        public override RaldalinGetOrderSourceResult GetOrderSource(IDataBase db, RaldalinConfig cfg, DateTime start, DateTime end) {
        
            // An empty result object is returned, and db, cfg and the date range are not read.
            return new RaldalinGetOrderSourceResult();
        }

        public override Dictionary<string, int> GetECShopOrderCount(IDataBase db, int shopId, DateTime start, DateTime end) {
            return new Dictionary<string, int>();
        }

        /// <summary>
        /// Every column is reported as present, whatever table and column names are passed in.
        /// </summary>
        public override bool IsExistColumn(IDataBase db, string tableName, string colName) {
            return true;
        }

        public override RaldalinGetTodoStatisticResult GetTodoStatistic(IDataBase db, int shopId) {
            return new RaldalinGetTodoStatisticResult();
        }
    }
}
