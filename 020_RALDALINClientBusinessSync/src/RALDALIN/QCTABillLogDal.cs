/*
 * Wraps bill-log storage for each shop: every method asks FactoryQCTDB for the log data-access
 * object that matches the given shop id and forwards the call to it. The class keeps no state of
 * its own, so calls can come in any order. The database handle is supplied by the caller and
 * passed through, which lets several calls share one connection or transaction. Beyond routing,
 * the class only checks the shop id in UpdateState, looks up a record before UpdateDesc by payment
 * number, and fills a default in the short addLog.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class QCTABillLogDal
    {
        public int Add(IDataBase db, QCTABillLog model)
        {
            return FactoryQCTDB.GetQCTABillLogDal(model.shopID).Add(db, model);
        }

        public List<QCTABillLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetQCTABillLogDal(shopId).GetSuccessList(db, shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
        }

        public List<QCTABillLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            return FactoryQCTDB.GetQCTABillLogDal(shopId).GetFailList(db, shopId, param, pageSize, pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// The shop id here only picks the backend; it is not passed on, so the lookup uses the log
        /// id alone. The string overload below passes both the order id and the shop id.
        /// </summary>
        public QCTABillLog GetModel(IDataBase db, int logId, int shopId)
        {
            return FactoryQCTDB.GetQCTABillLogDal(shopId).GetModel(db,logId);
        }

        public QCTABillLog GetModel(IDataBase db, string orderId,int shopId)
        {
            return FactoryQCTDB.GetQCTABillLogDal(shopId).GetModel(db, orderId, shopId);
        }

        public bool UpdateState(IDataBase db, int logId, int status, string erpPayNO, string shopId)
        {
            // The shop id comes in as a string. A null or empty value throws "SHOPID IS NULL". A
            // value that is not numeric makes Convert.ToInt32 throw a FormatException, and a value
            // outside the int range throws an OverflowException. If it converts, the original
            // string is still what the backend receives.
            if (!string.IsNullOrEmpty(shopId))
                return FactoryQCTDB.GetQCTABillLogDal(Convert.ToInt32(shopId)).UpdateState(db, logId, status, erpPayNO, shopId);
            else
                throw new Exception("SHOPID IS NULL");

        }
        public void UpdateSyncCount(IDataBase db, int id, int shopId)
        {
            FactoryQCTDB.GetQCTABillLogDal(shopId).UpdateSyncCount(db, id);
        }

        public void UpdateDesc(IDataBase db, int id, string desc, int shopId)
        {
            FactoryQCTDB.GetQCTABillLogDal(shopId).UpdateDesc(db, id, desc);
        }

        public void UpdateDesc(IDataBase db, int shopId, string payNo, string desc)
        {
            // Looks up the record by shop and payment number and then updates it, using the same
            // backend object for both steps so they reach the same store.
            var model = FactoryQCTDB.GetQCTABillLogDal(shopId);
            var Id = model.Exist(db, new QCTABillLog { shopID = shopId, payNo = payNo });
            // An Id of zero or less skips the update without any error, so the caller is not told
            // when the payment number has no log row.
            if (Id > 0)
            {
                model.UpdateDesc(db, Id, desc);
            }
        }


        /// <summary>
        /// The database handle is optional and defaults to null. It is passed through unchanged, so
        /// the backend decides how to treat a missing handle.
        /// </summary>
        public void addLog(int shopId, int JobbatchId, PayListItemResult index, String desc, int status, string erpPayNO, IDataBase db = null)
        {
            FactoryQCTDB.GetQCTABillLogDal(shopId).addLog(shopId, JobbatchId, index, desc, status, erpPayNO,db);
        }

        /// <summary>
        /// Without an ERP bill number: the backend derives it from the payment number.
        /// </summary>
        public void addLog(int shopId, int JobbatchId, PayListItemResult index, String desc, int status)
        {
            // Calls the full overload with an empty ERP pay number and leaves the database handle
            // at its default null.
            addLog(shopId, JobbatchId, index, desc, status, "");
        }
    }
}
