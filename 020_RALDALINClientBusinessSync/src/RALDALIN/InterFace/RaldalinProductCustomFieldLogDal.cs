/*
 * Stores one log row per shop and ERP product id, recording the product's custom fields, sync
 * state and error message, and deletes a shop's rows with an optional sync-state filter.
 * SaveProductCustomFieldLog first calls GetIdByErpProductId, then either
 * UpdateProductCustomFieldLog with the found Id or InsertProductCustomFieldLog, and writes the
 * resulting Id back onto the model. Each method binds its values as named parameters on the passed
 * IDataBase just before running its SQL, so the calls share that object's parameter state and run
 * one after another on it. Every method is virtual, so a derived class can override any single
 * step.
 */
using System;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract class RaldalinProductCustomFieldLogDal
    {
        #region Save

        /// <summary>
        /// 保存日志（如果已存在记录则更新，否则插入新记录)
        /// </summary>
        public virtual bool SaveProductCustomFieldLog(IDataBase db, RaldalinProductCustomFieldLog model)
        {
            // A null model or a blank ErpProductId returns false before any database call, because
            // the lookup below needs that id.
            if (model == null || string.IsNullOrWhiteSpace(model.ErpProductId))
            {
                return false;
            }
            // The lookup key is ShopId plus ErpProductId, so the same ERP id under two shops gives
            // two separate rows.
            RaldalinProductCustomFieldLog logModel = GetIdByErpProductId(db, model.ShopId, model.ErpProductId);
            if (logModel != null && logModel.Id > 0)
            {
                // Copying the stored Id onto the model gives the UPDATE its WHERE key and leaves
                // the caller's model holding the row's Id.
                model.Id = logModel.Id;

                UpdateProductCustomFieldLog(db, model);
            }
            else
            {
                // On insert, the identity value returned by the INSERT batch becomes model.Id.
                model.Id = InsertProductCustomFieldLog(db, model);
            }
            // Returns true whenever the guard passed; the bool from the update call is not used
            // here.
            return true;
        }

        public virtual RaldalinProductCustomFieldLog GetIdByErpProductId(IDataBase db, int shopId, string erpProductId)
        {
            // top 1 yields at most one row even if several share the key; Save treats a null
            // result or an Id of 0 or less as no existing row.
            String sql = @"select top 1 * from RaldalinProductCustomFieldLog where ShopId=@ShopId and ErpProductId=@ErpProductId;";
            db.AddInParam("ShopId", shopId);
            db.AddInParam("ErpProductId", erpProductId);
            return db.GetEntity<RaldalinProductCustomFieldLog>(sql);
        }

        public virtual int InsertProductCustomFieldLog(IDataBase db, RaldalinProductCustomFieldLog model)
        {
            // The trailing select @@IDENTITY makes the new row's identity the batch's scalar
            // result, which GetInt32 reads.
            String sql = @"INSERT INTO [RaldalinProductCustomFieldLog]
                               ([ShopId]
                               ,[ErpProductId]
                               ,[ErpProductNo]
                               ,[ErpProductName]
                               ,[CustomFields]
                               ,[SyncState]
                               ,[ErrorMsg]
                               ,[CreateTime]
                               ,[UpdateTime]
                        ) VALUES (
                                @ShopId
                               ,@ErpProductId
                               ,@ErpProductNo
                               ,@ErpProductName
                               ,@CustomFields
                               ,@SyncState
                               ,@ErrorMsg
                               ,@CreateTime
                               ,@UpdateTime
                               );select @@IDENTITY";
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("ErpProductId", model.ErpProductId);
            db.AddInParam("ErpProductNo", model.ErpProductNo);
            db.AddInParam("ErpProductName", model.ErpProductName);
            db.AddInParam("CustomFields", model.CustomFields);
            db.AddInParam("SyncState", model.SyncState);
            db.AddInParam("ErrorMsg", model.ErrorMsg);
            // CreateTime and UpdateTime are both taken from the local clock at insert time.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            return db.GetInt32(sql);
        }

        public virtual bool UpdateProductCustomFieldLog(IDataBase db, RaldalinProductCustomFieldLog model)
        {
            // CreateTime is not in the SET list, so an update keeps the original creation time and
            // only UpdateTime is refreshed; ShopId and ErpProductId are written back with the
            // values used to find the row.
            String sql = @"UPDATE [RaldalinProductCustomFieldLog]
                           SET [ShopId] = @ShopId
                              ,[ErpProductId] = @ErpProductId
                              ,[ErpProductNo] = @ErpProductNo
                              ,[ErpProductName] = @ErpProductName
                              ,[CustomFields] = @CustomFields
                              ,[SyncState] = @SyncState
                              ,[ErrorMsg] = @ErrorMsg
                              ,[UpdateTime] = @UpdateTime
                           WHERE Id=@Id;";
            db.AddInParam("Id", model.Id);
            db.AddInParam("ShopId", model.ShopId);
            db.AddInParam("ErpProductId", model.ErpProductId);
            db.AddInParam("ErpProductNo", model.ErpProductNo);
            db.AddInParam("ErpProductName", model.ErpProductName);
            db.AddInParam("CustomFields", model.CustomFields);
            db.AddInParam("SyncState", model.SyncState);
            db.AddInParam("ErrorMsg", model.ErrorMsg);
            db.AddInParam("UpdateTime", DateTime.Now);
            return db.ExecSQL(sql);
        }
        #endregion

        #region Delete

        /// <summary>
        /// 删除日志
        /// </summary>
        /// <param name="syncState">指定时只删除该同步状态的日志</param>
        public virtual bool DeleteProductCustomFieldLog(IDataBase db, int shopId, int? syncState)
        {
            String sql = "delete from RaldalinProductCustomFieldLog where ShopId=@ShopId";
            db.AddInParam("ShopId", shopId);

            // With syncState null every log row of the shop is deleted; with a value, e.g. 2, only
            // that shop's rows with SyncState=2 are deleted.
            if (syncState != null)
            {
                sql += " and SyncState=@SyncState";
                db.AddInParam("SyncState", syncState.Value);
            }

            return db.ExecSQL(sql);
        }
        #endregion
    }
}
