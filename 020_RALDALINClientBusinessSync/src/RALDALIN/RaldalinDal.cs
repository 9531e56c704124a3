using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.ShopProduct;
using RALDALIN.Client.Model.ErpStore;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// Shop-scoped facade over the data layer. Every method asks FactoryQCTDB.GetRaldalinDal for the
    /// store of the shop in question and forwards the call to it. Apart from that, only a few
    /// methods add logic of their own: configuration loading, stopping sync, resetting multi-spec
    /// relations, storage ID lookup, batch ext-config saving and cache clearing. Callers own the
    /// IDataBase passed in, and with it any transaction or connection scope; this class never opens
    /// or commits anything itself.
    /// </summary>
    public class RaldalinDal
    {
        #region Customer(买家)


        /// <summary>
        /// Paged list of customers for manual sync, filtered by keyword. The method is virtual so a
        /// subclass can override it.
        /// </summary>
        public virtual QueryListResult<BtypeInfo> GetRaldalinSyncCustomerList(IDataBase db, int shopId, int pageIndex, int pageSize, string keyword)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetRaldalinSyncCustomerList(db, shopId, pageIndex, pageSize, keyword);
        }

        /// <summary>
        /// bIds is a single string holding one or more customer IDs. The store decides how it is
        /// split.
        /// </summary>
        public bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).AddRaldalinSyncCustomer(db, shopId, bIds);
        }

        public bool DeleteRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).DeleteRaldalinSyncCustomer(db, shopId,bIds);
        }

        /// <summary>
        /// This overload takes no ID list and acts on the shop as a whole.
        /// </summary>
        public bool DeleteRaldalinSyncCustomer(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).DeleteRaldalinSyncCustomer(db, shopId);
        }


        /// <summary>
        /// 触发客户更新
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual bool TriggerCustomerUpdate(IDataBase db, int shopId)
        {
            // Virtual, so a subclass can replace how a customer update is triggered.
            return FactoryQCTDB.GetRaldalinDal(shopId).TriggerCustomerUpdate(db, shopId);
        }
        #endregion

        #region Stock(库存)

        /// <summary>
        /// Looks up a stock record by ERP product, ERP storage and platform SKU.
        /// </summary>
        public RaldalinStock GetRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, string EcShopSkuID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).GetRaldalinStock(db, ErpProductID, ErpStorageID, EcShopSkuID, shopID);
        }

        /// <summary>
        /// The FZ variant identifies stock by size and colour instead of by SKU.
        /// </summary>
        public RaldalinStock GetFZRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, int sizeID, int colorID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).GetFZRaldalinStock(db, ErpProductID, ErpStorageID, sizeID, colorID, shopID);
        }

        /// <summary>
        /// The SP variant identifies stock by erpKwId instead of by SKU.
        /// </summary>
        public RaldalinStock GetSPRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, int erpKwId, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).GetSPRaldalinStock(db, ErpProductID, ErpStorageID, erpKwId,shopID);
        }

        public bool AddRaldalinStock(IDataBase db, StockInfo stock, int state, string msg)
        {
            // The shop is taken from stock.shopId, so stock must not be null.
            return FactoryQCTDB.GetRaldalinDal(stock.shopId).AddRaldalinStock(db, stock, state, msg);
        }

        public bool AddFZRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, int sizeID, int colorID, int shopid, string Qty)
        {
            return FactoryQCTDB.GetRaldalinDal(shopid).AddFZRaldalinStock(db, ErpProductID, ErpStorageID, sizeID, colorID, shopid, Qty);
        }

        public bool AddSPRaldalinStock(IDataBase db, StockInfo stock)
        {
            // The shop is taken from stock.shopId, as in AddRaldalinStock.
            return FactoryQCTDB.GetRaldalinDal(stock.shopId).AddSPRaldalinStock(db, stock);
        }

        public bool UpdateRaldalinStock(IDataBase db, RaldalinStock stock, string Qty, int shopid, int state, long RaldalinUpdateTime, string msg)
        {
            // shopid is used only to choose the store. The store call itself does not receive it
            // and relies on the stock record.
            return FactoryQCTDB.GetRaldalinDal(shopid).UpdateRaldalinStock(db, stock, Qty, state, RaldalinUpdateTime, msg);
        }

        public bool DeleteRaldalinStock(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).DeleteRaldalinStock(db, shopID);
        }

        public bool UpdateStorageTime(IDataBase db, int shopId, string time)
        {
            // time is passed through as text. Its format is defined by the store.
            return FactoryQCTDB.GetRaldalinDal(shopId).UpdateStorageTime(db, shopId, time);
        }

        public bool DeleteAllStock(IDataBase db, int shopId)
        {
            // Forwards to the store's lower-case deleteAllStock. It is separate from
            // DeleteRaldalinStock above.
            return FactoryQCTDB.GetRaldalinDal(shopId).deleteAllStock(db, shopId);
        }

        #endregion

        #region 同步统计
        /// <summary>
        ///  同步统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public DataRow GetSyncCount(IDataBase db, int shopId)
        {
            // Returns one DataRow of sync counts, in whatever shape the store produces.
            return FactoryQCTDB.GetRaldalinDal(shopId).GetSyncCount(db, shopId);
        }
        #endregion

        #region 清空用户模块数据

        public bool DeleteRaldalinCustomer(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).DeleteRaldalinCustomer(db, shopId);
        }

        /// <summary>
        /// Try variants forward to separate store methods. How they differ from the plain deletes
        /// is decided by the store.
        /// </summary>
        public bool TryDeleteRaldalinCustomer(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).TryDeleteRaldalinCustomer(db, shopId);
        }

        public bool DeleteRaldalinEmployee(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).DeleteRaldalinEmployee(db, shopId);
        }

        public bool DeleteRaldalinSupplier(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).DeleteRaldalinSupplier(db, shopId);
        }

        public bool DeleteRaldalinStorage(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).DeleteRaldalinStorage(db, shopId);
        }
        #endregion

        #region 清除已创建数据模块的关系
        /// <summary>
        /// 获取未创建的sku
        /// 修改为取出相应关系而不是新增到数据库 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopSkus"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public List<ShopProductInfoDto> GetNoOperationSku(IDataBase db, List<ShopProductInfoDto> shopSkus, int shopId)
        {
            // Returns the shop SKUs whose relations have not been processed yet. Per its summary,
            // this reads existing relations rather than inserting them.
            return FactoryQCTDB.GetRaldalinDal(shopId).GetNoOperationSku(db, shopSkus, shopId);
        }

        /// <summary>
        /// 多规格获取未创建的sku
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopSkus"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public List<ShopProductInfoDto> GetMutiNoOperationSku(IDataBase db, List<ShopProductInfoDto> shopSkus, int shopId)
        {
            // Multi-spec counterpart of GetNoOperationSku.
            return FactoryQCTDB.GetRaldalinDal(shopId).GetMutiNoOperationSku(db, shopSkus, shopId);
        }

        /// <summary>
        /// 重置多规格同步状态
        /// </summary>
        public bool DeleteMutiProductRelation(IDataBase db, int shopId)
        {
            // Resets multi-spec sync for a shop. It first finds every ERP product ID that has a
            // multi-spec relation, then clears stock and price records for each one, and only then
            // deletes the relations themselves.
            var dal = FactoryQCTDB.GetRaldalinDal(shopId);
            var list = dal.GetMutiProductErpProductIdList(db, shopId);
            // A null or empty list means there is nothing to reset. The method still reports
            // success.
            if (list != null && list.Any())
            {
                // Stock and price records are cleared before the relations are deleted, while the
                // IDs are still known. Done the other way round, the stock and price rows would be
                // left with no relation pointing to them.
                list.ForEach(id => dal.ClearStockPriceSql(db, shopId, id));
                dal.DeleteProductRelations(db, shopId, list);
            }
            // Always returns true. A failure inside the store surfaces only as an exception, not
            // as false.
            return true;
        }
        #endregion

        #region 配置
        /// <summary>
        /// dbts转为16进制
        /// </summary>
        /// <param name="objTs"></param>
        /// <returns></returns>
        public string ConvertToTimeSpanString(object objTs)
        {
            // The object is expected to be a byte[] rowversion value. A cast of anything else
            // yields null, and BitConverter.ToString then throws ArgumentNullException rather than
            // returning an empty string.
            var ts = objTs as byte[];
            // Produces a SQL hex literal with no separators, so the text can be placed straight
            // back into a query and compared against rowversion columns. For example, bytes 00 00
            // 00 00 00 00 07 D1 become "0x00000000000007D1". BitConverter.ToString joins bytes as
            // "00-00-..", which is why the dashes are removed.
            return "0x" + BitConverter.ToString(ts).Replace("-", "");
        }

        /// <summary>
        /// Returns the database's current rowversion as a hex string, for use as a sync watermark.
        /// Because the method is virtual, a store-specific subclass can replace how the value is
        /// read.
        /// </summary>
        public virtual string GetDBTS(IDataBase db, string table = "")
        {
            // @@DBTS is the last rowversion value used in the current database. It is not scoped
            // to any single table.
            var sql = "SELECT @@DBTS";
            // When a table name is given, the same value is read through a FROM clause. If that
            // table has no rows, the query returns no row at all, so the byte result and the
            // conversion below depend on what db.GetBytes returns for an empty result.
            if (!string.IsNullOrEmpty(table))
            {
                // The table name is concatenated into the SQL text unquoted. It must therefore be
                // a plain table name supplied by code and never user input. The double space
                // before it is harmless.
                sql = "SELECT top 1 @@DBTS from  " + table;
            }
            var obj = db.GetBytes(sql);

            return ConvertToTimeSpanString(obj);
        }
        /// <summary>
        /// 获取在微微拍配置信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public RaldalinConfig GetRaldalinConfig(IDataBase db, string shopID)
        {
            // The shop ID arrives as text here, unlike most methods in this class. Null or empty
            // text is rejected with a business error, code -1, before any conversion is attempted.
            if (string.IsNullOrEmpty(shopID))
            {
                throw new BusinessException("shopID 不能为空", -1);
            }

            // Non-numeric or out-of-range text throws FormatException or OverflowException at this
            // point, not a BusinessException.
            var _shopId = Convert.ToInt32(shopID);

            // The raw shopID string is passed down unchanged. Only the store lookup uses the
            // parsed integer.
            var list = FactoryQCTDB.GetRaldalinDal(_shopId).GetRaldalinConfig(db, shopID);

            // A missing config row means the shop was never initialised. The caller receives a
            // business error asking for re-initialisation instead of a null result.
            if (list == null)
            {
                throw new BusinessException("请重新初始化全程通！", -1);
            }

            // Extended key/value settings are loaded separately and attached, so callers get the
            // whole picture from one call. Each FactoryQCTDB.GetRaldalinDal call here resolves the
            // same shop again.
            list.ExtInfo = FactoryQCTDB.GetRaldalinDal(_shopId).GetRaldalinExtConfigList(db, _shopId);
            // extCfg comes from the config table's extend column. It is replaced with a default
            // instance so later code can read its fields without null checks.
            if (list.extCfg == null)
            {
                //config表里面的extend配置列
                list.extCfg = new Model.RaldalinConfigExtcfg();
            }
            //调整单启用
            if (list.AuthorityObj.isUpOutStock.ToBoolean(false) && list.AuthorityObj.isUpInStock.ToBoolean(false))
                list.UpOrderBillConfig = FactoryQCTDB.GetRaldalinDal(_shopId).GetRaldalinUpOrderBillConfig(db, _shopId, orderUsing: 1);
            else
                list.UpOrderBillConfig = new List<RaldalinUpOrderBillConfig>();
            // The returned object always has non-null ExtInfo (as far as the store returns one),
            // extCfg and UpOrderBillConfig.
            return list;
        }

        /// <summary>
        /// 标记差价单同步的进度
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="indexPage"></param>
        /// <returns></returns>
        public bool UpdatePriceTraceIndexPage(IDataBase db, int shopId, int indexPage)
        {
            // Stores the page reached in price-difference sync, so that sync can resume from it.
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(shopId)).updatePriceTraceIndexPage(db, shopId, indexPage);
        }

        /// <summary>
        /// 标记差价单同步起始时间
        /// </summary>
        public bool UpdatePriceTraceTime(IDataBase db, int shopId, string time)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(shopId)).UpdatePriceTraceTime(db, shopId, time);
        }
        /// <summary>
        /// 配置信息新增
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool AddConfig(IDataBase db, RaldalinConfig model)
        {
            // The shop is parsed from model.shopID, so the model must carry a shop ID convertible
            // to an int.
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(model.shopID)).addConfig(db, model);
        }
        /// <summary>
        /// 配置信息权限信息修改
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="authority"></param>
        /// <returns></returns>
        public bool UpdateConfigAuthority(IDataBase db, int shopId, string authority)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(shopId)).UpdateConfigAuthority(db, shopId, authority);
        }
        /// <summary>
        /// 更新配置信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public bool UpdateConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(raldalinConfig.shopID)).UpdateConfig(db, raldalinConfig);
        }
        /// <summary>
        /// 取消同步
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool StopSync(IDataBase db, int shopId)
        {
            // Builds a config with every sync switch turned off and passes it to updateSyncConfig.
            // Which columns that call writes is decided by the store. A switch added to
            // RaldalinConfig later stays unchanged by this method unless it is also listed here.
            var cfg = new RaldalinConfig
            {
                isSyncBuy = false,
                isSyncOrder = false,
                isSyncOrderCallBack = false,
                isSyncWaveOrder = false,
                isSyncCustomer = 0,
                isSyncDeleteCustomer = false,
                isSyncUpdateCustomer = false,
                isSyncProduct = 0,
                isSyncUpdateProduct = false,
                isSyncDeleteProduct = false,
                isSyncProductStatus = false,
                isSyncProductBasePrice = false,
                isSyncProductPrice = false,
                extCfg = new RaldalinConfigExtcfg { isSyncPriceTrace = 0, isSyncCancel = 0, isSyncReturnedOrder = false, isSyncReturnedOrderCallBack = false, dlyFeePrec = "" },
                isSyncEmployee = false,
                isSyncDeleteEmployee = false,
                isSyncUpdateEmployee = false,
                isSyncSupplier = false,
                isSyncDeleteSupplier = false,
                isSyncUpdateSupplier = false,
                isSyncStock = false,
                isSyncDeleteStorage = false,
                isSyncUpdateStorage = false,

                shopID = shopId
            };
            // shopID is already an int, so the conversion only passes it through unchanged.
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(cfg.shopID)).updateSyncConfig(db, cfg);
        }

        /// <summary>
        /// 获取附加配置信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public List<RaldalinExtConfig> GetRaldalinExtConfigList(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(shopId)).GetRaldalinExtConfigList(db, shopId);
        }
        /// <summary>
        /// 获取配置项的值
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public RaldalinExtConfig GetRaldalinExtConfig(IDataBase db, int shopId, string key)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(shopId)).GetRaldalinExtConfig(db, shopId, key);
        }

        /// <summary>
        /// 获取配置项的值
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string TryGetRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(shopId)).TryGetRaldalinExtConfigValue(db, shopId, key);
        }

        /// <summary>
        /// 保存附加信息
        /// </summary>
        public bool SaveExtConfig(IDataBase db, RaldalinExtConfig model)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(model.ShopId)).SaveExtConfig(db, model);
        }

        public void SaveExtConfig(IDataBase db, List<RaldalinExtConfig> models)
        {
            // A null or empty list is a no-op. Nothing is resolved and nothing is saved.
            if (models == null || models.Count == 0)
                return;
            // The store is chosen from the first model's ShopId only, so every model in the list
            // is expected to belong to the same shop. Models from other shops would be written
            // through this first shop's store.
            var dal = FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(models[0].ShopId));
            // Models are saved one by one in list order. The per-item bool result is ignored, and
            // a throw part-way leaves the earlier items already saved.
            foreach (var model in models)
                dal.SaveExtConfig(db, model);
        }

        /// <summary>
        /// 清除配置项的值
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool DeleteRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(shopId)).DeleteRaldalinExtConfigValue(db, shopId, key);
        }
        /// <summary>
        /// 更新配置信息 (未启用自动新增)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public bool UpdateAddConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(raldalinConfig.shopID)).updateAddConfig(db, raldalinConfig);
        }


        #endregion

        #region Customer(买家)关系

        /// <summary>
        /// type is a text mode passed straight to the store, which interprets it.
        /// </summary>
        public bool SetStoreRelations(IDataBase db, RaldalinCustomerRelations raldalinCustomerRelations, string type)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(raldalinCustomerRelations.shopID)).SetStoreRelations(db, raldalinCustomerRelations, type);
        }

        /// <summary>
        /// Multi-store variant. The config is passed along with the relation.
        /// </summary>
        public bool SetStoreRelationsMulti(IDataBase db, RaldalinConfig cfg, RaldalinCustomerRelations raldalinCustomerRelations, string type)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(raldalinCustomerRelations.shopID)).SetStoreRelationsMulti(db, cfg, raldalinCustomerRelations, type);
        }


        /// <summary>
        /// 获取未创建的店铺
        /// 修改为取出相应关系而不是新增到数据库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopStores"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public List<StoreInfoDto> GetNoOperationStore(IDataBase db, List<StoreInfoDto> shopStores, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(shopId)).GetNoOperationStore(db, shopStores, shopId);
        }



        /// <summary>
        /// 删除买家关系
        /// 1.所有  delete from a_RaldalinCustomerRelations where ShopID={0}
        /// 2. 按erpId delete from a_RaldalinCustomerRelations where ShopID={0}  and isEcDelete=0 and  ErpBtypeID in ({1})
        /// 3.erpName delete from a_RaldalinCustomerRelations where ShopID={0}  and isEcDelete=0 and  bName in ({1})
        /// </summary>
        /// <param name="ID">3个条件idall,erpId,erpName对应值分别为 -1,1,2</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns>返回是否成功</returns>
        public bool ClearCustomerRelations(IDataBase db, string ID, int shopId)
        {
            // ID selects the delete mode: -1 for all, 1 by ERP ID, 2 by ERP name, per the summary.
            return FactoryQCTDB.GetRaldalinDal(shopId).ClearCustomerRelations(db, ID, shopId);
        }
        /// <summary>
        /// 关闭买家店铺关系
        /// update a_RaldalinCustomerRelations set ErpBtypeID=-1, StatusCust =0 ,StatusCust = 1  where ShopID={0} and  EcShopStoreID =
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ecShopStoreId"></param>
        /// <param name="shopId"></param> 
        /// <returns></returns>
        public bool CloseCustomerRelations(IDataBase db, string ecShopStoreId, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).CloseCustomerRelations(db, ecShopStoreId, shopId);
        }

        /// <summary>
        /// 检查买家店铺(EcShopStoreID)是否存在
        /// SELECT top 1 ErpBtypeID FROM a_RaldalinCustomerRelations where EcShopStoreID=
        /// </summary>
        /// <param name="EcShopStoreID"></param>
        /// <returns></returns>
        public DataRow CheckEcShopStore(IDataBase db, string EcShopStoreID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckEcShopStore(db, EcShopStoreID, shopID);
        }

        /// <summary>
        /// Resolves the shop from cfg.shopID rather than from a separate argument.
        /// </summary>
        public RaldalinMultiCustomerRelations CheckEcShopStore(IDataBase db, RaldalinConfig cfg, string EcShopStoreID)
        {
            return FactoryQCTDB.GetRaldalinDal(cfg.shopID).CheckEcShopStore(db, cfg, EcShopStoreID);
        }

        /// <summary>
        ///     添加新增买家失败信息,只有在发生新增失败时才会进入这个方法
        /// </summary>
        /// <param name="btype"></param>
        /// <returns></returns>
        public bool AddBtypeFail(IDataBase db, RaldalinCustomerRelations btype, RaldalinConfig raldalinConfig)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinConfig.shopID).AddBtypeFail(db, btype, raldalinConfig);
        }

        public bool DeleteCustomerRelationAndAddBtypeFail(IDataBase db, RaldalinCustomerRelations btype, RaldalinConfig raldalinConfig)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinConfig.shopID).DeleteCustomerRelationAndAddBtypeFail(db, btype, raldalinConfig);
        }
        public bool DeleteBtypeFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).DeleteBtypeFail(db, ErpBtypeID, shopID);
        }

        public bool DeleteBtypeFail(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).DeleteBtypeFail(db, shopID);
        }

        public bool AddCustomerRelations(IDataBase db, int shopId, List<RaldalinCustomerRelations> raldalinCustomers)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).AddCustomerRelations(db, shopId, raldalinCustomers);
        }
        public bool RemoveCustomerRelations(IDataBase db, int shopId, List<RaldalinCustomerRelations> raldalinCustomers)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).RemoveCustomerRelations(db, shopId, raldalinCustomers);
        }
        #endregion

        #region Storage(仓库)关系表

        /// <summary>
        /// 获取店铺对应的仓库
        /// 1.SELECT ErpStorageID FROM a_RaldalinStorageRelations where ShopID={0} and EcShopStorageID=
        /// 2."SELECT ErpStorageID FROM a_RaldalinStorageRelations where shopID=" & shopID & " and EcShopStorageID=0"
        /// </summary>
        /// <returns></returns>
        public string GetErpStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            // Null, empty or "0" means "no specific storage", and "0" is returned without touching
            // the database. Callers rely on "0" as the default-storage value.
            if (string.IsNullOrEmpty(EcShopStorageID) || EcShopStorageID == "0")
            {
                return "0";
            }
            // For any other ID, the result is whatever mapping the store finds for this shop.
            return FactoryQCTDB.GetRaldalinDal(shopId).GetErpStorageID(db, EcShopStorageID, shopId);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ErpStorageID"></param>
        /// <returns></returns>
        public string GetEcShopStorageID(IDataBase db, string ErpStorageID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetEcShopStorageID(db, ErpStorageID, shopId);
        }

        /// <summary>
        /// 删除仓库关系
        /// 1.所有  delete from a_RaldalinStorageRelations where ShopID={0}
        /// 2. 按erpId delete from a_RaldalinStorageRelations where ShopID={0}  and isEcDelete=0 and  ErpBtypeID in ({1})
        /// 3.erpName delete from a_RaldalinStorageRelations where ShopID={0}  and isEcDelete=0 and  bName in ({1})
        /// </summary>
        /// <param name="ID">3个条件idall,erpId,erpName对应值分别为 -1,1,2</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns>返回是否成功</returns>
        public bool ClearStorageRelations(IDataBase db, string ID, int shopId)
        {
            // shopId only selects the store. The store call gets the mode ID alone.
            return FactoryQCTDB.GetRaldalinDal(shopId).ClearStorageRelations(db, ID);
        }
        /// <summary>
        /// 关闭仓库关系
        /// update a_RaldalinStorageRelations set ErpStorageID=-1, StatusCust =0 ,StatusCust = 1  where ShopID={0} and  EcShopStorageID =
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <returns></returns>
        public bool CloseStorageRelations(IDataBase db, string EcShopStorageID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).CloseStorageRelations(db, EcShopStorageID, shopId);
        }

        /// <summary>
        /// 检查店铺是否存在
        /// 1.SELECT top 1 ErpStorageID FROM a_RaldalinStorageRelations where EcShopStorageID=
        /// 2."SELECT top 1 ErpStorageID FROM a_RaldalinStorageRelations where ShopID=" & shopID & " and EcShopStorageID="
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <returns></returns>
        public string CheckEcShopStorage(IDataBase db, string EcShopStorageID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckEcShopStorage(db, EcShopStorageID, shopID);
        }


        public bool SetStorageRelations(IDataBase db, RaldalinStorageRelations raldalinStorageRelations, string Type)
        {
            // The shop comes from the relation object's ShopID.
            return FactoryQCTDB.GetRaldalinDal(raldalinStorageRelations.ShopID).SetStorageRelations(db, raldalinStorageRelations, Type);
        }

        public bool AddStorageFail(IDataBase db, RaldalinStorageRelations Storage, RaldalinConfig raldalinConfig)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinConfig.shopID).AddStorageFail(db, Storage, raldalinConfig);
        }
        public bool DeleteStorageFail(IDataBase db, string ErpStorageID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).DeleteStorageFail(db, ErpStorageID, shopID);
        }
        /// <summary>
        ///     获取仓库列表
        /// </summary>
        /// <returns></returns>
        public List<RaldalinStorageRelations> GetStoreage(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetStoreage(db, shopId);
        }

        /// <summary>
        /// 重置所有仓库为伪删除
        /// update a_RaldalinStorageRelations set isEcDelete = 1 where ShopID={0}  
        /// </summary>
        public bool ResetAllIsEcDeleteRaldalinStorageRelation(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).ResetAllIsEcDeleteRaldalinStorageRelation(db, shopId);
        }

        /// <summary>
        /// 伪删除非ecshopStorageIdList中的其他数据
        /// update a_RaldalinStorageRelations set isEcDelete = 1 where ecshopStorageId not in ({1})  and  ShopID={0}
        /// </summary>
        public bool LogicDeleteRaldalinStorageRelationByEcShopStorageId(IDataBase db, int shopId, List<int> storageIdList)
        {
            // Storage relations not in storageIdList are marked as deleted instead of being
            // removed.
            return FactoryQCTDB.GetRaldalinDal(shopId).LogicDeleteRaldalinStorageRelationByEcShopStorageId(db, shopId, storageIdList);
        }
        /// <summary>
        /// 获取所有蚂蚁仓库的id信息
        /// select ecshopStorageId  from a_RaldalinStorageRelations where ShopID={0} and isEcDelete=0
        /// </summary>
        public List<int> GetAllEcShopStorageId(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetAllEcShopStorageId(db, shopId);
        }
        #endregion

        #region Supplier(供应商)关系

        /// <summary>
        /// 删除供应商关系
        /// 1.所有  delete from a_RaldalinSupplierRelations where ShopID={0}
        /// 2. 按erpId delete from a_RaldalinSupplierRelations where ShopID={0}  and isEcDelete=0 and  ErpBtypeID in ({1})
        /// 3.erpName delete from a_RaldalinSupplierRelations where ShopID={0}  and isEcDelete=0 and  bName in ({1})
        /// </summary>
        /// <param name="ID">3个条件idall,erpId,erpName对应值分别为 -1,1,2</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns>返回是否成功</returns>
        public bool ClearSupplierRelations(IDataBase db, string ID, int shopId)
        {
            // shopId only selects the store. The ID mode is passed alone, as for storage.
            return FactoryQCTDB.GetRaldalinDal(shopId).ClearSupplierRelations(db, ID);
        }

        /// <summary>
        /// 关闭供应商关系
        /// update a_RaldalinSupplierRelations set ErpsuppID=0, isEcDelete =1  where ShopID={0} and  EcShopSupplierID =
        /// </summary>
        /// <param name="EcShopSupplierID"></param>
        /// <returns></returns>
        public bool CloseSupplierRelations(IDataBase db, string EcShopSupplierID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).CloseSupplierRelations(db, EcShopSupplierID, shopId);
        }
        public bool SetSupplierRelations(IDataBase db, RaldalinSupplierRelations raldalinSuppRelations, string Type)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinSuppRelations.shopID).SetSupplierRelations(db, raldalinSuppRelations, Type);
        }
        /// <summary>
        /// 检查供应商店铺是否存在
        /// select top 1 ErpsuppID FROM a_RaldalinSupplierRelations where EcShopSupplierID=
        /// </summary>
        /// <param name="EcShopSupplierID"></param>
        /// <returns></returns>
        public string CheckEcShopSupplier(IDataBase db, string EcShopSupplierID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckEcShopSupplier(db, EcShopSupplierID, shopID);
        }
        /// <summary>
        ///     添加新增供应商商失败信息,只有在发生新增失败时才会进入这个方法
        /// </summary>
        /// <param name="btype"></param> 
        /// <returns></returns>
        public bool AddSupplierFail(IDataBase db, RaldalinSupplierRelations btype, RaldalinConfig raldalinConfig)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinConfig.shopID).AddSupplierFail(db, btype, raldalinConfig);
        }
        public bool DeleteSupplierFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).DeleteSupplierFail(db, ErpBtypeID, shopID);
        }
        #endregion

        #region Employee(员工)关系

        /// <summary>
        /// 删除员工关系
        /// 1.所有  delete from a_RaldalinEmployeeRelations where ShopID={0}
        /// 2. 按erpId delete from a_RaldalinEmployeeRelations where ShopID={0}  and isEcDelete=0 and  ErpBtypeID in ({1})
        /// 3.erpName delete from a_RaldalinEmployeeRelations where ShopID={0}  and isEcDelete=0 and  bName in ({1})
        /// </summary>
        /// <param name="ID">3个条件idall,erpId,erpName对应值分别为 -1,1,2</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns>返回是否成功</returns>
        public bool ClearEmployeeRelations(IDataBase db, string ID, int shopId)
        {
            // shopId only selects the store, as for the other clear methods.
            return FactoryQCTDB.GetRaldalinDal(shopId).ClearEmployeeRelations(db, ID);
        }

        /// <summary>
        /// 关闭员工关系
        /// update a_RaldalinEmployeeRelations set ErpEtypeID=0, StatusCust =0 ,StatusCust = 1  where ShopID={0} and  EcShopEmployeeID =
        /// </summary>
        /// <param name="EcShopEmployeeID"></param>
        /// <returns></returns>
        public bool CloseEmployeeRelations(IDataBase db, string EcShopEmployeeID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).CloseEmployeeRelations(db, EcShopEmployeeID, shopId);
        }

        /// <summary>
        /// 检查员工店铺是否存在
        /// SELECT top 1 ErpEtypeID FROM a_RaldalinEmployeeRelations where EcShopEmployeeID=
        /// </summary>
        /// <param name="EcShopEmployeeID"></param>
        /// <returns></returns>
        public DataRow CheckEcShopEmployee(IDataBase db, string EcShopEmployeeID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckEcShopEmployee(db, EcShopEmployeeID, shopID);
        }

        public bool SetEmployeeRelations(IDataBase db, RaldalinEmployeeRelations raldalinEmpRelations, string Type)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinEmpRelations.shopID).SetEmployeeRelations(db, raldalinEmpRelations, Type);
        }

        public bool SetSalesManRelations(IDataBase db, RaldalinEmployeeSalesManRelations raldalinEmpRelations, string Type)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinEmpRelations.shopID).SetSalesManRelations(db, raldalinEmpRelations, Type);
        }

        public DataRow CheckEcShopSaleManEmployee(IDataBase db, string EcShopSaleManID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckEcShopSaleManEmployee(db, EcShopSaleManID, shopID);
        }

        public bool ClearSaleManRelations(IDataBase db, string ID, int shopId)
        {
            // shopId only selects the store.
            return FactoryQCTDB.GetRaldalinDal(shopId).ClearSaleManRelations(db, ID);
        }

        /// <summary>
        ///     添加新增员工商失败信息,只有在发生新增失败时才会进入这个方法
        /// </summary>
        /// <param name="etype"></param> 
        /// <returns></returns>
        public bool AddEmployeeFail(IDataBase db, RaldalinEmployeeRelations etype, RaldalinConfig raldalinConfig)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinConfig.shopID).AddEmployeeFail(db, etype, raldalinConfig);
        }
        /// <summary>
        /// 删除 a_RaldalinEmployeeRelations 中的伪删除状态
        /// </summary>
        /// <param name="ErpEtypeID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public bool DeleteEmployeeFail(IDataBase db, string ErpEtypeID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).DeleteEmployeeFail(db, ErpEtypeID, shopID);
        }
        #endregion
        #region Price(价格)

        /// <summary>
        /// 删除价格关联(全程通)
        /// 3.erpId delete from a_RaldalinPriceRelations where ShopID={0}  and isEcDelete=0 and  EcshopPriceID in (EcshopPriceID,EcshopPriceID )
        /// </summary>
        /// <param name="ID">蚂蚁的价格id</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns>返回是否成功</returns>
        public bool ClosePriceRelations(IDataBase db, string ID, int shopId)
        {
            // ID is the platform price ID. shopId is used only to find the store.
            return FactoryQCTDB.GetRaldalinDal(shopId).ClosePriceRelations(db, ID);
        }

        /// <summary>
        /// 检查价格商店是否存在
        /// "SELECT top 1 EcshopPriceID FROM a_RaldalinPriceRelations where EcshopPriceID=" & EcshopPriceID
        /// </summary>
        /// <param name="EcshopPriceID"></param>
        /// <returns></returns>
        public string CheckEcShopPrice(IDataBase db, string EcshopPriceID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckEcShopPrice(db, EcshopPriceID, shopID);
        }

        /// <summary>
        /// 得到 a_RaldalinPriceRelations 集合
        /// select PriceID,PriceName from a_RaldalinPriceRelations where ShopID={0} and isEcDelete = 0
        /// </summary>  
        /// <returns></returns>
        public List<RaldalinPriceRelations> GetPriceRelations(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).GetPriceRelations(db, shopID);
        }
        public bool SetPriceRelations(IDataBase db, RaldalinPriceRelations raldalinPriceRelations)
        {
            // The shop comes from raldalinPriceRelations.ShopID.
            return FactoryQCTDB.GetRaldalinDal(raldalinPriceRelations.ShopID).SetPriceRelations(db, raldalinPriceRelations);
        }
        #endregion

        #region Order（订单调整单）

        /// <summary>
        /// 获取微微拍调整单配置表信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="orderType">订单类型 -1 查询全部</param>
        /// <param name="orderUsing">是否使用 -1查询全部</param>
        public List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfig(IDataBase db, int shopId, int orderType = -1, int orderUsing = -1)
        {
            // -1 for orderType or orderUsing means no filter on that field.
            return FactoryQCTDB.GetRaldalinDal(shopId).GetRaldalinUpOrderBillConfig(db, shopId, orderType, orderUsing);
        }

        /// <summary>
        /// 设置微微拍调整单配置表信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list">调整单配置集合</param>
        public List<int> SetRaldalinUpOrderBillConfig(IDataBase db, int shopId, List<RaldalinUpOrderBillConfig> list)
        {
            // shopId only selects the store. The list is passed on without a shop, so its items
            // should carry their own.
            return FactoryQCTDB.GetRaldalinDal(shopId).SetRaldalinUpOrderBillConfig(db, list);
        }
        /// <summary>
        /// 根据单据编号获取单据的微微拍高级设置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺编号</param>
        /// <param name="orderCode">单据编号</param>
        /// <param name="orderType">单据类型</param>
        /// <returns></returns>
        public List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfigByOrderCode(IDataBase db, int shopId, string[] orderCode, int orderType = -1)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetRaldalinUpOrderBillConfigByOrderCode(db, shopId, orderCode, orderType);
        }
        public List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfig(IDataBase db, RaldalinConfig config, string[] orderCode, int orderType = -1)
        {
            // Resolves the store from config.shopID but queries by config.userID.
            return FactoryQCTDB.GetRaldalinDal(config.shopID).GetRaldalinUpOrderBillConfig(db, config.userID, orderCode, orderType);
        }

        /// <summary>
        /// 根据单据编号获取单据的上传高级设置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺编号</param>
        /// <param name="orderCode">单据编号</param>
        /// <param name="orderType">单据类型</param>
        /// <returns></returns>
        public UpOrderSetup GetUpOrderSetupByOrderCode(IDataBase db, int shopId, string orderCode, int orderType)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetUpOrderSetupByOrderCode(db, shopId, orderCode, orderType);
        }

        /// <summary>
        /// 设置单据的微微拍上传高级设置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺编号</param>
        /// <param name="id">主表自增编号增长值</param>
        /// <param name="orderSetup">单据的微微拍上传高级设置</param>
        public bool SetUpSeniorConfing(IDataBase db, int shopId, int id, UpOrderSetup orderSetup)
        {
            // Saves the upload advanced setup for the bill identified by id. The cached upload
            // configs are cleared only when the save reports success.
            var re = FactoryQCTDB.GetRaldalinDal(shopId).SetUpSeniorConfing(db, shopId, id, orderSetup);
            if (re)
            {
                // Both cache keys for this shop, variants 1 and 2, are removed. This forces the
                // next read to reload from the database instead of serving the old setup. If new
                // variants are added, they must be cleared here as well.
                CacheHelper.RemoveCache("UpOrderConfig_1_" + shopId.ToString()); //清除单据上传的高级配置
                CacheHelper.RemoveCache("UpOrderConfig_2_" + shopId.ToString()); //清除单据上传的高级配置
            }
            // On failure the caches are left untouched, so readers keep the previously stored
            // setup.
            return re;
        }

        /// <summary>
        /// 检查订单是否存在
        /// </summary>
        /// <param name="wmsBillNo">外部单据编号</param>
        /// <param name="shopId">店铺id</param>
        /// <param name="orderType">订单类型</param>
        /// <returns>订单号codeNum 不存在返回空</returns>
        public string IsExitByWMSNumber(IDataBase db, string wmsBillNo, int shopId, int orderType)
        {
            // Returns the ERP order code, or empty when no matching external bill exists.
            return FactoryQCTDB.GetRaldalinDal(shopId).IsExitByWMSNumber(db, wmsBillNo, shopId, orderType);
        }
        public RaldalinUpOrderBase GetUploadOrder(IDataBase db, string erpOrderNo, int shopId, int vchType, int orderType)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetUploadOrder(db, erpOrderNo, shopId, vchType, orderType);
        }
        public List<RaldalinUpOrderBase> GetUploadOrderList(IDataBase db, string erpOrderNo, int shopId, int vchType, int orderType)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetUploadOrderList(db, erpOrderNo, shopId, vchType, orderType);
        }

        /// <summary>
        /// 订单类型表
        /// SELECT C.Specification ProductSpec,iQty,IIF(B.colorid=0,'',B.colorid) as ProductColor,IIF(B.SizeID=0,'',B.SizeID) as ProductSize,TaxPrice,TotalAmt,UnitCost,B.Memo,InventoryAmount FROM UPOrder AS A INNER JOIN UPOrderDetail AS B ON A.UPOrderID=B.UPOrderID
        /// INNER JOIN t_Goods AS C ON B.GoodsID=C.GoodsID WHERE UPOrderCode='{0}' AND A.shopId = {1} and A.VchType = {2}
        /// </summary>
        /// <returns></returns>  
        public virtual List<RaldalinUpOrderItem> GetRaldalinUpOrderItem(IDataBase db, int shopId, string erpOrderNo, string erpOrderType)
        {
            // Virtual, so a subclass can change how order lines are loaded.
            return FactoryQCTDB.GetRaldalinDal(shopId).GetRaldalinUpOrderItem(db, shopId, erpOrderNo, erpOrderType);
        }
        #endregion

        #region  供应商集合

        /// <summary>
        /// 获取未创建的供应商
        /// 修改为操作相应关系而不是新增到数据库中
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopSuppliers"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public List<SupplierInfoDto> GetNoOperationSupplier(IDataBase db, List<SupplierInfoDto> shopSuppliers, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(shopId)).GetNoOperationSupplier(db, shopSuppliers, shopId);
        }
        #endregion

        #region 分析数据
        /// <summary>
        /// 获取微微拍首页分析
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public WechatIndexStatisticsResult WechatIndexStatistics(IDataBase db, int shopId, string startTime, string endTime)
        {
            // The start and end times are passed as text in the format the store expects.
            return FactoryQCTDB.GetRaldalinDal(shopId).WechatIndexStatistics(db, shopId, startTime, endTime);

        }
        #endregion

        #region Product(商品)关系与价格同步

        /// <summary>
        /// 修改商品关系中的价格
        /// </summary>
        /// <param name="raldalinProductRelations"></param>
        /// <returns></returns>
        public bool SetProductPrice(IDataBase db, RaldalinProductRelations raldalinProductRelations, int shopId)
        {
            // shopId only selects the store. The relation object carries the rest.
            return FactoryQCTDB.GetRaldalinDal(shopId).SetProductPrice(db, raldalinProductRelations);
        }


        /// <summary>
        /// 得到列表的最大时间戳 基价 在售
        /// </summary>
        /// <returns></returns>
        public long GetMaxSyncProductPriceTime(IDataBase db, int shopId)
        {
            // Returns the highest sync timestamp for base and on-sale prices, used as the next
            // lower bound.
            return FactoryQCTDB.GetRaldalinDal(shopId).GetMaxSyncProductPriceTime(db, shopId);
        }

        /// <summary>
        /// 预售
        /// </summary>
        /// <returns></returns>
        public long GetMaxPreSalePriceUpdateTime(IDataBase db, int shopId)
        {
            // Returns the highest update timestamp for pre-sale prices.
            return FactoryQCTDB.GetRaldalinDal(shopId).GetMaxPreSalePriceUpdateTime(db, shopId);
        }
        #endregion

        #region 清空商品模块数据

        public bool DeleteRaldalinProduct(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).DeleteRaldalinProduct(db, shopId);
        }

        public bool TryDeleteRaldalinProduct(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).TryDeleteRaldalinProduct(db, shopId);
        }

        public bool DeleteRaldalinProductFZ(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).DeleteRaldalinProductFZ(db, shopId);
        }

        /// <summary>
        ///  删除商品预售
        ///  delete a_RaldalinProductRelations_SP
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool DeleteRaldalinProductSP(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).DeleteRaldalinProductSP(db, shopId);
        }

        public bool TryDeleteRaldalinProductFZ(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).TryDeleteRaldalinProductFZ(db, shopId);
        }

        #region 属性同步商品扩展信息
        /// <summary>
        /// 新增商品扩展属性信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public bool AddProductAnalysis(IDataBase db, RaldalinProductSpecAIResult model, bool isAdd)
        {
            // The shop comes from model.shopID.
            return FactoryQCTDB.GetRaldalinDal(model.shopID).AddProductAnalysis(db, model, isAdd);
        }
        /// <summary>
        /// 获取品牌名，货品ptype编码
        /// </summary>
        /// <returns></returns>
        public RaldalinProductSpecAIResult GetProductAnalysisByPtypeId(IDataBase db, string ptypeId, int shopId)
        {
            // shopId only selects the store. The lookup is by ptypeId alone.
            return FactoryQCTDB.GetRaldalinDal(shopId).GetProductAnalysisByPtypeId(db, ptypeId);
        }

        #endregion



        #region Product(商品)关系
        /// <summary>
        /// 商品新增 修改关系
        /// SET STATEMENT_TIMEOUT 120; DECLARE @tmp int;INSERT INTO @tmp(ErpPId, ErpSpecID, EcShopSkuID, ErpPrice,CreateTime, UpdateTime, State,Msg,ShopId,ownerId) VALUES('" & ProductSign.ErpProductID & "', '" & ProductSign.ErpStyleID & "','" & ProductSign.EcShopSkuID & "', '" & ProductSign.ErpPrice & "',getdate(), getdate(), '" & TraderStateConst.OPERATIONING & "','" + sMsg + "'," &shopID & ",'" + ProductSign.OwnerID + "');
        ///MERGE a_RaldalinProductRelations AS tb USING (SELECT tb1.* FROM @tmp tb1 WHERE tb1.ErpPId NOT IN (SELECT ErpPId FROM a_RaldalinProductRelations WITH(ROWLOCK) 
        ///where  ShopID=" & shopID & " and (EcshopSkuID='" & ProductSign.EcShopSkuID & "' or increment= '" & ProductSign.EcShopSkuID & "' ) )) ta ON(1 = 0) WHEN NOT MATCHED THEN INSERT(ErpPId, ErpSpecID, EcShopSkuID,ErpPrice, CreateTime, UpdateTime, State, Msg, ShopId,ownerId) 
        ///VALUES(ta.ErpPId, ta.ErpSpecID, ta.EcShopSkuID, ta.ErpPrice, ta.CreateTime, ta.UpdateTime, ta.State, ta.Msg,ta.ShopId,ta.ownerId) WHEN MATCHED THEN UPDATE SET 
        ///ErpSpecID = ta.ErpSpecID,EcShopSkuID=ta.EcShopSkuID,UpdateTime = ta.UpdateTime, State = ta.State, Msg = ta.Msg,ShopId=ta.ShopId,ownerId = ta.ownerId OUTPUT row_count = isnull(max(INSERTED.ID), 0) INTO @tmp ; SELECT row_count from @tmp
        /// </summary>
        /// <returns></returns>
        public bool SetProductRelations(IDataBase db, RaldalinProductRelations raldalinProductRelations, string Type)
        {
            // The shop comes from the relation object. Type is a text mode passed through
            // unchanged.
            return FactoryQCTDB.GetRaldalinDal(raldalinProductRelations.shopID).SetProductRelations(db, raldalinProductRelations, Type);
        }

        /// <summary>
        /// 商品新增 修改关系
        /// SET STATEMENT_TIMEOUT 120; DECLARE @tmp int;INSERT INTO @tmp(ErpPId, ErpSpecID, EcShopSkuID, ErpPrice, CreateTime, UpdateTime, State,Msg,ShopId,ownerId,IsEcDelete,ErpUnit)
        /// VALUES('" & ProductSign.ErpProductID & "', '" & ProductSign.ErpStyleID & "','" & ProductSign.EcShopSkuID & "', '" & ProductSign.ErpPrice & "',getdate(), getdate(), '" & TraderStateConst.OPERATIONING & "','" + sMsg + "'," & shopID & ",'" + ProductSign.OwnerID + "'," & ProductSign.IsEcDelete & ",'" & ProductSign.ErpUnit & "');
        /// MERGE a_RaldalinProductRelations AS tb USING (SELECT tb1.* FROM @tmp tb1 WHERE tb1.ErpPId NOT IN (SELECT ErpPId FROM a_RaldalinProductRelations WITH(ROWLOCK) 
        /// where  ShopID=" & shopID & " and (EcshopSkuID='" & ProductSign.EcShopSkuID & "' or increment= '" & ProductSign.EcShopSkuID & "' ) )) ta ON(1 = 0) WHEN NOT MATCHED THEN INSERT(ErpPId, ErpSpecID, EcShopSkuID,ErpPrice, CreateTime, UpdateTime, State, Msg, ShopId,ownerId,isEcDelete,ErpUnit) 
        /// VALUES(ta.ErpPId, ta.ErpSpecID, ta.EcShopSkuID, ta.ErpPrice, ta.CreateTime, ta.UpdateTime, ta.State, ta.Msg,ta.ShopId,ta.ownerId,ta.IsEcDelete,ta.ErpUnit) 
        /// WHEN MATCHED THEN UPDATE SET ErpSpecID = ta.ErpSpecID,EcShopSkuID=ta.EcShopSkuID,UpdateTime = ta.UpdateTime, State = ta.State, Msg = ta.Msg,ShopId=ta.ShopId,ownerId = ta.ownerId,isEcDelete=ta.IsEcDelete,ErpUnit=ta.ErpUnit
        /// OUTPUT row_count = isnull(max(INSERTED.ID), 0) INTO @tmp ; SELECT row_count FROM @tmp
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="raldalinProductRelations"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public bool SetProductRelationsMulti(IDataBase db, RaldalinConfig cfg, RaldalinProductRelations raldalinProductRelations, string Type)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinProductRelations.shopID).SetProductRelationsMulti(db, cfg, raldalinProductRelations, Type);
        }

        /// <summary>
        /// 删除商品关联
        /// 3.erpId delete from a_RaldalinProductRelations where ShopID={0}  and isEcDelete=0 and  EcshopSkuID in (EcshopSkuID,EcshopSkuID )
        /// </summary>
        /// <param name="ID">蚂蚁的skuid</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns>返回是否成功</returns>
        public bool CloseProductRelations(IDataBase db, string ID, int shopId)
        {
            // ID is the platform SKU. shopId only selects the store.
            return FactoryQCTDB.GetRaldalinDal(shopId).CloseProductRelations(db, ID);
        }

        /// <summary>
        /// 删除商品关联
        /// 3.erpId delete a_RaldalinProductRelations_SP where ShopID = {0} and isEcDelete = 0 and EcshopSkuID = {1} 
        /// </summary>
        /// <param name="ID">蚂蚁的skuid</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns>返回是否成功</returns>
        public bool CloseProductRelationsSP(IDataBase db, string ID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).CloseProductRelationsSP(db, ID);
        }


        /// <summary>
        /// 删除商品关联
        /// 3.erpId delete from a_RaldalinProductRelations_SPDetail where ShopID={0}  and isEcDelete=0 and  RaldalinProductRelations_SPDetailID={1}
        /// </summary>
        /// <param name="detailID">蚂蚁的skuid</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns>返回是否成功</returns>
        public bool CloseProductRelationsDetailSP(IDataBase db, string detailID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).CloseProductRelationsDetailSP(db, detailID);
        }

        /// <summary>
        /// 删除商品关联
        /// 3.erpId delete from a_RaldalinProductRelations where ShopID={0}  and isEcDelete=0 and  EcshopSkuID in (EcshopSkuID,EcshopSkuID )
        /// </summary>
        /// <param name="ID">蚂蚁的skuid</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns>返回是否成功</returns>
        public bool CloseProductRelationsFz(IDataBase db, string ID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).CloseProductRelationsFz(db, ID);
        }

        /// <summary>
        /// 删除商品关联 微库存
        /// 3.erpId delete from a_RaldalinProductRelations where ShopID={0}  and isEcDelete=0 and  EcshopSkuID in (EcshopSkuID,EcshopSkuID )
        /// </summary>
        /// <param name="EcShopSkuId">蚂蚁的skuid</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns>返回是否成功</returns>
        public bool CloseProductRelationsBySkuId(IDataBase db, string EcShopSkuId, string shopId)
        {
            // The shop ID is text here. Null or empty throws a plain Exception before any store is
            // resolved.
            if (!String.IsNullOrEmpty(shopId))
            {
                // Non-numeric text throws during Convert.ToInt32. The original string is still
                // passed down unchanged.
                return FactoryQCTDB.GetRaldalinDal(Convert.ToInt32(shopId)).CloseProductRelationsBySkuId(db, EcShopSkuId, shopId);
            }
            throw new Exception("SHOPID IS NULL");
        }

        /// <summary>
        /// 获取商品关系
        /// </summary>
        /// <param name="ID">蚂蚁的skuid</param>
        /// <param name="shopId">蚂蚁店铺ID</param>
        /// <returns></returns>
        public RaldalinProductRelations GetProductRelations(IDataBase db, string ID, int shopId)
        {
            // ID is the platform SKU. The store call gets no shop ID.
            return FactoryQCTDB.GetRaldalinDal(shopId).GetProductRelations(db, ID);
        }

        /// <summary>
        /// 检查商品关系 1
        /// SELECT isnull(max(isEcDelete+1),0) as isEcDelete ,isnull(count(isEcDelete),0) as isCount,isnull(max(ErpPtypeID),'') as ErpPtypeID,isnull(max(ErpStyleID),'') as ErpStyleID,isnull(max(ErpUnit),'') as erpUnit,isnull(max(OwnerID),'') as OwnerID,max(Extend1) as Extend1,max(Extend2) as Extend2,isnull(max(ErpPrice),0) as ErpPrice,isnull(max(Increment),0) as Increment from a_RaldalinProductRelations where shopId='" & shopID & "' and EcShopSkuID ='" & EcShopSkuID & "'
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <returns></returns>
        public DataRow CheckEcShopProduct(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckEcShopProduct(db, EcShopSkuID, ownerID, shopID);
        }
        /// <summary>
        /// 检查商品关系 2
        /// SELECT isnull(max(isEcDelete+1),0) as isEcDelete ,isnull(count(isEcDelete),0) as isCount,isnull(max(ErpPtypeID),'') as ErpPtypeID,isnull(max(ErpStyleID),'') as ErpStyleID,isnull(max(ErpUnit),'') as erpUnit,isnull(max(OwnerID),'') as OwnerID,max(Extend1) as Extend1,max(Extend2) as Extend2,isnull(max(ErpPrice),0) as ErpPrice,isnull(max(Increment),0) as Increment from a_RaldalinProductRelations where shopId='" & shopID & "' and EcShopSkuID ='" & EcShopSkuID & "'
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <returns></returns>
        public RaldalinMultiProductRelations CheckEcShopProduct(IDataBase db, RaldalinConfig cfg, string EcShopSkuID, string ownerID)
        {
            return FactoryQCTDB.GetRaldalinDal(cfg.shopID).CheckEcShopProduct(db, cfg, EcShopSkuID, ownerID);
        }


        /// <summary>
        /// 检查erp订单 
        /// select top 1 * from   t_Goods  where code =
        /// </summary>
        /// <param name="ErpPId"></param>
        /// <param name="ownerID"></param>
        /// <returns></returns>
        public DataRow CheckErpProduct(IDataBase db, string ErpPId, string ownerID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckErpProduct(db, ErpPId, ownerID, shopID);
        }

        /// <summary>
        /// 检查商品关系 预售
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <returns></returns>
        public DataRow CheckEcShopProductSP(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckEcShopProductSP(db, EcShopSkuID, ownerID, shopID);
        }

        /// <summary>
        /// 检查erp订单 
        /// select top 1 * from   t_Goods  where code =
        /// </summary>  
        public DataRow CheckErpProductFZ(IDataBase db, string ErpPId, string colorId, string sizeId, string ownerID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckErpProductFZ(db, ErpPId, colorId, sizeId, ownerID, shopID);
        }
        /// <summary>
        /// 检查商品关系 微库存
        /// SELECT isnull(max(isEcDelete+1),0) as isEcDelete ,isnull(count(isEcDelete),0) as isCount,isnull(max(ErpPtypeID),'') as ErpPtypeID,isnull(max(ErpStyleID),'') as ErpStyleID,isnull(max(ErpUnit),'') as erpUnit,isnull(max(OwnerID),'') as OwnerID,max(Extend1) as Extend1,max(Extend2) as Extend2,isnull(max(ErpPrice),0) as ErpPrice,isnull(max(Increment),0) as Increment from a_RaldalinProductRelations where shopId='" & shopID & "' and EcShopSkuID ='" & EcShopSkuID & "'
        /// </summary>
        /// <param name="EcShopSkuID"></param> 
        public DataRow CheckEcShopProductFz(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).CheckEcShopProductFz(db, EcShopSkuID, ownerID, shopID);
        }


        /// <summary>
        /// 获取ERP商品id 
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <param name="OwnerID"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public string GetErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetErpGoodsId(db, EcShopSkuID, OwnerID, shopId);
        }

        public string GetFZErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetFZErpGoodsId(db, EcShopSkuID, OwnerID, shopId);
        }

        public string GetSpecErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetFZErpGoodsId(db, EcShopSkuID, OwnerID, shopId);
        }

        /// <summary>
        /// 获取ERP商品规格型号
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <param name="OwnerID"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public string GetErpGoodsNorm(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetErpGoodsNorm(db, EcShopSkuID, OwnerID, shopId);
        }

        /// <summary>
        ///     新建一条商品关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="product"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        public bool AddProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            // The shop comes from qctconfig.shopID, not from the product.
            return FactoryQCTDB.GetRaldalinDal(qctconfig.shopID).AddProduct(db, product, qctconfig);
        }

        public bool AddMoreSpecProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            return FactoryQCTDB.GetRaldalinDal(qctconfig.shopID).AddMoreSpecProduct(db, product, qctconfig);
        }

        public bool SetMoreSpecProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            return FactoryQCTDB.GetRaldalinDal(qctconfig.shopID).SetMoreSpecProduct(db, product, qctconfig);
        }

        public bool SetMoreSpecProductNorm(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            return FactoryQCTDB.GetRaldalinDal(qctconfig.shopID).SetMoreSpecProductNorm(db, product, qctconfig);
        }
        /// <summary>
        ///     修改商品关系表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="product"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        public bool UpdateProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, String msg)
        {
            return FactoryQCTDB.GetRaldalinDal(qctconfig.shopID).UpdateProductSuccess(db, product, qctconfig, msg);
        }

        public bool UpdateMoreSpecProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, String msg)
        {
            return FactoryQCTDB.GetRaldalinDal(qctconfig.shopID).UpdateMoreSpecProductSuccess(db, product, qctconfig, msg);
        }

        /// <summary>
        /// 商品关系新增或修改
        /// </summary>
        /// <param name="product"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public bool DeleteProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinConfig.shopID).DeleteProductSuccess(db, product, raldalinConfig);
        }
        /// <summary>
        ///     查询 productErpId 为空数据
        /// </summary>
        /// <returns></returns>
        public List<RaldalinProductRelations> GetProductIsNull(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).GetProductIsNull(db, shopID);
        }
        /// <summary>
        ///     修改 productErpId为空数据
        /// </summary>
        /// <param name="productList"></param>
        public void UpdateProductIsNull(IDataBase db, List<RaldalinProductRelations> productList, int shopId)
        {
            // shopId only selects the store. The list is updated in place by the store.
            FactoryQCTDB.GetRaldalinDal(shopId).UpdateProductIsNull(db, productList);
        }

        /// <summary>
        ///     添加新增商品商失败信息,只有在发生新增失败时才会进入这个方法
        /// </summary>
        /// <param name="product"></param> 
        /// <returns></returns>
        public bool AddProductFail(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinConfig.shopID).AddProductFail(db, product, raldalinConfig);
        }

        public bool DeleteProductRelationAndAddProductFail(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            return FactoryQCTDB.GetRaldalinDal(raldalinConfig.shopID).DeleteProductRelationAndAddProductFail(db, product, raldalinConfig);
        }
        /// <summary>
        ///    删除 a_RaldalinProductRelations 中的伪删除状态
        /// </summary>
        /// <param name="ErpProductID"></param>
        /// <param name="shopID"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public bool DeleteProductFail(IDataBase db, string ErpProductID, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).DeleteProductFail(db, ErpProductID, shopID);
        }

        public bool DeleteProductFail(IDataBase db, int shopID)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).DeleteProductFail(db, shopID);
        }
        /// <summary>
        ///     根据ecShopSkuIds
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="skuIds"></param>
        /// <returns></returns>
        public List<RaldalinProductRelations> GetProductBySkuIds(IDataBase db, int shopID, List<string> skuIds)
        {
            // skuIds is passed through whole. Handling of an empty list is left to the store.
            return FactoryQCTDB.GetRaldalinDal(shopID).GetProductBySkuIds(db, shopID, skuIds);
        }
        /// <summary>
        ///      微库存根据ecShopSkuIds
        /// </summary>
        /// <returns></returns>
        public List<RaldalinProductRelationsDetail> GetProductBySkuIdsFZ(IDataBase db, int shopID, List<string> skuIds)
        {
            return FactoryQCTDB.GetRaldalinDal(shopID).GetProductBySkuIdsFZ(db, shopID, skuIds);
        }


        public virtual bool TriggerProductUpdate(IDataBase db, int shopId, string ErpProductID)
        {
            // Virtual, so a subclass can replace how a product update is triggered.
            return FactoryQCTDB.GetRaldalinDal(shopId).TriggerProductUpdate(db, shopId, ErpProductID);
        }
        #endregion

        #region 手动商品同步


        /// <summary>
        /// Paged product list for manual sync, filtered by keyword.
        /// </summary>
        public QueryListResult<PtypeInfo> GetRaldalinSyncProductList(IDataBase db, int shopId, int pageIndex, int pageSize, string keyword)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).GetRaldalinSyncProductList(db, shopId, pageIndex, pageSize, keyword);
        }

        public bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // pIds is one string holding the product IDs, split by the store.
            return FactoryQCTDB.GetRaldalinDal(shopId).AddRaldalinSyncProduct(db, shopId, pIds);
        }

        public bool DeleteRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            return FactoryQCTDB.GetRaldalinDal(shopId).DeleteRaldalinSyncProduct(db, shopId, pIds);
        }
        public bool UpdateProductIsStop(IDataBase db, int shopId, RaldalinProductRelations product)
        {
            // Both shopId and the product are passed, and shopId also selects the store.
            return FactoryQCTDB.GetRaldalinDal(shopId).UpdateProductIsStop(db, shopId, product);
        }
        #endregion
        #endregion
    }
}
