/*
 * Defines the abstract bases that each ERP-specific adapter derives from to import and query
 * orders and to read prices and price-adjustment records. Most members are virtual and by default
 * either throw NotImplementedException or return an empty result, so a subclass overrides only
 * what its ERP supports. The members marked abstract must be implemented. In IPrice, the paged
 * price queries first hand off to an IPrice2 from SyncFactory when the shop takes prices from the
 * ERP. Otherwise they call the class's own out-parameter overloads and wrap those counts in a
 * PageResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using MethodResult = RALDALIN.Client.Model.MethodResult;
using QueryParam = RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// Base for order adapters. ImportOrder, delErpOrder and ImportOrderByLog are abstract. Every
    /// other query throws or returns an empty default until overridden, so an unsupported call
    /// fails at run time rather than at compile time.
    /// </summary>
    public abstract class IOrderM2
    {

        /// <summary>
        /// Imports a batch of indexed orders under the given job batch id and reports the outcome
        /// as an ImportOrderResult.
        /// </summary>
        public abstract MethodResult.ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders);

        /// <summary>
        /// There is no default implementation, so any caller that reaches this on an adapter that
        /// did not override it gets NotImplementedException.
        /// </summary>
        public virtual List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public abstract bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order);

        public virtual OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            throw new NotImplementedException();
        }


        public abstract string ImportOrderByLog(RaldalinConfig cfg, int logId);



        /// <summary>
        /// Subscribers receive the config, the order and a success flag each time an adapter raises
        /// this through callEvent.
        /// </summary>
        public event writeOrderHandler importOrderEvent;

        /// <summary>
        /// Adapters call this to publish the result of importing one order.
        /// </summary>
        public void callEvent(RaldalinConfig cfg, OrderIndexResult order, bool isSuccess)
        {
            // With no subscriber attached the event field is null, so the check makes raising it a
            // no-op instead of a NullReferenceException.
            if (importOrderEvent != null)
            {
                importOrderEvent(cfg, order, isSuccess);
            }
        }


        /// <summary>
        /// Throws unless overridden; it takes the same shop order id and ERP order number as the
        /// detail lookups below.
        /// </summary>
        public virtual OrderCallBackParam GetErpOrderInfoAndEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {

            throw new NotImplementedException();
        }
        //获取网店订单ERP item详情  --多规格匹配
        public virtual OrderCallBackParam GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Throws unless overridden, so an adapter used with multi-goods matching switched on
            // must provide this.
            throw new NotImplementedException();
        }


        //获取网店订单ERP item详情  --  开启多商品对应一款商品
        public virtual OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, RaldalinNewOrder order)
        {

            // Picks the lookup from the shop config. With IsOpenMatchMutiGoods set it uses the
            // multi-spec variant, otherwise the single-item string overload. Either way it passes
            // the order's orderID and ErpOrderNo. Both targets throw by default, so the adapter
            // must override whichever one its configuration selects.
            if (cfg.IsOpenMatchMutiGoods)
            {
                return GetEshopOrderDetailItemMulti(db, cfg, order.orderID, order.ErpOrderNo);

            }
            else
            {
                return GetEshopOrderDetailItem(db, cfg, order.orderID, order.ErpOrderNo);
            }
        }

        /// <summary>
        /// 取消订单同步
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // The default is null rather than an empty table, so callers must null-check before
            // reading rows.
            return null;
        }

        /// <summary>
        /// 获取已存在的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // An empty list means none of the given order ids count as existing, so by default
            // every order looks new.
            return new List<RaldalinNewOrder>();
        }

        /// <summary>
        /// 获取指定日期范围内的数量
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public virtual Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start,
            DateTime end)
        {
            // With no override, every date range yields an empty count map.
            return new Dictionary<string, int>();
        }
        /// <summary>
        /// 获取erp待同步订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public virtual PageResult<List<OrderPageResult>> GetSaleOrderList(IDataBase db, QueryParam.QueryOrderParam param)
        {

            // Throws unless the adapter supports listing ERP orders waiting to sync.
            throw new NotImplementedException();
        }


        public virtual PageResult<List<RaldalinNewOrder>> GetUnSyncOrderStopList(IDataBase db, QueryParam.QueryOrderParam param)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Throws unless overridden to map the given ERP order ids to order index update
        /// parameters.
        /// </summary>
        public virtual List<ParamUpdateEcOrderIndex> GetEcOrderIndexResult(IDataBase db, RaldalinConfig cfg, List<string> erpOrderIds)
        {
            throw new NotImplementedException();
        }

    }


    /// <summary>
    /// An alternate price source, chosen by IPrice's paged queries when the shop's PriceSyncType is
    /// PriceFromERP. Its product-price query is abstract, while its pre-sale query throws by
    /// default.
    /// </summary>
    public abstract class IPrice2
    {
        public abstract PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryParam.QueryPageParam param);

        public virtual PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryParam.QueryUnSyncPreSalePriceParam param)
        {
            throw new NotImplementedException();
        }

    }


    /// <summary>
    /// Base for price adapters. Its paged entry points route between an IPrice2 and the
    /// page/out-count overloads that a subclass supplies.
    /// </summary>
    public abstract class IPrice
    {
        public virtual string GetDBTS(IDataBase db)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws unless overridden; it returns one page plus total rows and pages through out
        /// parameters.
        /// </summary>
        public virtual List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out  int pageCount)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName,
      int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public virtual List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public virtual bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            throw new NotImplementedException();
        }

        public virtual DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QueryParam.QuerySyncPreSalePriceParam query)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Name of the column that holds the pre-sale price; an adapter can override it to supply a
        /// different one.
        /// </summary>
        public virtual string GetPreSalePriceColName()
        {
            return "PreSalePrice";
        }

        public virtual QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取统一商品信息价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryParam.QueryPageParam param)
        {
            // Holds the page only on the local path; the IPrice2 path returns that object's own
            // result instead.
            PageResult<List<RaldalinProductRelations>> ret = new PageResult<List<RaldalinProductRelations>>();
            // The ERP-sourced route needs both the config setting and a non-null IPrice2 from the
            // factory for this shop id, passed as a string. If the factory returns null, control
            // falls through to the local overload.
            if (cfg.PriceSyncType == PriceSyncTypeEnum.PriceFromERP)
            {
                IPrice2 para2 = SyncFactory.GetPrice2(cfg.shopID.ToString());
                if (para2 != null)
                {
                    return para2.GetUnSyncProductPrice(db, cfg, param);
                }
            }

            int rowCount = 0, PageCount = 0;
            // Creates the filter map when it is missing so the flag below can be written. This
            // changes the caller's param object, not a copy.
            if (param.dicWhere == null)
            {
                param.dicWhere = new Dictionary<string, string>();
            }
            // Passes the bool to the overload as a string filter: true becomes "1", false becomes
            // "0".
            param.dicWhere["isSyncTask"] = param.isSyncTask ? "1" : "0";
            // The overload reports both row and page counts, so neither is recomputed here;
            // pageSize is copied back from the request.
            ret.data = this.GetUnSyncProductPrice(db, cfg, param.dicWhere, param.pageIndex, param.pageSize, out  rowCount, out PageCount);
            ret.rowCount = rowCount;
            ret.pageCount = PageCount;
            ret.pageSize = param.pageSize;
            return ret;
        }

        /// <summary>
        /// 当前未同步商品价格
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // Throws by default, so the local fallback path above fails unless the adapter
            // overrides this.
            throw new NotImplementedException();
        }

        public virtual PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryParam.QueryUnSyncPreSalePriceParam param)
        {
            PageResult<DataTable> ret = new PageResult<DataTable>();
            // Same routing as the product-price query: it delegates only when prices come from the
            // ERP and the factory yields an IPrice2.
            if (cfg.PriceSyncType == PriceSyncTypeEnum.PriceFromERP)
            {
                IPrice2 para2 = SyncFactory.GetPrice2(cfg.shopID.ToString());
                if (para2 != null)
                {
                    return para2.GetUnSyncPreSalePrice(db, cfg, param);
                }
            }

            int rowCount = 0;
            // This overload reports only a row count, which is why the page count is derived
            // separately on the next lines.
            ret.data = GetUnSyncPreSalePrice(db, cfg, param.ErpProductNo, param.ErpProductName, param.pageIndex, param.pageSize, out rowCount);
            ret.rowCount = rowCount;
            // Computes the page count from the row count and the requested page size with
            // pageHelper, not from the adapter.
            ret.pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
            ret.pageSize = param.pageSize;
            return ret;
        }



        /// <summary>
        /// 调价底稿所有记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public virtual QueryListResult<RaldalinPriceTrace> GetFullPriceTrack(IDataBase db, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // The default is an empty page with every count and paging field at zero, so callers
            // can iterate without a null check.
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = new List<RaldalinPriceTrace>(),
                count = 0,
                pagecount = 0,
                pagesize = 0,
                pageindex = 0
            };
        }

        /// <summary>
        /// 商品调价底稿
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public virtual QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Same empty default as the full track list; the keyword is ignored until overridden.
            return new QueryListResult<RaldalinPriceTrace>
            {
                list = new List<RaldalinPriceTrace>(),
                count = 0,
                pagecount = 0,
                pagesize = 0,
                pageindex = 0
            };
        }

        /// <summary>
        /// 获取商品近期进货价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual List<PtypePriceResult> GetPtypePrice(IDataBase db, PtypePriceQueryParam param)
        {
            // Throws with a message saying this ERP series cannot query recent purchase prices, so
            // adapters without that support surface a readable error.
            throw new NotImplementedException("此系列erp不支持查询最近进价");
        }

        /// <summary>
        /// 同步商品价格 对其他信息的补充
        /// </summary>
        /// <returns></returns>
        public virtual KeyValuePair<string, string> GetSyncRaldalinPriceTraceOtherInfo()
        {
            // A pair of empty strings means there is no extra information to attach to synced
            // price-trace records unless overridden.
            return new KeyValuePair<string, string>("", "");
        }

    }



    /// <summary>
    /// Base for customer price-track adapters. Listing and adding customers throw by default, while
    /// the full and deleted track lists return empty pages.
    /// </summary>
    public abstract class IPrice3
    {
        /// <summary>
        /// Throws unless overridden; it pages through customers not yet in the price track,
        /// filtered by parent id and keyword.
        /// </summary>
        public virtual QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize,
            string pareId, string keyword)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws unless overridden; the customer ids come in as a single string.
        /// </summary>
        public virtual bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            throw new NotImplementedException();
        }

        public virtual QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db,string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 调价底稿所有记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public virtual QueryListResult<RaldalinPriceTrace> GetFullPriceTrack(IDataBase db, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Empty page with zeroed counts until an adapter supplies real records.
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = new List<RaldalinPriceTrace>(),
                count = 0,
                pagecount = 0,
                pagesize = 0,
                pageindex = 0
            };
        }

        /// <summary>
        /// 商品调价底稿
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public virtual QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Empty default mirroring the full list; the keyword and paging arguments have no
            // effect here.
            return new QueryListResult<RaldalinPriceTrace>
            {
                list = new List<RaldalinPriceTrace>(),
                count = 0,
                pagecount = 0,
                pagesize = 0,
                pageindex = 0
            };
        }


    }
}
