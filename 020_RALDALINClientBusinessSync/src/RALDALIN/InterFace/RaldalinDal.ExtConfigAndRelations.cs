/*
 * Data access for one shop's extension settings, its links between platform stores and ERP
 * business types, SKU relation lookups, and its links between platform and ERP storages, all
 * scoped by a shop ID. Every method follows the same pattern: it registers named values on the
 * supplied IDataBase with AddInParam, then runs one SQL text or batch with GetDataTable,
 * GetString, GetInt32, GetDataRow, GetEntity or ExecSQL. The parameters therefore have to be added
 * before the call that runs the statement. The store and storage relation writers clear
 * conflicting rows before inserting, so a new binding replaces an old one. A separate pair of
 * failure tables holds the reason a business type or storage could not be bound.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.ErpStore;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.ShopProduct;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 数据处理层
    /// </summary>
    public abstract partial class RaldalinDal
    {
        /// <summary>
        /// 获取扩展配置信息列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual List<RaldalinExtConfig> GetRaldalinExtConfigList(IDataBase db, int shopId)
        {
            // Returns every key/value row stored for the shop, mapped to RaldalinExtConfig
            // entities.
            string SqlStr = "SELECT * from RaldalinExtConfig WHERE ShopId=@shopId";
            db.AddInParam("shopId", shopId);
            DataTable dt = db.GetDataTable(SqlStr);
            // An empty result returns null rather than an empty list, so callers must check for
            // null before iterating.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinExtConfig>();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 获取扩展配置
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual RaldalinExtConfig GetRaldalinExtConfig(IDataBase db, int shopId, string key)
        {
           
            // Looks up one setting by shop and keyword, so a shop holds one logical value per
            // keyword.
            string SqlStr = "SELECT * from RaldalinExtConfig WHERE ShopId=@shopId and KeyWord=@KeyWord";
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            DataTable dt = db.GetDataTable(SqlStr);
            // A missing keyword returns null. When rows exist, the table is mapped to a single
            // entity with ToEntity.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntity<RaldalinExtConfig>();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 尝试获取QctConfig值扩展表中的值
        /// 如果不存在QctConfig表或没有插入相关数据，返回null
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual string TryGetRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
          
          // The batch first checks sysobjects for a user table named raldalinExtConfig. This lets
          // the call run against a database that lacks the table: in that case it selects a
          // literal empty string instead of failing on a missing object.
          string SqlStr = @"
                IF  EXISTS ( SELECT * FROM   sysobjects WHERE  id = OBJECT_ID('[raldalinExtConfig]') AND OBJECTPROPERTY(id, 'IsUserTable') = 1 ) 
                  begin                        
                     select keyvalue from raldalinExtConfig where shopId=@shopId and keyword=@KeyWord
                   end
                else
                   begin
                      select '';
                end";
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            // The result depends on the branch taken. A missing table yields "", while an existing
            // table yields the stored keyvalue for that shop and keyword. Callers should treat an
            // empty result as "no setting".
            return db.GetString(SqlStr);
         }
        /// <summary>
        /// 删除扩展配置
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="key"></param>
        public virtual bool DeleteRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
            // A blank or whitespace-only key is rejected before any SQL runs and returns false, so
            // nothing is deleted.
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }
           
            string SqlStr = "delete from RaldalinExtConfig WHERE ShopId=@shopId and KeyWord=@KeyWord";
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
           // The returned value is ExecSQL's result for the delete, which removes every row with
           // that shop and keyword.
           return db.ExecSQL(SqlStr);
        }
        /// <summary>
        /// 保存扩展配置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual bool SaveExtConfig(IDataBase db, RaldalinExtConfig model)
        {
            // Both guards return false without opening a transaction, so the rollback path below
            // never runs for a null model or an empty keyword.
            if (model == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(model.KeyWord))
            {
                return false;
            }
            // A null KeyValue becomes "" before the parameters are built. The value bound for
            // @KeyValue is therefore never null.
            model.KeyValue = model.KeyValue == null ? "" : model.KeyValue;  //值不能为null
            try
            {
                // The existence check and the write run inside one transaction opened here. The
                // commit below ends it, or the rollback in the catch block does.
                db.BeginTransaction();

                string SqlStr = string.Empty;
                // The rows matched by shop and keyword decide whether the save is an insert or an
                // update.
                SqlStr = " SELECT * FROM RaldalinExtConfig WHERE ShopId=@shopId AND keyWord=@keyWord ";
                db.AddInParam("shopId", model.ShopId);
                db.AddInParam("keyWord", model.KeyWord);
                DataTable dt = db.GetDataTable(SqlStr);

                //初始化参数
                model.GetType().GetProperties().ToList().ForEach(x => { db.AddInParam(x.Name, x.GetValue(model, null)); });

                string SqlStr2 = "";

                // No existing row means a new setting is inserted. Otherwise the existing row for
                // that shop and keyword is updated in place, so repeated saves of the same key do
                // not add rows.
                if (dt.Rows.Count == 0)
                {
                    SqlStr2 = " INSERT INTO RaldalinExtConfig(KeyWord,KeyValue,KeyDesc,ShopId) VALUES(@KeyWord,@KeyValue,@KeyDesc,@ShopId)";
                }
                else
                {
                    SqlStr2 = " UPDATE RaldalinExtConfig SET KeyWord=@KeyWord,KeyValue=@KeyValue,KeyDesc=@KeyDesc,ShopId=@ShopId WHERE ShopId=@shopId AND keyWord=@keyWord";
                }

                var result = db.ExecSQL(SqlStr2);
                db.CommitTransaction();

                // The result comes from ExecSQL and is returned only after the commit.
                return result;
            }
            catch
            {
                // Any exception from the select, the parameter binding, the write or the commit
                // rolls the transaction back and reports false. The exception itself is not passed
                // on.
                db.RollbackTransaction();
                return false;
            }
        }
        /// <summary>
        /// 修改选项配置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public virtual bool updateAddConfig(IDataBase db,RaldalinConfig raldalinConfig)
        {
            // Only the sync switches and price types are updated, and the RaldalinConfig row is
            // matched by shopID.
            string sql = @"UPDATE [RaldalinConfig]  set 
                              isSyncStock=@isSyncStock,isSyncProduct=@isSyncProduct,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,PriceType=@PriceType,MktPriceType=@MktPriceType,CostPriceType=@CostPriceType
                           WHERE([shopID] = @shopID);";
            db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            db.AddInParam("isSyncProduct", raldalinConfig.isSyncProduct);
            db.AddInParam("isSyncStorage", raldalinConfig.isSyncStorage);
            db.AddInParam("isSyncCustomer", raldalinConfig.isSyncCustomer);
            db.AddInParam("PriceType", raldalinConfig.PriceType);
            db.AddInParam("MktPriceType", raldalinConfig.MktPriceType);
            db.AddInParam("CostPriceType", raldalinConfig.CostPriceType);
            db.AddInParam("shopID", raldalinConfig.shopID);

            // Returns ExecSQL's result for the update. Columns of RaldalinConfig other than the
            // seven listed keep their stored values.
            return db.ExecSQL(sql);
            
        }
        /// <summary>
        /// 设置店仓对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinCustomerRelations">关系对象</param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public virtual bool SetStoreRelations(IDataBase db, RaldalinCustomerRelations raldalinCustomerRelations, string Type)
        {
            //验证不通过
            if (raldalinCustomerRelations.EcShopStoreID < 1 || string.IsNullOrWhiteSpace(raldalinCustomerRelations.ErpBtypeID))
            {
                // Binding fails with false when the platform store ID is below 1 or the ERP
                // business type ID is blank, and no SQL runs.
                return false;
            }
            // Null receivable and payable totals are stored as "0" instead of null. The model
            // object itself is changed as well.
            raldalinCustomerRelations.YsTotal = raldalinCustomerRelations.YsTotal == null ? "0" : raldalinCustomerRelations.YsTotal;
            raldalinCustomerRelations.YfTotal = raldalinCustomerRelations.YfTotal == null ? "0" : raldalinCustomerRelations.YfTotal;
           
            db.AddInParam("EcShopStoreID", raldalinCustomerRelations.EcShopStoreID);
            db.AddInParam("EcShopStoreNo", raldalinCustomerRelations.EcShopStoreNo);
            db.AddInParam("EcShopStoreName", raldalinCustomerRelations.EcShopStoreName);
            db.AddInParam("ErpBtypeID", raldalinCustomerRelations.ErpBtypeID);
            db.AddInParam("ErpBtypeNo", raldalinCustomerRelations.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", raldalinCustomerRelations.ErpBtypeName);
            // CreateTime takes the local clock at the moment of binding, not a value from the
            // caller.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinCustomerRelations.shopID);
            db.AddInParam("YsTotal", raldalinCustomerRelations.YsTotal);
            db.AddInParam("YfTotal", raldalinCustomerRelations.YfTotal);
            
            string SqlStr = "";
          
                /*清除同名数据。*/
                SqlStr = "delete from RaldalinPriceTrace where (ErpBtypeId=@ErpBtypeID or storeId=@EcShopStoreID) and ShopID=@shopID;";
                // Both deletes match on either key. Example: binding store 5 to business type B9
                // first removes any row in this shop that has store 5 or B9, including price
                // traces for either one. After the insert, the new row is the only relation in
                // this shop for store 5 or for B9.
                SqlStr += "delete from  [RaldalinCustomerRelations] where( ErpBtypeID=@ErpBtypeID or EcShopStoreID=@EcShopStoreID) and shopID=@shopID;";
                SqlStr += @"INSERT INTO [RaldalinCustomerRelations]
                    ([EcShopStoreID], [EcShopStoreNo], [EcShopStoreName], [ErpBtypeID], [ErpBtypeNo], [ErpBtypeName], [CreateTime],[shopID],YsTotal,YfTotal) 
                    OUTPUT INSERTED.ID
                     VALUES (@EcShopStoreID,@EcShopStoreNo,@EcShopStoreName,@ErpBtypeID,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@shopID,@YsTotal,@YfTotal);";
               // OUTPUT INSERTED.ID makes the batch return the new identity, which GetInt32 reads
               // and writes back into the caller's object. After a successful call the caller can
               // use raldalinCustomerRelations.ID straight away.
               raldalinCustomerRelations.ID= db.GetInt32(SqlStr);
            return true;
        }
        /// <summary>
        /// 获取平台仓储不存在基础表中的集合
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopStores">在线获得平台仓储集合</param>
        /// <param name="shopId">当前商店ID</param>
        /// <returns></returns>
        public virtual List<StoreInfoDto> GetNoOperationStore(IDataBase db, List<StoreInfoDto> shopStores, int shopId)
        {
            // Builds a comma-separated list of quoted store IDs, doubling any embedded single
            // quote and turning a null ID into an empty one. Example: IDs A1 and B'2 become
            // 'A1','B''2'.
            string params1 = string.Join(",", shopStores.Select(x => "'" + (x.EcShopStoreID ?? "").Replace("'", "''") + "'").ToArray());

            string l = string.Empty;
            // The ERP business-type condition is added only when at least one incoming store
            // carries a non-blank ErpBtypeNo. Otherwise the query matches on store ID alone.
            if (shopStores.Where(x => !x.ErpBtypeNo.IsNullOrWhiteSpace()).Select(x => x.ErpBtypeNo).Any())
            {
                l = " or ErpBtypeNo in ('+@ErpBtypeNo+') ";
            }
            // The list is spliced into a dynamic SQL string run with exec, because an IN list
            // cannot take a single parameter as multiple values. The shop ID is concatenated into
            // the same string.
            string SqlStr = "exec('SELECT EcShopStoreID,EcShopStoreNo,EcShopStoreName FROM RaldalinCustomerRelations WHERE (EcShopStoreID in ('+@EcShopStoreID+') " + l + ") AND shopID='+@shopID+'')";

            db.AddInParam("EcShopStoreID", params1);
            db.AddInParam("erpBtypeNo", shopStores.Where(x => !x.ErpBtypeNo.IsNullOrWhiteSpace()).Select(x => x.ErpBtypeNo).ToJoinSqlString());
            db.AddInParam("shopID", shopId);

            var dt = db.GetDataTable(SqlStr);

            // The result is the set of incoming stores, matched by platform store ID or by ERP
            // number, that already have a relation row in this shop, returned with their stored
            // platform ID, number and name.
            return dt.ToEntitiyList<StoreInfoDto>();
        }
        /// <summary>
        /// 清除平台店仓对应ERP供应商对应关系
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual bool ClearCustomerRelations(IDataBase db, string ID, int shopId)
        {
            db.AddInParam("ID", ID);
            // Deletes one relation by its row ID. The row is matched on ID alone.
            string sql = "delete RaldalinCustomerRelations where ID=@ID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 关闭平台店仓对应ERP供应商关系
        /// </summary>
        /// <param name="EcShopStoreID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual bool CloseCustomerRelations(IDataBase db, string EcShopStoreID, int shopID)
        {
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            db.AddInParam("shopID", shopID);
            // Removes every relation row for the platform store in the given shop, whichever
            // business type it points to.
            string sql = "delete RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 检查订单绑定的客户是否存在
        /// </summary>
        /// <param name="EcShopStoreID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual DataRow CheckEcShopStore(IDataBase db, string EcShopStoreID, int shopID)
        {
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            db.AddInParam("shopID", shopID);
            // Returns the binding row for a platform store in one shop, including its row ID and
            // both sides' ID, number and name. The result comes straight from GetDataRow.
            string sql = "select Id,ErpBtypeName,ErpBtypeNo,ErpBtypeID,EcShopStoreID,EcShopStoreName,EcShopStoreNo from RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 多账套索引中的店铺关系；该店铺没有关联时返回null
        /// </summary>
        public virtual RaldalinMultiCustomerRelations CheckEcShopStore(IDataBase db, RaldalinConfig cfg, string EcShopStoreID)
        {
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            db.AddInParam("shopID", cfg.shopID);
            string sql = "select * from RaldalinMultiCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID";
            // Reads the multi-ledger relation table, taking the shop from the passed config rather
            // than from a separate argument.
            return db.GetEntity<RaldalinMultiCustomerRelations>(sql);
        }

        public virtual bool SetStoreRelationsMulti(IDataBase db, RaldalinConfig cfg, RaldalinCustomerRelations raldalinCustomerRelations, string Type)
        {
            // Delegates to SetStoreRelations, so the write goes to RaldalinCustomerRelations with
            // the same validation, clearing and ID write-back as the single-ledger path.
            return SetStoreRelations(db, raldalinCustomerRelations, Type);
        }
        /// <summary>
        /// 获取平台店仓ID对应的ERP供应商ID
        /// </summary>
        /// <param name="EcShopStoreID"></param>
        /// <returns></returns>
        public virtual string GetErpBtypeID(IDataBase db, string EcShopStoreID)
        {
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            // The query does not filter by shop, and top(1) has no ORDER BY. When several shops
            // bind the same platform store, any one of their ERP IDs may come back.
            string sql = "select top(1) ErpBtypeID from RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID";
            return db.GetString(sql);
        }
        /// <summary>
        /// 增加店仓关系失败原因
        /// </summary>
        /// <param name="btype"></param>
        /// <param name="raldalinConfig"></param>
        public virtual bool AddBtypeFail(IDataBase db, RaldalinCustomerRelations btype, RaldalinConfig raldalinConfig)
        {
            // Always inserts a new failure row. Repeated failures for the same business type
            // therefore add rows here, unlike DeleteCustomerRelationAndAddBtypeFail, which updates
            // an existing one.
            string strSql = @"INSERT INTO [RaldalinCustomerFail] ([ErpBtypeID], [ShopID], [CreateTime], [state], [message]) 
                           VALUES (@ErpBtypeID,@ShopID,@CreateTime,@state,@message);
";
            db.AddInParam("ErpBtypeID", btype.ErpBtypeID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            // The state and message are taken from the relation object passed in, so the caller
            // sets them before calling.
            db.AddInParam("state", btype.state);
            db.AddInParam("message", btype.message);

            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 删除店仓关系并且增加供应商失败原因
        /// </summary>
        /// <param name="btype"></param>
        /// <param name="raldalinConfig"></param>
        public virtual bool DeleteCustomerRelationAndAddBtypeFail(IDataBase db, RaldalinCustomerRelations btype, RaldalinConfig raldalinConfig)
        {
            // The ERP business type is read from the stored relation for this platform store, not
            // taken from btype.ErpBtypeID. The failure is recorded against whatever the store is
            // actually bound to.
            string strSql = @"select ErpBtypeID from RaldalinCustomerRelations where ShopID=@shopID and EcShopStoreID=@EcShopStoreID;";
            db.AddInParam("shopID", raldalinConfig.shopID);
            db.AddInParam("EcShopStoreID", btype.EcShopStoreID);

            string erpBtypeId = db.GetString(strSql);

            // A store with no binding counts as success: the method returns true and changes
            // nothing, and no failure row is written.
            if (string.IsNullOrWhiteSpace(erpBtypeId))
            {
                return true;
            }

            //把店仓绑定关系表的记录先删除，再把客户绑定表的客户加失败原因
            string sqlStr = @"delete from RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID;
                        delete from RaldalinPriceTrace where storeId=@EcShopStoreID and ShopID=@shopID;
                        if not exists(select 1 from RaldalinCustomerFail where ErpBtypeID=@ErpBtypeID and ShopID=@ShopID and state=@state)
                        begin
                            INSERT INTO [RaldalinCustomerFail] ([ErpBtypeID], [ShopID], [CreateTime], [state], [message]) 
                            VALUES (@ErpBtypeID,@ShopID,@CreateTime,@state,@message);
                        end
                        else
                        begin
                            update [RaldalinCustomerFail] set CreateTime=@CreateTime,message=@message where ErpBtypeID=@ErpBtypeID and ShopID=@ShopID and state=@state
                        end
";
            db.AddInParam("EcShopStoreID", btype.EcShopStoreID);
            db.AddInParam("ErpBtypeID", erpBtypeId);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("state", btype.state);
            db.AddInParam("message", btype.message);

            return db.ExecSQL(sqlStr);
        }
        /// <summary>
        /// 清除供应商错误
        /// </summary>
        /// <param name="ErpBtypeID"></param>
        /// <param name="shopID"></param>
        public virtual bool DeleteBtypeFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            db.AddInParam("ErpBtypeID", ErpBtypeID);
            db.AddInParam("shopID", shopID);
            // Clears failure rows for one business type in one shop.
            string sql = "delete RaldalinCustomerFail where ErpBtypeID=@ErpBtypeID and shopID=@shopID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 批量删除供应商错误
        /// </summary>
        /// <param name="shopID"></param>
        public virtual bool DeleteBtypeFail(IDataBase db, int shopID)
        {
            db.AddInParam("shopID", shopID);
            // Clears every business-type failure row for the shop in one statement.
            string sql = "delete RaldalinCustomerFail where shopID=@shopID";
            return db.ExecSQL(sql);
        }



        /// <summary>
        /// 获取平台的商品集合没有插入到基础表中的集合
        /// </summary>
        /// <param name="shopSkus">店仓商品集合</param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual List<ShopProductInfoDto> GetNoOperationSku(IDataBase db, List<ShopProductInfoDto> shopSkus, int shopId)
        {
            // Builds the same quoted, quote-doubled list as GetNoOperationStore. An empty shopSkus
            // list produces an empty IN list.
            string params1 = string.Join(",", shopSkus.Select(x => "'" + (x.EcShopSkuID ?? "").Replace("'", "''") + "'").ToArray());

            // The SKU IDs are queried from RaldalinProductRelations, and the result is the SKUs that
            // already have a relation.
            string SqlStr = "exec('SELECT EcShopSkuID FROM RaldalinProductRelations WHERE EcShopSkuID in ('+@ecShopSkuId+') AND shopID='+@shopID+'')";

            db.AddInParam("ecShopSkuId", params1);
            db.AddInParam("shopID", shopId);

            var dt = db.GetDataTable(SqlStr);

            // Only EcShopSkuID is selected, so other properties of the returned DTOs carry no data
            // from the database.
            return dt.ToEntitiyList<ShopProductInfoDto>();
        }
        /// <summary>
        /// 获取平台的商品集合没有插入到基础表中的集合(多单品)
        /// </summary>
        /// <param name="shopSkus">店仓商品集合</param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual List<ShopProductInfoDto> GetMutiNoOperationSku(IDataBase db, List<ShopProductInfoDto> shopSkus, int shopId)
        {
            // Same list building and dynamic exec as GetNoOperationSku.
            string params1 = string.Join(",", shopSkus.Select(x => "'" + (x.EcShopSkuID ?? "").Replace("'", "''") + "'").ToArray());

            // Queries the detail relation table, so it matches SKUs bound through the multi-item
            // relations rather than the single-item ones.
            string SqlStr = "exec('SELECT EcShopSkuID FROM RaldalinProductRelationsDetail WHERE EcShopSkuID in ('+@ecShopSkuId+') AND shopID='+@shopID+'')";

            db.AddInParam("ecShopSkuId", params1);
            db.AddInParam("shopID", shopId);

            var dt = db.GetDataTable(SqlStr);

            // Returns the incoming SKU IDs that already appear in RaldalinProductRelationsDetail
            // for this shop.
            return dt.ToEntitiyList<ShopProductInfoDto>();
        }


        

        /// <summary>
        /// 获取仓储ID
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual string GetErpStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopId", shopId);
            // Maps a platform storage to its ERP storage within one shop. top(1) picks a single
            // row if more than one matches.
            string sql = "select top(1) ErpStorageID from RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopId=@shopId";
            return db.GetString(sql);
        }
        /// <summary>
        /// 获取仓储ID
        /// </summary>
        /// <param name="ErpStorageID"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual string GetEcShopStorageID(IDataBase db, string ErpStorageID, int shopId)
        {
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopId", shopId);
            // The reverse lookup: finds the platform storage bound to an ERP storage within one
            // shop.
            string sql = "select top(1) EcShopStorageID  from RaldalinStorageRelations where ErpStorageID=@ErpStorageID and shopId=@shopId";
            return db.GetString(sql);
        }
        /// <summary>
        /// 清除仓储对应关系
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public virtual bool ClearStorageRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            // Deletes one storage relation by its row ID, without a shop condition.
            string sql = "delete RaldalinStorageRelations where ID=@ID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 关闭仓储对应关系
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual bool CloseStorageRelations(IDataBase db, string EcShopStorageID, int shopID)
        {
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopID", shopID);
            // Removes every relation row for the platform storage in the shop.
            string sql = "delete RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopID=@shopID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        ///平台仓储是否存在
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual string CheckEcShopStorage(IDataBase db, string EcShopStorageID, int shopID)
        {
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopID", shopID);
            // Returns the count as a string, for example "0" when the storage is unbound and "1"
            // for one binding. Callers compare or parse this text rather than receiving a boolean.
            string sql = "select count(1) from RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopID=@shopID";
            return db.GetString(sql);
        }
        /// <summary>
        /// 设置商店仓储关系
        /// </summary>
        /// <param name="raldalinStorageRelations"></param>
        /// <param name="Type">1为插入 其他为更新</param>
        /// <returns></returns>
        public virtual bool SetStorageRelations(IDataBase db, RaldalinStorageRelations raldalinStorageRelations, string Type)
        {
            // A blank platform storage ID or an ERP storage ID below 1 is rejected with false
            // before any parameters are bound.
            if (string.IsNullOrWhiteSpace(raldalinStorageRelations.EcShopStorageID) || raldalinStorageRelations.ErpStorageID < 1)
            {
                return false;
            }
            
            db.AddInParam("EcShopStorageID", raldalinStorageRelations.EcShopStorageID);
            db.AddInParam("EcShopStorageNo", raldalinStorageRelations.EcShopStorageNo);
            db.AddInParam("EcShopStorageName", raldalinStorageRelations.EcShopStorageName);
            db.AddInParam("ErpStorageID", raldalinStorageRelations.ErpStorageID);
            db.AddInParam("ErpStorageNo", raldalinStorageRelations.ErpStorageNo);
            db.AddInParam("ErpStorageName", raldalinStorageRelations.ErpStorageName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinStorageRelations.ShopID);

            //生成模式新建
            if (Type == "1")
            {
                string ContentSql = "delete from [RaldalinStorageRelations] where shopID=@shopID and ErpStorageID=@ErpStorageID;";
                ContentSql += @"INSERT INTO [RaldalinStorageRelations]
 ([EcShopStorageID], [EcShopStorageNo], [EcShopStorageName], [ErpStorageID], [ErpStorageNo], [ErpStorageName], [CreateTime],[shopID])
OUTPUT INSERTED.ID
VALUES (@EcShopStorageID,@EcShopStorageNo,@EcShopStorageName,@ErpStorageID,@ErpStorageNo,@ErpStorageName,@CreateTime,@shopID);";
                int Id = db.GetInt32(ContentSql);
                // The identity returned by OUTPUT INSERTED.ID is written back to the caller's
                // object, as in SetStoreRelations.
                raldalinStorageRelations.ID = Id;
            }
            else
            {
                // Any other Type updates the platform side of the row keyed by ERP storage and
                // shop. ErpStorageID is the key here, so it is not changed.
                string ContentSql = @"update RaldalinStorageRelations set EcShopStorageID=@EcShopStorageID,EcShopStorageNo=@EcShopStorageNo,
EcShopStorageName=@EcShopStorageName,ErpStorageNo=@ErpStorageNo,ErpStorageName=@ErpStorageName 
where ErpStorageID=@ErpStorageID and shopID=@shopID";
                db.ExecSQL(ContentSql);
            }

            // Returns true on both paths once the SQL has run. On the update path the result of
            // ExecSQL is not checked, so true is returned even when no row matched.
            return true;
        }
        /// <summary>
        /// 增加仓储失败原因
        /// </summary>
        /// <param name="Storage"></param>
        /// <param name="raldalinConfig"></param>
        public virtual bool AddStorageFail(IDataBase db, RaldalinStorageRelations Storage, RaldalinConfig raldalinConfig)
        {
            // Deleting before inserting keeps at most one failure row per ERP storage and shop,
            // and the latest message replaces the previous one.
            string strSql = @"
                delete from [RaldalinStorageFail] where shopID=@ShopID and ErpStorageID=@ErpStorageID;
                INSERT INTO [RaldalinStorageFail] ([ErpStorageID], [ShopID], [CreateTime], [state], [message]) 
                           VALUES (@ErpStorageID,@ShopID,@CreateTime,@state,@message);";
            db.AddInParam("ErpStorageID", Storage.ErpStorageID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            // The state is always stored as "0", regardless of any state on the passed storage
            // object.
            db.AddInParam("state", "0");
            db.AddInParam("message", Storage.message);

            return db.ExecSQL(strSql);
        }

        

        /// <summary>
        /// 清除仓储错误
        /// </summary>
        /// <param name="ErpStorageID"></param>
        /// <param name="shopID"></param>
        public virtual bool DeleteStorageFail(IDataBase db,string ErpStorageID, int shopID)
        {
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopID", shopID);
            // Clears the failure row for one ERP storage in one shop.
            string sql = "delete RaldalinStorageFail where ErpStorageID=@ErpStorageID and shopID=@shopID";
            return db.ExecSQL(sql);
        }


        /// <summary>
        /// 获取仓储
        /// </summary>
        public virtual List<RaldalinStorageRelations> GetStoreage(IDataBase db, int shopId)
        {
            // Lists the shop's storage bindings. ID and IsEcDelete are not among the selected
            // columns.
            string strSql = "select EcshopStorageID,EcShopStorageNO,EcShopStorageName,ErpStorageID,ErpStorageNO,ErpStorageName,CreateTime,ShopId from RaldalinStorageRelations where shopId=@shopID";
            db.AddInParam("shopID", shopId);

            return db.GetDataTable(strSql).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 重置所有仓储的平台删除标记
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual bool ResetAllIsEcDeleteRaldalinStorageRelation(IDataBase db, int shopId)
        {
            // Clears the platform-deleted flag on every storage relation in the shop. Rows that
            // were already 0 are left untouched.
            string strSql = @"update RaldalinStorageRelations set IsEcDelete=0 where ShopId=@shopId and IsEcDelete=1;";
            db.AddInParam("shopId", shopId);
            return db.ExecSQL(strSql);
        }
    }
}
