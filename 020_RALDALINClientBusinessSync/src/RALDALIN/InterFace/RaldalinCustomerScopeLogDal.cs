/*
 * Stores one customer product-scope log row per shop and ERP customer id, holding the scope info,
 * sync state and error message. SaveCustomerScopeLog is the upsert entry point: it looks up the
 * row id with GetIdByErpCustomerId, then calls UpdateCustomerScopeLog or InsertCustomerScopeLog
 * and writes the resulting id back onto the model. DeleteCustomerScopeLog clears a shop's rows,
 * optionally only those in one sync state.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 客户商品范围设置日志DAL
    /// </summary>
    public abstract class RaldalinCustomerScopeLogDal
    {
        /// <summary>
        /// 根据Id更新，没有则新增
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual bool SaveCustomerScopeLog(IDataBase db, RaldalinCustomerScopeLog model)
        {
            // A null model or a blank ErpCustomerId returns false before any query, since the
            // customer id is part of the lookup key.
            if (model == null || string.IsNullOrWhiteSpace(model.ErpCustomerId))
            {
                return false;
            }
            // model.Id is overwritten with the looked-up id, so any id the caller set is ignored.
            // Only a value above zero counts as an existing row.
            model.Id = GetIdByErpCustomerId(db, model.ShopId, model.ErpCustomerId);
            if (model.Id > 0)
            {
                //存在
                UpdateCustomerScopeLog(db, model);
            }
            else
            {
                //不存在
                model.Id = InsertCustomerScopeLog(db, model);
            }
            // True is returned once either branch has run; the update's bool and the inserted id
            // are not checked here.
            return true;
        }

        /// <summary>
        /// 根据ErpId得到Id
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="erpProductId"></param>
        /// <returns></returns>
        public virtual int GetIdByErpCustomerId(IDataBase db, int shopId, string erpProductId)
        {
            // Although the parameter is named erpProductId, it is compared with ErpCustomerId, and
            // together with ShopId it identifies the row.
            string sql = "select Id from RaldalinCustomerScopeLog where ShopId=@QueryShopId and ErpCustomerId=@QueryErpCustomerId;";
            db.AddInParam("QueryShopId", shopId);
            db.AddInParam("QueryErpCustomerId", erpProductId);
            return db.GetInt32(sql);
        }

        /// <summary>
        /// 插入客户商品范围设置日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual int InsertCustomerScopeLog(IDataBase db, RaldalinCustomerScopeLog model)
        {
            // The trailing select @@IDENTITY returns the identity generated by this insert, which
            // GetInt32 reads as the method's result.
            var sql = @"INSERT INTO [RaldalinCustomerScopeLog]
                               ([ShopId]
                               ,[ErpCustomerId]
                               ,[ErpCustomerNo]
                               ,[ErpCustomerName]
                               ,[ScopeInfo]
                               ,[SyncState]
                               ,[ErrorMsg]
                               ,[CreateTime]
                               ,[UpdateTime]
                        ) VALUES (
                                @ShopId
                               ,@ErpCustomerId
                               ,@ErpCustomerNo
                               ,@ErpCustomerName
                               ,@ScopeInfo
                               ,@SyncState
                               ,@ErrorMsg
                               ,@CreateTime
                               ,@UpdateTime
                               );select @@IDENTITY";
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("ErpCustomerId", model.ErpCustomerId);
            db.AddInParam("ErpCustomerNo", model.ErpCustomerNo);
            db.AddInParam("ErpCustomerName", model.ErpCustomerName);
            db.AddInParam("ScopeInfo", model.ScopeInfo);
            db.AddInParam("SyncState", model.SyncState);
            db.AddInParam("ErrorMsg", model.ErrorMsg);
            // CreateTime and UpdateTime are both set to DateTime.Now, so a new row starts with
            // both at the insert time.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            return db.GetInt32(sql);
        }

        /// <summary>
        /// 更新客户商品范围设置日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual bool UpdateCustomerScopeLog(IDataBase db, RaldalinCustomerScopeLog model)
        {
            var sql = @"UPDATE [RaldalinCustomerScopeLog]
                           SET [ShopId] = @ShopId
                              ,[ErpCustomerId] = @ErpCustomerId
                              ,[ErpCustomerNo] = @ErpCustomerNo
                              ,[ErpCustomerName] = @ErpCustomerName
                              ,[ScopeInfo] = @ScopeInfo
                              ,[SyncState] = @SyncState
                              ,[ErrorMsg] = @ErrorMsg
                              ,[UpdateTime] = @UpdateTime
                           WHERE Id=@Id;";

            // The row is found by Id alone. ShopId and ErpCustomerId are rewritten from the model,
            // and CreateTime is left unchanged.
            db.AddInParam("Id", model.Id);
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("ErpCustomerId", model.ErpCustomerId);
            db.AddInParam("ErpCustomerNo", model.ErpCustomerNo);
            db.AddInParam("ErpCustomerName", model.ErpCustomerName);
            db.AddInParam("ScopeInfo", model.ScopeInfo);
            db.AddInParam("SyncState", model.SyncState);
            db.AddInParam("ErrorMsg", model.ErrorMsg);
            db.AddInParam("UpdateTime", DateTime.Now);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="syncState"></param>
        /// <returns></returns>
        public virtual bool DeleteCustomerScopeLog(IDataBase db, int shopId, int? syncState)
        {
            string sql = "delete from RaldalinCustomerScopeLog where ShopId=@ShopId";
            db.AddInParam("ShopId", shopId);
            // A null syncState deletes every row of the shop. A value such as 2 appends 'and
            // SyncState=@SyncState', so only that shop's rows in state 2 are removed.
            if (syncState != null)
            {
                sql += " and SyncState=@SyncState";
                db.AddInParam("SyncState", syncState.Value);
            }
            return db.ExecSQL(sql);
        }
    }
}
