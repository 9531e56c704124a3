/*
 * Static entry points for product share logs and share warnings. It covers paged log queries
 * routed by query.shopId, ignoring a warning, writing order and stock share logs, and saving a
 * manual change to the share configuration. SaveHandleShareConfigChange is the only method with
 * steps of its own. It hands the product-extract data-access object to the share-log save, then,
 * when the save returns a result and IsIncludeReverse is 0, starts the background un-share
 * triggers through RaldalinExtractProduct.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinProductShareLogDal
    {
        /// <summary>
        /// Each paged query routes by query.shopId converted to string, so the query must carry the
        /// shop.
        /// </summary>
        public static PageResult<System.Collections.Generic.List<RaldalinExtractOrderShareLog>> GetRaldalinExractOrderShareLog(IDataBase db, QueryPageParam query)
        {
            return FactoryQCTDB.GetRaldalinProductShareLogDal(query.shopId.ToString()).GetRaldalinExractOrderShareLog(db, query);
        }

        public static PageResult<System.Collections.Generic.List<RaldalinExtractOrderItemAllShareLog>> GetRaldalinExractOrderAllShareLog(IDataBase db, QueryPageParam query)
        {
            return FactoryQCTDB.GetRaldalinProductShareLogDal(query.shopId.ToString()).GetRaldalinExractOrderAllShareLog(db, query);
        }


        public static PageResult<System.Collections.Generic.List<RaldalinExtractOrderItemShareLog>> GetShareBillDetailLog(IDataBase db, QueryPageParam query)
        {
            return FactoryQCTDB.GetRaldalinProductShareLogDal(query.shopId.ToString()).GetShareBillDetailLog(db, query);
        }

        public static PageResult<System.Collections.Generic.List<RaldalinExtractProductShareWarning>> GetShareProductWaringLog(IDataBase db, QueryPageParam query)
        {
            return FactoryQCTDB.GetRaldalinProductShareLogDal(query.shopId.ToString()).GetShareProductWaringLog(db, query);
        }

        public static PageResult<System.Collections.Generic.List<RaldalinExtractStockShareLog>> GetShareStockLog(IDataBase db, QueryPageParam query)
        {
            return FactoryQCTDB.GetRaldalinProductShareLogDal(query.shopId.ToString()).GetShareStockLog(db, query);
        }

        /// <summary>
        /// Unlike the queries, this method routes by the explicit shopId rather than a query
        /// object.
        /// </summary>
        public static bool IgloreWarning(IDataBase db, RaldalinExtractProductShareWarning handlerOperateObj, int shopId)
        {
            return FactoryQCTDB.GetRaldalinProductShareLogDal(shopId.ToString()).IgloreWarning(db, handlerOperateObj, shopId);
        }

        public static ErpShareProductRules SaveHandleShareConfigChange(IDataBase db, int shopId, string configJson, HandChangeShareConfigDto handlerOperateObj, string IpAddress)
        {
            // Both data-access objects are resolved for the same shop. The extract one is passed
            // into the save so the save can use it.
            var extractProductDal = FactoryQCTDB.GetRaldalinExtractProduct(shopId.ToString());
            var sharePorductConfig =
                FactoryQCTDB.GetRaldalinProductShareLogDal(shopId.ToString())
                    .SaveHandleShareConfigChange(db, extractProductDal, shopId, configJson, handlerOperateObj, IpAddress);

            // A null result skips the trigger and is returned as null. When the result is
            // non-null, handlerOperateObj is read here, so it must be non-null.
            if (sharePorductConfig != null && handlerOperateObj.IsIncludeReverse == 0)
            {
                var extract = new RaldalinExtractProduct();
                // Triggers only the single product named by BillItem.ErpProductName, so BillItem
                // must be set. The method returns before the background triggers finish.
                extract.SyncTriggerExtractUnShare(db, shopId, new System.Collections.Generic.List<string>() { handlerOperateObj.BillItem.ErpProductName });
            }

            return sharePorductConfig;
        }


        /// <summary>
        /// shopId comes before db here, unlike the other methods. This overload writes order-level
        /// and item-level share logs in one call.
        /// </summary>
        public static void AddShareLog(int shopId, IDataBase db, System.Collections.Generic.List<RaldalinExtractOrderShareLog> orderSharelog, System.Collections.Generic.List<RaldalinExtractOrderItemShareLog> orderShareItemlog)
        {
            FactoryQCTDB.GetRaldalinProductShareLogDal(shopId.ToString()).AddShareLog(db, orderSharelog, orderShareItemlog);
        }

        /// <summary>
        /// This overload writes stock share logs only.
        /// </summary>
        public static void AddShareLog(int shopId, IDataBase db, System.Collections.Generic.List<RaldalinExtractStockShareLog> orderSharelog)
        {
            FactoryQCTDB.GetRaldalinProductShareLogDal(shopId.ToString()).AddShareLog(db, orderSharelog);
        }
    }
}
