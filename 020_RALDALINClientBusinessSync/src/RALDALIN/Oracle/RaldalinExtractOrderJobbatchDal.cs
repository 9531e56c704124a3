/*
 * Records one summary row for a sync batch: the shop, its start and end times, and its total,
 * succeeded and failed counts. The values are formatted straight into the INSERT text behind the
 * inherited dbName table prefix, and the two times are wrapped in Oracle TO_DATE calls. The result
 * is reduced to 1 or 0.
 */
using RALDALIN.Client.Infrastructure.DataBase; using System; using System.Collections.Generic; using System.Linq; using System.Text; using System.Threading.Tasks; using RALDALIN.Client.Infrastructure.Extension; using Unity; using RALDALIN.Client.Infrastructure; using RALDALIN.Client.Model; using System.Data;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Oracle
{
    /// <summary>
    /// 销售同步数据表(RaldalinExtractOrderJobbatch)数据访问类
    /// </summary>
    public class RaldalinExtractOrderJobbatchDal : InterFace.RaldalinExtractOrderJobbatchDal
    {

        public override int Insert(IDataBase db, RaldalinExtractOrderJobbatch model)
        {


            // Each time is formatted to the second with a 24-hour clock, matching the 'yyyy-mm-dd
            // hh24:mi:ss' mask, so a time of 14:05:09 is written as "14:05:09" and read back by
            // hh24 without AM/PM loss.
            var query_bod = String.Format(
                @"insert into {0}RaldalinExtractOrderJobbatch(
                                                    ShopId, 
                                                    BeginTime, 
                                                    EndTime, 
                                                    DataCount, 
                                                    SuccessCount, 
                                                    FailCount
                                        ) values (
                                                    {1}, 
                                                    TO_DATE('{2:yyyy-MM-dd HH:mm:ss}', 'yyyy-mm-dd hh24:mi:ss'), 
                                                    TO_DATE('{3:yyyy-MM-dd HH:mm:ss}', 'yyyy-mm-dd hh24:mi:ss'), 
                                                    {4},
                                                    {5},
                                                    {6}
                                                    )", dbName, model.ShopId, model.BeginTime, model.EndTime, model.DataCount, model.SuccessCount, model.FailCount);

            // The return value only mirrors ExecSQL's success flag: 1 means the statement ran and
            // 0 means it did not. It is not a count of affected rows.
            if (db.ExecSQL(query_bod))
            {
                return 1;
            }
            else
            {
                return 0;
            }

        }
    }
}
