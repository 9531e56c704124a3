/*
 * Records how each attempt to import a buy order turned out, per shop. Every method asks
 * FactoryQCTDB for the data-access object for the shop id and forwards the call with the caller's
 * database handle. The addLog overloads build one log row from a BuyIndexResult. The shorter
 * overloads fill in a null ERP order id and then the ImportFailed status before calling the full
 * form. A status of 1 makes deleteLog run with the new model before Add, on the same database
 * handle.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RALDALINBuyLogDal
    {
        /// <summary>
        /// 添加订单
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public int Add(IDataBase db, RALDALINBuyLog model)
        {
            // The implementation is chosen from model.shopID, so that field must be set before
            // calling.
            return FactoryQCTDB.GetRALDALINBuyLogDal(model.shopID).Add(db, model);
        }

        /// <summary>
        /// 检查是否存在成功导单记录返回 0 没记录  其他：id
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public int Exist(IDataBase db, RALDALINBuyLog model)
        {
            // Returns 0 when no successful import log exists, otherwise that log's id; the check
            // is done by the shop's implementation.
            return FactoryQCTDB.GetRALDALINBuyLogDal(model.shopID).Exist(db, model);
        }

        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public List<RALDALINBuyLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // rowCount and pageCount are filled by the shop's implementation and passed straight
            // back.
            return FactoryQCTDB.GetRALDALINBuyLogDal(shopId).GetSuccessList(db, shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public List<RALDALINBuyLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRALDALINBuyLogDal(shopId).GetFailList(db, shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
        }
        /// <summary>
        /// 查询订单列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public RALDALINBuyLog GetModel(IDataBase db, int logId, int shopId)
        {
            // shopId only chooses the implementation; the lookup itself uses logId alone.
            return FactoryQCTDB.GetRALDALINBuyLogDal(shopId).GetModel(db, logId);
        }

        /// <summary>
        /// shopId arrives as text here, unlike the other methods; it is converted to int to choose
        /// the implementation and is also passed on as the original string.
        /// </summary>
        public bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            if (!string.IsNullOrEmpty(shopId))
            {
                // Convert.ToInt32 throws FormatException on non-numeric text and OverflowException
                // outside the Int32 range, so "12a" fails before any database call.
                return FactoryQCTDB.GetRALDALINBuyLogDal(Convert.ToInt32(shopId)).UpdateState(db, logId, status, orderId, shopId);
            }
            else
            {
                // A null or empty shopId throws a plain Exception instead of returning false, so
                // callers must catch it.
                throw new Exception("shopId IS NULL ");
            }
        }

        public void UpdateSyncCount(IDataBase db, int id, int shopId)
        {
            FactoryQCTDB.GetRALDALINBuyLogDal(shopId).UpdateSyncCount(db, id);
        }


        public void UpdateDesc(IDataBase db, int id, string desc, int shopId)
        {
            FactoryQCTDB.GetRALDALINBuyLogDal(shopId).UpdateDesc(db, id, desc);
        }

        /// <summary>
        /// Builds one log row from an imported buy index and stores it; when db is omitted, a
        /// database is opened from the shop id.
        /// </summary>
        public void addLog(
            int shopId,
            int JobbatchId,
            BuyIndexResult index,
            string desc,
            int status,
            string erpOrderId,
            IDataBase db = null
            )
        {
            // GetDB takes the shop id as text, so shop 17 is passed as "17".
            if (db == null) db = DataBaseHelper.GetDB(shopId.ToString());
            var dal = FactoryQCTDB.GetRALDALINBuyLogDal(shopId);
            RALDALINBuyLog model = new RALDALINBuyLog();
            model.shopID = shopId;
            model.OrderId = index.buyID;
            model.status = status;
            // The whole index is stored as JSON in content.
            model.content = index.GetJsonByObj();
            model.desc = desc;
            // With no ERP order id given, OrderImportUtil.getBuyNumber derives one from the buy id
            // and shop id; any non-empty value is stored as given.
            if (String.IsNullOrEmpty(erpOrderId))
            {
                model.ErpOrderId = OrderImportUtil.getBuyNumber(index.buyID, shopId);
            }
            else
            {
                model.ErpOrderId = erpOrderId;
            }

            model.JobbatchId = JobbatchId;

            // Only status 1 calls deleteLog before the insert; any other status adds a row without
            // deleting anything.
            if (model.status == 1)
            {
                dal.deleteLog(db, model);
            }

            dal.Add(db, model);
        }

        /// <summary>
        /// Log without an ERP order id (the buy number is then derived from the buy id), on a
        /// database opened from the shop id.
        /// </summary>
        public void addLog(int shopId, int JobbatchId, BuyIndexResult index, string desc, int status)
        {
            addLog(shopId, JobbatchId, index, desc, status, null);
        }

        /// <summary>
        /// A failed import's log (status ImportFailed), without an ERP order id.
        /// </summary>
        public void addLog(int shopId, int JobbatchId, BuyIndexResult index, string desc)
        {
            addLog(shopId, JobbatchId, index, desc, (int)RALDALINBuyLog.LogState.ImportFailed);
        }
    }
}
