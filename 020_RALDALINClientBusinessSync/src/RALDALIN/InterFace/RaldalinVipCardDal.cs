/*
 * Stores links between ERP VIP cards and online shop customers in the RaldalinVipCardRelations
 * table. SaveVipCard splits a batch by Id. Rows with no Id or Id 0 go to InsertVipCard as one
 * multi-row insert, and the rest go to UpdateVipCard as a batch of update statements. Each write
 * binds values through AddInParam on the IDataBase it is given, adding the row index to every
 * parameter name so that many rows can share one command. The two deletes build their SQL as plain
 * text, either from an Id list or from a shop and sync state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Data access for the RaldalinVipCardRelations table. Every method runs against the IDataBase it
    /// is handed and adds its parameters to it, so callers own that connection and its parameter
    /// state.
    /// </summary>
    public class RaldalinVipCardDal
    {
        /// <summary>
        /// 保存电子卡数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual bool SaveVipCard(IDataBase db, RaldalinVipCardRelation model)
        {
            // Wraps the single record in a list, so one record takes the same insert-or-update
            // path as a batch.
            List<RaldalinVipCardRelation> list = new List<RaldalinVipCardRelation>() { model };
            return SaveVipCard(db, list);
        }

        /// <summary>
        /// 保存电子卡数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public virtual bool SaveVipCard(IDataBase db, List<RaldalinVipCardRelation> list)
        {
            // A null or zero Id marks a record that was never stored. The two filters are
            // complementary, so each record lands in exactly one list. The insert runs before the
            // update, and both run on the same db.
            var insert = list.FindAll(i => i.Id == null || i.Id.Value == 0);
            InsertVipCard(db, insert);

            var update = list.FindAll(i => i.Id != null && i.Id.Value != 0);
            UpdateVipCard(db, update);

            // The results of InsertVipCard and UpdateVipCard are not checked, so this returns true
            // whenever no exception escapes, even if both lists were empty.
            return true;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public virtual bool InsertVipCard(IDataBase db, List<RaldalinVipCardRelation> list)
        {
            // A null or empty batch returns false before any SQL text or parameter is produced, so
            // SaveVipCard can pass an empty list without side effects.
            if (list == null || !list.Any())
                return false;

            String sql = @"insert into RaldalinVipCardRelations(
                                [ShopId],
                                [ErpVipCardId],
                                [ErpVipCardNo],
                                [EcShopVipCardNo],
                                [EcShopLevelNo],
                                [EcShopLevelName],
                                [EcShopDiscountRate],
                                [EcShopCustomerId],
                                [EcShopCustomerName],
                                [EcShopRemark],
                                [SyncState],
                                [SyncCount],
                                [SyncMsg],
                                [RaldalinUpdateTime],
                                [RaldalinCreateTime]
                            ) values ";
            List<string> lstValues = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                RaldalinVipCardRelation crm = list[i];

                // Every placeholder in a tuple uses the same row index, which is why i is repeated
                // fifteen times. For i = 2 the tuple reads (@ShopId_2, @ErpVipCardId_2, ...,
                // @RaldalinCreateTime_2), matching the names bound below.
                string sqlValue = string.Format(@"(
                                @ShopId_{0},
                                @ErpVipCardId_{1},
                                @ErpVipCardNo_{2},
                                @EcShopVipCardNo_{3},
                                @EcShopLevelNo_{4},
                                @EcShopLevelName_{5},
                                @EcShopDiscountRate_{6},
                                @EcShopCustomerId_{7},
                                @EcShopCustomerName_{8},
                                @EcShopRemark_{9},
                                @SyncState_{10},
                                @SyncCount_{11},
                                @SyncMsg_{12},
                                @RaldalinUpdateTime_{13},
                                @RaldalinCreateTime_{14}
                                )", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                lstValues.Add(sqlValue);

                db.AddInParam(string.Format("ShopId_{0}", i), crm.ShopId);
                db.AddInParam(string.Format("ErpVipCardId_{0}", i), crm.ErpVipCardId);
                db.AddInParam(string.Format("ErpVipCardNo_{0}", i), crm.ErpVipCardNo);
                db.AddInParam(string.Format("EcShopVipCardNo_{0}", i), crm.EcShopVipCardNo);
                db.AddInParam(string.Format("EcShopLevelNo_{0}", i), crm.EcShopLevelNo);
                db.AddInParam(string.Format("EcShopLevelName_{0}", i), crm.EcShopLevelName);
                db.AddInParam(string.Format("EcShopDiscountRate_{0}", i), crm.EcShopDiscountRate);
                db.AddInParam(string.Format("EcShopCustomerId_{0}", i), crm.EcShopCustomerId);
                db.AddInParam(string.Format("EcShopCustomerName_{0}", i), crm.EcShopCustomerName);
                db.AddInParam(string.Format("EcShopRemark_{0}", i), crm.EcShopRemark);
                db.AddInParam(string.Format("SyncState_{0}", i), crm.SyncState);
                // A new row always starts with SyncCount 1, whatever the model holds. The update
                // path then raises this count by one in SQL.
                db.AddInParam(string.Format("SyncCount_{0}", i), 1);
                db.AddInParam(string.Format("SyncMsg_{0}", i), crm.SyncMsg);
                // Both timestamps come from the local clock at the time of the insert, not from
                // the model.
                db.AddInParam(string.Format("RaldalinUpdateTime_{0}", i), DateTime.Now);
                db.AddInParam(string.Format("RaldalinCreateTime_{0}", i), DateTime.Now);
            }

            // The tuples are joined with commas after "values", so a batch of three rows becomes
            // one insert statement that is executed once.
            sql += lstValues.ToJoinString(',');

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public virtual bool UpdateVipCard(IDataBase db, List<RaldalinVipCardRelation> list)
        {
            if (list == null || !list.Any())
                return false;

            List<string> lstValues = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                RaldalinVipCardRelation crm = list[i];
                // Records without a stored Id are skipped here as well. The index i still
                // advances, so the parameter suffixes can have gaps, for example _0 and _2 when
                // the middle record is new.
                if (crm.Id == null || crm.Id.Value == 0)
                    continue;

                // The row is matched on both Id and ShopId, so a record whose ShopId differs from
                // the stored row changes nothing. ShopId itself is never updated. SyncCount is
                // raised from the stored value rather than bound.
                string sql = string.Format(@"update RaldalinVipCardRelations set 
                                    [ErpVipCardId]=@ErpVipCardId_{0},
                                    [ErpVipCardNo]=@ErpVipCardNo_{1},
                                    [EcShopVipCardNo]=@EcShopVipCardNo_{2},
                                    [EcShopLevelNo]=@EcShopLevelNo_{3},
                                    [EcShopLevelName]=@EcShopLevelName_{4},
                                    [EcShopDiscountRate]=@EcShopDiscountRate_{5},
                                    [EcShopCustomerId]=@EcShopCustomerId_{6},
                                    [EcShopCustomerName]=@EcShopCustomerName_{7},
                                    [EcShopRemark]=@EcShopRemark_{8},
                                    [SyncState]=@SyncState_{9},
                                    [SyncCount]=[SyncCount]+1,
                                    [SyncMsg]=@SyncMsg_{10},
                                    [RaldalinUpdateTime]=@RaldalinUpdateTime_{11}
                                where Id=@Id_{12} and ShopId=@ShopId_{13};", i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                lstValues.Add(sql);

                db.AddInParam(string.Format("Id_{0}", i), crm.Id.Value);
                db.AddInParam(string.Format("ShopId_{0}", i), crm.ShopId);
                db.AddInParam(string.Format("ErpVipCardId_{0}", i), crm.ErpVipCardId);
                db.AddInParam(string.Format("ErpVipCardNo_{0}", i), crm.ErpVipCardNo);
                db.AddInParam(string.Format("EcShopVipCardNo_{0}", i), crm.EcShopVipCardNo);
                db.AddInParam(string.Format("EcShopLevelNo_{0}", i), crm.EcShopLevelNo);
                db.AddInParam(string.Format("EcShopLevelName_{0}", i), crm.EcShopLevelName);
                db.AddInParam(string.Format("EcShopDiscountRate_{0}", i), crm.EcShopDiscountRate);
                db.AddInParam(string.Format("EcShopCustomerId_{0}", i), crm.EcShopCustomerId);
                db.AddInParam(string.Format("EcShopCustomerName_{0}", i), crm.EcShopCustomerName);
                db.AddInParam(string.Format("EcShopRemark_{0}", i), crm.EcShopRemark);
                // SyncState is bound as its integer value, the same form the delete by state
                // writes into its SQL.
                db.AddInParam(string.Format("SyncState_{0}", i), (int)crm.SyncState);
                db.AddInParam(string.Format("SyncMsg_{0}", i), crm.SyncMsg);
                db.AddInParam(string.Format("RaldalinUpdateTime_{0}", i), DateTime.Now);
            }

            // All per-row update statements are joined into one text and sent in a single ExecSQL
            // call, together with every parameter added in the loop.
            return db.ExecSQL(lstValues.ToJoinString(';'));
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public virtual bool DeleteVipCard(IDataBase db, List<long> ids)
        {
            // The ids are written into the SQL text rather than bound, so this overload adds no
            // parameters to db. For ids [3, 7] the statement ends with "Id in (3,7)".
            String sql = "delete from RaldalinVipCardRelations where Id in (" + ids.ToJoinString(',') + ")";

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="syncState"></param>
        /// <returns></returns>
        public virtual bool DeleteVipCard(IDataBase db, int shopId, VipCardSyncState syncState)
        {
            // Removes every row of one shop that is in the given state. The enum is written as its
            // integer value, so shopId 5 with a state whose value is 1 gives "ShopId=5 and
            // SyncState=1".
            String sql = string.Format("delete from RaldalinVipCardRelations where ShopId={0} and SyncState={1}", shopId, (int)syncState);

            return db.ExecSQL(sql);
        }
    }
}
