/*
 * Provides the shared, ERP-independent part of product handling for a shop: linking shop SKUs to
 * ERP products, keeping snapshots of the shop's original product data, and describing price types.
 * Most ERP-specific queries are virtual members that either throw NotImplementedException or
 * CustomProductException, or return null or empty defaults, so a derived class must override the
 * ones its callers reach. Matching runs in three steps: filterExistsSkuRelation drops SKUs that
 * need no work and counts them as successes, MatchProduct finds exactly one ERP candidate per
 * remaining SKU, and SetMatchProductResult or its Multi variant writes the relation through
 * RaldalinDal. Snapshot saving routes each item to the insert or the update path and writes rows
 * in batches of 100 together with their SKU detail rows. Almost every query binds named parameters
 * on the passed IDataBase with AddInParam just before executing on that same instance, so the
 * binding and the execution must stay paired on one db object.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.ShopProduct;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IProduct
    {
        public const string PriceTypeTestFileName = "PriceTypeTest.txt";
        public int CurrentShopId = -1;
        /// <summary>
        /// Cache behind PriceFieldNameList, built on the first read. Because the getter returns
        /// this field whenever it is non-null, a derived class that fills it first replaces the
        /// default price names.
        /// </summary>
        protected Dictionary<int, string> _priceFieldName;

        protected IProduct()
        {
        }

        /// <summary>
        /// Default that throws; a derived class must override it before anything calls it for a
        /// shop.
        /// </summary>
        public virtual List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Returns the distinct shop SKU IDs already present in a relations table for one shop,
        /// reading the detail table when the database has it and the base relations table
        /// otherwise. This method picks its table with its own existence check and does not use
        /// RelationsTableName.
        /// </summary>
        public virtual List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            string relationsTableName = "RaldalinProductRelations";
            // Looks up the detail table among the user tables in sysobjects; OBJECT_ID yields NULL
            // for a missing table, so no row matches and the default table name is kept.
            string sql = "SELECT 1 FROM sysobjects WHERE id = OBJECT_ID('[RaldalinProductRelationsDetail]') AND OBJECTPROPERTY(id, 'IsUserTable') = 1";
            if (db.GetBoolean(sql))
            {
                relationsTableName = "RaldalinProductRelationsDetail";
            }
            // DISTINCT collapses the repeated SKU IDs that several relation rows of one shop can
            // share, so each ID appears once in the resulting int list.
            sql = $"select distinct EcShopSkuID from {relationsTableName} where shopId={shopId};";
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        /// Multi-warehouse twin of MatchProducts: the steps are the same, but each relation is
        /// written through SetMatchProductResultMulti, which also receives cfg. Example: 10 SKUs of
        /// which GetNoOperationSku returns 3 gives successNum 3 before the loop. If 5 of the
        /// remaining 7 match and save, and 2 fail, the result is SuccessNum 8, FailNum 2 and two
        /// ErrorList entries.
        /// </summary>
        public ProductMatchResult MatchProductsMulti(IDataBase db, RaldalinConfig cfg, ProductMatchParam param)
        {
            int successNum = 0;
            int failNum = 0;
            string message = "";
            RaldalinDal raldalinDal = new RaldalinDal();
            // The out parameter seeds successNum with the count of SKUs that need no work. The
            // loop adds to that value rather than resetting it, so this call has to come first.
            var shopSkus = filterExistsSkuRelation(db, raldalinDal, param.shopId, param.ShopSkus, out successNum);

            List<ShopProductViewModelResult> errorList = new List<ShopProductViewModelResult>();

            shopSkus.ForEach(x =>
           {
               // The error record is copied from the incoming SKU before matching, so a failure
               // entry keeps the SKU's own fields and only gains a Message.
               var errorInfo = x.Copy<ShopProductViewModelResult>();
               // message is one captured variable shared by all iterations. Each MatchProduct call
               // overwrites it before it is read, so a failure always reports the message of its
               // own SKU.
               RaldalinProductRelations erpSkuInfo = MatchProduct(db, param.shopId, x, out message);
               if (erpSkuInfo == null)
               {
                   failNum++;
                   errorInfo.Message = message;
                   errorList.Add(errorInfo);
                   // Returning from the lambda ends only this SKU's iteration, acting as continue
                   // for the ForEach.
                   return;
               }
               if (SetMatchProductResultMulti(db, cfg, raldalinDal, param.shopId, x, erpSkuInfo))
               {
                   successNum++;
               }
               else
               {
                   failNum++;
                   // Marks the case where an ERP candidate was found but writing the relation
                   // returned false or threw, which separates it from the "not found" and
                   // "ambiguous" messages set by MatchProduct.
                   errorInfo.Message = "设置商品对应关系失败";
                   errorList.Add(errorInfo);
               }
           });


            ProductMatchResult result = new ProductMatchResult();
            result.SuccessNum = successNum;
            result.ErrorList = errorList;
            result.FailNum = failNum;

            return result;

        }


        #region 商品映射
        public virtual List<CustomFieldData> GetCustomFieldData(IDataBase db)
        {
            // Default has no custom fields and returns null rather than an empty list, so callers
            // of the base must check for null.
            return null;
        }

        public virtual List<CustomFieldData> GetCustomFieldData(IDataBase db, int shopId)
        {
            // The shop-specific overload ignores shopId unless a derived class overrides it, and
            // falls back to the shop-independent list.
            return GetCustomFieldData(db);
        }

        public virtual Dictionary<string, string> GetCustomFieldDisplayNameDic(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// Flags relations as deleted on the shop side. All existing flags for the shop are cleared
        /// first, so after a successful call only the SKU IDs passed here are flagged. Returns
        /// false for a null or empty list, and also when every ID is zero.
        /// </summary>
        public virtual bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            if (skuIdList == null || !skuIdList.Any())
            {
                return false;
            }
            bool flag = false;
            // RemoveAll changes the caller's list in place and strips zero IDs. The Distinct copy
            // below is local, so the caller keeps the zero-free list, duplicates included.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            if (!skuIdList.Any())
            {
                return false;
            }
            // The reset runs before the new flags are set; reversing the order would wipe the
            // flags this call just wrote.
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            // Fewer than 100 IDs go into one statement. Larger lists are cut into IN lists of 100
            // and concatenated into one batch. Example: 250 IDs give pages 1 to 3 with 100, 100
            // and 50 IDs; page 4 is empty and stops the loop, so three UPDATE statements run in
            // one ExecSQL call.
            if (skuIdList.Count < 100)
            {
                string sql = $"update {RelationsTableName} set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({skuIdList.ToJoinString(',')});";
                flag = db.ExecSQL(sql);
            }
            else
            {
                StringBuilder sql = new StringBuilder(1000);
                int page = 1;
                int pageSize = 100;
                while (true)
                {
                    // Page p covers items (p-1)*100 through p*100-1. The empty page after the last
                    // full or partial one is what ends the while(true) loop.
                    List<int> tempList = skuIdList.Skip((page - 1) * pageSize).Take(pageSize)?.ToList();
                    if (tempList == null || !tempList.Any())
                    {
                        break;
                    }
                    sql.Append($"update {RelationsTableName} set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({tempList.ToJoinString(',')});");
                    page++;
                }
                // The concatenated statements run in a single call, so flag reports the batch as a
                // whole, not each page.
                flag = db.ExecSQL(sql.ToString());
            }
            return flag;
        }

        public virtual bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            // Only rows whose flag is currently 1 are touched, which limits the update to rows
            // that actually change.
            var sql = $"update {RelationsTableName} set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Table name used by the logical-delete and reset statements. A derived class can point
        /// them at another table by overriding it.
        /// </summary>
        public virtual string RelationsTableName { get { return "RaldalinProductRelations"; } }


        #endregion


        public virtual void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public virtual List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public virtual List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public virtual List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Name-based branch of GetErpProductSpecReusltList. The default returns an empty list, so
        /// without an override name matching finds nothing rather than failing.
        /// </summary>
        public virtual List<RaldalinProductRelations> GetErpProductSpecResultListByName(IDataBase db, QuerySpecParam param)
        {
            return new List<RaldalinProductRelations>();
        }
        /// <summary>
        /// Unpacks paging and the EcShopSkuNo and RelationsType filters from the query, delegates
        /// to the seven-argument GetRaldalinProductRelations, and writes the total back into
        /// query.rowCount. The body is the same as the QueryPageParam overload of
        /// GetRaldalinProductRelations. A null query returns null.
        /// </summary>
        public virtual List<RaldalinProductRelations> GetErpStopProduct(IDataBase db, QueryPageParam query)
        {
            if (query == null)
            {
                return null;
            }

            var shopId = query.shopId;
            var iPage = query.pageIndex;
            var iPageSize = query.pageSize;
            var rowCount = 0;

            string EcShopSkuNo = null, RelationsType = null;
            if (query.dicWhere != null && query.dicWhere.Any())
            {
                // When a key is absent, TryGetValue leaves its out variable null, so that filter
                // is passed on as null.
                query.dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo);
                query.dicWhere.TryGetValue("RelationsType", out RelationsType);
            }

            var list = GetRaldalinProductRelations(db, EcShopSkuNo, RelationsType, shopId, iPage, iPageSize, out rowCount);
            // The total is returned through the query object itself, which callers read for paging
            // after the call.
            query.rowCount = rowCount;
            return list;
        }
        public virtual List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public virtual List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public virtual string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Default returns null, which AddProduct reads as "no existing relation". Without an
        /// override, AddProduct therefore goes straight to the ERP lookups.
        /// </summary>
        public virtual RaldalinProductRelations GetPtypeBySkuID(IDataBase db, int shopId, string skuId, string ownerId)
        {
            return null;
        }

        public virtual RaldalinProductRelations GetPtypeByErpProductID(IDataBase db, int shopId, string erpProductID)
        {
            // TOP 1 without ORDER BY returns one arbitrary row when several relations of the shop
            // share the ERP product ID. The name is hard-coded and does not follow
            // RelationsTableName.
            string sql = "select top 1 * from RaldalinProductRelations where shopID=@shopID and ErpProductID=@ErpProductID";
            db.AddInParam("ErpProductID", erpProductID);
            db.AddInParam("shopID", shopId);
            return db.GetEntity<RaldalinProductRelations>(sql);
        }

        public virtual List<RaldalinProductRelations> GetMultipleBarCodes(IDataBase db, List<RaldalinProductRelations> list)
        {
            // Default passes the list through unchanged; overrides can add extra barcode rows.
            return list;
        }


        #region IPrtoduct新版本2019

        /// <summary>
        /// Paged entry point: reads the page number, page size and the EcShopSkuNo and
        /// RelationsType filters from dicWhere, then calls the seven-argument overload. Other
        /// dicWhere keys are not applied here, which SetProductRelation compensates for with its
        /// own filter. A null query returns null.
        /// </summary>
        public virtual List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            if (query == null)
            {
                return null;
            }

            var shopId = query.shopId;
            var iPage = query.pageIndex;
            var iPageSize = query.pageSize;
            var rowCount = 0;

            string EcShopSkuNo = null, RelationsType = null;
            if (query.dicWhere != null && query.dicWhere.Any())
            {
                query.dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo);
                query.dicWhere.TryGetValue("RelationsType", out RelationsType);
            }

            // The seven-argument overload throws in this class, so this method works only in a
            // derived class that overrides it.
            var list = GetRaldalinProductRelations(db, EcShopSkuNo, RelationsType, shopId, iPage, iPageSize, out rowCount);
            query.rowCount = rowCount;
            return list;
        }

        public virtual List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public virtual List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            throw new NotImplementedException();
        }

        public virtual List<RaldalinProductRelations> GetRaldalinProductRelationsByProc(IDataBase db, QueryPageParam query)
        {
            // Default falls back to the QueryPageParam overload; a derived class can give this
            // variant its own query.
            return GetRaldalinProductRelations(db, query);
        }


        /// <summary>
        /// 获取颜色列表
        /// </summary>
        /// <returns></returns>
        public virtual List<BaseModel> GetColorList(IDataBase db, string erpId)
        {

            // Aliases the columns into the Id, Name and Code shape of BaseModel, with BarCode
            // becoming Code, and returns every row of the table with no filter.
            string sql = "select ColorId as Id,Name,BarCode as Code from [Color] ";

            return db.GetEntityList<BaseModel>(sql);
        }

        /// <summary>
        /// 获取尺码列表
        /// </summary>
        /// <returns></returns>
        public virtual List<BaseModel> GetSizeList(IDataBase db, string erpId)
        {

            // Same column mapping as GetColorList, applied to the size table.
            string sql = "select SizeId as Id,Name,BarCode as Code from [Size] ";
            return db.GetEntityList<BaseModel>(sql);
        }


        //获取所有的公有规格项
        public virtual List<RaldalinProductRelationsDetail> GetItems(IDataBase db, string erpIds, int shopId)
        {

            // Default has no shared specification items and returns an empty list, not null.
            List<RaldalinProductRelationsDetail> list = new List<RaldalinProductRelationsDetail>();
            return list;

        }

        /// <summary>
        /// Single-relation counterpart of MatchProductsMulti, with the same counting: pre-filtered
        /// SKUs count as successes, and each remaining SKU adds one to either the success count or
        /// the failure count. The relation is written through SetMatchProductResult.
        /// </summary>
        public ProductMatchResult MatchProducts(IDataBase db, ProductMatchParam param)
        {
            int successNum = 0;
            int failNum = 0;
            string message = "";
            RaldalinDal raldalinDal = new RaldalinDal();
            var shopSkus = filterExistsSkuRelation(db, raldalinDal, param.shopId, param.ShopSkus, out successNum);
            List<ShopProductViewModelResult> errorList = new List<ShopProductViewModelResult>();
            shopSkus.ForEach(x =>
            {
                var errorInfo = x.Copy<ShopProductViewModelResult>();
                RaldalinProductRelations erpSkuInfo = MatchProduct(db, param.shopId, x, out message);
                if (erpSkuInfo == null)
                {
                    failNum++;
                    errorInfo.Message = message;
                    errorList.Add(errorInfo);
                    return;
                }
                if (SetMatchProductResult(db, raldalinDal, param.shopId, x, erpSkuInfo))
                {
                    successNum++;
                }
                else
                {
                    failNum++;
                    errorInfo.Message = "设置商品对应关系失败";
                    errorList.Add(errorInfo);
                }
            });

            ProductMatchResult result = new ProductMatchResult();
            result.SuccessNum = successNum;
            result.ErrorList = errorList;
            result.FailNum = failNum;

            return result;
        }
        #endregion

        /// <summary>
        /// Splits off SKUs that RaldalinDal reports as needing no operation, counts them as
        /// successes through the out parameter, and returns the rest for matching. Example: input
        /// SKUs A, B and C with B returned by GetNoOperationSku give successNum 1 and a result of
        /// [A, C].
        /// </summary>
        protected virtual List<ShopProductInfoDto> filterExistsSkuRelation(IDataBase db, RaldalinDal raldalinDal, int shopId, List<ShopProductInfoDto> shopSkus, out int successNum)
        {
            successNum = 0;
            var storeObj = raldalinDal.GetNoOperationSku(db, shopSkus, shopId);

            successNum += storeObj.Count;


            // The match is exact string equality on EcShopSkuID. The projection of storeObj is
            // re-evaluated for each input item, so the cost grows with the product of both list
            // sizes.
            shopSkus = shopSkus.Where(item => !storeObj.Select(y => y.EcShopSkuID).Contains(item.EcShopSkuID)).ToList();

            return shopSkus;
        }

        /// <summary>
        /// Writes new snapshot rows in batches of 100, each batch together with its SKU details.
        /// Returns false only for a null or empty list. Otherwise it returns true, because the
        /// results of the batch writes are discarded.
        /// </summary>
        public virtual bool InsertEcShopOriginalProduct(IDataBase db, List<RaldalinEcShopOriginalProduct> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            if (list.Count < 100)
            {
                this._InsertEcShopOriginalProduct(db, list);
            }
            else
            {
                int page = 1;
                int pageSize = 100;
                // The page count and each page's start offset come from pageHelper. Each do-while
                // pass hands at most 100 items to the batch writer until page passes the count.
                var pages = pageHelper.getPageCount(list.Count, pageSize);
                do
                {
                    var tempList = list.Skip(pageHelper.getStart(page, pageSize)).Take(pageSize)?.ToList();
                    this._InsertEcShopOriginalProduct(db, tempList);
                    page = page + 1;
                } while (page <= pages);
            }
            return true;
        }
        /// <summary>
        /// Builds one multi-statement INSERT batch with one parameter set per row, then writes the
        /// collected SKU detail rows through _SetEcShopOriginalProductDetail.
        /// </summary>
        private bool _InsertEcShopOriginalProduct(IDataBase db, List<RaldalinEcShopOriginalProduct> list)
        {
            var subList = new List<RaldalinEcShopOriginalProductDetail>();
            StringBuilder strSql = new StringBuilder(1000);
            // ShopId is bound once from the first item, so every row in the batch is stored under
            // that shop even if later items carry a different ShopId.
            db.AddInParam("ShopId", list.FirstOrDefault().ShopId);
            for (int i = 0; i < list.Count; i++)
            {
                // The _i suffix makes each row's parameter names unique within the batch. All
                // statements and parameters go out together in the single ExecSQL call below.
                strSql.Append($@"insert into RaldalinEcShopOriginalProduct (
                                ShopId,
                                EcShopProductId,
                                EcShopProductNo,
                                EcShopProductName,
                                OriginalInfo
                            ) values (
                                @ShopId,
                                @EcShopProductId_{i},
                                @EcShopProductNo_{i},
                                @EcShopProductName_{i},
                                @OriginalInfo_{i}
                            );");
                db.AddInParam($"EcShopProductId_{i}", list[i].EcShopProductId);
                db.AddInParam($"EcShopProductNo_{i}", list[i].EcShopProductNo);
                db.AddInParam($"EcShopProductName_{i}", list[i].EcShopProductName);
                db.AddInParam($"OriginalInfo_{i}", list[i].OriginalInfo);
                if (list[i].EcShopSkuList != null && list[i].EcShopSkuList.Any())
                {
                    subList.AddRange(list[i].EcShopSkuList);
                }
            }
            // The && short-circuit writes details only after the header insert succeeds. When no
            // item carries SKUs, the empty detail list makes _SetEcShopOriginalProductDetail
            // return false, so this method returns false although the headers were written.
            return db.ExecSQL(strSql.ToString()) && this._SetEcShopOriginalProductDetail(db, subList);
        }

        /// <summary>
        /// Same batching as InsertEcShopOriginalProduct, applied to detail rows, with an extra
        /// early exit when a page comes back empty. Returns false for a null or empty list, and
        /// true otherwise whatever the batch results.
        /// </summary>
        private bool _SetEcShopOriginalProductDetail(IDataBase db, List<RaldalinEcShopOriginalProductDetail> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            if (list.Count < 100)
            {
                this._setEcShopOriginalProductDetail(db, list);
            }
            else
            {
                int page = 1;
                int pageSize = 100;
                var pages = pageHelper.getPageCount(list.Count, pageSize);
                do
                {
                    var tempList = list.Skip(pageHelper.getStart(page, pageSize)).Take(pageSize)?.ToList();
                    if (tempList == null || !tempList.Any())
                    {
                        break;
                    }
                    this._setEcShopOriginalProductDetail(db, tempList);
                    page = page + 1;
                } while (page <= pages);
            }
            return true;
        }
        /// <summary>
        /// Replaces a batch of detail rows: a DELETE of the existing rows with the same shop and
        /// SKU IDs runs first, followed by one multi-row INSERT, so re-saving a SKU leaves a single
        /// current row instead of a duplicate.
        /// </summary>
        private bool _setEcShopOriginalProductDetail(IDataBase db, List<RaldalinEcShopOriginalProductDetail> list)
        {

            // The shop comes from the first element; the DELETE filters on it and the INSERT binds
            // it to every row.
            var shopId = list.FirstOrDefault().ShopId;
            // These placeholder names follow the same index scheme as the loop below. The DELETE
            // and the INSERT therefore read the same EcShopSkuId_i values, which are bound later
            // in the loop but before ExecSQL.
            var skuIdParamList = list.Select((item, i) => $"@EcShopSkuId_{i}").ToList();

            StringBuilder strSql = new StringBuilder(1000);
            strSql.Append($"delete from RaldalinEcShopOriginalProductDetail where ShopId={shopId} and EcShopSkuId in ({skuIdParamList.ToJoinString(',')});");


            strSql.Append(@"insert into RaldalinEcShopOriginalProductDetail(
                                                    ShopId,
                                                    EcShopProductId,
                                                    EcShopProductNo,
                                                    EcShopProductName,
                                                    EcShopSkuId,
                                                    EcShopSkuNo,
                                                    EcShopSkuName,
                                                    Specification,
                                                    OwnerId,
                                                    OwnerNo,
                                                    OwnerName
                                                  ) values ");
            var listSql = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                listSql.Add($@"(
                                @ShopId,
                                @EcShopProductId_{i},
                                @EcShopProductNo_{i},
                                @EcShopProductName_{i},
                                @EcShopSkuId_{i},
                                @EcShopSkuNo_{i},
                                @EcShopSkuName_{i},
                                @Specification_{i},
                                @OwnerId_{i},
                                @OwnerNo_{i},
                                @OwnerName_{i}
                                )");
                db.AddInParam($"EcShopProductId_{i}", list[i].EcShopProductId);
                db.AddInParam($"EcShopProductNo_{i}", list[i].EcShopProductNo);
                db.AddInParam($"EcShopProductName_{i}", list[i].EcShopProductName);
                db.AddInParam($"EcShopSkuId_{i}", list[i].EcShopSkuId);
                db.AddInParam($"EcShopSkuNo_{i}", list[i].EcShopSkuNo);
                db.AddInParam($"EcShopSkuName_{i}", list[i].EcShopSkuName);
                // A null or empty Specification is stored as an empty string rather than NULL.
                db.AddInParam($"Specification_{i}", string.IsNullOrEmpty(list[i].Specification) ? "" : list[i].Specification);
                db.AddInParam($"OwnerId_{i}", list[i].OwnerId);
                db.AddInParam($"OwnerNo_{i}", list[i].OwnerNo);
                db.AddInParam($"OwnerName_{i}", list[i].OwnerName);
            }
            // Row tuples are joined with commas after the single VALUES keyword. For example,
            // three details produce values (..._0),(..._1),(..._2).
            strSql.Append(listSql.ToJoinString(','));
            // ShopId is bound after the loop; the order does not matter as long as every parameter
            // is bound before ExecSQL runs.
            db.AddInParam("ShopId", shopId);
            return db.ExecSQL(strSql.ToString());
        }

        /// <summary>
        /// Batch wrapper for snapshot updates, with the same paging and the same return rule as
        /// InsertEcShopOriginalProduct: false only for a null or empty list.
        /// </summary>
        public virtual bool UpdateEcShopOriginalProduct(IDataBase db, List<RaldalinEcShopOriginalProduct> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            if (list.Count < 100)
            {
                this._UpdateEcShopOriginalProduct(db, list);
            }
            else
            {
                int page = 1;
                int pageSize = 100;
                var pages = pageHelper.getPageCount(list.Count, pageSize);
                do
                {
                    var tempList = list.Skip(pageHelper.getStart(page, pageSize)).Take(pageSize)?.ToList();
                    this._UpdateEcShopOriginalProduct(db, tempList);
                    page = page + 1;
                } while (page <= pages);
            }
            return true;
        }
        /// <summary>
        /// Only items with a positive Id produce an UPDATE, and only their SKU details are
        /// collected. Items without an Id are skipped, details included. UpdateTime comes from the
        /// database server's GETDATE(), not from the client.
        /// </summary>
        private bool _UpdateEcShopOriginalProduct(IDataBase db, List<RaldalinEcShopOriginalProduct> list)
        {
            var subList = new List<RaldalinEcShopOriginalProductDetail>();
            StringBuilder strSql = new StringBuilder(1000);
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Id > 0)
                {
                    strSql.Append($@"update RaldalinEcShopOriginalProduct set
                                EcShopProductNo=@EcShopProductNo_{i},
                                EcShopProductName=@EcShopProductName_{i},
                                OriginalInfo=@OriginalInfo_{i},
                                UpdateTime=GETDATE()
                             where Id=@Id_{i};");
                    db.AddInParam($"Id_{i}", list[i].Id);
                    db.AddInParam($"EcShopProductNo_{i}", list[i].EcShopProductNo);
                    db.AddInParam($"EcShopProductName_{i}", list[i].EcShopProductName);
                    db.AddInParam($"OriginalInfo_{i}", list[i].OriginalInfo);
                    if (list[i].EcShopSkuList != null && list[i].EcShopSkuList.Any())
                    {
                        subList.AddRange(list[i].EcShopSkuList);
                    }
                }
            }
            // As in the insert path, details are rewritten only when the header batch succeeds,
            // and an empty detail list makes the method return false.
            return db.ExecSQL(strSql.ToString()) && this._SetEcShopOriginalProductDetail(db, subList);
        }
        /// <summary>
        /// Lookup by shop and shop product ID. SaveEcShopOriginalProduct calls it once per item to
        /// choose between insert and update.
        /// </summary>
        public virtual RaldalinEcShopOriginalProduct GetEcShopOriginalProduct(IDataBase db, int shopId, string ecShopProductId)
        {
            string sql = "select * from RaldalinEcShopOriginalProduct where ShopId=@ShopId and EcShopProductId=@EcShopProductId;";
            db.AddInParam("ShopId", shopId);
            db.AddInParam("EcShopProductId", ecShopProductId);
            return db.GetEntity<RaldalinEcShopOriginalProduct>(sql);
        }
        /// <summary>
        /// Loads the detail rows of several shop products in one query. A null or empty list
        /// returns null. RemoveAll strips blank IDs from the caller's list in place before the
        /// distinct copy is made.
        /// </summary>
        public virtual List<RaldalinEcShopOriginalProductDetail> GetEcShopOriginalProductDetailList(IDataBase db, int shopId, List<string> ecShopProductIdList)
        {
            if (ecShopProductIdList == null || !ecShopProductIdList.Any())
            {
                return null;
            }
            ecShopProductIdList.RemoveAll(i => string.IsNullOrWhiteSpace(i));
            ecShopProductIdList = ecShopProductIdList.Distinct().ToList();


            var sb = new StringBuilder($"select * from RaldalinEcShopOriginalProductDetail where ShopId={shopId}");

            List<string> plst = new List<string>();
            // Each product ID gets its own indexed parameter; only the integer shopId is written
            // into the SQL text.
            for (int i = 0; i < ecShopProductIdList.Count; i++)
            {
                plst.Add($"@EcShopProductId_{i}");
                db.AddInParam($"EcShopProductId_{i}", ecShopProductIdList[i]);
            }
            sb.Append($" and EcShopProductId in({plst.ToJoinString(',')}) ");
            return db.GetEntityList<RaldalinEcShopOriginalProductDetail>(sb.ToString());
        }

        /// <summary>
        /// Builds a paged detail query from optional AND-ed filters (the keyword, an exact SKU
        /// number, a partial SKU name and a comma-separated SKU number list), then writes the
        /// totals into both the query and the returned PageResult. A null query throws
        /// ArgumentNullException.
        /// </summary>
        public virtual PageResult<List<RaldalinEcShopOriginalProductDetail>> GetEcShopOriginalProductDetailList(IDataBase db, QueryPageParam query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword is bound twice: exactly for the SKU number and wrapped in % for the
                // name. Example: keyword A1 matches EcShopSkuNo = 'A1' or any name containing A1.
                sb.Append(" and (EcShopSkuNo=@Keyword or EcShopSkuName like @Keyword_like) ");
                db.AddInParam("Keyword", query.keyword);
                db.AddInParam("Keyword_like", "%" + query.keyword + "%");
            }

            string EcShopSkuNo = null;
            if (query.dicWhere != null && query.dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                sb.Append(" and EcShopSkuNo=@EcShopSkuNo");
                db.AddInParam("EcShopSkuNo", EcShopSkuNo);
            }

            string EcShopSkuName = null;
            if (query.dicWhere != null && query.dicWhere.TryGetValue("EcShopSkuName", out EcShopSkuName) && !string.IsNullOrWhiteSpace(EcShopSkuName))
            {
                sb.Append(" and EcShopSkuName like @EcShopSkuName");
                db.AddInParam("EcShopSkuName", "%" + EcShopSkuName + "%");
            }

            //产品货号集合：EcShopSkuNos
            string ecShopSkuNos = null;
            if (query.dicWhere != null && query.dicWhere.TryGetValue("EcShopSkuNos", out ecShopSkuNos) && !string.IsNullOrWhiteSpace(ecShopSkuNos))
            {
                // The comma-separated list becomes one parameter per value, so the IN clause grows
                // with the number of SKU numbers given.
                var lst = ecShopSkuNos.ToStringList(',');
                if (lst != null && lst.Any())
                {
                    List<string> plst = new List<string>();
                    for (int i = 0; i < lst.Count; i++)
                    {
                        plst.Add($"@EcShopSkuNo_{i}");
                        db.AddInParam($"EcShopSkuNo_{i}", lst[i]);
                    }
                    sb.Append($" and EcShopSkuNo in({plst.ToJoinString(',')}) ");
                }
            }


            var sql = $"select * from RaldalinEcShopOriginalProductDetail where ShopId={query.shopId} {sb}";

            // The filtered SELECT is wrapped as derived table y and passed to AddSelect together
            // with y.Id. GetResultToTable then returns the requested page and reports the row and
            // page counts through its out parameters.
            db.AddSelect($"({sql}) y", "y.Id");
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out var rowCount, out var pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            var pr = new PageResult<List<RaldalinEcShopOriginalProductDetail>>
            {
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount,
                data = dt.ToEntitiyList<RaldalinEcShopOriginalProductDetail>()
            };
            return pr;
        }
        /// <summary>
        /// Pages the snapshot headers of one shop and attaches each product's SKU detail rows. A
        /// missing query or a shopId of 0 or below throws ArgumentNullException.
        /// </summary>
        public virtual PageResult<List<RaldalinEcShopOriginalProduct>> GetEcShopOriginalProductList(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException("query");
            }

            string EcShopProductIds = null;
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                sb.Append(" and (EcShopProductNo = @Keyword or EcShopProductName like @Keyword_like) ");
                db.AddInParam("Keyword", query.keyword);
                db.AddInParam("Keyword_like", "%" + query.keyword + "%");
            }

            if (query.dicWhere != null && query.dicWhere.TryGetValue("EcShopProductIds", out EcShopProductIds) && !string.IsNullOrWhiteSpace(EcShopProductIds))
            {
                // Blank entries and duplicates are removed before the IN list is built. An ID with
                // surrounding spaces is kept as written, because entries are not trimmed.
                var list = EcShopProductIds.Split(',').ToList();
                list.RemoveAll(i => string.IsNullOrWhiteSpace(i));
                list = list.Distinct().ToList();
                if (list.Any())
                {
                    List<string> plst = new List<string>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        plst.Add($"@EcShopProductIds_{i}");
                        db.AddInParam($"EcShopProductIds_{i}", list[i]);
                    }
                    sb.Append(" and p.EcShopProductID in (" + plst.ToJoinString(',') + ")");
                }
            }

            var sql = $"select * from RaldalinEcShopOriginalProduct p where ShopId={query.shopId} {sb}";
            db.AddSelect($"({sql}) y", "y.Id");
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out var rowCount, out var pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            var pr = new PageResult<List<RaldalinEcShopOriginalProduct>>
            {
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageCount,
                data = dt.ToEntitiyList<RaldalinEcShopOriginalProduct>()
            };
            if (pr.data != null && pr.data.Any())
            {
                // Collects the EcShopProductId of every product on the returned page, so details
                // are loaded for this page only, not for the whole shop.
                var skuIdList = pr.data.Select(i => i.EcShopProductId)?.ToList();
                var detailList = GetEcShopOriginalProductDetailList(db, query.shopId, skuIdList);
                if (detailList != null && detailList.Any())
                {
                    pr.data.ForEach(i =>
                    {
                        // Each product receives the details whose EcShopProductId matches its own.
                        // A product without details gets an empty list, but only when at least one
                        // detail was found for the page.
                        i.EcShopSkuList = detailList.Where(j => j.EcShopProductId == i.EcShopProductId)?.ToList();
                    });
                }
            }
            return pr;
        }
        /// <summary>
        /// Upserts snapshots: each item costs one lookup query, and the item is then sorted into an
        /// insert list or an update list. It returns true for any non-empty input, whatever the
        /// writes report. Example: one new item, one changed item and one identical item give one
        /// insert and one update; the identical item is skipped.
        /// </summary>
        public virtual bool SaveEcShopOriginalProduct(IDataBase db, List<RaldalinEcShopOriginalProduct> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            List<RaldalinEcShopOriginalProduct> lstInsert = new List<RaldalinEcShopOriginalProduct>();
            List<RaldalinEcShopOriginalProduct> lstUpdate = new List<RaldalinEcShopOriginalProduct>();
            foreach (var item in list)
            {
                var existsItem = this.GetEcShopOriginalProduct(db, item.ShopId, item.EcShopProductId);
                if (existsItem == null)
                {
                    lstInsert.Add(item);
                }
                else if (EncryptHelper.MD5By32(existsItem.OriginalInfo) != EncryptHelper.MD5By32(item.OriginalInfo))
                {
                    // The stored Id is copied onto the incoming item because
                    // _UpdateEcShopOriginalProduct keys its UPDATE on Id and skips items whose Id
                    // is not positive.
                    item.Id = existsItem.Id;
                    lstUpdate.Add(item);
                }
            }
            // With an empty list, the insert and update methods return false at once without
            // touching the database, so both can be called unconditionally.
            this.InsertEcShopOriginalProduct(db, lstInsert);
            this.UpdateEcShopOriginalProduct(db, lstUpdate);
            return true;
        }

        public virtual bool DeleteEcshopOriginalProduct(IDataBase db, int shopId)
        {
            // Removes both the headers and the detail rows of the shop in one batch.
            var sql = $@"delete FROM RaldalinEcShopOriginalProduct WHERE shopId={shopId};
                            delete FROM RaldalinEcShopOriginalProductDetail WHERE shopId={shopId};";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Takes every listed item off sale with a single API call, so the outcome applies to all
        /// of them at once: every item fails or every item succeeds. An empty or null list returns
        /// a zeroed result without calling the API.
        /// </summary>
        public virtual ProductMatchResult ShelvedProducts(RaldalinConfig raldalinConfig, List<ShopProductInfoDto> list)
        {
            ProductMatchResult result = new ProductMatchResult();

            if (list == null || list.Count == 0)
            {
                return result;
            }
            string ecShopSkuIDs = list.Select(i => i.EcShopSkuID).ToJoinString(',');
            // For ecshopType 17 the comma list carries product IDs instead of SKU IDs, although it
            // is still sent under the skuIds key.
            if (raldalinConfig.ecshopType == 17)
            {
                ecShopSkuIDs = list.Select(i => i.EcShopProductID).ToJoinString(',');
            }
            int successNum = 0;
            int failNum = 0;
            List<ShopProductViewModelResult> errorList = new List<ShopProductViewModelResult>();

            var curEroInfo = ProductSkuShelved(raldalinConfig, ecShopSkuIDs);
            // A null response or a state of "0" marks every item as failed, using the API's
            // message or a fixed fallback. Any other response counts every item as a success.
            if (curEroInfo == null || curEroInfo.result?.state == "0")
            {
                failNum = list.Count;
                list.ForEach(i =>
                {
                    var temp = i.Copy<ShopProductViewModelResult>();
                    temp.Message = curEroInfo?.result?.message ?? "批量下架商城商品失败";
                    errorList.Add(temp);
                });
            }
            else
            {
                successNum = list.Count;
            }

            result.SuccessNum = successNum;
            result.ErrorList = errorList;
            result.FailNum = failNum;
            return result;
        }


        [Obsolete("请使用上下架货品接口ProductSkuShelved")]
        protected CoreAPIResult<ProductShelvedResult> ProductShelved(RaldalinConfig raldalinConfig, string ecShopProductIDs, int shelved = 0)
        {
            // Creates a client from the configured secret, token and shop ID, and sends the IDs as
            // productIds. The Obsolete attribute directs callers to ProductSkuShelved.
            RaldalinServiceAPI raldalinApi = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);
            Dictionary<string, string> ds = new Dictionary<string, string>();
            ds["shelved"] = shelved.ToString();
            ds["productIds"] = ecShopProductIDs;

            return raldalinApi.ProductShelved(ds);
        }

        protected CoreAPIResult<ProductShelvedResult> ProductSkuShelved(RaldalinConfig raldalinConfig, string ecShopSkuIDs, int shelved = 0)
        {
            // Same client setup as ProductShelved, but the IDs go out as skuIds. ShelvedProducts
            // relies on the default shelved value of 0.
            RaldalinServiceAPI raldalinApi = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);
            Dictionary<string, string> ds = new Dictionary<string, string>();
            ds["shelved"] = shelved.ToString();
            ds["skuIds"] = ecShopSkuIDs;
            return raldalinApi.ProductSkuShelved(ds);
        }

        /// <summary>
        /// Finds the one ERP product for a shop SKU. The mode comes from the matchType request
        /// parameter, compared case-insensitively: "erpname" searches by SKU name, while "erpno"
        /// and any other value search by SKU number. More than one candidate is rejected as
        /// ambiguous. A lone candidate must then match exactly. Example: SKU number X1 with a
        /// single candidate numbered x1 fails, because Find compares case-sensitively.
        /// </summary>
        protected virtual RaldalinProductRelations MatchProduct(IDataBase db, int shopId, ShopProductInfoDto skuInfo, out string message)
        {
            message = "";


            // The mode is read from the current request through WebHelper, not from
            // ProductMatchParam, so callers of MatchProducts influence it only through the
            // request.
            string matchType = WebHelper.GetRequestParam("matchType");

            List<RaldalinProductRelations> erpSkusInfo = null;

            switch (matchType.ToLower())
            {
                case "erpname":
                    erpSkusInfo = GetRaldalinProductRelations(db, skuInfo.EcShopSkuName, shopId);
                    break;
                case "erpno":
                    erpSkusInfo = GetRaldalinProductRelations(db, skuInfo.EcShopSkuNo, shopId);
                    break;
                default:
                    erpSkusInfo = GetRaldalinProductRelations(db, skuInfo.EcShopSkuNo, shopId);
                    break;
            }


            // The count is checked before the exact comparison, so two candidates fail even if one
            // of them matches exactly. Zero candidates pass this check and fail at the Find below.
            if (erpSkusInfo.Count > 1)
            {
                message = "商品规格/编号对应多个ERP商品";
                return null;
            }
            RaldalinProductRelations erpSkuInfo = null;
            switch (matchType.ToLower())
            {
                case "erpname":
                    erpSkuInfo = erpSkusInfo.Find(k => k.ErpProductName == skuInfo.EcShopSkuName);
                    break;
                case "erpno":
                    erpSkuInfo = erpSkusInfo.Find(k => k.ErpProductNo == skuInfo.EcShopSkuNo);
                    break;
                default:
                    erpSkuInfo = erpSkusInfo.Find(k => k.ErpProductNo == skuInfo.EcShopSkuNo);
                    break;
            }


            if (erpSkuInfo == null)
            {
                message = "没有对应的ERP商品";
                return null;
            }

            return erpSkuInfo;
        }

        /// <summary>
        /// Builds a relation that takes the ERP fields from the matched product and the shop fields
        /// from the SKU, then saves it through RaldalinDal with relation type "1". A SKU ID that
        /// converts to 0 returns false. Exceptions are logged and reported as false, so one bad SKU
        /// does not stop the batch loop in MatchProducts.
        /// </summary>
        protected virtual bool SetMatchProductResult(IDataBase db, RaldalinDal raldalinDal, int shopId, ShopProductInfoDto ecSkuInfo, RaldalinProductRelations erpSkuInfo)
        {
            try
            {
                if (ecSkuInfo.EcShopSkuID.ToInt32IfNull(0) == 0)
                {
                    return false;
                }

                RaldalinProductRelations tempModel = new RaldalinProductRelations()
                {
                    ErpProductID = erpSkuInfo.ErpProductID,
                    ErpProductNo = erpSkuInfo.ErpProductNo,
                    ErpProductName = erpSkuInfo.ErpProductName,
                    EcShopProductID = ecSkuInfo.EcShopProductID,
                    EcShopSkuID = ecSkuInfo.EcShopSkuID,
                    EcShopSkuNo = ecSkuInfo.EcShopSkuNo,
                    EcShopSkuName = ecSkuInfo.EcShopSkuName,
                    EcShopSpecification = ecSkuInfo.EcShopSpecification,
                    OwnerID = ecSkuInfo.OwnerID.ToInt32IfNull(0),
                    OwnerNo = ecSkuInfo.OwnerNo,
                    OwnerName = ecSkuInfo.OwnerName,
                    shopID = shopId
                };

                // "1" is the same relation type that SetProductRelation filters on when it checks
                // for existing relations.
                return raldalinDal.SetProductRelations(db, tempModel, "1");

            }
            catch (Exception ex)
            {
                writeLog(ex);
                return false;
            }
        }

        /// <summary>
        /// 增加针对多仓模式的设置关联方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="raldalinDal"></param>
        /// <param name="shopId"></param>
        /// <param name="ecSkuInfo"></param>
        /// <param name="erpSkuInfo"></param>
        /// <returns></returns>
        protected virtual bool SetMatchProductResultMulti(IDataBase db, RaldalinConfig cfg, RaldalinDal raldalinDal, int shopId, ShopProductInfoDto ecSkuInfo, RaldalinProductRelations erpSkuInfo)
        {
            // Same model and guards as SetMatchProductResult; only the save call differs,
            // receiving cfg through SetProductRelationsMulti.
            try
            {
                if (ecSkuInfo.EcShopSkuID.ToInt32IfNull(0) == 0)
                {
                    return false;
                }

                RaldalinProductRelations tempModel = new RaldalinProductRelations()
                {
                    ErpProductID = erpSkuInfo.ErpProductID,
                    ErpProductNo = erpSkuInfo.ErpProductNo,
                    ErpProductName = erpSkuInfo.ErpProductName,
                    EcShopProductID = ecSkuInfo.EcShopProductID,
                    EcShopSkuID = ecSkuInfo.EcShopSkuID,
                    EcShopSkuNo = ecSkuInfo.EcShopSkuNo,
                    EcShopSkuName = ecSkuInfo.EcShopSkuName,
                    EcShopSpecification = ecSkuInfo.EcShopSpecification,
                    OwnerID = ecSkuInfo.OwnerID.ToInt32IfNull(0),
                    OwnerNo = ecSkuInfo.OwnerNo,
                    OwnerName = ecSkuInfo.OwnerName,
                    shopID = shopId
                };

                return raldalinDal.SetProductRelationsMulti(db, cfg, tempModel, "1");

            }
            catch (Exception ex)
            {
                writeLog(ex);
                return false;
            }
        }



        /// <summary>
        /// Logs only the exception message under the caption "IProduct" at error level; the stack
        /// trace is not written.
        /// </summary>
        public void writeLog(Exception ex)
        {
            ILog iLog = LogHelper.GetLogger();
            iLog.Caption = "IProduct";
            iLog.Content.AppendNewLine(ex.Message);
            iLog.WriteLog(LogType.Error);
        }


        /// <summary>
        /// 下载至erp
        /// 存在ERP商品新建对应关系
        /// 不存在新增ERP商品
        /// 已经有对应关系的不下载
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="sku"></param>
        /// <returns></returns>
        public ImportProductResult AddProduct(IDataBase db, RaldalinConfig cfg, Sku sku)
        {
            // Steps: a SKU that already has a relation throws code -2. Otherwise the ERP product
            // is searched by barcode, then by name, then by SKU number. A found product is linked;
            // if none is found, a new ERP product is created and linked. Only BusinessException is
            // caught and turned into a failed result carrying its Code and Message.
            ImportProductResult result = null;
            try
            {
                var erp = GetPtypeBySkuID(db, cfg.shopID, sku.skuID, sku.ownerID);
                if (erp != null)
                {
                    throw new BusinessException("此商品已经有对应关系无需下载", -2);
                }
                PtypeInfo info = null;

                if (!string.IsNullOrEmpty(sku.barCode))
                {

                    // In this class the barcode, name and SKU number lookups throw
                    // CustomProductException, so AddProduct works only in a derived class that
                    // overrides them.
                    info = GetErpPtypeByEcshopBarcode(db, cfg, sku.barCode);
                }
                if (info == null)
                {
                    if (!string.IsNullOrEmpty(sku.skuName))
                    {
                        info = GetErpPtypeByEcshopName(db, cfg, sku.skuName);
                    }
                }

                //查找当前ERP货号对应商品再有，无则添加
                if (info == null)
                {
                    if (!string.IsNullOrEmpty(sku.skuNo))
                        info = GetErpPtypeByEcshopSkuNo(db, cfg, sku.skuNo);
                }
                else
                {
                    // A product found by barcode or name is kept only when its PUserCode equals
                    // the SKU number. Example: a barcode hit with PUserCode P-01 for SKU number
                    // P-02 is replaced by the lookup for P-02. If that lookup finds nothing, info
                    // becomes null and a new ERP product is created. Unlike the branch above, this
                    // lookup runs even when skuNo is empty.
                    if (info.PUserCode != sku.skuNo)
                        info = GetErpPtypeByEcshopSkuNo(db, cfg, sku.skuNo);
                }

                {

                    if (info != null)
                    {
                        // Linking an existing product throws BusinessException -1 if that product
                        // is already linked; AddProduct converts the exception into the result.
                        result = SetProductRelation(db, cfg, info, sku);
                    }
                    else
                    {
                        result = AddProductRelation(db, cfg, sku);
                    }

                }
                return result;
            }
            catch (BusinessException bex)
            {
                return new ImportProductResult()
                {
                    IsSuccess = false,
                    code = bex.Code,
                    message = bex.Message
                };
            }
        }

        /// <summary>
        /// Before linking, checks that the ERP product is not already tied to another shop SKU,
        /// then saves a relation of type "1" built from the ERP record and the SKU. Each failure
        /// throws BusinessException -1 for AddProduct to convert.
        /// </summary>
        private ImportProductResult SetProductRelation(IDataBase db, RaldalinConfig cfg, PtypeInfo ptypeInfo, Sku sku)
        {
            RaldalinDal raldalinDal = new RaldalinDal();
            var skuinfo = GetRaldalinProductRelations(db,
                new QueryPageParam()
                {
                    shopId = cfg.shopID,
                    pageIndex = 1,
                    pageSize = 100,
                    dicWhere = new Dictionary<string, string>() {
                        {
                            "RelationsType","1"
                        },
                        {
                            "ErpProductId",ptypeInfo.Prec.ToString()
                        }
                    },
                    cfg = cfg

                });
            // The base QueryPageParam overload does not apply the ErpProductId key from dicWhere,
            // so this client-side filter is what restricts the rows to this ERP product. Only the
            // first page of 100 rows is checked.
            skuinfo = skuinfo?.Where(r => r != null && r.ErpProductID == ptypeInfo.Prec.ToString()).ToList();

            // A first remaining row with a positive ID counts as an existing link. The message
            // names both the ERP product and the shop SKU it is already linked to.
            if (skuinfo != null && skuinfo.Any() && skuinfo[0] != null && skuinfo[0].ID > 0)
            {
                throw new BusinessException(
                        "ERP商品【(" + ptypeInfo.PUserCode + ")" + ptypeInfo.PFullName + "】已和商城货品【(" + skuinfo[0].EcShopSkuNo + ")" + skuinfo[0].EcShopSkuName + "】存在对应关系！"
                        , -1);
            }

            RaldalinProductRelations erpSkuInfo = new RaldalinProductRelations()
            {
                ErpProductID = ptypeInfo.Prec.ToString(),
                ErpProductNo = ptypeInfo.PUserCode,
                ErpProductName = ptypeInfo.PFullName,
                EcShopProductID = sku.productID,
                EcShopSkuID = sku.skuID,
                EcShopSkuNo = sku.skuNo,
                EcShopSkuName = sku.skuName,
                EcShopSpecification = SyncTool.GetEcShopSpecification(sku.specification),
                shopID = cfg.shopID,
                OwnerID = sku.ownerID.ToInt32IfNull(0),
                OwnerName = sku.ownerName,
                OwnerNo = sku.ownerNo
            };

            if (!raldalinDal.SetProductRelations(db, erpSkuInfo, "1"))
            {
                throw new BusinessException("设置对应关系失败", -1);
            }
            return new ImportProductResult { IsSuccess = true, code = 0, message = "设置对应关系成功" };
        }

        /// <summary>
        /// Creates the ERP product first and links it only when creation succeeds. The new ERP ID
        /// comes from result.prec, while the ERP number and name reuse the SKU's number and name. A
        /// failed creation result is returned unchanged and no relation is written.
        /// </summary>
        private ImportProductResult AddProductRelation(IDataBase db, RaldalinConfig cfg, Sku sku)
        {
            RaldalinDal raldalinDal = new RaldalinDal();
            var result = AddProductToERP(db, cfg, sku);
            if (result.IsSuccess)
            {
                RaldalinProductRelations erpSkuInfo = new RaldalinProductRelations()
                {
                    ErpProductID = result.prec.ToString(),
                    ErpProductNo = sku.skuNo,
                    ErpProductName = sku.skuName,
                    EcShopProductID = sku.productID,
                    EcShopSkuID = sku.skuID,
                    EcShopSkuNo = sku.skuNo,
                    EcShopSkuName = sku.skuName,
                    EcShopSpecification = SyncTool.GetEcShopSpecification(sku.specification),
                    shopID = cfg.shopID,
                    OwnerID = sku.ownerID.ToInt32IfNull(0),
                    OwnerName = sku.ownerName,
                    OwnerNo = sku.ownerNo
                };
                if (!raldalinDal.SetProductRelations(db, erpSkuInfo, "1"))
                {
                    throw new BusinessException("设置对应关系失败", -1);
                }
            }
            return result;
        }

        protected virtual ImportProductResult AddProductToERP(IDataBase db, RaldalinConfig cfg, Sku sku)
        {
            // Default throws, so AddProduct cannot create ERP products unless a derived class
            // overrides this.
            throw new CustomProductException("该版本不支持此功能");
        }

        protected virtual PtypeInfo GetErpPtypeByEcshopBarcode(IDataBase db, RaldalinConfig cfg, string barcode)
        {
            throw new CustomProductException("该版本不支持此功能");
        }

        protected virtual PtypeInfo GetErpPtypeByEcshopName(IDataBase db, RaldalinConfig cfg, string skuName)
        {
            throw new CustomProductException("该版本不支持此功能");
        }

        protected virtual PtypeInfo GetErpPtypeByEcshopSkuNo(IDataBase db, RaldalinConfig cfg, string skuNo)
        {
            throw new CustomProductException("该版本不支持此功能");
        }

        public virtual QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            throw new NotImplementedException();
        }
        public virtual QueryListResult<PtypeInfo> GetErpProductSpec(IDataBase db, QueryPageParam param)
        {
            // Without an anlysisType entry in extParam the mode defaults to AnlysisName and the
            // name-based list is used. Any other value, compared as the enum name string, uses
            // GetErpProductSpecList, which throws in this class.
            var anlysisType = param.extParam != null && param.extParam.ContainsKey("anlysisType") ? param.extParam["anlysisType"].ToString() : productSpecAutoAnlysisTypeEnum.AnlysisName.ToString();
            if (anlysisType == productSpecAutoAnlysisTypeEnum.AnlysisName.ToString())
            {
                return GetErpProductSpecByNameList(db, param);
            }
            return GetErpProductSpecList(db, param);
        }

        public virtual QueryListResult<PtypeInfo> GetErpProductSpecByNameList(IDataBase db, QueryPageParam param)
        {
            return new QueryListResult<PtypeInfo>();
        }

        public virtual List<RaldalinProductRelations> GetErpProductSpecReusltList(IDataBase db, QuerySpecParam param)
        {

            // Same split as GetErpProductSpec, but driven by the typed AnlysisType: name-based
            // matching returns an empty list by default, and the Prec-based lookup throws in this
            // class.
            if (param.AnlysisType == productSpecAutoAnlysisTypeEnum.AnlysisName)
                return GetErpProductSpecResultListByName(db, param);
            else
                return GetErpProductSpecResultListByPrec(db, param.ShopId, param.Prec, param.HaveSetRelation);

        }

        public virtual List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            throw new NotImplementedException();
        }
        public virtual PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            return null;
        }

        /// <summary>
        /// Each of these overloads collects the SKU IDs from its detail type, duplicates included,
        /// and forwards them in a QueryPtypeParam. The QueryPtypeParam overload returns null in
        /// this class, so all of them return null unless it is overridden.
        /// </summary>
        public virtual PtypeQuery GetProductByEcshopSkuIds<T>(IDataBase db, int shopID, List<T> details) where T : OrderDetailResult
        {
            List<string> skuIds = new List<string>();
            foreach (OrderDetailResult or in details)
            {
                skuIds.Add(or.skuId);
            }
            return GetProductByEcshopSkuIds(db, new QueryPtypeParam { shopID = shopID, skuIds = skuIds });
        }

        public virtual PtypeQuery GetProductByEcshopSkuIds(IDataBase db, int shopID, List<OrderDetailResult> details)
        {
            List<string> skuIds = new List<string>();
            foreach (OrderDetailResult or in details)
            {
                skuIds.Add(or.skuId);
            }
            return GetProductByEcshopSkuIds(db, new QueryPtypeParam { shopID = shopID, skuIds = skuIds });
        }

        public virtual PtypeQuery GetProductByEcshopSkuIds(IDataBase db, int shopID, List<returnedItemsResult> details)
        {
            List<string> skuIds = new List<string>();
            foreach (returnedItemsResult or in details)
            {
                skuIds.Add(or.skuId);
            }
            return GetProductByEcshopSkuIds(db, new QueryPtypeParam { shopID = shopID, skuIds = skuIds });
        }

        public virtual PtypeQuery GetProductByEcshopSkuIds(IDataBase db, int shopID, List<MoveBillDetailResult> details)
        {
            List<string> skuIds = new List<string>();
            foreach (MoveBillDetailResult or in details)
            {
                // Move bill details expose the ID as skuID, which is the only difference from the
                // neighbouring overloads.
                skuIds.Add(or.skuID);
            }
            return GetProductByEcshopSkuIds(db, new QueryPtypeParam { shopID = shopID, skuIds = skuIds });
        }

        public virtual PtypeQuery GetProductByEcshopSkuIds(IDataBase db, int shopID, List<buyItemResult> details)
        {
            List<string> skuIds = new List<string>();
            foreach (buyItemResult or in details)
            {
                skuIds.Add(or.skuId);
            }
            return GetProductByEcshopSkuIds(db, new QueryPtypeParam { shopID = shopID, skuIds = skuIds });
        }

        public virtual string GetDBTS(IDataBase db)
        {
            throw new NotImplementedException();
        }

        #region 价格类型相关接口
        /// <summary>
        /// 获取价格类型的定义
        /// </summary>
        /// <returns></returns>
        public abstract Dictionary<int, string> GetPriceTypeTest();
        /// <summary>
        /// 价格类型列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<PriceFieldConfig> GetPriceFieldList(IDataBase db)
        {
            // Each dictionary entry becomes a fixed config whose PriceTypeId is the dictionary
            // value and whose name is empty. A null or empty dictionary yields an empty list
            // rather than null.
            var ls = new List<PriceFieldConfig>();

            var priceTypeList = GetPriceTypeTest();
            if (priceTypeList == null || !priceTypeList.Any())
            {
                return ls;
            }
            foreach (var index in priceTypeList.Keys)
            {
                ls.Add(new PriceFieldConfig { RaldalinIndex = index, IsFixed = true, PriceTypeId = priceTypeList[index], PriceTypeName = "" });
            }
            return ls;
        }

        /// <summary>
        /// 根据索引获取配置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinIndex">没找到对应的索引时返回索引0(零售价)的配置</param>
        /// <returns></returns>
        public virtual PriceFieldConfig GetPriceFieldConfigByRaldalinIndex(IDataBase db, Int32 raldalinIndex)
        {
            // The list is rebuilt on every call. An unknown index falls back to index 0. Example:
            // requesting 7 when only 0 and 3 exist returns the config for 0. The result is still
            // null if index 0 is absent too.
            var priceConversionConfig = GetPriceFieldList(db);
            PriceFieldConfig pconfig = priceConversionConfig.Find(i => i.RaldalinIndex == raldalinIndex);
            if (pconfig == null)
            {
                pconfig = priceConversionConfig.Find(i => i.RaldalinIndex == 0);
            }
            return pconfig;
        }

        /// <summary>
        /// 价格类型
        /// </summary>
        public virtual Dictionary<int, string> PriceFieldNameList
        {
            // Built once per instance with the 16 default names for indexes 0 through 15, then
            // served from _priceFieldName on later reads.
            get
            {
                if (_priceFieldName != null)
                {
                    return _priceFieldName;
                }

                var list = new Dictionary<int, string>
                {
                    [0] = "零售价",
                    [1] = "最高售价",
                    [2] = "成本价(预设进价1)",
                    [3] = "预设售价1",
                    [4] = "预设售价2",
                    [5] = "预设售价3",
                    [6] = "预设售价4",
                    [7] = "预设售价5",
                    [8] = "预设售价6",
                    [9] = "预设售价7",
                    [10] = "预设售价8",
                    [11] = "预设售价9",
                    [12] = "预设售价10",
                    [13] = "最低售价",
                    [14] = "最近售价",
                    [15] = "最近进价"
                };
                _priceFieldName = list;
                return _priceFieldName;
            }
        }

        /// <summary>
        /// 获取价格类型列表
        /// </summary>
        /// <returns></returns>
        public virtual List<PriceItemResult> GetPriceItemResult(IDataBase db, int shopId)
        {
            // Fixed configs take their display name from PriceFieldNameList by index and are
            // skipped when that index has no name; other configs use their own PriceTypeName.
            // Since the base GetPriceFieldList marks every entry fixed, an index outside 0 to 15,
            // such as 20, is dropped from the result.
            var pricefnLs = PriceFieldNameList;
            var ls = new List<PriceItemResult>();
            var list = GetPriceFieldList(db);
            foreach (var item in list)
            {
                PriceItemResult pip;
                if (item.IsFixed)
                {
                    if (!pricefnLs.ContainsKey(item.RaldalinIndex))
                    {
                        continue;
                    }

                    pip = new PriceItemResult { PriceId = item.RaldalinIndex, priceName = pricefnLs[item.RaldalinIndex] };
                }
                else
                {
                    pip = new PriceItemResult { PriceId = item.RaldalinIndex, priceName = item.PriceTypeName };
                }

                ls.Add(pip);
            }
            return ls;
        }

        public virtual List<PriceItemResult> GetCostPriceItemResult(IDataBase db, int shopId)
        {
            // The cost-price list is the full price list by default; a derived class can narrow
            // it.
            var ls = GetPriceItemResult(db, shopId);
            return ls;
        }
        #endregion


        #region 商品档案级别下载子货号商品
        public virtual List<RaldalinProductRelations> SetBaseInfoOwner(IDataBase db, RaldalinConfig raldalinConfig, List<RaldalinProductRelations> list)
        {
            // Looks in the config's extension entries for the one keyed by the ProductSpecBaseSku
            // enum name.
            var raldalinExt = raldalinConfig.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.ProductSpecBaseSku.ToString());
            if (list != null && list.Count > 0 && raldalinExt != null && !raldalinExt.KeyValue.IsNullOrEmpty())
            {
                // When that entry has a value, each relation's OFullName is replaced by a
                // one-element list holding it. Example: value W1 gives every row OFullName ["W1"].
                // Without the entry, or with an empty value, the list is returned untouched.
                list.ForEach(p =>
                {
                    p.OFullName = new List<string> { raldalinExt.KeyValue };
                });

            }

            return list;
        }
        #endregion

        public virtual List<RaldalinProductRelations> GetProductStatus(IDataBase db, int shopID, int top = 0)
        {
            return null;
        }

        public virtual bool DeleteInvalidProductRelations(IDataBase db, int shopId)
        {
            return true;
        }

        #region 商品档次定义

        /// <summary>
        /// Default page holds only the page size and an empty data list; the counts keep their
        /// default values.
        /// </summary>
        public virtual PageResult<List<RaldalinProductDefDefStorageLog>> GetProductDefStorageID(IDataBase db, QueryPageParam param)
        {
            var page = new PageResult<List<RaldalinProductDefDefStorageLog>>
            {
                pageSize = param.pageSize,
                data = new List<RaldalinProductDefDefStorageLog> { }
            };
            return page;
        }
        #endregion

        /// <summary>
        /// Labels each row with a Reason for the sync screen. A row without a shop SKU ID gets the
        /// add label; a linked row whose ERP update tag differs from a non-zero ProductUpdateTime
        /// gets the modify label. Either label gains the failure suffix when message is set.
        /// Example: SKU 123, ErpUpdateTag "5" and ProductUpdateTime 7 give the modify label. Other
        /// rows keep the Reason they had. A null or empty list returns null.
        /// </summary>
        public virtual List<RaldalinProductRelations> GetPtypeSyncInfoList(IDataBase db, int shopId, RaldalinConfig cfg, ErpPtypeSyncInfoList queryParam)
        {
            var list = GetPtypeRelationsList(db, shopId, cfg, queryParam);
            if (list == null || list.Count == 0)
            {
                return null;
            }
            list.ForEach(item =>
            {
                if (item.EcShopSkuID.IsNullOrEmpty())
                {
                    item.Reason = "新增";
                    if (!item.message.IsNullOrEmpty())
                    {
                        item.Reason += "失败";
                    }
                }
                if (!item.EcShopSkuID.IsNullOrEmpty())
                {
                    // ProductUpdateTime is compared through its string form. A value of 0 skips
                    // the comparison, so such rows are not labelled as modified.
                    if (item.ErpUpdateTag != item.ProductUpdateTime.ToString() && item.ProductUpdateTime != 0)
                    {
                        item.Reason = "修改";
                        if (!item.message.IsNullOrEmpty())
                        {
                            item.Reason += "失败";
                        }
                    }
                }

            });

            return list;
        }

        public virtual List<RaldalinProductRelations> GetPtypeRelationsList(IDataBase db, int shopId, RaldalinConfig cfg, ErpPtypeSyncInfoList queryParam)
        {


            // All filters, the paging values, the shop and the isPart flag (taken from
            // cfg.isSyncProduct) are passed to the stored procedure as named parameters bound
            // before the call.
            db.AddInParam("parName", queryParam.ParName);
            db.AddInParam("reasonType", queryParam.ReasonType);
            db.AddInParam("erpProductNo", queryParam.ErpProductNo);
            db.AddInParam("erpProductName", queryParam.ErpProductName);
            db.AddInParam("ecProductNo", queryParam.EcProductNo);
            db.AddInParam("ecProductName", queryParam.EcProductName);
            db.AddInParam("pageIndex", queryParam.pageIndex);
            db.AddInParam("pageSize", queryParam.pageSize);
            db.AddInParam("shopId", shopId);
            db.AddInParam("isPart", cfg.isSyncProduct);

            DataSet ds = db.GetDataSetByProc("Raldalin_GetPtypeRelationsList");

            // The procedure is expected to return two result sets: the page of rows first, then a
            // single cell holding the total row count.
            if (ds == null || ds.Tables[0] == null) { throw new Exception("未查找到数据或改版本ERP未实现该接口。"); }

            DataTable list = ds.Tables[0];
            // The total becomes rowCount, defaulting to 0 when the cell does not convert. The page
            // count is derived from it with pageHelper and the requested page size, and both are
            // written back into queryParam.
            queryParam.rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            queryParam.pageCount = pageHelper.getPageCount(queryParam.rowCount, queryParam.pageSize);

            return list.ToEntitiyList<RaldalinProductRelations>();

        }

        /// <summary>
        /// Dispatches a manual sync action by OperationType. Type 1 immediately runs each enabled
        /// job through TimeCallBack, in the order add, update, delete, status. Type 2 triggers an
        /// update of one ERP product. Type 3 removes failed deletions, for the whole shop when
        /// ErpProductId is empty or for one product otherwise. Any other value does nothing.
        /// </summary>
        public virtual void PtypeSyncOperation(IDataBase db, RaldalinDal raldalinDal, int shopId, RaldalinConfig cfg, ErpPtypeSyncOperation queryParam)
        {
            if (queryParam.OperationType == 1)
            {
                if (cfg.isSyncProduct > 0)
                {
                    var model = new SyncAddProduct(cfg);
                    model.TimeCallBack(cfg);
                }
                if (cfg.isSyncUpdateProduct == true)
                {
                    var model = new SyncUpdateProduct(cfg);
                    model.TimeCallBack(cfg);
                }
                if (cfg.isSyncDeleteProduct == true)
                {
                    var model = new SyncDeleteProduct(cfg);
                    model.TimeCallBack(cfg);
                }
                if (cfg.isSyncProductStatus == true)
                {
                    var model = new SyncProductStatus(cfg);
                    model.TimeCallBack(cfg);
                }
            }

            if (queryParam.OperationType == 2)
            {
                raldalinDal.TriggerProductUpdate(db, shopId, queryParam.ErpProductId);
            }

            if (queryParam.OperationType == 3)
            {
                if (queryParam.ErpProductId.IsNullOrEmpty())
                {
                    raldalinDal.DeleteProductFail(db, shopId);
                }
                else
                {
                    raldalinDal.DeleteProductFail(db, queryParam.ErpProductId, shopId);
                }
            }
        }

        public virtual DataTable GetProductUnitByPtypeId(IDataBase db, string ptypeid)
        {
            // Default returns null instead of a unit table; callers of the base must allow for
            // that.
            return null;
        }

        /// <summary>
        /// 获取价格列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="cfg"></param>
        /// <param name="queryParam"></param>
        /// <returns></returns>
        public virtual List<ResultBillPTypeList> GetBillPtypePrice(IDataBase db, int shopId, RaldalinConfig cfg, BillPTypePriceParam queryParam)
        {
            // Default returns an empty price list, not null.
            List<ResultBillPTypeList> list = new List<ResultBillPTypeList>();
            return list;
        }
        /// <summary>
        /// 按商城商品编号取已对应的ERP商品
        /// </summary>
        public virtual List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按商城商品编号取ERP商品
        /// </summary>
        public virtual List<RaldalinProductRelations> GetErpProductByEcNo(IDataBase db, int shopId, List<string> skuNoList)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按商城SKU ID取ERP商品
        /// </summary>
        public virtual List<RaldalinProductRelationsDetail> GetErpProductByEcSkuId(IDataBase db, int shopId, List<string> skuIdList)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 商品的ERP自定义字段
        /// </summary>
        public virtual List<ERPCustomField> GetERPCustomFieldList(IDataBase db, List<string> productIdList, int shopId)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 商品自定义字段同步记录
        /// </summary>
        public virtual List<RaldalinProductCustomFieldLog> GetProductCustomFieldLogList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 组合商品的明细
        /// </summary>
        public virtual List<ComboPtypeInfo> GetComboProductByTypeId(IDataBase db, string ptypeid)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 新增多规格商品
        /// </summary>
        public virtual bool AddMoreSpecProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 记录多规格商品同步结果
        /// </summary>
        public virtual bool UpdateMoreSpecProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, string msg)
        {
            throw new NotImplementedException();
        }
    }
}
