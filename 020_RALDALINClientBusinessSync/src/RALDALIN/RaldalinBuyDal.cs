/*
 * Forwards buy order inserts, counts and ERP mapping changes to the implementation that
 * FactoryQCTDB returns for a shop id. The caller's database handle is passed through unchanged.
 * The shop id comes either from model.shopID or from an explicit argument, and no method adds
 * logic of its own.
 */
using System;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinBuyDal
    {
        /// <summary>
        /// 添加订单
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public int Add(IDataBase db, RaldalinNewBuy model)
        {
            return FactoryQCTDB.GetRaldalinBuyDal(model.shopID).Add(db, model);
        }

        /// <summary>
        /// 查询数量
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public int Count(IDataBase db, RaldalinNewBuy model)
        {
            // This form counts by a whole model; the overload below counts by shop id and order id
            // directly.
            return FactoryQCTDB.GetRaldalinBuyDal(model.shopID).Count(db, model);
        }
        /// <summary>
        /// 查询数量
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public int Count(IDataBase db,int shopID, string orderId)
        {
            return FactoryQCTDB.GetRaldalinBuyDal(shopID).Count(db, shopID, orderId);
        }

        /// <summary>
        /// 写映射关系
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool addRelation(IDataBase db, int shopId, BuyIndexResult index, string ErpOrderNo = "")
        {
            // ErpOrderNo defaults to an empty string, which is forwarded as is when no ERP number
            // is known.
            return FactoryQCTDB.GetRaldalinBuyDal(shopId).addRelation(db, shopId, index, ErpOrderNo);
        }

        public bool deleteRelationByErpBillNo(IDataBase db, int shopId, string ErpBillNo)
        {
            // This forwards to DelRelationsByErpBillNo, so look for that name in the
            // implementations.
            return FactoryQCTDB.GetRaldalinBuyDal(shopId).DelRelationsByErpBillNo(db, shopId, ErpBillNo);
        }
    }
}
