/*
 * Reads and writes RaldalinMultiDBInfo, the per-shop table of database connection settings, and
 * clears rows tied to one setting in three relation tables. Each method takes an IDataBase from
 * the caller, binds its values with AddInParam, and then runs one query or batch on that same
 * object. Saving splits a list by ID: records with no ID or an ID of 0 go into one multi-row
 * insert, and the rest go into a batch of per-row updates. Reads map the returned table into
 * RaldalinMultiDBInfo entities, and the paged list also reports row and page counts.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Holds no state of its own; all connection and parameter state lives in the IDataBase passed
    /// to each method.
    /// </summary>
    public class RaldalinMultiDBInfoDal
    {
        /// <summary>
        /// 根据ID查询一条记录  erp 数据库对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dbId"></param>
        /// <returns></returns>
        public virtual RaldalinMultiDBInfo GetRaldalinMultiDBInfo(IDataBase db, int dbId)
        {
            // dbId reaches the query only through the @dbId parameter bound on the next line, and
            // ToEntity maps the returned table to a single entity.
            string sql = "select * from RaldalinMultiDBInfo where id=@dbId ";
            db.AddInParam("dbId", dbId);
            return db.GetDataTable(sql).ToEntity<RaldalinMultiDBInfo>();
        }

        /// <summary>
        /// Because of top 1, only one row comes back when several rows share this shop, server and
        /// database name, and the database decides which one.
        /// </summary>
        public virtual RaldalinMultiDBInfo GetRaldalinMultiDBInfo(IDataBase db, int shopId, string dbServer, string dbName)
        {
            string sql = "select top 1 * from RaldalinMultiDBInfo where shopId=@shopId and dbServer=@dbServer and dbName=@dbName";
            db.AddInParam("shopId", shopId);
            db.AddInParam("dbServer", dbServer);
            db.AddInParam("dbName", dbName);
            return db.GetDataTable(sql).ToEntity<RaldalinMultiDBInfo>();
        }


        /// <summary>
        /// 分页查询查询数据库配置记录 erp数据库对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinMultiDBInfo>> GetRaldalinMultiDBInfoList(IDataBase db, BasePageRequest query)
        {
            // The shop query is wrapped as derived table y so that AddSelect can page over it.
            // Rows with IsMaster set sort ahead of the others, then rows sort by ID.
            string sql = "select * from RaldalinMultiDBInfo where shopId=@shopId ";
            db.AddInParam("shopId", query.shopId);
            db.AddSelect("(" + sql + ")y", "y.IsMaster desc,y.ID");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            // pageIndex and PageSize choose the slice that is read. rowCount and pageCount come
            // back through out parameters and are copied into the result.
            var re = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            var data = new PageResult<List<RaldalinMultiDBInfo>>
            {
                data = re.ToEntitiyList<RaldalinMultiDBInfo>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = query.pageSize
            };
            return data;
        }


        /// <summary>
        /// 保存
        /// </summary> 
        public bool SaveRaldalinMultiDBInfo(IDataBase db, RaldalinMultiDBInfo model)
        {
            // Wraps the model in a one-item list so that it goes through the same insert-or-update
            // split as a batch.
            return this.SaveRaldalinMultiDBInfo(db, new List<RaldalinMultiDBInfo>() { model });
        }

        /// <summary>
        /// 保存
        /// </summary> 
        public bool SaveRaldalinMultiDBInfo(IDataBase db, List<RaldalinMultiDBInfo> list)
        {
            // A null ID or an ID of 0 marks a new record. For example, IDs null, 0 and 7 send the
            // first two to the insert and the third to the update. The two filters are
            // complements, so each item lands in exactly one group. This method returns true
            // whatever the insert and update report.
            var addList = list.FindAll(i => !i.ID.HasValue || i.ID.Value == 0);
            this.InsertRaldalinMultiDBInfo(db, addList);
            var updateList = list.FindAll(i => i.ID.HasValue && i.ID.Value != 0);
            this.UpdateRaldalinMultiDBInfo(db, updateList);
            return true;
        }


        /// <summary>
        /// 批量新增
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        bool InsertRaldalinMultiDBInfo(IDataBase db, List<RaldalinMultiDBInfo> list)
        {
            // Returning early keeps an insert with no VALUES tuples from being executed.
            if (list == null || !list.Any())
                return false;
            string sql = @"insert into RaldalinMultiDBInfo(
                                [shopId],
                                [IsMaster],
                                [dbName],
                                [dbShowName],
                                [dbServer],
                                [dbType],
                                [port],
                                [dbUser],
                                [dbPsw],
                                [Remark]
                            ) values ";
            // Each model adds one VALUES tuple whose parameter names carry the row index. Two
            // models give (@shopId_0, ...),(@shopId_1, ...), and each placeholder is bound to its
            // own model's value.
            var sub = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                var model = list[i];
                var subSql = string.Format(@"(
                                @shopId_{0},
                                @IsMaster_{0},
                                @dbName_{0},
                                @dbShowName_{0},
                                @dbServer_{0},
                                @dbType_{0},
                                @port_{0},
                                @dbUser_{0},
                                @dbPsw_{0},
                                @Remark_{0}
                                )", i);
                sub.Add(subSql);
                db.AddInParam(string.Format("shopId_{0}", i), model.shopId);
                db.AddInParam(string.Format("IsMaster_{0}", i), model.IsMaster);
                db.AddInParam(string.Format("dbName_{0}", i), model.dbName);
                db.AddInParam(string.Format("dbShowName_{0}", i), model.dbShowName);
                db.AddInParam(string.Format("dbServer_{0}", i), model.dbServer);
                db.AddInParam(string.Format("dbType_{0}", i), model.dbType);
                db.AddInParam(string.Format("port_{0}", i), model.port);
                db.AddInParam(string.Format("dbUser_{0}", i), model.dbUser);
                db.AddInParam(string.Format("dbPsw_{0}", i), model.dbPsw);
                db.AddInParam(string.Format("Remark_{0}", i), model.Remark);
            }
            // Joining the tuples with commas makes one statement, so all rows are inserted by a
            // single ExecSQL call.
            sql += sub.ToJoinString(',');
            return db.ExecSQL(sql);
        }


        /// <summary>
        /// 批量修改
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        bool UpdateRaldalinMultiDBInfo(IDataBase db, List<RaldalinMultiDBInfo> list)
        {
            if (list == null || !list.Any())
                return false;
            var sub = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                var model = list[i];
                // A record without a real ID is skipped here. shopId appears only in the WHERE
                // clause, so a row is changed only when both its ID and its shop match, and it
                // never moves to another shop.
                if (model.ID.HasValue && model.ID.Value != 0)
                {
                    string subSql = string.Format(@"update RaldalinMultiDBInfo set 
                                    [IsMaster]=@IsMaster_{0},
                                    [dbName]=@dbName_{0},
                                    [dbShowName]=@dbShowName_{0},
                                    [dbServer]=@dbServer_{0},
                                    [dbType]=@dbType_{0},
                                    [port]=@port_{0},
                                    [dbUser]=@dbUser_{0},
                                    [dbPsw]=@dbPsw_{0},
                                    [Remark]=@Remark_{0},
                                    [updateTime]=@updateTime_{0}
                                where ID=@ID_{0} and shopId=@shopId_{0};", i);
                    sub.Add(subSql);
                    db.AddInParam(string.Format("ID_{0}", i), model.ID.Value);
                    db.AddInParam(string.Format("shopId_{0}", i), model.shopId);
                    db.AddInParam(string.Format("IsMaster_{0}", i), model.IsMaster);
                    db.AddInParam(string.Format("dbName_{0}", i), model.dbName);
                    db.AddInParam(string.Format("dbShowName_{0}", i), model.dbShowName);
                    db.AddInParam(string.Format("dbServer_{0}", i), model.dbServer);
                    db.AddInParam(string.Format("dbType_{0}", i), model.dbType);
                    db.AddInParam(string.Format("port_{0}", i), model.port);
                    db.AddInParam(string.Format("dbUser_{0}", i), model.dbUser);
                    db.AddInParam(string.Format("dbPsw_{0}", i), model.dbPsw);
                    db.AddInParam(string.Format("Remark_{0}", i), model.Remark);
                    // updateTime is set from the local clock as each statement is built, not taken
                    // from the model.
                    db.AddInParam(string.Format("updateTime_{0}", i), DateTime.Now);
                }
            }
            // All per-row updates are sent as one batch, so the return value is the result of a
            // single ExecSQL call.
            return db.ExecSQL(sub.ToJoinString(';'));
        }

        /// <summary>
        /// 获取未完结的单据长度
        /// </summary>
        /// <returns></returns>
        public virtual int GeUnSyncBillStateCount(IDataBase db, int shopId)
        {
            // Counts the shop's RaldalinMultiNewOrder rows whose isSync is one of four fixed
            // codes. shopId and the codes are formatted into the SQL text, not bound as
            // parameters.
            string sql = string.Format(@"select count(*) from RaldalinMultiNewOrder where shopId={0} 
            and isSync in ({1},
                    {2},
                    {3},
                    {4})", shopId, 10000011, 10000010,
                20000021, 30000031);
            return db.GetInt32(sql);
        }

        /// <summary>
        /// 删除数据库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public virtual bool DeleteRaldalinMultiDBInfo(IDataBase db, List<long> ids)
        {
            // The ids are joined with commas into the IN list, so [3, 8] gives "Id in (3,8)". No
            // shop condition is applied.
            string sql = "delete from RaldalinMultiDBInfo where Id in (" + ids.ToJoinString(',') + ")";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 清除所有绑定关系
        /// </summary>
        /// <returns></returns>
        public virtual bool ClearMultiDBData(IDataBase db, int shopId, int dbId)
        {
            // Deletes the product, customer and storage relation rows for one setting in a single
            // batch. Each delete filters on both dbInfoId and shopId, which is why the arguments
            // repeat the pair three times. The RaldalinMultiDBInfo row itself is kept.
            string sql = string.Format(@"
                        delete from RaldalinMultiProductRelations where dbInfoId={0}  and shopId={1};
                        delete from RaldalinMultiCustomerRelations where dbInfoId={2} and shopId={3};
                        delete from RaldalinMultiStorageRelations where dbInfoId={4}  and shopId={5};
                    ", dbId, shopId, dbId, shopId, dbId, shopId);
            return db.ExecSQL(sql);
        }
    }
}
