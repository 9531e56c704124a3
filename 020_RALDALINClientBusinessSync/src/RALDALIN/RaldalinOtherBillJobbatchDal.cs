/*
 * Tracks fetch job batches for other bills, per shop and bill type. Add records a batch for a time
 * window with a data count and returns an int. UpdateDataCount and UpdateDownData later write
 * counts against an Id, and GetLastJob and GetList read batches back. Every call goes to the
 * data-access object that FactoryQCTDB picks for the shop.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinOtherBillJobbatchDal
    {
        /// <summary>
        /// Static, so one lock is shared by every instance in the process.
        /// </summary>
        private static object _otherBillAddLock = new object();

        public int Add(IDataBase db, int shopID, EOtherBill BillType, DateTime begin, DateTime End, int DataCount)
        {
            // Only Add is serialized, so Adds for different shops still wait on each other, while
            // the update and read methods take no lock.
            lock (_otherBillAddLock)
            {
                return FactoryQCTDB.GetRaldalinOtherBillJobbatchDal(shopID).Add(db, shopID, BillType, begin,End, DataCount);
            }
        }

        public bool UpdateDataCount(IDataBase db, int Id, int dataCount,int shopId)
        {
            return FactoryQCTDB.GetRaldalinOtherBillJobbatchDal(shopId).UpdateDataCount(db,Id,dataCount);
        }


        /// <summary>
        /// Records the outcome of a download as three counts: successes, failures, and items that
        /// already existed.
        /// </summary>
        public bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount, int shopId)
        {
            return FactoryQCTDB.GetRaldalinOtherBillJobbatchDal(shopId).UpdateDownData(db, Id, successCount, failCount, existCount);
        }

        public RaldalinOtherBillJobbatch GetLastJob(IDataBase db, int shopID, EOtherBill BillType)
        {
            return FactoryQCTDB.GetRaldalinOtherBillJobbatchDal(shopID).GetLastJob(db, shopID, BillType);
        }

        /// <summary>
        /// rowCount and pageCount are set by the data-access call.
        /// </summary>
        public List<RaldalinOtherBillJobbatch> GetList(IDataBase db, int shopID, EOtherBill BillType, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinOtherBillJobbatchDal(shopID).GetList(db, shopID, BillType, pageSize, pageCurrent,out rowCount, out pageCount);
        }
    }
}
