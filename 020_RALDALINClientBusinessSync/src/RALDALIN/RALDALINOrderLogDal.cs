/*
 * Thin routing layer for order sync log records: every method picks the per-shop log backend from
 * FactoryQCTDB by shop id and forwards its arguments, returning whatever that backend returns.
 * Nothing is cached or shared between calls, so the shop id passed in (or read from the model)
 * alone decides which backend handles each call. The addLog overloads funnel into one full
 * overload, filling in a default status and a null ERP order id when the caller leaves them out.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// 同步订单日志
    /// </summary>
    public class RALDALINOrderLogDal
    {
        /// <summary>
        /// The backend is chosen from model.shopID, so the model must carry its shop id before Add
        /// is called.
        /// </summary>
        public int Add(IDataBase db, RALDALINOrderLog model)
        {
            return FactoryQCTDB.GetRALDALINOrderLogDal(model.shopID).Add(db, model);
        }

        public List<RALDALINOrderLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRALDALINOrderLogDal(shopId).GetSuccessList(db, shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
        }

        public List<RALDALINOrderLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetRALDALINOrderLogDal(shopId).GetFailList(db, shopId,param, pageSize, pageCurrent, out rowCount, out pageCount); ;
        }

        public bool DeleteFailLog(IDataBase db, int shopId, string orderId)
        {
            return FactoryQCTDB.GetRALDALINOrderLogDal(shopId).DeleteFailLog(db, shopId, orderId);
        }

        public bool DeleteLog(IDataBase db, int shopId, string orderId)
        {
            return FactoryQCTDB.GetRALDALINOrderLogDal(shopId).DeleteLog(db, shopId, orderId);
        }

        /// <summary>
        /// The shop id only selects the backend; the lookup itself is by log id alone.
        /// </summary>
        public RALDALINOrderLog GetModel(IDataBase db, int logId, int shopId)
        {
            return FactoryQCTDB.GetRALDALINOrderLogDal(shopId).GetModel(db, logId);
        }

        public RALDALINOrderLog GetModel(IDataBase db, string orderId, int shopId)
        {
            return FactoryQCTDB.GetRALDALINOrderLogDal(shopId).GetModel(db, orderId, shopId);
        }

        /// <summary>
        /// Unlike the other members, the shop id arrives as a string: null or empty throws a plain
        /// Exception, and a non-numeric value makes Convert.ToInt32 throw a FormatException; the
        /// original string is still passed on to the backend.
        /// </summary>
        public bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
        {
            if (!String.IsNullOrEmpty(shopId))
            {
                return FactoryQCTDB.GetRALDALINOrderLogDal(Convert.ToInt32(shopId)).UpdateState(db, logId, status, orderId, shopId);
            }
            else
            {
                throw new Exception("SHOPID IS NULL");
            }
           
        }

        public void UpdateSyncCount(IDataBase db, int id, int shopId)
        {
            FactoryQCTDB.GetRALDALINOrderLogDal(shopId).UpdateSyncCount(db, id);
        }

        public void UpdateDesc(IDataBase db, int id, string desc, int shopId)
        {
            FactoryQCTDB.GetRALDALINOrderLogDal(shopId).UpdateDesc(db, id, desc);
        }

        /// <summary>
        /// A failure log (status 2) without an ERP order id: the backend derives it from the order id and shop.
        /// </summary>
        public void addLog(int shopId, int JobbatchId, OrderIndexResult index, string desc)
        {
            // Status here is OrderLogStatus.Failed (2) with a null ERP order id; six arguments
            // bind to the full overload below, leaving db at null.
            addLog(shopId, JobbatchId, index, desc, OrderLogStatus.Failed, null);
        }

        /// <summary>
        /// Every addLog overload ends here; db defaults to null and is forwarded unchanged along
        /// with the status and ERP order id.
        /// </summary>
        public void addLog(int shopId, int JobbatchId, OrderIndexResult index, string desc, int status, string erpOrderId, IDataBase db = null)
        {
           FactoryQCTDB.GetRALDALINOrderLogDal(shopId).addLog(shopId, JobbatchId, index, desc, status, erpOrderId, db);
        }

        /// <summary>
        /// Without an ERP order id: the backend derives it from the order id and shop.
        /// </summary>
        public void addLog(int shopId, int JobbatchId, OrderIndexResult index, string desc, int status)
        {
            // Six arguments bind to the full overload, leaving db at its null default.
            addLog(shopId, JobbatchId, index, desc, status, null);
        }

        /// <summary>
        /// The addLog / UpdateState status values: 1 success, 2 failed, 3 repeat or exception.
        /// </summary>
        public static class OrderLogStatus
        {
            /// <summary>
            /// Plain int constants, so they can be passed straight into the int status parameters
            /// of addLog and UpdateState.
            /// </summary>
            public const int Sueccess = 1;
            public const int Failed = 2;
            public const int Repeat = 3;
        }
    }
}
