using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Report;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Sqlite
{
    public class RaldalinReportDal : InterFace.RaldalinReportDal
    {
        public override RaldalinGetOrderSourceResult GetOrderSource(IDataBase db, RaldalinConfig cfg, DateTime start, DateTime end)
        {
            return new RaldalinGetOrderSourceResult();
        }

        public override Dictionary<string, int> GetECShopOrderCount(IDataBase db, int shopId, DateTime start, DateTime end)
        {
            return new Dictionary<string, int>();
        }

        /// <summary>
        /// Returns true for any tableName and colName without checking the database.
        /// </summary>
        public override bool IsExistColumn(IDataBase db, string tableName, string colName)
        {
            return true;
        }

        public override RaldalinGetTodoStatisticResult GetTodoStatistic(IDataBase db, int shopId)
        {
            return new RaldalinGetTodoStatisticResult();
        }
    }
}
