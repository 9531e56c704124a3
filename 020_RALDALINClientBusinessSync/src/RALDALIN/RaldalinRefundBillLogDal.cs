/*
 * Reads and writes refund bill log records per shop through the data-access object from
 * FactoryQCTDB. It covers adding logs, paged success and fail lists, lookups by log id or order
 * id, and updates of state, sync count and description. Most methods pass straight through.
 * UpdateState takes the shop id as a string and converts it first. The UpdateDesc overload that
 * takes a pay number finds the log id through Exist before updating.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinRefundBillLogDal
    {
        public int Add(IDataBase db, RaldalinRefundBillLog model)
        {
            // The shop comes from model.ShopId, so model must be non-null.
            return FactoryQCTDB.GetRaldalinRefundBillLogDal(model.ShopId).Add(db, model);
        }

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
        public List<RaldalinRefundBillLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // rowCount and pageCount are filled by the data-access call, and shopId is also used
            // for routing.
            return FactoryQCTDB.GetRaldalinRefundBillLogDal(shopId).GetSuccessList(db, shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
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
        public List<RaldalinRefundBillLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRaldalinRefundBillLogDal(shopId).GetFailList(db, shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="db"></param>
        /// <param name="logId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public RaldalinRefundBillLog GetModel(IDataBase db, int logId, int shopId)
        {
            // shopId only picks the data-access object; the lookup uses logId alone.
            return FactoryQCTDB.GetRaldalinRefundBillLogDal(shopId).GetModel(db,logId);
        }
        /// <summary>
        /// Overloads are chosen by the second argument's type: an int logId selects the other
        /// overload, a string orderId selects this one.
        /// </summary>
        public RaldalinRefundBillLog GetModel(IDataBase db, string orderId,int shopId)
        {
            return FactoryQCTDB.GetRaldalinRefundBillLogDal(shopId).GetModel(db, orderId, shopId);
        }
        /// <summary>
        /// shopId is a string here, unlike the other methods in this class.
        /// </summary>
        public bool UpdateState(IDataBase db, int logId, int status, string erpPayNO, string shopId)
        {
            // A null or empty shopId throws Exception("SHOPID IS NULL"). A non-numeric value makes
            // Convert.ToInt32 throw FormatException. For example, "12" routes to shop 12, and the
            // original string is still passed on.
            if (string.IsNullOrEmpty(shopId) == false)
            {
                return FactoryQCTDB.GetRaldalinRefundBillLogDal(Convert.ToInt32(shopId)).UpdateState(db, logId, status, erpPayNO, shopId);
            }
            throw new Exception("SHOPID IS NULL");
        }

        public void UpdateSyncCount(IDataBase db, int id, int shopId)
        {
            FactoryQCTDB.GetRaldalinRefundBillLogDal(shopId).UpdateSyncCount(db, id);
        }

        public void UpdateDesc(IDataBase db, int id, string desc,int shopId)
        {
            FactoryQCTDB.GetRaldalinRefundBillLogDal(shopId).UpdateDesc(db, id, desc);
        }

        /// <summary>
        /// The parameter order is (db, shopId, payNo, desc), unlike the other overload's (db, id,
        /// desc, shopId).
        /// </summary>
        public void UpdateDesc(IDataBase db,int shopId, string payNo ,string desc)
        {
            var dal = FactoryQCTDB.GetRaldalinRefundBillLogDal(shopId);
            // Exist receives a probe record with only ShopId and RefundNo set, so payNo is matched
            // as the refund number.
            var id = dal.Exist(db, new RaldalinRefundBillLog() { ShopId = shopId, RefundNo = payNo });
            // An id of 0 or less means no update, and no error is raised.
            if (id > 0)
            {
                dal.UpdateDesc(db, id,desc);
            }
        }

        /// <summary>
        /// db is optional and comes last. Its default of null is passed on unchanged.
        /// </summary>
        public void addLog(int shopId, int JobbatchId, RefundOrderIndex index, string desc, int status, string erpPayNO, IDataBase db = null)
        {
            FactoryQCTDB.GetRaldalinRefundBillLogDal(shopId).addLog(shopId, JobbatchId, index, desc, status, erpPayNO, db);
        }
    }
}
