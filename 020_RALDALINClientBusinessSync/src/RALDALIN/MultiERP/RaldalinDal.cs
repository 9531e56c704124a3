/*
 * Runs each base data-access operation for a shop's products, customers, salesmen, storages,
 * stock, prices and order-upload settings against one of several ERP ledgers. Most overrides
 * require db.MultiDb.DB and throw a BusinessException without it. The configuration and
 * order-upload overrides instead fall back to db itself. Product, customer and storage bindings
 * are written to the ledger's own relation table first, and then to an index row through db that
 * carries the ledger's dbName and ID. The CheckEcShop* overloads read that index either across all
 * ledgers or filtered to the current one, depending on cfg.MultiBillSplitType. The bulk clearing
 * methods walk every entry of db.MultiDbList, some in turn on the calling thread and some through
 * ThreadHelper.StartNew.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ShopProduct;
using RALDALIN.Client.Model.ErpStore;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    /// <summary>
    /// Routes each data-access call to the active sub-ledger in db.MultiDb.DB, while the mapping
    /// index tables (RaldalinMulti*Relations) are written through db itself. Every override that
    /// talks to a sub-ledger depends on db.MultiDb being set before it is called.
    /// </summary>
    public class RaldalinDal : InterFace.RaldalinDal
    {
        #region  基础数据操作

        /// <summary>
        /// Unlike the overrides that throw, this read falls back to db itself when no ledger is
        /// selected. It therefore works both before and after a ledger is chosen, reading the
        /// shop's config from whichever connection the test picks.
        /// </summary>
        public override RaldalinConfig GetRaldalinConfig(IDataBase db, string shopID)
        {
            if(db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetRaldalinConfig(db, shopID);
            }
            return base.GetRaldalinConfig(db.MultiDb.DB,shopID);
        }

        /// <summary>
        /// Same fallback as GetRaldalinConfig. Extension settings for shopId come from the selected
        /// ledger if there is one, otherwise from db.
        /// </summary>
        public override List<RaldalinExtConfig> GetRaldalinExtConfigList(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetRaldalinExtConfigList(db, shopId);
            }
            return base.GetRaldalinExtConfigList(db.MultiDb.DB, shopId);
        }

        #endregion
        #region 系统设置

        /// <summary>
        /// Writes to the selected ledger when one is set, else to db. GetRaldalinConfig makes the
        /// same test, so a read-back sees this write only under the same ledger selection.
        /// </summary>
        public override bool UpdateConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.UpdateConfig(db, raldalinConfig);
            }
            return base.UpdateConfig(db.MultiDb.DB, raldalinConfig);
        }

        /// <summary>
        /// Same selection rule as UpdateConfig, so SaveExtConfig and GetRaldalinExtConfigList stay
        /// paired on one connection.
        /// </summary>
        public override bool SaveExtConfig(IDataBase db, RaldalinExtConfig model)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.SaveExtConfig(db, model);
            }
            return base.SaveExtConfig(db.MultiDb.DB,model);
        }

        public override string GetDBTS(IDataBase db, string table = "")
        {
            // A ledger must be selected here, and the base call gets the sub-ledger connection.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetDBTS(db.MultiDb.DB, table);
        }

        #endregion
        #region 商品管理

        /// <summary>
        /// Order matters here. The binding goes into the ledger first, then into the index through
        /// db, and only then are other ledgers' bindings cleared. Every failure surfaces as a
        /// BusinessException rather than false. A normal return is true, because
        /// SetMultiProductRelations either returns true or throws.
        /// </summary>
        public override bool SetProductRelationsMulti(IDataBase db, RaldalinConfig cfg, RaldalinProductRelations raldalinProductRelations, string Type)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // If the ledger write fails, no index row is written and no other ledger is touched.
            if(!base.SetProductRelations(db.MultiDb.DB, raldalinProductRelations, Type))
            {
                throw new BusinessException("子账套设置商品对应关系失败");
            }
            // The index row records db.MultiDb.dbName and db.MultiDb.ID. This lets
            // CheckEcShopProduct later tell which ledger holds the SKU binding.
            bool flag = SetMultiProductRelations(db, cfg, raldalinProductRelations, db.MultiDb.dbName,db.MultiDb.ID, Type);
            if(flag)
            {
                ClearOtherDbRelation(db, cfg, raldalinProductRelations);
            }
            return flag;
        }
        /// <summary>
        /// 清除别的数据库绑定
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="raldalinProductRelations"></param>
        private void ClearOtherDbRelation(IDataBase db, RaldalinConfig cfg, RaldalinProductRelations raldalinProductRelations)
        {
            // The name is read once before the loop, so every delegate puts the owning ledger's
            // name into its message. For example, a binding set in ledger "A" puts "A" into the
            // message sent to ledgers B and C.
            string masterDbName = db.MultiDb.dbName;
            // Only under BillSplitByErpProductId are other ledgers' bindings for this product
            // cleared. Under any other MultiBillSplitType nothing happens, and each ledger keeps
            // its own binding.
            if (cfg.MultiBillSplitType== EnumMultiBillSplitType.BillSplitByErpProductId)
            {
                List<MultiDBInfo> dblist = db.MultiDbList;
                for (int i = 0; i < dblist.Count; i++)
                {
                    //防止单据读取时彼此影响
                    RaldalinProductRelations threadRaldalinProductRelations;
                    // The current ledger is skipped by ID so its freshly written binding survives.
                    // With ledgers 1, 2 and 3 and current ledger 2, delegates are started only for
                    // 1 and 3.
                    if (dblist[i].ID != db.MultiDb.ID)
                    {
                        // Because the variable is declared inside the loop body, each delegate
                        // captures its own variable holding the object returned by this Copy call.
                        // It does not share the loop's last value.
                        threadRaldalinProductRelations = raldalinProductRelations.Copy<RaldalinProductRelations>();
                        // The ledger is passed as the state argument and cast back inside. No
                        // result from the queued work is read, and the method returns without
                        // inspecting it.
                        ThreadHelper.StartNew(o => {
                            MultiDBInfo multiDBInfo = (MultiDBInfo)o;
                            threadRaldalinProductRelations.state = "1";
                            threadRaldalinProductRelations.message = "该商品在账套【"+ masterDbName+"】已设置过对应关系";
                            // A new RaldalinDal runs DeleteProductRelationAndAddProductFail with
                            // the other ledger's DB passed directly. The state "1" and the message
                            // naming the owning ledger go along on the copy.
                            new RaldalinDal().DeleteProductRelationAndAddProductFail(multiDBInfo.DB, threadRaldalinProductRelations, cfg);
                        }, dblist[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the index row from the ledger's binding. RelationId is the binding's ID inside
        /// the ledger, and the EC SKU and product IDs are stored via ToString. Type is passed
        /// through unchanged. The method returns true or throws, so callers never receive false
        /// from it.
        /// </summary>
        private bool SetMultiProductRelations(IDataBase db, RaldalinConfig cfg, RaldalinProductRelations raldalinProductRelations,string dbName,int dbId,string Type)
        {
            RaldalinMultiProductRelations raldalinMultiProductRelations = new RaldalinMultiProductRelations {
                shopId = raldalinProductRelations.shopID,
                RelationId = raldalinProductRelations.ID,
                dbName = dbName,
                dbInfoId= dbId,
                EcShopSkuID = raldalinProductRelations.EcShopSkuID.ToString(),
                EcShopProductID = raldalinProductRelations.EcShopProductID.ToString(),
                EcShopSkuNo = raldalinProductRelations.EcShopSkuNo,
                EcShopSkuName = raldalinProductRelations.EcShopSkuName,
                EcShopSpecification = raldalinProductRelations.EcShopSpecification,
                OwnerID = raldalinProductRelations.OwnerID,
                OwnerNo = raldalinProductRelations.OwnerNo,
                OwnerName = raldalinProductRelations.OwnerName,
                ErpProductID = raldalinProductRelations.ErpProductID,
                ErpProductNo = raldalinProductRelations.ErpProductNo,
                ErpProductName = raldalinProductRelations.ErpProductName,
            };
            // The index write goes through db, not the ledger DB, and a false result becomes a
            // BusinessException.
            if(!new RaldalinMultiProductRelationsDal().SetProductRelations(db,cfg,raldalinMultiProductRelations, Type))
            {
                throw new BusinessException("主账套设置商品对应关系索引失败");
            }
            return true;
        }

        /// <summary>
        /// From here on, product binding operations have no fallback to db. Without a selected
        /// ledger they throw instead of reading or writing anything.
        /// </summary>
        public override RaldalinProductRelations GetProductRelations(IDataBase db, string ID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetProductRelations(db.MultiDb.DB, ID);
        }

        /// <summary>
        /// This is a two-step unbind: the ledger row first, then the index row for the pair
        /// (db.MultiDb.ID, ID). A false from either step becomes a BusinessException. If the second
        /// step fails, the ledger row is already gone.
        /// </summary>
        public override bool CloseProductRelations(IDataBase db, string ID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            if (!base.CloseProductRelations(db.MultiDb.DB, ID))
            {
                throw new BusinessException("子账套取消商品对应关系失败");
            }
            if(!new RaldalinMultiProductRelationsDal().CloseProductRelations(db,db.MultiDb.ID, ID))
            {
                throw new BusinessException("主账套取消商品对应关系索引失败");
            }
            return true;
        }

        /// <summary>
        /// This overload checks the ledger's own binding table and returns a DataRow. The overload
        /// below searches the index through db instead.
        /// </summary>
        public override DataRow CheckEcShopProduct(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.CheckEcShopProduct(db.MultiDb.DB,EcShopSkuID,ownerID,shopID);
        }

        /// <summary>
        /// Finds a SKU binding in the index. Parameters are added to db before the query is chosen,
        /// so both variants share them, and shopID comes from cfg.shopID. Example: ledgers 1 and 2,
        /// SKU bound in ledger 2, current ledger 1. Under BillSplitByErpProductId the ledger-2 row
        /// is returned. Under any other mode the dbInfoId filter excludes it and no row matches.
        /// </summary>
        public override RaldalinMultiProductRelations CheckEcShopProduct(IDataBase db, RaldalinConfig cfg, string EcShopSkuID, string ownerID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("ownerID", ownerID);
            db.AddInParam("shopID", cfg.shopID);
            //单据账套按商品划分
            string sql = null;
            //由于主子账套关系的存在，需要兼容以前的数据，所以复制多套账的时候 multiDBInfo.dbName=ErpDBName
            if (cfg.MultiBillSplitType == EnumMultiBillSplitType.BillSplitByErpProductId)
            {
				sql = "select * from RaldalinMultiProductRelations where EcShopSkuID=@EcShopSkuID and ownerID=@ownerID and shopID=@shopID";
			}
            else
            {
                // dbInfoId is added only in this branch, so the product-split query carries no
                // ledger filter or parameter.
                db.AddInParam("dbInfoId", db.MultiDb.ID);
                sql = "select * from RaldalinMultiProductRelations where EcShopSkuID=@EcShopSkuID and ownerID=@ownerID and shopID=@shopID and dbInfoId=@dbInfoId";
            }
            return db.GetEntity<RaldalinMultiProductRelations>(sql);
        }
        /// <summary>
        /// The filtering of shopSkus is done by the base method against the current ledger's tables
        /// only.
        /// </summary>
        public override List<ShopProductInfoDto> GetNoOperationSku(IDataBase db, List<ShopProductInfoDto> shopSkus, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetNoOperationSku(db.MultiDb.DB, shopSkus, shopId);
        }

        /// <summary>
        /// The optional ErpProductID is forwarded as given, including its default null.
        /// </summary>
        public override bool TriggerProductUpdate(IDataBase db, int shopId, string ErpProductID = null)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.TriggerProductUpdate(db.MultiDb.DB, shopId,ErpProductID);
        }

        /// <summary>
        /// The two DeleteProductFail overloads both act on the current ledger only. This one clears
        /// the whole shop, and the next clears a single ERP product.
        /// </summary>
        public override bool DeleteProductFail(IDataBase db, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.DeleteProductFail(db.MultiDb.DB,shopID);
        }

        public override bool DeleteProductFail(IDataBase db, string erpProductID, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.DeleteProductFail(db.MultiDb.DB, erpProductID,shopID);
        }

        #endregion
        #region 客户档案

        /// <summary>
        /// This overload checks the ledger's own store binding table. The entity overload below
        /// searches the index through db.
        /// </summary>
        public override DataRow CheckEcShopStore(IDataBase db, string EcShopStoreID, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.CheckEcShopStore(db.MultiDb.DB,EcShopStoreID,shopID);
        }

        /// <summary>
        /// Store counterpart of the SKU index lookup, but the cross-ledger search applies under
        /// BillSplitByEcshopStoreID. Example: store bound in ledger 2 while ledger 1 is current.
        /// That mode returns the ledger-2 row, and any other mode adds dbInfoId=1 and finds no row.
        /// </summary>
        public override RaldalinMultiCustomerRelations CheckEcShopStore(IDataBase db, RaldalinConfig cfg,  string EcShopStoreID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            db.AddInParam("shopID", cfg.shopID);
            //单据账套按店铺划分
            string sql = null;
            //由于主子账套关系的存在，需要兼容以前的数据，所以复制多套账的时候 multiDBInfo.dbName=ErpDBName
            if (cfg.MultiBillSplitType == EnumMultiBillSplitType.BillSplitByEcshopStoreID)
            {
                sql = "select * from RaldalinMultiCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID";
            }
            else
            {
                db.AddInParam("dbInfoId", db.MultiDb.ID);
                sql = "select * from RaldalinMultiCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID and dbInfoId=@dbInfoId";
            }
            return db.GetEntity<RaldalinMultiCustomerRelations>(sql);
        }

        #endregion
        #region 商品进出库

        /// <summary>
        /// Resolves the ERP goods ID from the current ledger's bindings only. A SKU bound solely in
        /// another ledger is not found here.
        /// </summary>
        public override string GetErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetErpGoodsId(db.MultiDb.DB, EcShopSkuID, OwnerID, shopId);
        }
        /// <summary>
        /// Paging arguments and keyword are forwarded unchanged, so page counts reflect the current
        /// ledger's data only.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetRaldalinSyncProductList(IDataBase db, int shopId, int pageIndex, int pageSize, string keyword)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetRaldalinSyncProductList(db.MultiDb.DB, shopId,pageIndex, pageSize, keyword);
        }

        /// <summary>
        /// pIds is forwarded as one string to the base delete on the current ledger.
        /// </summary>
        public override bool DeleteRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.DeleteRaldalinSyncProduct(db.MultiDb.DB, shopId, pIds);
        }

        #endregion
        #region 清空数据

        /// <summary>
        /// Clears the product index through RaldalinMultiProductRelationsDal on db first and
        /// returns that result. Each ledger's DeleteRaldalinProduct then runs in turn on this
        /// thread and its bool is ignored, so true reports only the index delete.
        /// </summary>
        public override bool DeleteRaldalinProduct(IDataBase db, int shopId)
        {
            bool flag = new RaldalinMultiProductRelationsDal().DeleteRaldalinProduct(db, shopId);
            // MultiDbList is not checked for null here, unlike in DeleteRaldalinCustomer.
            foreach(MultiDBInfo multiDBInfo in db.MultiDbList) { 
                base.DeleteRaldalinProduct(multiDBInfo.DB,shopId);
            }
            return flag;
        }

        #endregion

        /// <summary>
        /// Three steps: insert the binding into the ledger, read it back by SKU to learn its ID,
        /// then write the index with Type "1". shopID is overwritten from qctconfig first so the
        /// insert and the read-back use the same shop. The caller's product object keeps the
        /// changed shopID and ID.
        /// </summary>
        public override bool AddProduct(IDataBase db, RaldalinProductRelations product,RaldalinConfig qctconfig)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            product.shopID = qctconfig.shopID;
            if (!base.AddProduct(db.MultiDb.DB, product, qctconfig))
            {
                throw new BusinessException("子账套设置商品对应关系失败");
            }
            // base.AddProduct returns only a bool, so the read-back supplies the row ID. Example:
            // SKU 5001 in shop 12 comes back with ID 88, and 88 becomes the index RelationId.
            RaldalinProductRelations raldalinProductRelations = base.GetProductBySkuId(db.MultiDb.DB, qctconfig.shopID, product.EcShopSkuID);
            if(raldalinProductRelations == null)
            {
                throw new BusinessException("子账套商品对应关系设置失败");
            }
            product.ID = raldalinProductRelations.ID;
            return SetMultiProductRelations(db, qctconfig, product, db.MultiDb.dbName,db.MultiDb.ID, "1");
        }

        /// <summary>
        /// A failed add is recorded only in the current ledger and no index row is written.
        /// </summary>
        public override bool AddProductFail(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.AddProductFail(db.MultiDb.DB, product, raldalinConfig);
        }

        /// <summary>
        /// The update path passes Type "0" to the index write, where AddProduct passes "1". The
        /// product's existing ID is used as RelationId without a read-back.
        /// </summary>
        public override bool UpdateProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, string msg)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            if (!base.UpdateProductSuccess(db.MultiDb.DB, product, qctconfig,msg))
            {
                throw new BusinessException("子账套设置商品对应关系失败");
            }
            return SetMultiProductRelations(db, qctconfig, product, db.MultiDb.dbName, db.MultiDb.ID, "0");
        }

        /// <summary>
        /// The index row is removed before the ledger row. The index call's result is ignored, so
        /// the return value reflects only the ledger-side delete.
        /// </summary>
        public override bool DeleteProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            //移除对应主单据
            new RaldalinMultiProductRelationsDal().CloseProductRelations(db, product.ErpProductID, db.MultiDb.ID);
            return base.DeleteProductSuccess(db.MultiDb.DB, product, raldalinConfig);
        }

		/// <summary>
		/// Customer counterpart of SetProductRelationsMulti, with the same order: ledger table,
		/// then index through db, then clearing of other ledgers. It returns true or throws.
		/// </summary>
		public override bool SetStoreRelationsMulti(IDataBase db, RaldalinConfig cfg, RaldalinCustomerRelations raldalinCustomerRelations, string Type)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            if (!base.SetStoreRelations(db.MultiDb.DB, raldalinCustomerRelations, Type))
            {
                throw new BusinessException("子账套设置往来单位对应关系失败");
            }
            bool flag = SetMultiStoreRelations(db, cfg, raldalinCustomerRelations, Type);
            if (flag)
            {
                ClearOtherDbRelation(db, cfg, raldalinCustomerRelations);
            }
            return flag;
        }
        /// <summary>
        /// 清除别的数据库绑定
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="raldalinCustomerRelations"></param>
        private void ClearOtherDbRelation(IDataBase db, RaldalinConfig cfg, RaldalinCustomerRelations raldalinCustomerRelations)
        {
            // As in the product version, the owning ledger's name is captured once before the loop
            // for every delegate's message.
            string masterDbName = db.MultiDb.dbName;
            // Other ledgers' customer bindings are cleared only when bills split by EC store ID.
            // Other modes leave every ledger's binding in place.
            if (cfg.MultiBillSplitType == EnumMultiBillSplitType.BillSplitByEcshopStoreID)
            {
                List<MultiDBInfo> dblist = db.MultiDbList;
                for (int i = 0; i < dblist.Count; i++)
                {
                    //防止单据读取时彼此影响
                    RaldalinCustomerRelations threadRaldalinCustomerRelations;
                    if (dblist[i].ID != db.MultiDb.ID)
                    {
                        // A per-iteration copy again. Unlike the product version, only message is
                        // set on it before the call, and state keeps its copied value.
                        threadRaldalinCustomerRelations =raldalinCustomerRelations.Copy<RaldalinCustomerRelations>();
                        ThreadHelper.StartNew(o => {
                            MultiDBInfo multiDBInfo = (MultiDBInfo)o;
                            threadRaldalinCustomerRelations.message = "该往来单位在账套【" + masterDbName + "】已设置过对应关系";
                            // DeleteCustomerRelationAndAddBtypeFail runs on a new instance with
                            // that ledger's DB passed directly.
                            new RaldalinDal().DeleteCustomerRelationAndAddBtypeFail(multiDBInfo.DB, threadRaldalinCustomerRelations, cfg);
                        }, dblist[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the customer index row, reading the ledger name and ID straight from db.MultiDb
        /// rather than taking them as arguments. It returns true or throws.
        /// </summary>
        private bool SetMultiStoreRelations(IDataBase db, RaldalinConfig cfg, RaldalinCustomerRelations raldalinCustomerRelations, string Type)
        {
            RaldalinMultiCustomerRelations raldalinMultiCustomerRelations = new RaldalinMultiCustomerRelations
            {
                shopId = raldalinCustomerRelations.shopID,
                RelationId = raldalinCustomerRelations.ID,
                dbName = db.MultiDb.dbName,
                dbInfoId= db.MultiDb.ID,
                EcShopStoreID = raldalinCustomerRelations.EcShopStoreID.ToString(),
                EcShopStoreNo = raldalinCustomerRelations.EcShopStoreNo,
                EcShopStoreName = raldalinCustomerRelations.EcShopStoreName,
                ErpBtypeID = raldalinCustomerRelations.ErpBtypeID,
                ErpBtypeNo = raldalinCustomerRelations.ErpBtypeNo,
                ErpBtypeName = raldalinCustomerRelations.ErpBtypeName,
            };
            bool flag = new RaldalinMultiCustomerRelationsDal().SetStoreRelationsMulti(db, cfg, raldalinMultiCustomerRelations, Type);
            if (!flag)
            {
                throw new BusinessException("主账套设置商品对应关系索引失败");
            }
            return flag;
        }
        #region  清空数据
        /// <summary>
        /// Unbinds in the ledger first, then removes the index row for the current ledger ID, ID
        /// and shopId. A false from either becomes a BusinessException, and the ledger row stays
        /// deleted if the index step fails.
        /// </summary>
        public override bool ClearCustomerRelations(IDataBase db, string ID, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            if (!base.ClearCustomerRelations(db.MultiDb.DB, ID, shopId))
            {
                throw new BusinessException("子账套取消往来单位对应关系失败");
            }
            if (!new RaldalinMultiCustomerRelationsDal().ClearCustomerRelations(db, db.MultiDb.ID,ID,shopId))
            {
                throw new BusinessException("主账套取消往来单位对应关系索引失败");
            }
            return true;
        }

        /// <summary>
        /// bIds is forwarded as one string to the current ledger's delete.
        /// </summary>
        public override bool DeleteRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.DeleteRaldalinSyncCustomer(db.MultiDb.DB, shopId, bIds);
        }

        /// <summary>
        /// Needs a non-empty MultiDbList but no selected ledger. The first ExecSQL on db resets
        /// three customer sync flags in RaldalinConfig and deletes the customer index rows, and its
        /// result is not checked.
        /// </summary>
        public override bool DeleteRaldalinCustomer(IDataBase db, int shopId)
        {
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("账套列表不能为空");
            }
            // With shopId 12, both placeholders become 12, giving "update RaldalinConfig set ...
            // where shopID=12" followed by "delete from RaldalinMultiCustomerRelations where
            // shopID=12".
            db.ExecSQL(string.Format("update RaldalinConfig set isSyncCustomer=0,isSyncDeleteCustomer=0,isSyncUpdateCustomer=0 where shopID={0};\r\n                          delete from RaldalinMultiCustomerRelations where shopID={1}", shopId, shopId));
            for (int i = 0; i < db.MultiDbList.Count; i++)
            {
                // Declared inside the loop so each delegate receives its own ledger's connection,
                // passed as state and cast back inside.
                IDataBase multiDb = db.MultiDbList[i].DB;
                ThreadHelper.StartNew(o => {
                    IDataBase multiDbTemp = (IDataBase)o;
                    // Each ledger deletes the shop's customer bindings and its customer fail rows
                    // in one batch, again with shopId in both placeholders.
                    string sql = string.Format("delete from RaldalinCustomerRelations where shopID={0};\r\n                                 delete from RaldalinCustomerFail where ShopID={1};", shopId, shopId);
                    multiDbTemp.ExecSQL(sql);
                }, multiDb);
            }
            // True is returned after the deletes are handed to ThreadHelper.StartNew. No ExecSQL
            // result from them is read.
            return true;
        }

        /// <summary>
        /// shopStores is filtered by the base method against the current ledger only.
        /// </summary>
        public override List<StoreInfoDto> GetNoOperationStore(IDataBase db, List<StoreInfoDto> shopStores, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetNoOperationStore(db.MultiDb.DB, shopStores,shopId);
        }

        /// <summary>
        /// Removes one ERP customer's fail row in the current ledger; the shop-wide overload
        /// appears further down.
        /// </summary>
        public override bool DeleteBtypeFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.DeleteBtypeFail(db.MultiDb.DB, ErpBtypeID, shopID);
        }
        #endregion

        #region 新增修改删除
        /// <summary>
        /// 触发客户更新
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool TriggerCustomerUpdate(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // The trigger runs only against the current ledger; other ledgers are not updated by
            // this call.
            return base.TriggerCustomerUpdate(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// 删除客户对应关系
        /// </summary>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override bool DeleteBtypeFail(IDataBase db, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Shop-wide counterpart of DeleteBtypeFail(db, ErpBtypeID, shopID), also limited to
            // the current ledger.
            return base.DeleteBtypeFail(db.MultiDb.DB,shopID);
        }
        #endregion

        /// <summary>
        /// 获取客户列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetRaldalinSyncCustomerList(IDataBase db, int shopId, int pageIndex, int pageSize, string keyword)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // The list is paged from the current ledger only; keyword and paging pass through
            // unchanged.
            return base.GetRaldalinSyncCustomerList(db.MultiDb.DB, shopId,pageIndex, pageSize, keyword);
        }

        /// <summary>
        /// 清除店铺往来单位关系
        /// </summary>
        /// <param name="EcShopStoreID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override bool CloseCustomerRelations(IDataBase db, string EcShopStoreID, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Only the ledger-side binding is closed here. Unlike ClearCustomerRelations, the
            // index row on db is not touched.
            return base.CloseCustomerRelations(db.MultiDb.DB, EcShopStoreID, shopID);
        }

        /// <summary>
        /// 添加客户对应关系失败
        /// </summary>
        /// <param name="btype"></param>
        /// <returns></returns>
        public override bool AddBtypeFail(IDataBase db, RaldalinCustomerRelations btype,RaldalinConfig raldalinConfig)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Failure rows live in the current ledger; no index entry is made.
            return base.AddBtypeFail(db.MultiDb.DB, btype ,raldalinConfig);
        }

        /// <summary>
        /// Needs a non-empty MultiDbList. Each ledger's employee data is cleared through
        /// ThreadHelper.StartNew.
        /// </summary>
        public override bool DeleteRaldalinEmployee(IDataBase db, int shopId)
        {
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("账套列表不能为空");
            }
            for (int i = 0; i < db.MultiDbList.Count; i++)
            {
                //防止单据读取时彼此影响
                IDataBase multiDb = db.MultiDbList[i].DB;
                ThreadHelper.StartNew(o => {
                    // The lambda ignores its state argument and uses the captured per-iteration
                    // multiDb. It calls base, so this override's list check is not run again for
                    // each ledger.
                    base.DeleteRaldalinEmployee(multiDb, shopId);
                }, multiDb);
            }
            // Returns true once every delegate has been handed off, whatever the individual
            // deletes return.
            return true;
        }

        public override DataRow CheckEcShopSaleManEmployee(IDataBase db, string EcShopSaleManID, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.CheckEcShopSaleManEmployee(db.MultiDb.DB, EcShopSaleManID, shopID);
        }

        /// <summary>
        /// Salesman bindings, unlike product, customer and storage bindings, get no index row on
        /// db. Only the current ledger's table is written.
        /// </summary>
        public override bool SetSalesManRelations(IDataBase db, RaldalinEmployeeSalesManRelations raldalinEmpRelations, string Type)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.SetSalesManRelations(db.MultiDb.DB, raldalinEmpRelations, Type);
        }

        public override bool ClearSaleManRelations(IDataBase db, string ID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Clears the salesman binding in the current ledger only, matching
            // SetSalesManRelations.
            return base.ClearSaleManRelations(db.MultiDb.DB, ID);
        }

        /// <summary>
        /// Same shape as DeleteRaldalinProduct. The storage index is cleared through db and its
        /// result returned, then each ledger is cleared in turn with results ignored.
        /// </summary>
        public override bool DeleteRaldalinStorage(IDataBase db, int shopId)
        {
            bool flag = new RaldalinMultiStorageRelationsDal().DeleteRaldalinStorage(db, shopId);
            foreach (MultiDBInfo multiDBInfo in db.MultiDbList)
            {
                base.DeleteRaldalinStorage(multiDBInfo.DB, shopId);
            }
            return flag;
        }

        /// <summary>
        /// Same pattern as DeleteRaldalinEmployee: non-empty list required, one delegate per
        /// ledger, true returned after handing them off.
        /// </summary>
        public override bool DeleteRaldalinSupplier(IDataBase db, int shopId)
        {
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("账套列表不能为空");
            }
            for (int i = 0; i < db.MultiDbList.Count; i++)
            {
                //防止单据读取时彼此影响
                IDataBase multiDb = db.MultiDbList[i].DB;
                ThreadHelper.StartNew(o => {
                    base.DeleteRaldalinSupplier(multiDb, shopId);
                }, multiDb);
            }
            return true;
        }

        public override List<SupplierInfoDto> GetNoOperationSupplier(IDataBase db, List<SupplierInfoDto> shopSuppliers, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Supplier filtering uses the current ledger's tables only.
            return base.GetNoOperationSupplier(db.MultiDb.DB, shopSuppliers, shopId);
        }

        #region 仓储管理
        /// <summary>
        /// 获取所有EcShopStorageId
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopStorageId(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // The IDs come from the current ledger's storage bindings, not from the index on db.
            return base.GetAllEcShopStorageId(db.MultiDb.DB,shopId);
        }
        /// <summary>
        /// 重置所有是否删除字段为0
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinStorageRelation(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // This reset and LogicDeleteRaldalinStorageRelationByEcShopStorageId below both act on
            // the current ledger only; index rows on db are left as they are.
            return base.ResetAllIsEcDeleteRaldalinStorageRelation(db.MultiDb.DB,shopId);
        }
        /// <summary>
        /// 逻辑删除删掉的Id
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="storageIdList"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinStorageRelationByEcShopStorageId(IDataBase db, int shopId, System.Collections.Generic.List<int> storageIdList)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.LogicDeleteRaldalinStorageRelationByEcShopStorageId(db.MultiDb.DB,shopId,storageIdList);
        }
        /// <summary>
        /// 添加修改的时候  根据店铺的仓储ID获取count
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override string CheckEcShopStorage(IDataBase db, string EcShopStorageID, int shopID)
        {
            // No ledger check here. The count runs over the index on db for the whole shop, so a
            // storage bound in any ledger counts. Example: bound in ledgers 1 and 3 gives a count
            // of 2, returned through GetString.
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopID", shopID);
            //由于主子账套关系的存在，需要兼容以前的数据，所以复制多套账的时候 multiDBInfo.dbName=ErpDBName
            string sql = "select count(1) from RaldalinMultiStorageRelations where EcShopStorageID=@EcShopStorageID and shopID=@shopID";
            return db.GetString(sql);
        }

        public override bool SetStorageRelations(IDataBase db, RaldalinStorageRelations raldalinStorageRelations, string Type)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            //先插入子账套绑定表
            base.SetStorageRelations(db.MultiDb.DB, raldalinStorageRelations, Type);
            //插入主绑定表
            //安全措施
            if(string.IsNullOrWhiteSpace(raldalinStorageRelations.EcShopStorageID)|| raldalinStorageRelations.ErpStorageID < 1)
            {
                return false;
            }
            db.AddInParam("EcShopStorageID", raldalinStorageRelations.EcShopStorageID);
            db.AddInParam("EcShopStorageNo", raldalinStorageRelations.EcShopStorageNo);
            db.AddInParam("EcShopStorageName", raldalinStorageRelations.EcShopStorageName);
            db.AddInParam("ErpStorageID", raldalinStorageRelations.ErpStorageID);
            db.AddInParam("ErpStorageNo", raldalinStorageRelations.ErpStorageNo);
            db.AddInParam("ErpStorageName", raldalinStorageRelations.ErpStorageName);
            // CreateTime and UpdateTime each read DateTime.Now separately, so they can differ
            // slightly.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinStorageRelations.ShopID);
            db.AddInParam("RelationId", raldalinStorageRelations.ID);
            db.AddInParam("DbName", db.MultiDb.dbName);
            db.AddInParam("DbInfoId", db.MultiDb.ID);
            string sql = "";
            // Type "1" replaces the index row. Any row for the same shop, ERP storage and ledger
            // is deleted, then one is inserted, so repeated calls leave one row per combination.
            if (Type == "1")
            {
                sql = "delete from [RaldalinMultiStorageRelations] where shopID=@shopID and ErpStorageID=@ErpStorageID and DbInfoId=@DbInfoId;";
                sql += @"INSERT INTO [RaldalinMultiStorageRelations]
 ([EcShopStorageID], [EcShopStorageNo], [EcShopStorageName], [ErpStorageID], [ErpStorageNo], [ErpStorageName],[CreateTime],[UpdateTime],[shopID],[RelationId],[DbName],[DbInfoId]) 
VALUES (@EcShopStorageID,@EcShopStorageNo,@EcShopStorageName,@ErpStorageID,@ErpStorageNo,@ErpStorageName,@CreateTime,@UpdateTime,@shopID,@RelationId,@DbName,@DbInfoId);";
            }
            else
            {
                // Other Type values update the row found by ErpStorageID, shopID and DbInfoId.
                // CreateTime and DbInfoId are left as they were. The statement returns the ExecSQL
                // result, including when no row matched.
                sql = @"update RaldalinMultiStorageRelations set EcShopStorageID=@EcShopStorageID,EcShopStorageNo=@EcShopStorageNo,
EcShopStorageName=@EcShopStorageName,ErpStorageNo=@ErpStorageNo,ErpStorageName=@ErpStorageName,UpdateTime=@UpdateTime,RelationId=@RelationId,DbName=@DbName
where ErpStorageID=@ErpStorageID and shopID=@shopID and DbInfoId=@DbInfoId";
            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 清除店铺与仓储对应关系
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public override bool ClearStorageRelations(IDataBase db, string ID)
        {
            // The ledger-side clear's result is ignored, so the return value reflects only the
            // index delete.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            //先清除子账套绑定
            base.ClearStorageRelations(db.MultiDb.DB, ID);
            //在清除主账套绑定
            db.AddInParam("RelationId", ID);
            db.AddInParam("DbInfoId", db.MultiDb.ID);
            // Matched by RelationId within the current ledger only.
            string sql = "delete RaldalinMultiStorageRelations where RelationId=@RelationId and DbInfoId=@DbInfoId";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除仓储对应关系
        /// </summary>
        /// <param name="ErpStorageID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override bool DeleteStorageFail(IDataBase db, string ErpStorageID, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.DeleteStorageFail(db.MultiDb.DB, ErpStorageID, shopID);
        }

        /// <summary>
        /// 清除店铺仓储关系
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override bool CloseStorageRelations(IDataBase db, string EcShopStorageID, int shopID)
        {
            // The ledger-side close's result is ignored. The index delete is limited to the
            // current ledger, so other ledgers' rows for the same EC storage remain.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            //先清除子账套绑定
            base.CloseStorageRelations(db.MultiDb.DB, EcShopStorageID, shopID);
            //在清除主账套绑定
            db.AddInParam("shopID", shopID);
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("DbInfoId", db.MultiDb.ID);
            string sql = "delete from [RaldalinMultiStorageRelations] where shopID=@shopID and EcShopStorageID=@EcShopStorageID and DbInfoId=@DbInfoId;";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 根据店铺仓储ID获取ERP仓储ID
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override string GetErpStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Resolves the ERP storage from the current ledger's binding, not from the index.
            return base.GetErpStorageID(db.MultiDb.DB, EcShopStorageID, shopId);
        }
        #endregion

        public override bool UpdateStorageTime(IDataBase db, int shopId, string time)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // The storage time is stored per ledger, so each ledger keeps its own value.
            return base.UpdateStorageTime(db.MultiDb.DB, shopId, time);
        }
        #region 处理库存和删除
        /// <summary>
        /// 删除所有库存数据
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool deleteAllStock(IDataBase db,int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Clears stock for the current ledger only. DeleteRaldalinStock further down clears
            // every ledger in the list.
            return base.deleteAllStock(db.MultiDb.DB,shopId);
        }
        /// <summary>
        /// 根据商品Sku和仓储ID获取库存记录
        /// </summary>
        /// <param name="ErpProductID"></param>
        /// <param name="ErpStorageID"></param>
        /// <returns></returns>
        public override RaldalinStock GetRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, string EcShopSkuID, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Stock records are read from the current ledger; the same SKU and storage in another
            // ledger is a separate record.
            return base.GetRaldalinStock(db.MultiDb.DB,ErpProductID, ErpStorageID, EcShopSkuID, shopID);
        }

        /// <summary>
        /// 添加库存记录
        /// </summary>
        /// <param name="stock"></param>
        /// <param name="state"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override bool AddRaldalinStock(IDataBase db, StockInfo stock, int state, string msg)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // New stock records go into the current ledger, with state and msg forwarded
            // unchanged.
            return base.AddRaldalinStock(db.MultiDb.DB,stock, state, msg);
        }


        /// <summary>
        /// 修改库存记录
        /// </summary>
        /// <param name="stock"></param>
        /// <param name="Qty"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public override bool UpdateRaldalinStock(IDataBase db, RaldalinStock stock, string Qty, int state, long RaldalinUpdateTime, string msg)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Updates the current ledger's record. Qty stays a string and RaldalinUpdateTime a
            // long, as the base method takes them.
            return base.UpdateRaldalinStock(db.MultiDb.DB, stock, Qty, state, RaldalinUpdateTime, msg);
        }

        /// <summary>
        /// 添加仓储档案失败
        /// </summary>
        /// <param name="Storage"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public override bool AddStorageFail(IDataBase db, RaldalinStorageRelations Storage, RaldalinConfig raldalinConfig)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Storage failures are recorded in the current ledger only.
            return base.AddStorageFail(db.MultiDb.DB, Storage, raldalinConfig);
        }
        /// <summary>
        /// 删除库存
        /// </summary>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override bool DeleteRaldalinStock(IDataBase db, int shopID)
        {
            // Needs a non-empty MultiDbList but no selected ledger, since it acts on every ledger.
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("账套列表不能为空");
            }
            for (int i = 0; i < db.MultiDbList.Count; i++)
            {
                //防止单据读取时彼此影响
                IDataBase multiDb = db.MultiDbList[i].DB;
                ThreadHelper.StartNew(o => {
                    IDataBase multiDbTemp = (IDataBase)o;
                    // shopID is an int, so with 12 the statement is "delete from RaldalinStock
                    // where shopID=12".
                    string sql = "delete from RaldalinStock where shopID=" + shopID;
                    multiDbTemp.ExecSQL(sql);
                }, multiDb);
            }
            // True is returned once the deletes are handed off; no ExecSQL result is read.
            return true;
        }
        #endregion
        #region 设置商品价格
        public override bool SetProductPrice(IDataBase db,  RaldalinProductRelations raldalinProductRelations)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Prices are written into the current ledger's product binding data.
            return base.SetProductPrice(db.MultiDb.DB, raldalinProductRelations);
        }

        #endregion

        #region  价格对应关系
        public override string CheckEcShopPrice(IDataBase db, string EcshopPriceID, int shopID)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // The price binding check runs on the current ledger only.
            return base.CheckEcShopPrice(db.MultiDb.DB, EcshopPriceID, shopID);
        }
        /// <summary>
        /// 设置商品价格到对应表中
        /// </summary>
        /// <param name="raldalinPriceRelations"></param>
        /// <returns></returns>
        public override bool SetPriceRelations(IDataBase db,  RaldalinPriceRelations raldalinPriceRelations)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Price bindings have no index on db and are stored in the current ledger only.
            return base.SetPriceRelations(db.MultiDb.DB, raldalinPriceRelations);
        }
        #endregion

        #region 线上订单省市区TJ
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfig(IDataBase db, int shopId, int orderType=-1,int orderUsing=-1)
        {
            // Order-upload settings follow the configuration fallback: selected ledger, else db.
            // The default -1 for orderType and orderUsing is forwarded as a value like any other.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetRaldalinUpOrderBillConfig(db, shopId,orderType,orderUsing);
            }
            return base.GetRaldalinUpOrderBillConfig(db.MultiDb.DB, shopId, orderType,orderUsing);
        }
        /// <summary>
        /// 设置上传订单配置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <returns></returns>

        public override List<int> SetRaldalinUpOrderBillConfig(IDataBase db,List<RaldalinUpOrderBillConfig> list)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // Without a ledger the list is saved through db. The List<int> comes straight from
                // the base call on whichever connection was chosen.
                return base.SetRaldalinUpOrderBillConfig(db, list);
            }
            return base.SetRaldalinUpOrderBillConfig(db.MultiDb.DB, list);
        }
        /// <summary>
        /// 根据订单获取订单配置详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderCode"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfigByOrderCode(IDataBase db, int shopId, string[] orderCode, int orderType = -1)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // Same fallback for the lookup by order codes. orderCode is passed through as the
                // same array.
                return base.GetRaldalinUpOrderBillConfigByOrderCode(db, shopId,orderCode, orderType);
            }
            return base.GetRaldalinUpOrderBillConfigByOrderCode(db.MultiDb.DB, shopId, orderCode, orderType);
        }
        /// <summary>
        /// 根据订单获取订单配置详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderCode"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfig(IDataBase db,int userId, string[] orderCode, int orderType = -1)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // This overload takes an int named userId in place of shopId and forwards it
                // unchanged under the same fallback.
                return base.GetRaldalinUpOrderBillConfig(db, userId, orderCode, orderType);
            }
            return base.GetRaldalinUpOrderBillConfig(db.MultiDb.DB, userId, orderCode, orderType);
        }
        #endregion

        #region 上传订单高级设置
        public override bool SetUpSeniorConfing(IDataBase db, int shopId, int id, UpOrderSetup orderSetup)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // Senior upload settings use the same fallback, so writes and
                // GetUpOrderSetupByOrderCode reads meet on one connection only under the same
                // ledger selection.
                return base.SetUpSeniorConfing(db, shopId,id, orderSetup);
            }
            return base.SetUpSeniorConfing(db.MultiDb.DB, shopId, id, orderSetup);
        }

        public override UpOrderSetup GetUpOrderSetupByOrderCode(IDataBase db, int shopId, string orderCode, int orderType)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                return base.GetUpOrderSetupByOrderCode(db, shopId, orderCode, orderType);
            }
            return base.GetUpOrderSetupByOrderCode(db.MultiDb.DB, shopId, orderCode, orderType);
        }

        public override string IsExitByWMSNumber(IDataBase db, string wmsBillNo, int shopId, int orderType)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // The existence check by wmsBillNo also falls back to db. With a ledger selected,
                // only that ledger's records are searched.
                return base.IsExitByWMSNumber(db, wmsBillNo, shopId, orderType);
            }
            return base.IsExitByWMSNumber(db.MultiDb.DB, wmsBillNo, shopId, orderType);
        }

        #endregion
    }
}
