using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
	/// <summary>
	/// Thin wrapper: the shop ID on the model, or the one passed in, picks the database-specific
	/// implementation, which does the actual work.
	/// </summary>
	public  class RaldalinPaymentDal
	{
		/// <summary>
		/// 添加对象
		/// </summary>
		/// <param name="db">数据库连接，不能为Null</param>
		/// <param name="model">对象模型，不能为NULL</param>
		/// <returns>-1 错误 大于0 影响的行数</returns>
		public  int Add(IDataBase db, RaldalinNewPayment model)
		{
            // model.shopID is read before any other use, so model must not be null.
            return FactoryQCTDB.GetRaldalinPaymentDal(model.shopID).Add(db, model);
		}

        /// <summary>
        /// Count
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Count(IDataBase db, RaldalinNewPayment model)
        {
            return FactoryQCTDB.GetRaldalinPaymentDal(model.shopID).Count(db, model);
        }

        /// <summary>
        /// Count
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public int Count(IDataBase db, int shopID, string orderId)
        {
            return FactoryQCTDB.GetRaldalinPaymentDal(shopID).Count(db,shopID,orderId);
        }


        /// <summary>
        /// addRelation
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public bool addRelation(IDataBase db, int shopId, PaymentsListItemResult index, string ErpOrderNo = "")        
        {
            return FactoryQCTDB.GetRaldalinPaymentDal(shopId).addRelation(db, shopId, index, ErpOrderNo);
        }
    }
}
