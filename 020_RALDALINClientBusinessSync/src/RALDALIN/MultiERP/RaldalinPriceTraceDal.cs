using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    /// <summary>
    /// 调价服务
    /// </summary>
    public class RaldalinPriceTraceDal : InterFace.RaldalinPriceTraceDal
    {
        #region 重构

        /// <summary>
        /// 更新基准价时间
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool UpdateRaldalinBasePriceTime(IDataBase db, int shopId)
        {
            //修改子账套
            if (db.MultiDbList != null && db.MultiDbList.Count > 0)
            {
                // Every non-master ledger is updated before the master, and the first failure
                // throws and stops the loop.
                foreach (MultiDBInfo dbInfo in db.MultiDbList)
                {
                    if (dbInfo.IsMaster > 0)
                        continue;

                    //更新子账套
                    bool result = base.UpdateRaldalinBasePriceTime(dbInfo.DB, shopId);
                    if (!result)
                    {
                        throw new BusinessException("更新子账套【" + dbInfo.dbName + "】失败", -1);
                    }
                }
            }
            // The master, meaning the db passed in, is updated last and only after every child
            // ledger succeeded.
            return base.UpdateRaldalinBasePriceTime(db, shopId);
        }

        /// <summary>
        /// 重置调价失败的记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ResetRaldalinFailBasePrice(IDataBase db, int shopId)
        {
            // Unlike the other methods, this one has no single-ledger fallback and needs a current
            // ledger.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.ResetRaldalinFailBasePrice(db.MultiDb.DB, shopId);
        }



        #region 调价信息数据
        /// <summary>
        /// 删除调价信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool DeleteRaldalinPreSalePrice(IDataBase db, int shopId)
        {
            // An empty ledger list throws, so there is no single-ledger path.
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("账套列表不能为空", -1);
            }
            for (int i = 0; i < db.MultiDbList.Count; i++)
            {
                IDataBase cdb = db.MultiDbList[i].DB;
                // Each delete runs in turn, so true is returned only after the deletes
                // finish and their errors reach the caller.
                string sql = "delete from RaldalinProductPrice where shopId=" + shopId;
                cdb.ExecSQL(sql);
            }
            return true;
        }


        /// <summary>
        /// 清理调价单记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺Id</param>
        /// <returns></returns>
        public override bool DeleteRaldalinPriceTrace(IDataBase db, int shopId)
        {
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("账套列表不能为空", -1);
            }
            // An empty ledger list is rejected above, and each delete completes before the next
            // one starts.
            for (int i = 0; i < db.MultiDbList.Count; i++)
            {
                IDataBase cdb = db.MultiDbList[i].DB;
                string sql = "delete from RaldalinPriceTrace where shopId=" + shopId;
                cdb.ExecSQL(sql);
            }
            // Returns true once the deletes have completed.
            return true;
        }

        #endregion
        #endregion
    }
}
