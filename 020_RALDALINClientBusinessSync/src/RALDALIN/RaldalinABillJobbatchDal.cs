/*
 * Records batch jobs for each shop by forwarding every call to the job-batch data-access object
 * that FactoryQCTDB returns for the shop id. A batch is created with Add, which returns an int,
 * presumably its id. It is then updated with UpdateDataCount and UpdateDownData, and read back
 * through GetLastJob or the paged GetList.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinABillJobbatchDal
    {
        public int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            return FactoryQCTDB.GetRaldalinABillJobbatchDal(shopID).Add(db, shopID, begin, End, DataCount);
        }

        /// <summary>
        /// The shop id comes last and only selects the backend; the row itself is identified by Id.
        /// </summary>
        public bool UpdateDataCount(IDataBase db, int Id, int dataCount, int shopId)
        {
            return FactoryQCTDB.GetRaldalinABillJobbatchDal(shopId).UpdateDataCount(db, Id, dataCount);
        }
        /// <summary>
        /// Reports the success, fail and already-existing counts for a batch in one call; the shop
        /// id again only routes.
        /// </summary>
        public bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount, int shopId)
        {
            return FactoryQCTDB.GetRaldalinABillJobbatchDal(shopId).UpdateDownData(db, Id, successCount, failCount, existCount);
        }
        public RaldalinABillJobbatch GetLastJob(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinABillJobbatchDal(shopID).GetLastJob(db, shopID);
        }
        /// <summary>
        /// Paging is left to the backend, which sets rowCount and pageCount through the out
        /// parameters.
        /// </summary>
        public List<RaldalinABillJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinABillJobbatchDal(shopID).GetList(db, shopID, pageSize, pageCurrent, out rowCount, out pageCount);
        }
    }
}
