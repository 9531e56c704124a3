/*
 * Forwards extract-order job batches to the shop's job-batch data-access object, taking the shop
 * id from the model for writes and from the argument for reads.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinExtractOrderJobbatchDal
    {
        /// <summary>
        /// Add maps to the backend's Insert and returns its int result; no null check is made, so a
        /// null model throws when ShopId is read.
        /// </summary>
        public int Add(IDataBase db, RaldalinExtractOrderJobbatch model)
        {
            return FactoryQCTDB.GetRaldalinExtractOrderJobbatchDal(model.ShopId).Insert(db, model);
        }

        public bool Update(IDataBase db, RaldalinExtractOrderJobbatch model)
        {
            return FactoryQCTDB.GetRaldalinExtractOrderJobbatchDal(model.ShopId).Update(db, model);
        }

        public List<RaldalinExtractOrderJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinExtractOrderJobbatchDal(shopID).GetList(db, shopID, pageSize, pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// Returns whatever the backend gives for the most recent batch of the shop.
        /// </summary>
        public RaldalinExtractOrderJobbatch GetLastJob(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinExtractOrderJobbatchDal(shopID).GetLastJob(db, shopID);
        }
    }
}
