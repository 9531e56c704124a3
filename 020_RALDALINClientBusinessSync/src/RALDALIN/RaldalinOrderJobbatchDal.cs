/*
 * Forwards order download batch records to the per-shop batch backend from FactoryQCTDB: a batch
 * is added with its time window and data count, its counts are updated later by id, and the latest
 * batch or a page of batches can be read back.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinOrderJobbatchDal
    {
        /// <summary>
        /// shopID both picks the backend and is forwarded with the window and data count.
        /// </summary>
        public int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            return FactoryQCTDB.GetRaldalinOrderJobbatchDal(shopID).Add(db, shopID, begin, End, DataCount);
        }

        /// <summary>
        /// Here shopId only selects the backend; the row is addressed by Id alone, and
        /// UpdateDownData below works the same way.
        /// </summary>
        public bool UpdateDataCount(IDataBase db, int Id, int dataCount, int shopId)
        {
            return FactoryQCTDB.GetRaldalinOrderJobbatchDal(shopId).UpdateDataCount(db, Id, dataCount);
        }

        public bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount, int shopId)
        {
            return FactoryQCTDB.GetRaldalinOrderJobbatchDal(shopId).UpdateDownData(db, Id, successCount, failCount, existCount);
        }

        /// <summary>
        /// 获取上一次下载信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public RaldalinOrderJobbatch GetLastJob(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinOrderJobbatchDal(shopID).GetLastJob(db, shopID);
        }

        /// <summary>
        /// rowCount and pageCount are filled by the backend's out parameters.
        /// </summary>
        public List<RaldalinOrderJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinOrderJobbatchDal(shopID).GetList(db, shopID, pageSize, pageCurrent, out rowCount, out pageCount);
        }
    }
}
