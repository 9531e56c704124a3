/*
 * Manages sub-account-set (子帐套) records for a shop by delegating to the implementation
 * FactoryQCTDB returns for that shop id. Lookups, listing and saving are direct pass-throughs, and
 * deletion is the only method with its own logic. Deletion checks that the record exists and that
 * no bills remain unsynced, then clears the set's order data. It next clears product, customer,
 * stock, employee and price data in the sub-database named by the record, and finally removes the
 * record itself.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// 主帐套逻辑处理
    /// </summary>
    public class RaldalinMultiDBInfoDal
    {
        /// <summary>
        /// 根据ID获取子帐套信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="dbId"></param>
        /// <returns></returns>
        public RaldalinMultiDBInfo GetRaldalinMultiDBInfo(IDataBase db, int shopId, int dbId)
        {
            return FactoryQCTDB.GetRaldalinMultiDBInfoDal(shopId).GetRaldalinMultiDBInfo(db, dbId);
        }

        /// <summary>
        /// 根据服务器及数据库名获取子帐套信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="dbServer"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public RaldalinMultiDBInfo GetRaldalinMultiDBInfo(IDataBase db, int shopId, string dbServer, string dbName)
        {
            // Unlike the id overload, this one passes shopId on to the query as well as using it
            // to choose the implementation.
            return FactoryQCTDB.GetRaldalinMultiDBInfoDal(shopId).GetRaldalinMultiDBInfo(db, shopId, dbServer, dbName);
        }

        /// <summary>
        /// 获取子帐套列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public PageResult<List<RaldalinMultiDBInfo>> GetRaldalinMultiDBInfoList(IDataBase db, BasePageRequest query)
        {
            return FactoryQCTDB.GetRaldalinMultiDBInfoDal(query.shopId).GetRaldalinMultiDBInfoList(db, query);
        }

        /// <summary>
        /// 保存主帐套信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool SaveRaldalinMultiDBInfo(IDataBase db, RaldalinMultiDBInfo model)
        {
            return FactoryQCTDB.GetRaldalinMultiDBInfoDal(model.shopId).SaveRaldalinMultiDBInfo(db, model);
        }

        /// <summary>
        /// 删除子帐套信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteRaldalinMultiDBInfo(IDataBase db, int shopId, int id)
        {
            // The record is loaded first because its dbName is needed later to reach the
            // sub-database; a missing id stops deletion with an exception.
            RaldalinMultiDBInfo model = this.GetRaldalinMultiDBInfo(db, shopId, id);
           
            if (model == null)
            {
                throw new Exception("子帐套信息不存在");
            }

            InterFace.RaldalinMultiDBInfoDal dal = FactoryQCTDB.GetRaldalinMultiDBInfoDal(shopId);
            // Any unsynced count above zero blocks deletion before any data is cleared.
            if (dal.GeUnSyncBillStateCount(db, shopId) >0)
            {
                throw new Exception("单据未回写完成不能删除账套信息");
            }
            
            //删除对应的订单信息
            dal.ClearMultiDBData(db, shopId, id);
            try
            {
                // db.GetMultiDb resolves the record's dbName to a separate connection; the
                // product, customer, stock, employee and price deletes below run against that
                // sub-database, not against db.
                MultiDBInfo configMultiDBInfo = db.GetMultiDb(model.dbName);
                RaldalinDal raldalinDal = new RaldalinDal();
                raldalinDal.DeleteRaldalinProduct(configMultiDBInfo.DB, shopId);
                raldalinDal.DeleteRaldalinCustomer(configMultiDBInfo.DB, shopId);
                raldalinDal.DeleteRaldalinStock(configMultiDBInfo.DB, shopId);
                raldalinDal.DeleteRaldalinEmployee(configMultiDBInfo.DB, shopId);
                //清除价格跟踪表
                RaldalinPriceTraceDal pDal = new RaldalinPriceTraceDal();
                pDal.DeleteRaldalinPriceTrace(configMultiDBInfo.DB, shopId);
                
                new RaldalinDal().DeleteRaldalinStock(configMultiDBInfo.DB, shopId);
                new RaldalinPriceTraceDal().DeleteRaldalinPreSalePrice(configMultiDBInfo.DB, shopId);
                new RaldalinPriceTraceDal().UpdateRaldalinBasePriceTime(configMultiDBInfo.DB, shopId);
            }
            catch (Exception e)
            {
                // Any failure in the sub-database cleanup is only logged. Execution continues and
                // the record is still deleted below, after the order data has already been
                // cleared.
                LogHelper.WriteLog("清除子帐套信息错误，"+e.Message+" "+e.StackTrace);
            }
            
            //业务帐套
            return dal.DeleteRaldalinMultiDBInfo(db, new List<long>() {id});
        } 
    }
}
