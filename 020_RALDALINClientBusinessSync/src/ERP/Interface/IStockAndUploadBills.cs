/*
 * Abstract ERP adapter bases: a product contract, a stock class whose virtual hooks mostly throw
 * NotImplementedException until an ERP-specific subclass overrides them, and two obsolete
 * bill-upload classes. Several public entry points read one per-shop extended config value, parse
 * it into an enum and dispatch to a single virtual hook, so a subclass supplies only the variant
 * queries. GetStockCan picks a stock-sync mode and can pass the page through GetErpCostPrice,
 * while GetGoodsBatchInfo picks a batch strategy and replaces a null answer with a blank record.
 * The storage-relation methods rewrite the IsEcDelete column of RaldalinStorageRelations with SQL
 * text run on the supplied IDataBase.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using QueryResult = RALDALIN.Client.Model.QueryResult;
using LANMENEX = RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// Pure contract for product queries and for pushing SKUs to the platform; it has no bodies, so
    /// a subclass must implement each of its four members.
    /// </summary>
    public abstract class IProduct2
    {
        //查询新增的商品对应关系
        public abstract QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize);

        /// <summary>
        /// 查询商品
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pareId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public abstract QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword);

        /// <summary>
        /// 获得未同步成功的SKU列表
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public abstract QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize);

        /// <summary>
        /// 添加商品到平台上 
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="pIds">sku集合</param>
        /// <returns></returns>
        public abstract bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds);

    }

    /// <summary>
    /// Base for ERP stock adapters. A member that throws NotImplementedException marks a feature
    /// the ERP lacks until a subclass overrides it; the members with bodies hold the shared
    /// dispatch and SQL that subclasses inherit.
    /// </summary>
    public abstract class IStock
    {
        public virtual List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out  int rowCount)
        {
            // The base throws, so calling this on an ERP that does not override it raises an
            // exception instead of returning an empty page with rowCount 0.
            throw new NotImplementedException();
        }

        public virtual List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            throw new NotImplementedException();
        }

        public virtual List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public virtual List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public virtual List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public virtual List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        #region 是否同步仓库库存删除标记
        /// <summary>
        /// 发送产品库存时，获得Erp 对应业务平台所有EcShopStorageNo仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public virtual void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }


        public virtual string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region 重构库存业务接口

        /// <summary>
        /// Legacy row source still used by GetActualStockCan and GetVirtualStockCan, so an ERP
        /// subclass overrides this overload to supply rows. The base returns an empty list with
        /// rowCount 0, so an ERP that overrides nothing gets empty pages, not an exception.
        /// </summary>
        [Obsolete("请使用 GetStockCan(IDataBase db, QueryStockCanParam param)")]
        public virtual List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return new List<StockInfo>();
        }

        public virtual PageResult<List<StockInfo>> GetStockCan(IDataBase db, QueryStockCanParam param)
        {
            // Both lookups below scan this one list by KeyWord, so the extended config is fetched
            // once per call.
            var extConfigList = new RaldalinDal().GetRaldalinExtConfigList(db, param.shopID);
            // A missing SCT entry becomes an empty string, which the parse below is given Actual
            // for as its fallback.
            var stockSynType = extConfigList.Find(i => i.KeyWord == EnumIdentification.SCT.ToString())?.KeyValue ?? "";

            // If the entry is absent the ?. chain yields null and ?? false applies; if it is
            // present, false is the fallback passed to ToBoolean.
            var isGetErpStockCost = extConfigList.Find(i => i.KeyWord == EnumIdentification.QUERY_STOCK_WITH_ERP_COST_PRICE.ToString())?.KeyValue.ToBoolean(false) ?? false;

            
            PageResult<List<StockInfo>> result;

            // Example: SCT set to Virtual routes to GetVirtualStockCan; a value matching neither
            // CalculateActualTotal nor Virtual, including the Actual fallback, reaches
            // GetActualStockCan.
            switch (stockSynType.ToEnum<StockSyncTypeEnum>(StockSyncTypeEnum.Actual))
            {
                case StockSyncTypeEnum.CalculateActualTotal:
                    // The base GetUnSyncActualStockTotal throws, so a shop set to
                    // CalculateActualTotal needs a subclass that overrides it.
                    result = GetUnSyncActualStockTotal(db, param);
                    break;
                case StockSyncTypeEnum.Virtual:
                    result = GetVirtualStockCan(db, param);
                    break;
                case StockSyncTypeEnum.Actual:
                default:
                    result = GetActualStockCan(db, param);
                    break;
            }

            // Cost enrichment runs after paging, so it only sees the rows of the current page; the
            // base GetErpCostPrice hands the list back unchanged.
            if (isGetErpStockCost)
            {
                result.data = GetErpCostPrice(db, result.data);
            }
            return result;
        }

        /// <summary>
        /// Hook for ERPs that can attach a cost price; it receives the page's rows and whatever it
        /// returns replaces result.data.
        /// </summary>
        public virtual List<StockInfo> GetErpCostPrice(IDataBase db, List<StockInfo> list)
        {
            return list;
        }

        public virtual PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            PageResult<List<StockInfo>> result = new PageResult<List<StockInfo>>();

            // When the query names specific platform SKU ids, the freshly constructed PageResult
            // is returned without any query. In these base methods only the virtual path ignores
            // EcshopSkuIds.
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                return result;
            }
            // 实际按仓库查
            int rowCount = 0;
            result.data = GetStockCan(db, param.ErpProductNo, param.ErpProductName, param.ErpStorageNo, param.ErpStorageName, param.StorageTime, param.shopID, param.pageCurrent, param.pageSize, out rowCount);
            result.pageSize = param.pageSize;
            result.rowCount = rowCount;
            // pageCount is computed by pageHelper.getPageCount from the total rowCount and
            // pageSize; pageCurrent is not copied into the result.
            result.pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
            return result;
        }
        /// <summary>
        /// Same legacy call as the actual path but without the EcshopSkuIds early return; an ERP
        /// that treats virtual stock differently overrides this.
        /// </summary>
        public virtual PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            PageResult<List<StockInfo>> result = new PageResult<List<StockInfo>>();
            int rowCount;
            result.data = GetStockCan(db, param.ErpProductNo, param.ErpProductName, param.ErpStorageNo, param.ErpStorageName, param.StorageTime, param.shopID, param.pageCurrent, param.pageSize, out rowCount);
            result.pageSize = param.pageSize;
            result.rowCount = rowCount;
            result.pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
            return result;
        }
        public virtual PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            // Throws with a message rather than returning empty, so choosing CalculateActualTotal
            // on an ERP without an override fails visibly.
            throw new NotImplementedException("该版本不支持同步实际库存总和");
        }

        #endregion

        #region  锁定批号

        /// <summary>
        /// Not virtual: the strategy choice is fixed here and a subclass overrides the per-strategy
        /// hooks instead. param.cfg is dereferenced, so it must not be null.
        /// </summary>
        public QueryResult.GoodsBatchQuery GetGoodsBatchInfo(IDataBase db, QueryGoodsBatchParam param)
        {
            // The enum's zero value goes to the default branch unless it equals one of the three
            // cases in the switch.
            var type = default(BillGoodsBatchTypeEnum);
            if (param.cfg.ExtInfo != null && param.cfg.ExtInfo.Count() > 0)
            {

                var strType = param.cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.GoodsBatchMRQD.ToString());
                // A missing GoodsBatchMRQD entry, or a KeyValue that ToEnum cannot map, leaves the
                // default type.
                type = strType == null ? default(BillGoodsBatchTypeEnum) : strType.KeyValue.ToEnum<BillGoodsBatchTypeEnum>(default(BillGoodsBatchTypeEnum));


            }
            QueryResult.GoodsBatchQuery result;
            // Example: GoodsBatchMRQD set to MRQD_SCRQFIFO routes to GetGoodsBatchInfoByEarliest.
            // GetGoodsBatchInfoByPtype is not reached from this switch.
            switch (type)
            {
                case BillGoodsBatchTypeEnum.MRQD_YXQZFIFO:
                    result = GetGoodsBatchInfoByEndDate(db, param);
                    break;
                case BillGoodsBatchTypeEnum.MRQD_SCRQFIFO:
                    result = GetGoodsBatchInfoByEarliest(db, param);
                    break;
                case BillGoodsBatchTypeEnum.MRQD_SLDDFIFO:
                    result = GetGoodsBatchInfoByQtyMax(db, param);
                    break;
                default:
                    // With no strategy the empty GoodsBatchQuery is returned as constructed, not
                    // the blank values set below, because it is not null.
                    result = new QueryResult.GoodsBatchQuery();
                    break;
            }

            // The base strategy hooks return null, and an override may return null when it finds
            // no batch; the caller then gets a placeholder with empty date and batch strings and
            // GoodsOrderID "0" instead of null.
            if (result == null)
            {
                result = new QueryResult.GoodsBatchQuery()
                {
                    OutFactoryDate = "",
                    UsefulEndDate = "",
                    GoodsBatchID = "",
                    GoodsOrderID = "0"
                };
            }
            return result;
        }

        /// <summary>
        /// The base returns null, which GetGoodsBatchInfo turns into the blank placeholder.
        /// </summary>
        public virtual QueryResult.GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {

            return null;
        }

        public virtual QueryResult.GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {

            return null;
        }

        public virtual QueryResult.GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {

            return null;
        }

        /// <summary>
        /// Per-product lookup hook; the base returns null and nothing in this class calls it.
        /// </summary>
        public virtual QueryResult.GoodsBatchQuery GetGoodsBatchInfoByPtype(IDataBase db, QueryGoodsBatchParam param)
        {
            return null;
        }

        /// <summary>
        /// List form of GetGoodsBatchInfo with the same strategy selection; here an empty list is
        /// treated like null, so the default branch also ends with one placeholder row.
        /// </summary>
        [Obsolete("请使用GetGoodsBatchInfo")]
        public virtual List<QueryResult.GoodsBatchQuery> GetGoodsBatchInfoList(IDataBase db, QueryGoodsBatchParam param)
        {
            var type = default(BillGoodsBatchTypeEnum);
            if (param.cfg.ExtInfo != null && param.cfg.ExtInfo.Count() > 0)
            {
                var strType = param.cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.GoodsBatchMRQD.ToString());
                type = strType == null ? default(BillGoodsBatchTypeEnum) : strType.KeyValue.ToEnum<BillGoodsBatchTypeEnum>(default(BillGoodsBatchTypeEnum));
            }

            List<QueryResult.GoodsBatchQuery> result;
            switch (type)
            {
                case BillGoodsBatchTypeEnum.MRQD_YXQZFIFO:
                    result = GetGoodsBatchInfoByEndDateList(db, param);
                    break;
                case BillGoodsBatchTypeEnum.MRQD_SCRQFIFO:
                    result = GetGoodsBatchInfoByEarliestList(db, param);
                    break;
                case BillGoodsBatchTypeEnum.MRQD_SLDDFIFO:
                    result = GetGoodsBatchInfoByQtyMaxList(db, param);
                    break;
                default:
                    result = new List<QueryResult.GoodsBatchQuery>();
                    break;
            }

            // Null or empty both become a single placeholder with qty 0, so the caller gets at
            // least one element, e.g. when a FIFO strategy finds no batches.
            if (result == null || result.Count == 0)
            {
                result = new List<QueryResult.GoodsBatchQuery>();
                result.Add(new QueryResult.GoodsBatchQuery()
                {
                    OutFactoryDate = "",
                    UsefulEndDate = "",
                    GoodsBatchID = "",
                    GoodsOrderID = "0",
                    qty = 0
                });

            }
            return result;
        }

        /// <summary>
        /// The obsolete list hooks return null in the base, which GetGoodsBatchInfoList replaces
        /// with the placeholder row.
        /// </summary>
        [Obsolete("请使用GetGoodsBatchInfoByQtyMax")]
        public virtual List<QueryResult.GoodsBatchQuery> GetGoodsBatchInfoByQtyMaxList(IDataBase db, QueryGoodsBatchParam param)
        {

            return null;
        }

        [Obsolete("请使用GetGoodsBatchInfoByEarliest")]
        public virtual List<QueryResult.GoodsBatchQuery> GetGoodsBatchInfoByEarliestList(IDataBase db, QueryGoodsBatchParam param)
        {
            return null;
        }

        [Obsolete("请使用GetGoodsBatchInfoByEndDate")]
        public virtual List<QueryResult.GoodsBatchQuery> GetGoodsBatchInfoByEndDateList(IDataBase db, QueryGoodsBatchParam param)
        {

            return null;
        }
        #endregion

        #region ERPid
        /// <summary>
        /// Delegates to RaldalinDal for the shop's EcShopStorageID values; a subclass can override
        /// it with an ERP-specific source.
        /// </summary>
        public virtual List<int> GetAllEcShopStorageId(IDataBase db, int shopId)
        {
            RaldalinDal dal = new RaldalinDal();
            return dal.GetAllEcShopStorageId(db, shopId);
        }

        public virtual bool ResetAllIsEcDeleteRaldalinStorageRelation(IDataBase db, int shopId)
        {
            // Clears IsEcDelete for the shop's relations that have it set; shopId is formatted
            // into the SQL text and the result is whatever db.ExecSQL reports.
            var sql = $"update RaldalinStorageRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 按EcShopStorageID打IsEcDelete=1
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="storageIdList"></param>
        public virtual bool LogicDeleteRaldalinStorageRelationByEcShopStorageId(IDataBase db, int shopId
            , List<int> storageIdList)
        {
            // Null or empty input returns false without touching the table, so existing IsEcDelete
            // flags stay as they are.
            if (storageIdList == null || !storageIdList.Any()) { return false; }

            bool result = false;
            //重置所有仓库的删除标记
            storageIdList.RemoveAll(i => i == 0);
            storageIdList = storageIdList.Distinct().ToList();
            if (!storageIdList.Any()) { return false; }
            // Reset then mark: the shop's flags are cleared first so that afterwards only
            // relations whose EcShopStorageID is in the list stay marked. The reset's return value
            // is not checked; result reflects only the marking statements.
            var resetSql = $"update RaldalinStorageRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            db.ExecSQL(resetSql);

            //重新修改Erp传过来的仓库的删除标记
            if (storageIdList.Count < 100)
            {
                var updateLeftToRightSql = $"update RaldalinStorageRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStorageID in ({storageIdList.ToJoinString(',')});";
                result = db.ExecSQL(updateLeftToRightSql);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                int curPageIndex = 1;
                int curPageSize = 100;
                // Pages of 100: e.g. 250 ids give pages 1 to 3 with 100, 100 and 50 ids; page 4 is
                // empty and ends the loop.
                while (true)
                {
                    var erpIds = storageIdList.Skip((curPageIndex - 1) * curPageSize)
                    .Take(curPageSize)?.ToList();
                    if (erpIds == null || !erpIds.Any()) { break; }

                    sb.Append($"update RaldalinStorageRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStorageID in ({erpIds.ToJoinString(',')});");
                    curPageIndex++;
                }
                // Every batched UPDATE is concatenated into one text and sent in a single ExecSQL
                // call.
                result = db.ExecSQL(sb.ToString());
            }
            return result;
        }
        #endregion

        #region erp库存单独查询
        /// <summary>
        /// 库存查询专用  盘点库存查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<KtypeInfo>> GetKtypePageList(IDataBase db, QueryKtypeInfoParam param)
        {
            // The stock-query hooks in this region throw in the base; they work only for ERPs
            // whose subclass overrides them.
            throw new NotImplementedException("该Erp不支持查询仓库功能");
        }

        /// <summary>
        /// 通过明细查询库存信息功能
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeCode"></param>
        /// <param name="stockCode"></param>
        /// <returns></returns>
        public virtual List<StockGoodsQuery> GetGoodsStocksBySkuNo(IDataBase db, List<string> ptypeCode, string stockCode)
        {
            throw new NotImplementedException("该Erp不支持该功能");
        }

        /// <summary>
        /// 通过明细查询虚拟库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeCode"></param>
        /// <param name="stockCode"></param>
        /// <returns></returns>
        public virtual List<StockGoodsQuery> GetGoodsVirtualStocksBySkuNo(IDataBase db, List<string> ptypeCode, string stockCode)
        {
            throw new NotImplementedException("该Erp不支持查询虚拟该功能");
        }

        /// <summary>
        /// 通过明细查询库存信息功能(实物)
        /// </summary>
        public virtual List<StockGoodsQuery> GetGoodsPhysicalStocksBySkuNo(IDataBase db, List<string> ptypeCode, string stockCode)
        {
            throw new NotImplementedException("该Erp不支持查询实物该功能");
        }


        /// <summary>
        /// 查询库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<LANMENEX.ErpStockInfo>> GetStockPageList(IDataBase db, QueryPageParam param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取商品序列号
        /// </summary>
        /// <returns></returns>
        public virtual PageResult<List<LANMENEX.ErpPtypeSerialNos>> GetPtypeSerialNosList(IDataBase db, LANMENEX.ErpPtypeSerialNoParam query)
        {
            throw new NotImplementedException();
        }


        #endregion 

        /// <summary>
        /// 新增出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="bill"></param>
        /// <returns></returns>
        public virtual string AddStockDelivery(IDataBase db, RaldalinConfig cfg, LANMENEX.StockDelivery bill)
        {
            // The base throws, so creating a delivery bill requires an ERP subclass that overrides
            // this and returns its string result.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 易软通wms长颈鹿，此类已废弃
    /// </summary>
    [Obsolete("易软通wms长颈鹿，此类已废弃")]
    public abstract class IUploadBuyBill
    {
        /// <summary>
        /// Dispatches on the shop's UPLOADBUYBILLTYPE entry: BuyOrder and BuyReturnOrder have their
        /// own hooks; any other value, including the PurStockIn used when the entry is missing or
        /// empty, lands in BuyGetPageList.
        /// </summary>
        public virtual PageResult<List<RaldalinUploadBillModel>> GetPageList(IDataBase db, QueryPageParam param)
        {
            RaldalinDal dal = new RaldalinDal();
            var erpType = dal.GetRaldalinExtConfig(db, param.shopId, EnumIdentification.UPLOADBUYBILLTYPE.ToString());
            switch (erpType != null && !string.IsNullOrEmpty(erpType.KeyValue) ? erpType.KeyValue.ToEnum<UploadBuyBillTypeEnum>(UploadBuyBillTypeEnum.PurStockIn) : UploadBuyBillTypeEnum.PurStockIn)
            {
                case UploadBuyBillTypeEnum.BuyOrder:
                    return BuyOrderGetPageList(db, param);
                case UploadBuyBillTypeEnum.BuyReturnOrder:
                    return BuyReturnOrderPageList(db, param);
                default:
                    return BuyGetPageList(db, param);


            }
        }

        /// <summary>
        /// 入库单
        /// </summary>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUploadBillModel>> BuyGetPageList(IDataBase db, QueryPageParam param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 采购订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUploadBillModel>> BuyOrderGetPageList(IDataBase db, QueryPageParam param)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// 采购退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUploadBillModel>> BuyReturnOrderPageList(IDataBase db, QueryPageParam param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Picks the buy-bill sync hook from the UPLOADSALEBILLTYPE entry, reading param.ShopId:
        /// SalOrder selects SynsBuyOrderBill and any other value, including the SalBill fallback,
        /// selects SynsDlyNdxBuyBill.
        /// </summary>
        public string SynsBuyPageList(IDataBase db, QueryOrderBillParam param)
        {
            RaldalinDal dal = new RaldalinDal();
            var erpType = dal.GetRaldalinExtConfig(db, param.ShopId, EnumIdentification.UPLOADSALEBILLTYPE.ToString());

            switch (erpType != null && !string.IsNullOrEmpty(erpType.KeyValue) ? erpType.KeyValue.ToEnum<UploadSaleBillTypeEnum>(UploadSaleBillTypeEnum.SalBill) : UploadSaleBillTypeEnum.SalBill)
            {
                case UploadSaleBillTypeEnum.SalOrder:
                    return SynsBuyOrderBill(db, param);
                default:
                    return SynsDlyNdxBuyBill(db, param);


            }
        }
        /// <summary>
        /// The base throws; a subclass returns the sync outcome as a string, which SynsBuyPageList
        /// passes straight to its caller.
        /// </summary>
        public virtual string SynsDlyNdxBuyBill(IDataBase db, QueryOrderBillParam parm)
        {
            throw new NotImplementedException();
        }
        public virtual string SynsBuyOrderBill(IDataBase db, QueryOrderBillParam parm)
        {
            throw new NotImplementedException();
        }



    }

    /// <summary>
    /// 易软通wms长颈鹿，此类已废弃
    /// </summary>
    [Obsolete("易软通wms长颈鹿，此类已废弃")]
    public abstract class IUploadSaleBill
    {
        /// <summary>
        /// Not virtual; same pattern keyed on UPLOADSALEBILLTYPE with SalBill as fallback: SalOrder
        /// and SalRetOrder have their own hooks, every other value goes to SaleGetPageList.
        /// </summary>
        public PageResult<List<RaldalinUploadBillModel>> GetPageList(IDataBase db, QueryPageParam param)
        {
            RaldalinDal dal = new RaldalinDal();
            var erpType = dal.GetRaldalinExtConfig(db, param.shopId, EnumIdentification.UPLOADSALEBILLTYPE.ToString());
            switch (erpType != null && !string.IsNullOrEmpty(erpType.KeyValue) ? erpType.KeyValue.ToEnum<UploadSaleBillTypeEnum>(UploadSaleBillTypeEnum.SalBill) : UploadSaleBillTypeEnum.SalBill)
            {
                case UploadSaleBillTypeEnum.SalOrder:
                    return SaleOrderGetPageList(db, param);
                case UploadSaleBillTypeEnum.SalRetOrder:
                    return SaleReturnOrderPageList(db, param);
                default:
                    return SaleGetPageList(db, param);


            }
        }

        /// <summary>
        /// 出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUploadBillModel>> SaleGetPageList(IDataBase db, QueryPageParam param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 销售订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUploadBillModel>> SaleOrderGetPageList(IDataBase db, QueryPageParam param)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// 销售退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUploadBillModel>> SaleReturnOrderPageList(IDataBase db, QueryPageParam param)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Sync counterpart of GetPageList: SalOrder calls SynsSaleOrderBill, and any other value,
        /// SalRetOrder included, falls through to SynsDlyNdxSaleBill.
        /// </summary>
        public string SynsSalePageList(IDataBase db, QueryOrderBillParam param)
        {
            RaldalinDal dal = new RaldalinDal();
            var erpType = dal.GetRaldalinExtConfig(db, param.ShopId, EnumIdentification.UPLOADSALEBILLTYPE.ToString());

            switch (erpType != null && !string.IsNullOrEmpty(erpType.KeyValue) ? erpType.KeyValue.ToEnum<UploadSaleBillTypeEnum>(UploadSaleBillTypeEnum.SalBill) : UploadSaleBillTypeEnum.SalBill)
            {
                case UploadSaleBillTypeEnum.SalOrder:
                    return SynsSaleOrderBill(db, param);
                default:
                    return SynsDlyNdxSaleBill(db, param);


            }
        }

        /// <summary>
        /// 销售订单单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual string SynsSaleOrderBill(IDataBase db, QueryOrderBillParam param)
        {
            // The base throws, so a shop whose sale-bill type is SalOrder needs a subclass
            // override before SynsSalePageList can run.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual string SynsDlyNdxSaleBill(IDataBase db, QueryOrderBillParam param)
        {
            // The default sync target; the base throws, so every ERP using the sale-bill sync must
            // override this.
            throw new NotImplementedException();
        }

    }
}
