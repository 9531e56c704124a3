/*
 * Routes payment-log work to the shop's RALDALINPaymentLogDal implementation, chosen through
 * FactoryQCTDB. The shop comes from the model's shopID, an int argument or a numeric string,
 * depending on the method. Most methods only forward the call. addLog builds a log record from a
 * downloaded payment item and can open its own database connection.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// Every call resolves a fresh implementation for the given shop, so callers need no setup and
    /// no instance state is kept.
    /// </summary>
    public class RALDALINPaymentLogDal
    {

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Add(IDataBase db, RALDALINPaymentLog model)
        {
            return FactoryQCTDB.GetRALDALINPaymentLogDal(model.shopID).Add(db, model);
        }

        /// <summary>
        /// 检查是否存在QCT订单已存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Exist(IDataBase db, RALDALINPaymentLog model)
        {
            return FactoryQCTDB.GetRALDALINPaymentLogDal(model.shopID).Exist(db, model);
        }

        /// <summary>
        ///  获取成功的列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public List<RALDALINPaymentLog> GetSuccessList(IDataBase db,int shopId, Dictionary<string,string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // rowCount and pageCount are filled by the implementation. This class only passes the
            // out parameters through.
            return FactoryQCTDB.GetRALDALINPaymentLogDal(shopId).GetSuccessList(db,shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
        }
        /// <summary>
        ///  获取失败的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public List<RALDALINPaymentLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRALDALINPaymentLogDal(shopId).GetFailList(db, shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// GetModel
        /// </summary>
        /// <param name="db"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public RALDALINPaymentLog GetModel(IDataBase db, int logId, int shopId)
        {
            // shopId only picks the implementation. The lookup itself receives just db and logId.
            return FactoryQCTDB.GetRALDALINPaymentLogDal(shopId).GetModel(db, logId);
        }

        /// <summary>
        /// 更新接收状态
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            // A null or empty shopId throws before any lookup. A non-numeric value makes
            // Convert.ToInt32 throw FormatException. The original string is still passed on to the
            // implementation.
            if (!string.IsNullOrEmpty(shopId))
            {
                return FactoryQCTDB.GetRALDALINPaymentLogDal(Convert.ToInt32(shopId)).UpdateState(db, logId, status, orderId, shopId);
            }
            else
            {
                throw new  Exception("shopId IS NULL ");
            }
        }

        /// <summary>
        /// UpdateSyncCount
        /// </summary>
        /// <param name="id"></param>
        /// <param name="shopId"></param>
        public void UpdateSyncCount(IDataBase db, int id, int shopId)
        {
            FactoryQCTDB.GetRALDALINPaymentLogDal(shopId).UpdateSyncCount(db,id);
        }

        /// <summary>
        /// UpdateDesc
        /// </summary>
        /// <param name="id"></param>
        /// <param name="desc"></param>
        /// <param name="shopId"></param>
        public void UpdateDesc(IDataBase db, int id, string desc, int shopId)
        {
            FactoryQCTDB.GetRALDALINPaymentLogDal(shopId).UpdateDesc(db, id, desc);
        }

        /// <summary>
        ///  写日志
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="index"></param>
        /// <param name="desc"></param>
        /// <param name="status"></param>
        /// <param name="erpOrderId"></param>
        /// <param name="db"></param>
        public void addLog(int shopId, int JobbatchId, PaymentsListItemResult index, string desc, int status,string erpOrderId, IDataBase db = null)
        {
            // With no connection supplied, one is opened from MyDBHelper for this shop. Both the
            // delete and the add below then use that same connection.
            if (db==null)
            db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // Resolved once and reused for deleteLog and Add, so both operations run on the same
            // implementation.
            InterFace.RALDALINPaymentLogDal _logDal = FactoryQCTDB.GetRALDALINPaymentLogDal(shopId);
            RALDALINPaymentLog _log = new RALDALINPaymentLog();
            _log.shopID = shopId;
            _log.payNo = index.payNo;
            _log.status = status;
            // The whole payment item is stored as JSON, so the log keeps the raw data next to
            // payNo.
            _log.content = index.GetJsonByObj();
            _log.desc = desc;
            // When erpOrderId is null or empty, ErpPayNO falls back to payNo. For example,
            // erpOrderId "" and payNo "P1" store ErpPayNO "P1", while erpOrderId "E9" stores "E9".
            if (string.IsNullOrEmpty(erpOrderId))
            {
                _log.ErpPayNO = index.payNo;
            }
            else
            {
                _log.ErpPayNO = erpOrderId;
            }
            _log.JobbatchId = JobbatchId;
            // Only for status 1, deleteLog is called with the new record before Add runs. Which
            // rows it removes is decided by the implementation. For other statuses the record is
            // just added.
            if (_log.status == 1)
            {
                _logDal.deleteLog(db, _log);
            }
            _logDal.Add(db, _log);
        }
    }
}
