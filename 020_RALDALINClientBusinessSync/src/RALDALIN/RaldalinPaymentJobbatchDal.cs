/*
 * Forwards payment job-batch operations to the shop's RaldalinPaymentJobbatchDal implementation,
 * chosen through FactoryQCTDB for each call. Add records a batch's time range and data count, and
 * UpdateDownData later sets its success, fail and existing counts. GetLastJob and GetList read
 * batches back.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
	public  class RaldalinPaymentJobbatchDal
	{
		/// <summary>
		/// 添加对象
		/// </summary>
		/// <param name="db">数据库连接，不能为Null</param>
		/// <returns>-1 错误 大于0 影响的行数</returns>
		public  int Add(IDataBase db, int shopID,DateTime begin,DateTime End,int DataCount)
		{
            return FactoryQCTDB.GetRaldalinPaymentJobbatchDal(shopID).Add(db, shopID, begin, End, DataCount);
		}

        /// <summary>
        /// shopId is used only to pick the implementation. The update itself is passed just the
        /// batch Id and the counts.
        /// </summary>
        public bool UpdateDownData(IDataBase db, int Id,int successCount,int failCount, int existCount, int shopId)
        {
            return FactoryQCTDB.GetRaldalinPaymentJobbatchDal(shopId).UpdateDownData(db, Id, successCount, failCount, existCount);
        }
        public RaldalinPaymentJobbatch GetLastJob(IDataBase db,int shopID)
        {
            return FactoryQCTDB.GetRaldalinPaymentJobbatchDal(shopID).GetLastJob(db, shopID); 
        }

        public List<RaldalinPaymentJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinPaymentJobbatchDal(shopID).GetList(db, shopID, pageSize, pageCurrent, out rowCount, out pageCount);
           
        }
	}
}
