/*
 * Forwards product default-storage upload logs to the shop's implementation, chosen through
 * FactoryQCTDB. Reading takes the shop from the query's shopId, and adding takes it from the log's
 * ShopID.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinProductDefDefStorageLogDal
    {

 
        /// <summary>
        /// GetUploadLog
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public QueryListResult<RaldalinProductDefDefStorageLog> GetUploadLog(IDataBase db, QueryPageParam param)
        {
            return FactoryQCTDB.GetRaldalinProductDefDefStorageLogDal(param.shopId).GetUploadLog(db, param);
        }

        /// <summary>
        /// AddUploadLog
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool AddUploadLog(IDataBase db, RaldalinProductDefDefStorageLog param)
        {
            return FactoryQCTDB.GetRaldalinProductDefDefStorageLogDal(param.ShopID).AddUploadLog(db,param);
        }

    }
}
