/*
 * Forwards reads and writes of customer/salesman relation upload log records to the data-access
 * implementation that FactoryQCTDB selects for a shop id. The caller's database handle is passed
 * through unchanged.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase.Param;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// 类名:RaldalinCustomerSalesManRelationUploadLogDal
    /// </summary>
    public class RaldalinCustomerSalesManRelationUploadLogDal
    {

        /// <summary>
        /// 获取QctCustomerSalesManRelationUploadLog列表
        /// </summary>
        /// <param name="param">分页查询参数</param>
        public QueryListResult<RaldalinCustomerSalesManRelationUploadLog> GetUploadLog(IDataBase db, QueryPageParam param)
        {
            return FactoryQCTDB.GetRaldalinCustomerSalesManRelationUploadLogDal(param.shopId).GetUploadLog(db, param);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool AddUploadLog(IDataBase db, RaldalinCustomerSalesManRelationUploadLog param)
        {
            // ShopId is held as a string on the log record, so it is parsed here to pick the
            // implementation. A null or non-numeric value makes int.Parse throw before anything is
            // written.
            return FactoryQCTDB.GetRaldalinCustomerSalesManRelationUploadLogDal(int.Parse(param.ShopId)).AddUploadLog(db, param);
        }
    }
}
