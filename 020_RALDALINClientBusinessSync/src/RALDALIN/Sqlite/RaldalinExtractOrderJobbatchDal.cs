/*
 * Inserts one job-batch record for a shop with its time window and data, success and fail counts.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Sqlite
{
    public class RaldalinExtractOrderJobbatchDal : InterFace.RaldalinExtractOrderJobbatchDal
    {

        public override int Insert(IDataBase db, RaldalinExtractOrderJobbatch model)
        {
            // All values are interpolated into the SQL text; both times are written as "yyyy-MM-dd
            // HH:mm:ss" strings.
            string sql = $@"insert into {dbName}RaldalinExtractOrderJobbatch(
                                                    ShopId, 
                                                    BeginTime, 
                                                    EndTime, 
                                                    DataCount, 
                                                    SuccessCount, 
                                                    FailCount
                                        ) values (
                                                    {model.ShopId}, 
                                                    '{model.BeginTime.ToString("yyyy-MM-dd HH:mm:ss")}', 
                                                    '{model.EndTime.ToString("yyyy-MM-dd HH:mm:ss")}',
                                                    {model.DataCount},
                                                    {model.SuccessCount},
                                                    {model.FailCount}
                                                    );";

            // The result is 1 when ExecSQL reports success and 0 otherwise; it is neither a new Id
            // nor a row count.
            if (!db.ExecSQL(sql))
            {
                return 0;
            }
            return 1;
        }
    }
}
