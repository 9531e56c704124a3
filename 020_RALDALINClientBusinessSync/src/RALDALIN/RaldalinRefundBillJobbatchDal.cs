/*
 * Refund counterpart of the other-bill batch tracker. It has no bill type and no lock around Add.
 * Each method forwards to the refund job-batch data-access object that FactoryQCTDB picks for the
 * shop.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;


namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinRefundBillJobbatchDal
    {
        /// <summary>
        /// The batch covers the window from begin to End with DataCount items, and the int from the
        /// store is returned unchanged.
        /// </summary>
        public int Add(IDataBase db, int shopID,  DateTime begin, DateTime End, int DataCount)
        {
            return FactoryQCTDB.GetRaldalinRefundBillJobbatchDal(shopID).Add(db,shopID, begin,End, DataCount);
        }

        public bool UpdateDataCount(IDataBase db, int Id, int dataCount,int shopId)
        {
            return FactoryQCTDB.GetRaldalinRefundBillJobbatchDal(shopId).UpdateDataCount(db,Id,dataCount);
        }


        /// <summary>
        /// Writes three counts against batch Id: successes, failures, and items that already
        /// existed.
        /// </summary>
        public bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount, int shopId)
        {
            return FactoryQCTDB.GetRaldalinRefundBillJobbatchDal(shopId).UpdateDownData(db, Id, successCount, failCount, existCount);
        }

        public RaldalinRefundBillJobbatch GetLastJob(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinRefundBillJobbatchDal(shopID).GetLastJob(db, shopID);
        }

        /// <summary>
        /// rowCount and pageCount are set by the data-access call.
        /// </summary>
        public List<RaldalinRefundBillJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinRefundBillJobbatchDal(shopID).GetList(db, shopID, pageSize, pageCurrent,out rowCount, out pageCount);
        }
    }
}
