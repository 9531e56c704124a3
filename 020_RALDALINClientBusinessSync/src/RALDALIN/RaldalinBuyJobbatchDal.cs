using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// Tracks each download run per shop: its time window, item count and outcome counts.
    /// </summary>
    public class RaldalinBuyJobbatchDal
    {
        /// <summary>
        /// 添加初始化记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="begin"></param>
        /// <param name="End"></param>
        /// <param name="DataCount"></param>
        /// <returns></returns>
        public int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            return FactoryQCTDB.GetRaldalinBuyJobbatchDal(shopID).Add(db, shopID, begin, End, DataCount);
        }

        /// <summary>
        /// 更新数据同步情况
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Id"></param>
        /// <param name="successCount"></param>
        /// <param name="failCount"></param>
        /// <param name="existCount"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount, int shopId)
        {
            return FactoryQCTDB.GetRaldalinBuyJobbatchDal(shopId).UpdateDownData(db, Id, successCount, failCount, existCount);
        }

        /// <summary>
        /// 获取最后一次写入的JOB信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public RaldalinBuyJobbatch GetLastJob(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinBuyJobbatchDal(shopID).GetLastJob(db, shopID);
        }

        /// <summary>
        /// rowCount and pageCount are filled in by the shop store for paging.
        /// </summary>
        public List<RaldalinBuyJobbatch> GetList(IDataBase db, int shopID, int pageSize,int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinBuyJobbatchDal(shopID).GetList(db, shopID, pageSize, pageCurrent, out rowCount, out pageCount);
        }
    }
}
