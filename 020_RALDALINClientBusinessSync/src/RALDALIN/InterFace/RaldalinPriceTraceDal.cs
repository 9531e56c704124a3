/*
 * Stores price-change trace rows in RaldalinPriceTrace and maintains the related price and
 * customer-selection tables, using an IDataBase handle passed into every method. FZAdd and Add are
 * upserts: each runs an existence check and then an update or an insert inside one transaction,
 * and on any exception rolls back and returns false. The check and update methods use that
 * transaction but never open one of their own. GetList builds a paged query joined to the product
 * and customer relation tables, and GetListWhere adds optional filters to it. The other methods
 * delete rows per shop, maintain the list of selected customers, read the latest trace time, and
 * reduce an incoming list to the entries whose price differs from the stored one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Abstract, with only virtual members, so a subclass supplies the instance and can replace any
    /// query. Each method registers its parameters on db through AddInParam before calling ExecSQL,
    /// GetInt32 or a paging call, so the parameter names it adds must match the names in its SQL.
    /// </summary>
    public abstract class RaldalinPriceTraceDal
    {
        #region 增加飞制售价
        /// <summary>
        /// Upsert keyed on product, customer type, shop, SKU and unit. A new row starts with
        /// SyncQty 1 and leaves DisCount and StypeId unset. CreateTime comes from
        /// TimeHelper.MilliTimeStamp, while UpdateTime is copied from the model. The transaction is
        /// committed even when the update or insert returns false.
        /// </summary>
        public virtual bool FZAdd(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            try
            {
                // The transaction opens before the check, so the existence test and the write that
                // follows run in the same transaction.
                db.BeginTransaction();
                // FZCheck looks for a row matching ErpProductID, ErpBtypeId, shopID, SkuId and
                // ErpUnitid. FZUpdate matches on the same key.
                if (this.FZCheck(db, shopID, model))//存在时即更新
                {
                    bool i = this.FZUpdate(db, shopID, model);
                    db.CommitTransaction();
                    return i;
                }

                string insertSql = @"
               insert into RaldalinPriceTrace(
               ErpProductID,ErpBtypeId,ErpBtypeName,ErpProductName,SkuId,ProductID,storeId,storeName,SyncQty,Price,ShopID,CreateTime,UpdateTime,ErpUnitid,ErpUnit)
                values(@ErpProductID,@ErpBtypeId,@ErpBtypeName,@ErpProductName,@SkuId,@ProductID,@storeId,@storeName,@SyncQty,@Price,@ShopID,@CreateTime,@UpdateTime,@ErpUnitid,@ErpUnit);";
                db.AddInParam("ErpProductID", model.ErpProductID);
                db.AddInParam("ErpBtypeId", model.ErpBtypeId);
                db.AddInParam("ErpBtypeName", model.ErpBtypeName);
                db.AddInParam("ErpProductName", model.ErpProductName);
                db.AddInParam("SkuId", model.SkuId);
                db.AddInParam("ProductID", model.ProductID);
                db.AddInParam("storeId", model.storeId);
                db.AddInParam("storeName", model.storeName);
                // A fresh row starts its sync counter at 1, and FZUpdate and Update add 1 to it on
                // each later write to that row.
                db.AddInParam("SyncQty", 1);
                db.AddInParam("Price", model.Price);
                db.AddInParam("ShopID", shopID);
                db.AddInParam("CreateTime", TimeHelper.MilliTimeStamp());
                db.AddInParam("UpdateTime", model.UpdateTime);
                db.AddInParam("ErpUnitid", model.ErpUnitId);//单位ID
                db.AddInParam("ErpUnit", model.ErpUnit);
                var result = db.ExecSQL(insertSql);
                db.CommitTransaction();
                return result;
            }
            catch
            {
                // Any exception from the check, the update or the insert lands here. The rollback
                // undoes the partial work, and the caller sees only false, never the exception.
                db.RollbackTransaction();
                return false;
            }
        }
        #endregion

        #region 增加修改飞制售价
        /// <summary>
        /// Same upsert flow as FZAdd. The insert here also stores DisCount and StypeId, and an
        /// existing row goes through Update, which rewrites those columns together with SkuId,
        /// ProductID, ErpUnitid and ErpUnit.
        /// </summary>
        public virtual bool Add(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            try
            {
                db.BeginTransaction();
                // Check matches on ErpProductID, SkuId, ErpBtypeId, shopID and ErpUnitid, the same
                // key as Update's where clause.
                if (this.Check(db, shopID, model))//存在时即更新
                {
                    bool i = this.Update(db, shopID, model);
                    db.CommitTransaction();
                    return i;
                }

                string insertSql = @"
               insert into RaldalinPriceTrace(
               ErpProductID,ErpBtypeId,ErpBtypeName,ErpProductName,SkuId,ProductID,storeId,storeName,SyncQty,Price,ShopID,CreateTime,UpdateTime,ErpUnitid,ErpUnit,DisCount,StypeId)
                values(@ErpProductID,@ErpBtypeId,@ErpBtypeName,@ErpProductName,@SkuId,@ProductID,@storeId,@storeName,@SyncQty,@Price,@ShopID,@CreateTime,@UpdateTime,@ErpUnitid,@ErpUnit,@DisCount,@StypeId);";
                db.AddInParam("ErpProductID", model.ErpProductID);
                db.AddInParam("ErpBtypeId", model.ErpBtypeId);
                db.AddInParam("ErpBtypeName", model.ErpBtypeName);
                db.AddInParam("ErpProductName", model.ErpProductName);
                db.AddInParam("SkuId", model.SkuId);
                db.AddInParam("ProductID", model.ProductID);
                db.AddInParam("storeId", model.storeId);
                db.AddInParam("storeName", model.storeName);
                db.AddInParam("SyncQty", 1);
                db.AddInParam("Price", model.Price);
                db.AddInParam("ShopID", shopID);
                db.AddInParam("CreateTime", TimeHelper.MilliTimeStamp());
                db.AddInParam("UpdateTime", model.UpdateTime);
                db.AddInParam("ErpUnitid", model.ErpUnitId);
                db.AddInParam("ErpUnit", model.ErpUnit);
                db.AddInParam("DisCount", model.DisCount);
                db.AddInParam("StypeId", model.StypeId);
                var result = db.ExecSQL(insertSql);
                db.CommitTransaction();
                return result;
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }
        }
        #endregion

        #region 修改飞制售价
        /// <summary>
        /// Runs inside whatever transaction the caller has open; Add calls it only after Check has
        /// found a row. SyncQty is raised in SQL, so each call adds one to it: 1 after the insert,
        /// 3 after two updates. If no row matches the where clause, nothing changes.
        /// </summary>
        public virtual bool Update(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            string updateSql = @"
               update  RaldalinPriceTrace set
               ErpProductID=@ErpProductID,ErpBtypeId=@ErpBtypeId,ErpBtypeName=@ErpBtypeName,
               ErpProductName=@ErpProductName,
               SyncQty=SyncQty+1,Price=@Price,
               UpdateTime=@UpdateTime,
               CreateTime=@CreateTime,
               storeId=@storeId,
                SkuId=@SkuId,
                ProductID=@ProductID,
              ErpUnitid=@ErpUnitid,ErpUnit=@ErpUnit,DisCount=@DisCount,StypeId=@StypeId
               where  ErpProductID=@ErpProductID and ErpBtypeId=@ErpBtypeId and shopID=@shopID and ErpUnitid=@ErpUnitid and SkuId=@SkuId; ";
            db.AddInParam("ErpProductID", model.ErpProductID);
            db.AddInParam("ErpBtypeId", model.ErpBtypeId);
            db.AddInParam("ErpBtypeName", model.ErpBtypeName);
            db.AddInParam("ErpProductName", model.ErpProductName);
            db.AddInParam("SkuId", model.SkuId);
            db.AddInParam("ProductID", model.ProductID);
            db.AddInParam("storeId", model.storeId);
            db.AddInParam("storeName", model.storeName);
            db.AddInParam("Price", model.Price);
            db.AddInParam("ShopID", shopID);
            db.AddInParam("UpdateTime", model.UpdateTime);
            // CreateTime is stamped again on every update, so after an update it holds the time of
            // the latest write, not of the insert.
            db.AddInParam("CreateTime", TimeHelper.MilliTimeStamp());
            db.AddInParam("ErpUnitid", model.ErpUnitId);
            db.AddInParam("ErpUnit", model.ErpUnit);
            db.AddInParam("DisCount", model.DisCount);
            db.AddInParam("StypeId", model.StypeId);

            return db.ExecSQL(updateSql);
        }
        #endregion

        #region 修改飞制售价
        /// <summary>
        /// Narrower counterpart of Update, called by FZAdd. It rewrites the names, price, times,
        /// storeId and ProductID but leaves ErpUnit, DisCount and StypeId as they are. The key
        /// columns it sets receive the same values it matches on.
        /// </summary>
        public virtual bool FZUpdate(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            string updateSql = @"
               update  RaldalinPriceTrace set
               ErpProductID=@ErpProductID,ErpBtypeId=@ErpBtypeId,ErpBtypeName=@ErpBtypeName,
               ErpProductName=@ErpProductName,
               SyncQty=SyncQty+1,Price=@Price,
               UpdateTime=@UpdateTime,
                CreateTime=@CreateTime,
               storeId=@storeId,
                ProductID=@ProductID
               where  SkuId=@SkuId and ErpBtypeId=@ErpBtypeId and shopID=@shopID and ErpProductID=@ErpProductID and ErpUnitid=@ErpUnitid; ";
            db.AddInParam("ErpProductID", model.ErpProductID);
            db.AddInParam("ErpBtypeId", model.ErpBtypeId);
            db.AddInParam("ErpBtypeName", model.ErpBtypeName);
            db.AddInParam("ErpProductName", model.ErpProductName);
            db.AddInParam("SkuId", model.SkuId);
            db.AddInParam("ProductID", model.ProductID);
            db.AddInParam("storeId", model.storeId);
            db.AddInParam("storeName", model.storeName);
            db.AddInParam("Price", model.Price);
            db.AddInParam("ShopID", shopID);
            db.AddInParam("UpdateTime", model.UpdateTime);
            db.AddInParam("CreateTime", TimeHelper.MilliTimeStamp());
            db.AddInParam("ErpUnitid", model.ErpUnitId);
            return db.ExecSQL(updateSql);
        }
        #endregion

        #region 增加修改飞制售价检查
        /// <summary>
        /// Returns true when at least one row has the same product, SKU, customer type, shop and
        /// unit. Duplicate rows give the same answer as a single row.
        /// </summary>
        public virtual bool Check(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            string sql = "select count(0) from RaldalinPriceTrace " +
                " where ErpProductID=@ErpProductID and SkuId=@SkuId and ErpBtypeId=@ErpBtypeId and shopID=@shopID and ErpUnitid=@ErpUnitid;";

            db.AddInParam("ErpProductID", model.ErpProductID);
            db.AddInParam("ErpBtypeId", model.ErpBtypeId);
            db.AddInParam("SkuId", model.SkuId);
            db.AddInParam("ShopID", shopID);
            db.AddInParam("ErpUnitid", model.ErpUnitId);
            return db.GetInt32(sql) > 0;
        }
        #endregion

        #region 飞制售价检查
        /// <summary>
        /// Same key and count test as Check, with the columns in a different order. As a separate
        /// virtual member it lets a subclass change FZAdd's lookup without affecting Add.
        /// </summary>
        public virtual bool FZCheck(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            string sql = "select count(0) from RaldalinPriceTrace " +
                " where  ErpProductID=@ErpProductID and ErpBtypeId=@ErpBtypeId and shopID=@shopID and SkuId=@SkuId and ErpUnitid=@ErpUnitid;";

            db.AddInParam("ErpProductID", model.ErpProductID);
            db.AddInParam("ErpBtypeId", model.ErpBtypeId);
            db.AddInParam("SkuId", model.SkuId);
            db.AddInParam("ShopID", shopID);
            db.AddInParam("ErpUnitid", model.ErpUnitId);
            return db.GetInt32(sql) > 0;
        }
        #endregion

        #region 获取列表
        /// <summary>
        /// Returns one page of the shop's trace rows, newest UpdateTime first, with Id breaking
        /// ties. The count and pagecount fields come from GetResultToTable's out values.
        /// </summary>
        public virtual QueryListResult<RaldalinPriceTrace> GetList(IDataBase db, Dictionary<string, string> param, int shopID, int pageSize, int pageCurrent)
        {

            int count, pagecount;

            // The shop-specific price sync object supplies extra SQL: its Key is appended after
            // the joins and its Value after the column list, each only when it is not blank.
            var syncPrice = SyncFactory.GetPrice(shopID.ToString());
            //兼容处理
            KeyValuePair<string, string> keyValuePair = syncPrice.GetSyncRaldalinPriceTraceOtherInfo();

            // Both joins are left joins, but the later "is not null" filters drop any trace row
            // that lacks a product relation (matched on product and SKU) or a customer relation
            // (matched on store). Only fully mapped rows are therefore listed.
            db.AddSelect(string.Format(@"RaldalinPriceTrace p with(nolock)
                LEFT JOIN RaldalinProductRelations qp with(nolock) on p.ErpProductID=qp.ErpProductID and p.SkuId=qp.EcShopSkuId and qp.shopID={0} and p.shopId={1}
                LEFT JOIN RaldalinCustomerRelations qc with(nolock) on p.storeid = qc.ecshopStoreID and qc.shopID ={2}  and p.shopId={3} ", shopID, shopID, shopID, shopID) + (keyValuePair.Key.IsNullOrWhiteSpace() ? "" : keyValuePair.Key), "p.ID");

            db.ColumnNames = "qc.ErpBtypeNo,qp.ErpProductNo,qp.EcShopSkuNo,qp.EcShopSkuName,p.* " + (keyValuePair.Value.IsNullOrWhiteSpace() ? "" : "," + keyValuePair.Value);
            db.PageSize = pageSize;
            db.SortColumnNames = "p.UpdateTime desc, p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            db.AddFilter("qp.id is not null");
            db.AddFilter("qc.id is not null");

            // The caller's filters are added after the fixed ones and must be in place before
            // GetResultToTable runs the query.
            GetListWhere(db, param);
            var dt = db.GetResultToTable(pageCurrent, out count, out pagecount);

            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                count = count,
                pagecount = pagecount
            };
        }
        #endregion
        #region 获取列表Where
        /// <summary>
        /// Adds optional filters; a null or empty dictionary, or a blank value, adds nothing.
        /// keyword matches the customer name or customer number, and productKey matches the product
        /// name or product number. Both are substring matches: "abc" becomes "%abc%".
        /// </summary>
        public virtual void GetListWhere(IDataBase db, Dictionary<string, string> param)
        {

            if (param == null || !param.Any())
            {
                return;
            }
            string strValue;
            if (param.TryGetValue("keyword", out strValue))
            {
                if (!string.IsNullOrWhiteSpace(strValue))
                {
                    db.AddFilter("(p.ErpBtypeName like @keyword or qc.ErpBtypeNo like @keyword) ");
                    db.AddInParam("keyword", "%" + strValue + "%");
                }
            }

            if (param.TryGetValue("productKey", out strValue))
            {
                if (!string.IsNullOrWhiteSpace(strValue))
                {
                    db.AddFilter("(p.ErpProductName like @productKey or qp.ErpProductNo like @productKey) ");
                    db.AddInParam("productKey", "%" + strValue + "%");
                }
            }
            if (param.TryGetValue("selectType", out strValue))
            {
                // selectType is read as an integer and used as an exact match on Price. A value of
                // 0 or an empty value adds no filter, while "-2" limits the list to rows whose
                // Price is -2.
                if (strValue.ToInt32IfNullOrEmpty(0) != 0)
                {
                    db.AddFilter("p.Price=@Price");
                    db.AddInParam("Price", strValue.ToInt32IfNullOrEmpty(0));
                }
            }

        }
        #endregion
        #region 清除销售价变价追踪
        /// <summary>
        /// Removes every trace row of the shop, the same statement that ReDoPriceTrace runs.
        /// </summary>
        public virtual bool DeleteRaldalinPriceTrace(IDataBase db, int shopId)
        {
            string sql = "delete from RaldalinPriceTrace where shopId=" + shopId;
            return db.ExecSQL(sql);
        }
        #endregion

        #region 清除销售价
        public virtual bool DeleteRaldalinPreSalePrice(IDataBase db, int shopId)
        {
            // The delete runs only if RaldalinProductPrice exists as a user table. On a database
            // without it, the call is a no-op.
            string sql = string.Format(@"IF EXISTS ( SELECT *
                            FROM   sysobjects
                            WHERE  id = OBJECT_ID('[RaldalinProductPrice]') AND OBJECTPROPERTY(id, 'IsUserTable') = 1 ) 
                            begin
                                delete from RaldalinProductPrice where shopId={0}
                            end", shopId);
            return db.ExecSQL(sql);
        }
        #endregion

        #region 清除失败的销售价
        /// <summary>
        /// Deletes the shop's product price rows in which any price column is negative. The columns
        /// of RaldalinProductPrice are read from sysCOLUMNs, skipping the listed id, time, key and
        /// unit columns. Each remaining column becomes a "name&lt;0" test joined by "or": columns A
        /// and B give "delete ... where shopId=7 and ( A&lt;0 or  B&lt;0)".
        /// </summary>
        public virtual bool ClearRaldalinPreSalePriceUploadFail(IDataBase db, int shopId)
        {
            string sql = @"SELECT Id,name FROM sysCOLUMNs WHERE id =object_id('RaldalinProductPrice') 
                        and name not in('id','RaldalinUpdateTime','shopId','ProductRelationsID','ErpProductId','ErpUnit','ErpUnitId');";
            var dt = db.GetDataTable(sql);
            string sqlWhere = "";
            foreach (DataRow dataRow in dt.Rows)
            {
                if (!string.IsNullOrEmpty(sqlWhere)) sqlWhere += " or ";
                sqlWhere += string.Format(" {0}<0", dataRow["name"].ToString());
            }
            // If no columns qualify, including when the table is absent and object_id yields null,
            // there is nothing to test, so the method returns true without deleting anything.
            if (string.IsNullOrEmpty(sqlWhere))
            {
                return true;
            }
            sql = string.Format("delete from RaldalinProductPrice where shopId={0} and ({1})", shopId, sqlWhere);
            return db.ExecSQL(sql);
        }
        #endregion

        #region 销售价预售价更新时间为0
        /// <summary>
        /// Deletes all of the shop's base price rows; it does not update a time column.
        /// </summary>
        public virtual bool UpdateRaldalinBasePriceTime(IDataBase db, int shopId)
        {
            string sql = "delete from RaldalinProductBasePrice where shopId=" + shopId;
            return db.ExecSQL(sql);
        }
        #endregion

        #region 删除接口调用失败的销售价，等下个周期重试

        /// <summary>
        /// Keeps rows whose state is 1 and deletes the rest of the shop's rows. A NULL state also
        /// fails the &lt;&gt; test in SQL, so those rows stay.
        /// </summary>
        public virtual bool ResetRaldalinFailBasePrice(IDataBase db, int shopId)
        {
            string sql = "delete from RaldalinProductBasePrice where state<>1 and shopId=" + shopId;
            return db.ExecSQL(sql);
        }
        #endregion

        #region 获取价格列表最大的时间
        /// <summary>
        /// MAX over no rows still returns one row, with UpdateTime NULL. That value goes through
        /// ToInt64IfNull with a default of 0L, and the final return of 0 covers a null row.
        /// </summary>
        public virtual long GetPriceTraceMaxTime(IDataBase db, int shopId)
        {
            string sql = "select MAX(UpdateTime) as UpdateTime from  RaldalinPriceTrace where shopId=" + shopId;
            var dr = db.GetDataRow(sql);
            if (dr != null)
            {
                return dr["UpdateTime"].ToInt64IfNull(0L);
            }
            return 0;
        }
        #endregion
        #region 获取列表
        /// <summary>
        /// Lists the customers selected for price tracking in one shop, paged by pageIndex and
        /// pageSize. The select is wrapped as derived table y, and its columns are aliased to
        /// BtypeInfo property names. The keyword matches any part of ErpCustomerName, and a null
        /// keyword concatenates to "%%".
        /// </summary>
        public virtual QueryListResult<BtypeInfo> GetRaldalinSyncCustomerPriceTrackList(IDataBase db, int shopId, int pageIndex, int pageSize, string keyword)
        {
            string sbSql = string.Format("select ID, erpCustomerId as BtypeID, erpCustomerNo as BUserCode, ErpCustomerName as BFullName, shopId from RaldalinCustomerPriceTrackSelect where shopId = {0} and ErpCustomerName like @keyword", shopId);
            db.AddInParam("keyword", "%" + keyword + "%");
            int dataCount = 0;
            int pagecount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sbSql + ")y", "y.BtypeID");
            var dt = db.GetResultToTable(pageIndex, out dataCount, out pagecount);
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = dataCount,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        #endregion
        #region 保存同步指定客户
        #region 同步客户价
        /// <summary>
        /// Copies the btype rows whose ids appear in the comma-separated bIds into the shop's
        /// selection table. Commas are added around both sides so that only whole ids match: bIds
        /// "12,34" becomes ",12,34,", which contains ",12," but not ",3,".
        /// </summary>
        public virtual bool AddRaldalinSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            string sql = "insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  select btypeid, busercode, bfullname,{0} from btype where CHARINDEX(',' + btypeid + ',', ',' + @bIds + ',') > 0";
            sql = string.Format(sql, shopId);
            db.AddInParam("bIds", bIds ?? "");
            return db.ExecSQL(sql);
        }
        #endregion
        #region 取消同步客户价
        /// <summary>
        /// Removes the shop's selected customers whose erpCustomerId appears in bIds, using the
        /// same comma-wrapped whole-id match as AddRaldalinSyncCustomerPriceTrack. A null bIds is
        /// sent as an empty string.
        /// </summary>
        public virtual bool DeleteRaldalinSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            string sql = "delete RaldalinCustomerPriceTrackSelect where shopId = {0} and CHARINDEX(','+erpCustomerId+',',','+@bIds+',') > 0;";
            sql = string.Format(sql, shopId);
            db.AddInParam("bIds", bIds ?? "");
            return db.ExecSQL(sql);
        }
        #endregion
        #endregion

        #region 重新执行变价追溯
        /// <summary>
        /// 根据门店ID清除变价追溯缓存 
        /// </summary>
        public virtual bool ReDoPriceTrace(IDataBase db, int shopId)
        {
            //删除变价追溯缓存
            string sql = string.Format(@"delete from RaldalinPriceTrace where shopId={0}", shopId);
            return db.ExecSQL(sql);
        }
        #endregion

        
        #region 重新执行推送失败的变价追溯
        /// <summary>
        /// 根据门店ID清除推送失败的变价追溯缓存 
        /// </summary>
        public virtual bool ReDoFailPriceTrace(IDataBase db, int shopId)
        {
            //删除变价追溯缓存
            string sql = string.Format(@"delete from RaldalinPriceTrace where shopId={0} and Price<-1", shopId);
            // Only prices below -1 are deleted: a row with Price -2 is removed, while rows with -1
            // or 0 stay.
            return db.ExecSQL(sql);
        }
        #endregion


        #region 只获取修改过或者修改失败的

        /// <summary>
        /// Returns the entries of list that have no stored row with the same product, customer
        /// type, unit and price. A null or empty list returns null, not an empty list. If the shop
        /// has no stored rows for those ids, the whole input list is returned.
        /// </summary>
        public virtual List<RaldalinPriceTrace> CompareModify(IDataBase db, int shopId, List<RaldalinPriceTrace> list)
        {
            if (list == null || list.Count == 0) return null;
            var bIds = list.Select(x => x.ErpBtypeId).ToList().ToJoinSqlString();
            var pIds = list.Select(x => x.ErpProductID).ToList().ToJoinSqlString();
            var unitIds = list.Select(x => x.ErpUnitId).ToList().ToJoinSqlString();

            // Each IN list narrows on one id on its own, so the query can return rows for
            // combinations that are not in list. The exact four-way match is done in memory below.
            var sql = string.Format(@"select * from RaldalinPriceTrace
                    where shopId={0}
                    and ErpProductID in({1})
                    and ErpBtypeId in({2})
                    and ErpUnitId in ({3})
                    ", shopId, pIds, bIds, unitIds);
            var dbList = db.GetEntityList<RaldalinPriceTrace>(sql);
            if (dbList == null || dbList.Count == 0) return list;
            var resultList = new List<RaldalinPriceTrace>();
            foreach(var item in list)
            {
                // SkuId is not compared. An item (P1, B1, U1, 10) checked against a stored (P1,
                // B1, U1, 12) finds no match and is returned; against a stored price of 10 it is
                // skipped.
                var singModel = dbList.Find(x => x.ErpProductID == item.ErpProductID && x.ErpBtypeId == item.ErpBtypeId && x.ErpUnitId == item.ErpUnitId && x.Price == item.Price);
                if (singModel == null)
                {//不存在则推送
                    resultList.Add(item);
                }
              
            }
            return resultList;
        }
        #endregion
    }
}
