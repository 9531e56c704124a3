/*
 * Writes and pages operation logs through the DAL chosen by shop ID.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinOperationLogDal
    {
        public bool AddLog(IDataBase db, RaldalinOperationLog model)
        {
            // The shop is taken from the log model itself, while GetList takes it from the query
            // parameter.
            return FactoryQCTDB.GeRaldalinOperationLogDal(model.shopId).AddLog(db, model);
        }


        public PageResult<List<RaldalinOperationLog>> GetList(IDataBase db, QueryPageParam param)
        {
            return FactoryQCTDB.GeRaldalinOperationLogDal(param.shopId).GetList(db, param);
        }
    }
}
