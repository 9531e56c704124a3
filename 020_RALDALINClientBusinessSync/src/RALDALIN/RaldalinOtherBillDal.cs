/*
 * Forwarding layer for "other bill" records: move, buy-return, utility, cash utility and payment
 * bills. Each method gets the shop's data-access object from FactoryQCTDB by int shop id and
 * passes the call through. The UpdateSyncMsg overload that takes a bill number is the only one
 * with logic of its own: it first resolves the record by shop, bill type and bill number, then
 * updates it by row id. The Add…Relation methods store a bill together with a sync status, a
 * message and an optional ERP bill number.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinOtherBillDal
    {
        /// <summary>
        /// 获取抓取成功单据列表
        /// </summary>
        /// <param name="db">数据库实例</param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="param">查询条件，如果单据类型为空则查所有</param>
        /// <param name="pageSize">每页显示数量</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="rowCount">总记录数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns></returns>
        public List<RaldalinOtherBill> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // rowCount and pageCount are filled by the data-access call. This method only routes
            // the call by shopId.
            return FactoryQCTDB.GetRaldalinOtherBillDal(shopId).GetSuccessList(db, shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取抓取失败单据列表
        /// </summary>
        /// <param name="db">数据库实例</param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="param">查询条件，如果单据类型为空则查所有</param>
        /// <param name="pageSize">每页显示数量</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="rowCount">总记录数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns></returns>
        public List<RaldalinOtherBill> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinOtherBillDal(shopId).GetFailList(db, shopId, param, pageSize, pageCurrent, out  rowCount, out  pageCount);
        }

        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="db"></param>
        /// <param name="logId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public RaldalinOtherBill GetModel(IDataBase db, int logId, int shopId)
        {
            // shopId only selects the data-access object; the lookup itself uses logId alone.
            return FactoryQCTDB.GetRaldalinOtherBillDal(shopId).GetModel(db,logId);
        }

        /// <summary>
        /// Looks up by business key (shop, bill type, order id) rather than by row id. Mind the
        /// parameter order, which differs from the other overload: (db, logId, shopId) there, (db,
        /// shopId, billType, orderId) here.
        /// </summary>
        public RaldalinOtherBill GetModel(IDataBase db, int shopId, EOtherBill billType, string orderId)
        {
            return FactoryQCTDB.GetRaldalinOtherBillDal(shopId).GetModel(db, shopId, billType, orderId);
        }

        /// <summary>
        /// id is the record's row id. shopId only picks the data-access object.
        /// </summary>
        public void UpdateSyncCount(IDataBase db, int id, int shopId)
        {
            FactoryQCTDB.GetRaldalinOtherBillDal(shopId).UpdateSyncCount(db, id);
        }

        /// <summary>
        /// The parameter order here is (shopId, id), the reverse of UpdateSyncCount's (id, shopId).
        /// Check call sites when changing either method.
        /// </summary>
        public void UpdateSyncMsg(IDataBase db, int shopId, int id, string msg)
        {
            FactoryQCTDB.GetRaldalinOtherBillDal(shopId).UpdateSyncMsg(db, id, msg);
        }

        public void UpdateSyncMsg(IDataBase db, int shopId,string billNo, EOtherBill billType, string msg)
        {
            var dal = FactoryQCTDB.GetRaldalinOtherBillDal(shopId);
            // billNo is passed as the orderId argument of the business-key lookup.
            var model = dal.GetModel(db, shopId, billType, billNo);
            // When there is no record, or its ID is 0 or less, the method returns quietly, so the
            // caller cannot tell that nothing was updated.
            if (model == null || model.ID <= 0)
            {
                return;
            }

            dal.UpdateSyncMsg(db, model.ID, msg);
        }

        /// <summary>
        /// ErpBillNo may be omitted, in which case an empty string is passed on.
        /// </summary>
        public bool AddMoveBillRelation(IDataBase db, int shopId, MoveBillIndexResult index, int syncStatus, string msg,string ErpBillNo="")
        {
            return FactoryQCTDB.GetRaldalinOtherBillDal(shopId).AddMoveBillRelation(db,shopId,index,syncStatus,msg, ErpBillNo);
        }

        public bool AddBuyReturnRelation(IDataBase db, int shopId, BuyReturnIndexResult index, int syncStatus, string msg, string ErpBillNo = "")
        {
            return FactoryQCTDB.GetRaldalinOtherBillDal(shopId).AddBuyReturnRelation(db, shopId, index, syncStatus, msg, ErpBillNo);
        }

        /// <summary>
        /// The utility and cash-utility methods take the same request type and differ only in which
        /// data-access method they call.
        /// </summary>
        public bool AddUtilityBillRelation(IDataBase db, int shopId, UtilityBillRequest index, int syncStatus, string msg, string ErpBillNo = "")
        {
            return FactoryQCTDB.GetRaldalinOtherBillDal(shopId).AddUtilityBillRelation(db, shopId, index, syncStatus, msg, ErpBillNo);
        }
        public bool AddCashUtilityBillRelation(IDataBase db, int shopId, UtilityBillRequest index, int syncStatus, string msg, string ErpBillNo = "")
        {
            return FactoryQCTDB.GetRaldalinOtherBillDal(shopId).AddCashUtilityBillRelation(db, shopId, index, syncStatus, msg, ErpBillNo);
        }

        /// <summary>
        /// Payment bills use PaymentBillListItemResult as the index, unlike the other relation
        /// methods.
        /// </summary>
        public bool AddPaymentBillRelation(IDataBase db, int shopId, PaymentBillListItemResult index, int syncStatus, string msg, string ErpBillNo = "")
        {
            return FactoryQCTDB.GetRaldalinOtherBillDal(shopId).AddPaymentBillRelation(db, shopId, index, syncStatus, msg, ErpBillNo);
        }
    }
}
