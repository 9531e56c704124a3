/*
 * Keeps the per-shop list of products selected for sync. Each method gets the data-access object
 * from FactoryQCTDB using the shop id as a string, and forwards the call to it. After storing, the
 * two add methods check IsIncludeReverse on the first item. When that value is 0, they pass the
 * product names to SyncTriggerExtractUnShare, which runs the bill and stock un-share triggers on a
 * background task so the add returns without waiting.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinExtractProduct
    {
        /// <summary>
        /// The shop that selects the data-access object comes from query.shopId, so the query must
        /// carry it.
        /// </summary>
        public List<string> GetRaldalinSyncProductListCheckedProductIds(IDataBase db, QueryPageParam query)
        {
            return FactoryQCTDB.GetRaldalinExtractProduct(query.shopId.ToString()).GetRaldalinSyncProductListCheckedProductIds(db, query);
        }

        public bool DeleteRaldalinSyncProduct(IDataBase db, int shopId, string pIds, int IsIncludeReverse)
        {
            return FactoryQCTDB.GetRaldalinExtractProduct(shopId.ToString()).DeleteRaldalinSyncProduct(db, shopId, pIds, IsIncludeReverse);
        }

        public bool AddRaldalinSyncProduct(IDataBase db, int shopId, List<RaldalinProductSelectInfo> ptypeInfos)
        {
            // The store result is returned as is, and the follow-up below runs whether it is true
            // or false.
            var ret =  FactoryQCTDB.GetRaldalinExtractProduct(shopId.ToString()).AddRaldalinSyncProduct(db, shopId, ptypeInfos);

            // Only the first item's flag decides, so a mixed list follows its head. For an empty
            // list, ?. yields null, null == 0 is false, and nothing is triggered.
            if (ptypeInfos.FirstOrDefault()?.IsIncludeReverse == 0)
            {
                this.SyncTriggerExtractUnShare(db, shopId, ptypeInfos.Select(n => n.PFullName).ToList());
            }

            return ret;
        }

        public bool AddRaldalinSyncProducts(IDataBase db, int shopId, List<ShareProdutInfo> productInfos, bool isClearUpload)
        {
            var ret = FactoryQCTDB.GetRaldalinExtractProduct(shopId.ToString()).AddRaldalinSyncProducts(db, shopId, productInfos, isClearUpload);

            if (productInfos.FirstOrDefault()?.IsIncludeReverse == 0)
            {
                // This overload takes the names from ErpProductName, where AddRaldalinSyncProduct
                // uses PFullName.
                this.SyncTriggerExtractUnShare(db, shopId, productInfos.Select(n => n.ErpProductName).ToList());
            }

            return ret;
        }

        public PageResult<List<RaldalinProductSelectInfo>> GetRaldalinSyncProductList(IDataBase db, QueryPageParam query)
        {
            return FactoryQCTDB.GetRaldalinExtractProduct(query.shopId.ToString()).GetRaldalinSyncProductList(db, query);
        }

        /// <summary>
        /// Returns as soon as the task is scheduled. The caller's db is handed to the task as its
        /// state argument and cast back inside the task.
        /// </summary>
        public void SyncTriggerExtractUnShare(IDataBase  db, int shopId, List<string> shareProductNames)
        {
            var thread =
                System.Threading.Tasks.Task.Factory.StartNew(curDb =>
                {
                    try
                    {
                        var dal = FactoryQCTDB.GetRaldalinExtractProduct(shopId.ToString());

                        var dbTemp  = curDb as IDataBase;
                        // The bill trigger runs before the stock trigger. If it throws, the stock
                        // trigger is skipped and the exception is caught below, so it never
                        // reaches the caller.
                        dal.TriggerExtractUnShareBill(dbTemp, shopId, shareProductNames);
                        dal.TriggerExtractUnShareStock(dbTemp, shopId, shareProductNames);
                    }
                    catch (Exception)
                    {
                        
                    }
                }, db);
        }
    }
}
