/*
 * Overrides order cancellation and the count of unsent orders for shops whose database may carry
 * several ledgers. UpdateCancel cancels the order in each split's ledger database and marks the
 * split state. It then sets the parent order's state from how many splits succeeded, and with no
 * ledger list it uses the base cancel instead. GetUnCallBackCount lets the SQL choose at run time
 * which table to count.
 */
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    public class RaldalinOrderDal : InterFace.RaldalinOrderDal
    {
        /// <summary>
        /// 更新订单为作废状态
        /// </summary>
        /// <param name="db">数据操作类可传null</param>
        /// <param name="model">工厂模式的订单实体</param>
        /// <returns></returns>
        public override bool UpdateCancel(IDataBase db, RaldalinNewOrder model)
        {
            // A null db is replaced by the database for this shop; with no ledger list this falls
            // back to the single-ledger cancel.
            db = db == null ? MyDBHelper.DataBaseHelper.GetDB(model.shopID.ToString()) : db;
            // With no ledgers there are no split databases to walk, so the base single-database
            // cancel decides the result.
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                return base.UpdateCancel(db, model);
            }
            List<string> orderList = new List<string>();
            orderList.Add(model.orderID);
            RaldalinMultiNewOrderSplitDal dal = new RaldalinMultiNewOrderSplitDal();
            //获取订单全部拆单
            List<RaldalinMultiNewOrderSplit> splitList = dal.GetList(db, model.shopID, orderList);
            // successCount counts the splits whose ledger cancel and split state update both
            // succeeded.
            int successCount = 0;
            foreach (RaldalinMultiNewOrderSplit split in splitList)
            {
                // Each split's dbInfoId selects its ledger connection from db, but the split state
                // is still written through the outer db.
                IDataBase innerDB = db.GetMultiDb(split.dbInfoId).DB;//内部订单账套数据库连接
                bool result = base.UpdateCancel(innerDB, model);//更新为作废状态
                // Because && short-circuits, the split state is written only after the ledger
                // cancel returned true.
                bool updateSpitResult = result && dal.UpdateState(db, model.orderID, model.shopID, EnumMultiBillSysncState.拆单作废);
                if (result && updateSpitResult)
                {
                    successCount++;
                }
            }
            // If no split succeeded, including when the split list is empty, false is returned and
            // the parent state is left unchanged.
            if (successCount < 1)
            {
                return false;
            }
            //全部子订单更新成功
            var state = successCount == splitList.Count ? EnumMultiBillSysncState.拆单作废 : EnumMultiBillSysncState.部分拆单成功;
            RaldalinMultiNewOrderDal newOrderDal = new RaldalinMultiNewOrderDal();
            return newOrderDal.UpdateState(db, model.orderID, model.shopID, state);
        }
        /// <summary>
        /// 多账套使用
        /// 根据订单Id与店铺Id获取新建订单未回传的记录数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override int GetUnCallBackCount(IDataBase db, int shopId)
        {
            db = db == null ? MyDBHelper.DataBaseHelper.GetDB(shopId.ToString()) : db;
            // The SQL checks whether RaldalinMultiNewOrder exists as a user table. If it does, it
            // counts that shop's rows in the two unsent split states; otherwise it counts
            // RaldalinNewOrder rows that are neither synced nor cancelled.
            string sql = string.Format(@"IF  EXISTS ( SELECT * FROM   sysobjects WHERE  id = OBJECT_ID('[RaldalinMultiNewOrder]') AND OBJECTPROPERTY(id, 'IsUserTable') = 1 ) 
	                select count(0) as num from RaldalinMultiNewOrder a
                                    where a.issync in ({0},{1}) and a.shopId ={2}
                else
	                select count(0) as num from RaldalinNewOrder a where  a.issync<>1 and a.isCancel<>1 and a.shopId ={3}",
            (int)EnumMultiBillSysncState.拆单成功未发送, (int)EnumMultiBillSysncState.拆单成功未处理, shopId, shopId);
            // GetInt32 reads the single count from whichever branch ran.
            return db.GetInt32(sql);
        }
    }
}
