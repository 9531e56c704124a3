/*
 * Routes returned-order work to the per-shop returned-order backend from FactoryQCTDB: batch
 * records for each download run, per-order logs and the returned orders themselves, sync-tag
 * updates and paged log and batch queries. Each call only resolves the backend by shop id and
 * forwards its arguments, so callers keep any order between adding a batch, writing returns and
 * logs, and updating the batch counts.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinReturnedOrderDal
    {
        public RaldalinReturnedOrderJobbatch GetJobbatch(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinReturnedOrderDall(shopID).GetJobbatch(db, shopID);
        }

        /// <summary>
        /// shopID selects the backend and is also forwarded with the window and data count.
        /// </summary>
        public int AddJobBatch(IDataBase db, int shopID, System.DateTime begin, System.DateTime End, int DataCount)
        { 
            return FactoryQCTDB.GetRaldalinReturnedOrderDall(shopID).AddJobBatch(db, shopID, begin, End, DataCount);
        }

        /// <summary>
        /// shopId only selects the backend; the batch is addressed by JobbatchId, and only success
        /// and fail counts are passed.
        /// </summary>
        public void UpdateJobBatch(IDataBase db, int JobbatchId, int successCount, int failCount, int shopId)
        {
               FactoryQCTDB.GetRaldalinReturnedOrderDall(shopId).UpdateJobBatch(db, JobbatchId, successCount,  failCount);
        }

        /// <summary>
        /// 添加到日志
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="index"></param>
        /// <param name="desc"></param>
        /// <param name="status"></param>
        public void AddReturnedLog(int shopId, int JobbatchId, returnedOrderListResult index, string desc, int status,string erpReturnOrderNo="",IDataBase db=null)
        {
            // db comes last and defaults to null, with erpReturnOrderNo defaulting to empty; both
            // are forwarded unchanged.
            FactoryQCTDB.GetRaldalinReturnedOrderDall(shopId).AddReturnedLog(shopId, JobbatchId, index, desc, status, erpReturnOrderNo,db);
        } 

        /// <summary>
        /// erpReturnOrderNo defaults to an empty string and is forwarded unchanged.
        /// </summary>
        public bool AddReturned(IDataBase db, int shopId, returnedOrderListResult index,string erpReturnOrderNo="")
        {
            return FactoryQCTDB.GetRaldalinReturnedOrderDall(shopId).AddReturned(db, shopId, index, erpReturnOrderNo);
        }

        /// <summary>
        /// The backend comes from cfg.shopID, so a null cfg throws; no db is passed, and the config
        /// itself is handed on with the record.
        /// </summary>
        public void UpdateReturnedOrderSyncTag(RaldalinReturnedOrder list, RaldalinConfig cfg)
        {
            FactoryQCTDB.GetRaldalinReturnedOrderDall(cfg.shopID).UpdateReturnedOrderSyncTag(list,cfg);
        }

        public List<RALDALINReturnedOrderLog> GetReturnedOrderSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinReturnedOrderDall(shopId).GetReturnedOrderSuccessList(db, shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
        }

        public List<RaldalinReturnedOrderJobbatch> GetReturnedOrderJobList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinReturnedOrderDall(shopID).GetReturnedOrderJobList(db, shopID, pageSize, pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// Failure logs use the same paged signature as the success list above, with totals
        /// returned through the out parameters.
        /// </summary>
        public List<RALDALINReturnedOrderLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinReturnedOrderDall(shopId).GetFailList(db, shopId,param, pageSize, pageCurrent, out rowCount, out pageCount); 
        }
        /// <summary>
        /// Forwards to the backend's GetReturnedOrderLogList, looking up logs for all the given
        /// order ids in one call.
        /// </summary>
        public List<RALDALINReturnedOrderLog> RaldalinReturnedOrderLogList(IDataBase db, int shopId, List<string> orderids)
        {
            return FactoryQCTDB.GetRaldalinReturnedOrderDall(shopId).GetReturnedOrderLogList(db, shopId,orderids); 
        }
    }
}
