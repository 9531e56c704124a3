/*
 * Extends V20.Customer with a virtual lookup. The lookup asks the remote service for the shop's
 * store type list, using the app secret, access token and shop ID from the config.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Msg.Push;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using RALDALIN.SDK.AlneRix;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    public class Customer : V20.Customer
    {
        public virtual List<StoreTypeList> GetStoreTypeList(IDataBase db, RaldalinConfig raldalinConfig)
        {
            List<StoreTypeList> returnRes = new List<StoreTypeList>();

            CoreAPIResult<PriceType> priceTypeList = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID).GetEcShopPriceType();

            // A missing link anywhere in the response (no result object, no payload or no
            // storeTypeList) gives back an empty list rather than null, so callers can always
            // iterate the result.
            if (priceTypeList == null || priceTypeList.result == null || priceTypeList.result.storeTypeList == null)
            {
                return returnRes;
            }

            returnRes = priceTypeList.result.storeTypeList;


            return returnRes;
        }
    }
}
