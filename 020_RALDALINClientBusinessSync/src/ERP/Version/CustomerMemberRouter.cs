/*
 * Routes customer and member lookups, lists and writes for one shop to the matching sync
 * implementation. Each public method is static and keeps no state. It checks the query or config
 * for a positive shop id, asks SyncFactory for an implementation keyed by that id as a string, and
 * forwards the call. The choice is made on SyncCustomerType: Members goes to IMember or IMember2,
 * while Customer and any other value go to IConfig, ICustomer or ICustomer2. Query-driven methods
 * read optional filters from query.dicWhere, and wrap bare lists in a PageResult where the callee
 * does not build one itself.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// Has no fields, so its methods need no call order and share nothing between calls; every call
    /// goes through SyncFactory again for its implementation.
    /// </summary>
    public class CustomerMemberRouter
    {

        /// <summary>
        /// Returns a page of customer relations for the shop in query, taken from IConfig for
        /// customer shops and from IMember for members shops.
        /// </summary>
        public static PageResult<List<RaldalinCustomerRelations>> GetRaldalinCustomerRelationList(
            IDataBase db, QueryPageParam query)
        {
            // A null query, a missing cfg or a shop id of zero or below gives null rather than an
            // empty page, so callers must check for null; the other query methods below use the
            // same rule.
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            int shopId = query.shopId;
            PageResult<List<RaldalinCustomerRelations>> rtn = null;
            // Customer shares its body with default, so an unlisted SyncCustomerType value is
            // handled as a customer shop.
            switch (query.cfg.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    IConfig config = SyncFactory.GetConfig(shopId.ToString());
                    List<RaldalinCustomerRelations> list = config.GetRaldalinCustomerRelations(db, query);
                    // Paging totals are read back from query after the call, so
                    // GetRaldalinCustomerRelations is expected to fill query.rowCount and
                    // query.pageCount as a side effect. If it does not, the result carries
                    // whatever those fields held before the call.
                    rtn = new PageResult<List<RaldalinCustomerRelations>>()
                    {
                        data = list,
                        rowCount = query.rowCount,
                        pageCount = query.pageCount,
                        pageSize = query.pageSize
                    };
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    // The members implementation builds its own PageResult, so its paging totals
                    // come from that result and not from the query fields.
                    rtn = member.GetRaldalinCustomerRelationList(db, query);
                    break;
            }
            return rtn;

        }


        /// <summary>
        /// Returns the IConfig relation list, built by GetRaldalinCustomerRelationsOnly, together
        /// with the query's paging fields.
        /// </summary>
        public static PageResult<List<RaldalinCustomerRelations>> GetRaldalinCustomerListOnly(
            IDataBase db, QueryPageParam query)
        {
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            int shopId = query.shopId;
            PageResult<List<RaldalinCustomerRelations>> rtn = null;
            IConfig config = SyncFactory.GetConfig(shopId.ToString());
            List<RaldalinCustomerRelations> list = config.GetRaldalinCustomerRelationsOnly(db, query);
            // As in GetRaldalinCustomerRelationList, rowCount and pageCount come from query after
            // the call, not from the list length. This method has no switch, so members shops also
            // get the IConfig customer list.
            rtn = new PageResult<List<RaldalinCustomerRelations>>()
            {
                data = list,
                rowCount = query.rowCount,
                pageCount = query.pageCount,
                pageSize = query.pageSize
            };
            return rtn;
        }


        

        /// <summary>
        /// Returns a page of customers for the shop, filtered by ERP number and name for customer
        /// shops, or the members implementation's synced list for members shops.
        /// </summary>
        public static PageResult<List<RaldalinCustomerRelations>> GetCustomerCan(
           IDataBase db, QueryPageParam query)
        {
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            int shopId = query.shopId;
            PageResult<List<RaldalinCustomerRelations>> rtn = null;
            switch (query.cfg.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    string ErpNo = null;
                    string ErpName = null;
                    // When dicWhere is null the null-conditional skips the call, and TryGetValue
                    // sets its out value to null on a missing key, so an absent filter reaches
                    // GetCustomerCan as null either way. The keys are ErpNo and ErpName, not the
                    // ErpCustomerNo and ErpCustomerName keys used by GetCustomerCanNot.
                    query.dicWhere?.TryGetValue("ErpNo", out ErpNo);
                    query.dicWhere?.TryGetValue("ErpName", out ErpName);
                    IConfig config = SyncFactory.GetConfig(shopId.ToString());
                    int rowCount;
                    // The row count comes back through the out parameter. The page count is then
                    // worked out from it by pageHelper.getPageCount with the requested page size,
                    // instead of being read from query as the other list methods do.
                    List<RaldalinCustomerRelations> list = config.GetCustomerCan(db,ErpNo,ErpName, shopId,
                        query.pageIndex, query.pageSize, out rowCount);
                    rtn = new PageResult<List<RaldalinCustomerRelations>>()
                    {
                        data = list,
                        rowCount = rowCount,
                        pageCount = pageHelper.getPageCount(rowCount, query.pageSize),
                        pageSize = query.pageSize
                    };
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    // GetCustomerSyncedList receives the whole query, so the members
                    // implementation reads its own filters and paging from it.
                    rtn = member.GetCustomerSyncedList(db, query);
                    break;
            }
            return rtn;

        }

        /// <summary>
        /// Returns a page of customers for the shop that are not synced, with a second switch on
        /// cfg.isSyncCustomer inside each shop type.
        /// </summary>
        public static PageResult<List<RaldalinCustomerRelations>> GetCustomerCanNot(
           IDataBase db, QueryPageParam query)
        {
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            int shopId = query.shopId;
            PageResult<List<RaldalinCustomerRelations>> rtn = null;
            switch (query.cfg.SyncCustomerType)
            {
                // Members is listed first and default stands alone, so Customer and every other
                // value take the default branch below.
                case ESyncCustomerType.Members:

                    // isSyncCustomer equal to 2 selects the IMember2 implementation; any other
                    // value, such as 0 or 1, uses IMember.
                    if (query.cfg.isSyncCustomer == 2)
                    {
                        IMember2 member2 = SyncFactory.GetMember2(shopId.ToString());
                        rtn = member2.GetCustomerNotSyncList(db, query);
                    }
                    else
                    {
                        IMember member = SyncFactory.GetMember(shopId.ToString());
                        rtn = member.GetCustomerNotSyncList(db, query);
                    }

                    break;

                default:

                    string ErpCustomerNo = null;
                    string ErpCustomerName = null;
                    string ReasonType = null;
                    string isSyncTask = null;
                    // Four optional filters are read from dicWhere under these exact key names,
                    // and each one stays null when its key or dicWhere itself is missing.
                    query.dicWhere?.TryGetValue("ErpCustomerNo", out ErpCustomerNo);
                    query.dicWhere?.TryGetValue("ErpCustomerName", out ErpCustomerName);
                    query.dicWhere?.TryGetValue("ReasonType", out ReasonType);
                    query.dicWhere?.TryGetValue("isSyncTask", out isSyncTask);
                    // The filters and paging are copied into a GetCustomerCanNotQuery that carries
                    // the shop through cfg, not through shopId. isSyncTask is held as a string in
                    // dicWhere and is turned into a bool by StringExtension.ToBoolean, with false
                    // passed as its second argument.
                    var queryCanNotPar = new GetCustomerCanNotQuery()
                    {
                        cfg = query.cfg,
                        ReasonType = ReasonType,
                        ErpCustomerNo = ErpCustomerNo,
                        ErpCustomerName = ErpCustomerName,
                        pageIndex = query.pageIndex,
                        pageSize = query.pageSize,
                        isSyncTask = StringExtension.ToBoolean(isSyncTask,false)
                    };
                    // The same isSyncCustomer == 2 switch as the members branch, here choosing
                    // between ICustomer2 and IConfig.
                    if (query.cfg.isSyncCustomer == 2)
                    {
                        ICustomer2 customer2 = SyncFactory.GetCustomer2(shopId.ToString());
                        // The result's list, count and pagecount are copied into a PageResult with
                        // the requested page size. x is read at once, so the callee must return an
                        // object.
                        var x = customer2.GetCustomerCanNot(db, query.cfg, queryCanNotPar);
                        rtn = new PageResult<List<RaldalinCustomerRelations>>()
                        {
                            data = x.list,
                            rowCount = x.count,
                            pageCount = x.pagecount,
                            pageSize = query.pageSize
                        };
                    }
                    else
                    {
                        IConfig config = SyncFactory.GetConfig(shopId.ToString());
                        // Same reshaping as the ICustomer2 branch, so both paths return the same
                        // PageResult shape.
                        var x = config.GetCustomerCanNot(db, query.cfg, queryCanNotPar);
                        rtn = new PageResult<List<RaldalinCustomerRelations>>()
                        {
                            data = x.list,
                            rowCount = x.count,
                            pageCount = x.pagecount,
                            pageSize = query.pageSize
                        };

                    }
                    break;
            }
            return rtn;
        }



        /// <summary>
        /// Returns a page of BtypeInfo types: customer types under a parent id for customer shops,
        /// member types for members shops.
        /// </summary>
        public static PageResult<List<BtypeInfo>> GetCustomerTypeList(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            int shopId = query.shopId;
            PageResult<List<BtypeInfo>> rtn = null;
            switch (query.cfg.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    string ParId = null;
                    string OnlyType = null;
                    query.dicWhere?.TryGetValue("ParId", out ParId);
                    query.dicWhere?.TryGetValue("OnlyType", out OnlyType);
                    IConfig config = SyncFactory.GetConfig(shopId.ToString());
                    // OnlyType is null when its key is missing. ToBool is an extension method, so
                    // it is still called on the null string, and its own handling decides the
                    // flag.
                    rtn = config.GetBtypeInfoPageListByParID(db, query, ParId, OnlyType.ToBool());
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    rtn = member.GetMemberTypeList(db, query);
                    break;
            }
            return rtn;
        }


        /// <summary>
        /// 根据ID获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, string userId)
        {
            // This and the single-item lookups below check only config, which is a RaldalinConfig
            // carrying the shop id itself. userId is passed on without checks, so a null or empty
            // id is left to the callee. A null return can mean a rejected config or a lookup that
            // found nothing.
            if (config == null || config.shopID <= 0)
            {
                return null;
            }
            int shopId = config.shopID;
            BtypeInfo bpi = null;
            // Both branches pass shopId explicitly, since the ICustomer and IMember lookups take
            // the shop as a parameter.
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    ICustomer customerBLL = SyncFactory.GetCustomer(shopId.ToString());
                    bpi = customerBLL.GetErpBtypeByEcShopUserId(db, shopId, userId);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    bpi = member.GetErpBtypeByEcShopUserId(db, shopId, userId);
                    break;
            }
            return bpi;
        }

        /// <summary>
        /// 根据ID获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public static List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, RaldalinConfig config, string userIds)
        {
            // The batch variant also returns null for a null, empty or whitespace userIds, so the
            // callee never gets a blank string. userIds is forwarded as the single string it
            // arrives as.
            if (config == null || config.shopID <= 0 || string.IsNullOrWhiteSpace(userIds))
            {
                return null;
            }
            int shopId = config.shopID;
            List<BtypeRelations> rtn = null;
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    ICustomer customerBLL = SyncFactory.GetCustomer(shopId.ToString());
                    rtn = customerBLL.GetErpBtypeByEcShopUserIds(db, shopId, userIds);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    rtn = member.GetErpBtypeByEcShopUserIds(db, shopId, userIds);
                    break;
            }
            return rtn;
        }



        /// <summary>
        /// 根据手机号获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public static BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, RaldalinConfig config, string mobile)
        {
            if (config == null || config.shopID <= 0)
            {
                return null;
            }
            int shopId = config.shopID;
            BtypeInfo bpi = null;
            // The mobile number is forwarded without checks to ICustomer or IMember, in the same
            // way as the user id lookup.
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    ICustomer customerBLL = SyncFactory.GetCustomer(shopId.ToString());
                    bpi = customerBLL.GetErpBtypeByEcshopMobile(db, shopId, mobile);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    bpi = member.GetErpBtypeByEcshopMobile(db, shopId, mobile);
                    break;
            }
            return bpi;
        }


        /// <summary>
        /// 根据 btypeid 获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="btypeid"></param>
        /// <returns></returns>
        public static BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, RaldalinConfig config, string btypeid)
        {
            if (config == null || config.shopID <= 0)
            {
                return null;
            }
            int shopId = config.shopID;
            BtypeInfo bpi = null;
            // Customer shops look up btypeid through IConfig rather than ICustomer. Members shops
            // resolve the same id with GetVIPCardTypeByTypeID.
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    IConfig configDAL = SyncFactory.GetConfig(shopId.ToString());
                    bpi = configDAL.GetBtypeInfoByBTypeID(db, btypeid);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    bpi = member.GetVIPCardTypeByTypeID(db, btypeid);
                    break;
            }
            return bpi;
        }


        /// <summary>
        /// 获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static BtypeInfo GetErpBtypeByName(IDataBase db, RaldalinConfig config, string name)
        {
            if (config == null || config.shopID <= 0)
            {
                return null;
            }
            int shopId = config.shopID;
            BtypeInfo bpi = null;
            // The name is passed as given to the customer or member lookup, with no trimming or
            // null check here.
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    ICustomer customerBLL = SyncFactory.GetCustomer(shopId.ToString());
                    bpi = customerBLL.GetErpBtypeByName(db, shopId, name);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    bpi = member.GetErpBtypeByName(db, shopId, name);
                    break;
            }
            return bpi;
        }



        /// <summary>
        /// 根据rec获取btype信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        public static BtypeInfo GetErpBtypeByRec(IDataBase db, RaldalinConfig config, string rec)
        {
            if (config == null || config.shopID <= 0)
            {
                return null;
            }
            int shopId = config.shopID;
            BtypeInfo bpi = null;
            // Only customer shops have a rec lookup, through IConfig.GetBtypeInfoByBrec.
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    IConfig configDAL = SyncFactory.GetConfig(shopId.ToString());
                    bpi = configDAL.GetBtypeInfoByBrec(db, rec);
                    break;
                // The members branch does nothing and leaves bpi null, so members shops get null
                // for every rec.
                case ESyncCustomerType.Members:
                    break;
            }
            return bpi;
        }


        /// <summary>
        /// 根据客户代码获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public static BtypeInfo GetErpBtypeByUserCode(IDataBase db, RaldalinConfig config, string userCode)
        {
            if (config == null || config.shopID <= 0)
            {
                return null;
            }
            int shopId = config.shopID;
            BtypeInfo bpi = null;
            // Customer shops use ICustomer.GetErpBtypeByUserCode and members shops use
            // IMember.GetErpBtypeByUserCode.
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    ICustomer customerBLL = SyncFactory.GetCustomer(shopId.ToString());
                    bpi = customerBLL.GetErpBtypeByUserCode(db, shopId, userCode);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    bpi = member.GetErpBtypeByUserCode(db, shopId, userCode);
                    break;
            }
            return bpi;
        }

        /// <summary>
        /// 根据客户代码获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public static BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, RaldalinConfig config, string userCode)
        {
            if (config == null || config.shopID <= 0)
            {
                return null;
            }
            int shopId = config.shopID;
            BtypeInfo bpi = null;
            // Customer shops use the EcShop variant of the code lookup on ICustomer.
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    ICustomer customerBLL = SyncFactory.GetCustomer(shopId.ToString());
                    bpi = customerBLL.GetErpBtypeByEcShopUserCode(db, shopId, userCode);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    // Members shops call the same IMember.GetErpBtypeByUserCode as
                    // GetErpBtypeByUserCode, so for those shops the two methods return the same
                    // result.
                    bpi = member.GetErpBtypeByUserCode(db, shopId, userCode);
                    break;
            }
            return bpi;
        }

        /// <summary>
        /// 根据客户代码获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="userCodes"></param>
        /// <returns></returns>
        public static List<BtypeInfo> GetErpBtypeByEcShopUserCodes(IDataBase db, RaldalinConfig config, string userCodes)
        {
            // Unlike GetErpBtypeByEcShopUserIds, a blank userCodes is not rejected here and goes
            // on to the callee.
            if (config == null || config.shopID <= 0)
            {
                return null;
            }
            int shopId = config.shopID;
            List<BtypeInfo> rtn = null;
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    ICustomer customerBLL = SyncFactory.GetCustomer(shopId.ToString());
                    rtn = customerBLL.GetErpBtypeByEcShopUserCodes(db, shopId, userCodes);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    // Members shops use GetErpBtypeByUserCodes, the member batch lookup by user
                    // code.
                    rtn = member.GetErpBtypeByUserCodes(db, shopId, userCodes);
                    break;
            }
            return rtn;
        }
 
        /// <summary>
        /// Adds a customer built from a store. It does this by wrapping the store as an order, so
        /// that store-based and order-based creation share one path.
        /// </summary>
        public static StoreModel AddBtype(
            IDataBase db, RaldalinConfig config, StoreModel rtnStore)
        {
            // storeName becomes userName, Tel becomes addMobile and addr becomes addAddr. rtnStore
            // is read before any config check, so it must not be null even when the config is
            // invalid.
            OrderIndexResult order = new OrderIndexResult()
            {
                userName = rtnStore.storeName,
                addMobile = rtnStore.Tel,
                addAddr = rtnStore.addr
            };
            // The same rtnStore is passed on, so the overload receives both the derived order and
            // the original store.
            return AddBtype(db, config, order, rtnStore);
        }
         
        /// <summary>
        /// Creates the shop's counterpart record from an order and a store.
        /// </summary>
        public static StoreModel AddBtype(
           IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // An invalid config returns null, and nothing is created.
            if (config == null || config.shopID <= 0)
            {
                return null;
            }
            int shopId = config.shopID;
            StoreModel rtn = null;
            // Customer shops create through ICustomer.AddBtype and members shops through
            // IMember.AddMember. The StoreModel returned is whatever the callee gives back.
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    ICustomer customerBLL = SyncFactory.GetCustomer(shopId.ToString());
                    rtn = customerBLL.AddBtype(db, config, order, rtnStore);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    rtn = member.AddMember(db, config, order, rtnStore);
                    break;
            }
            return rtn;

        }
        

        /// <summary>
        /// Returns the list shown for selecting a customer, drawn from the ICustomer2 or IMember2
        /// implementation.
        /// </summary>
        public static QueryListResult<BtypeInfo> GetSelectCustomerList(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            int shopId = query.shopId;
            QueryListResult<BtypeInfo> rtn = null;
            switch (query.cfg.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    string ParentId = "";
                    // ParentId starts as an empty string but stays empty only when dicWhere is
                    // null. When dicWhere exists without the key, TryGetValue overwrites ParentId
                    // with null.
                    query.dicWhere?.TryGetValue("ParentId", out ParentId);
                    ICustomer2 customerBLL = SyncFactory.GetCustomer2(shopId.ToString());
                    // Paging, the parent id and the keyword are unpacked from query for
                    // ICustomer2. The members branch passes the whole query to IMember2 instead.
                    rtn = customerBLL.GetBtypeList(
                       db, shopId, query.pageIndex, query.pageSize,
                       ParentId, query.keyword);
                    break;
                case ESyncCustomerType.Members:
                    IMember2 member2 = SyncFactory.GetMember2(shopId.ToString());
                    rtn = member2.GetSelectCustomerList(db, query);
                    break;
            }
            return rtn;
        }

        /// <summary>
        /// Records bid as a synced customer for the shop and reports the callee's bool.
        /// </summary>
        public static bool AddRaldalinSyncCustomer(IDataBase db, RaldalinConfig config, string bid)
        {
            // Returns false rather than null for an invalid config or a blank bid, so false covers
            // both rejected input and a false result from the callee.
            if (config == null || config.shopID <= 0 || string.IsNullOrWhiteSpace(bid))
            {
                return false;
            }
            int shopId = config.shopID;
            bool rtn = false;
            // Both shop types use their second-generation interfaces here, ICustomer2 and
            // IMember2.
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    ICustomer2 customerBLL = SyncFactory.GetCustomer2(shopId.ToString());
                    rtn = customerBLL.AddRaldalinSyncCustomer(db, shopId, bid);
                    break;
                case ESyncCustomerType.Members:
                    IMember2 member2 = SyncFactory.GetMember2(shopId.ToString());
                    rtn = member2.AddRaldalinSyncCustomer(db, shopId, bid);
                    break;
            }
            return rtn;
        }




        /// <summary>
        /// ERP删除不存的电商同步的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        public static void ClearNotExistsCustomerRelations(IDataBase db, RaldalinConfig config)
        {
            // An invalid config simply returns, since there is no result to report.
            if (config == null || config.shopID <= 0)
            {
                return;
            }
            int shopId = config.shopID;
            // Members is listed first and default stands alone, so Customer and unlisted values
            // share the IConfig path.
            switch (config.SyncCustomerType)
            {
                case ESyncCustomerType.Members:
                    IMember2 member2 = SyncFactory.GetMember2(shopId.ToString());
                    member2.ClearNotExistsCustomerRelations(db, shopId); 
                    break;
                case ESyncCustomerType.Customer:
                default:
                    IConfig configDAL = SyncFactory.GetConfig(shopId.ToString());
                    // Called only for its effect; anything it might return is dropped, and the
                    // method reports nothing to its caller.
                    configDAL.GetErpDeleteRaldalinCustomerRelations(db, shopId);
                    break;
            }

        }

        /// <summary>
        /// Returns a page of customer and sales man relation upload logs. The whole query is passed
        /// through unchanged to IConfig or IMember, which build the PageResult themselves.
        /// </summary>
        public static PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(
            IDataBase db, QueryPageParam query)
        {
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            int shopId = query.shopId;
            PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> rtn = null;
            switch (query.cfg.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    IConfig configDAL = SyncFactory.GetConfig(shopId.ToString());
                    rtn = configDAL.GetErpCustomerSalesManRelations(db, query);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    rtn = member.GetErpCustomerSalesManRelations(db, query);
                    break;

            }

            return rtn;
        }






        /// <summary>
        /// Returns customer relations with price configuration, through ICustomer or IMember.
        /// </summary>
        public static QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.cfg == null || query.shopId <= 0)
            {
                return null;
            }
            int shopId = query.shopId;
            QueryListResult<RaldalinCustomerRelations> rtn = null;
            switch (query.cfg.SyncCustomerType)
            {
                case ESyncCustomerType.Customer:
                default:
                    ICustomer customerDAL = SyncFactory.GetCustomer(shopId.ToString());
                    // The customer implementation takes cfg, paging and keyword as separate
                    // arguments and ignores dicWhere. The members implementation receives the
                    // whole query.
                    rtn = customerDAL.GetErpBtypePriceCfgInfo(db, query.cfg, query.pageIndex, query.pageSize, query.keyword);
                    break;
                case ESyncCustomerType.Members:
                    IMember member = SyncFactory.GetMember(shopId.ToString());
                    rtn = member.GetErpBtypePriceCfgInfo(db, query);
                    break;

            }


            return rtn;
        }



    }
}
