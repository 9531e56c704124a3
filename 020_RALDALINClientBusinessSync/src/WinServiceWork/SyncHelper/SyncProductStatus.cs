/*
 * Uploads shelve and unshelve changes for one shop's products to the RaldalinServiceAPI and writes
 * each reply back to the local database. TimeCallBack holds a per-shop running flag in SyncTag. It
 * calls doSync only when the config enables product status sync and MultiHelper reports multi mode
 * off for the shop. doSync reads product relations from the shop's product DAL and passes them to
 * ProductStatus. ProductStatus sends them in groups of 20, with one call per shelved state, and
 * setErpDeleteProduct applies each reply to every item of its group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.MethodResult;


namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncProductStatus : BaseServiceWork
    {
        public SyncProductStatus(object _data) : base(_data)
        {
        }
        public override void TimeCallBack(object obj)
        {
            var config = (RaldalinConfig)obj;
            // A set flag means a run for this shop is active, so this tick is skipped; from here
            // on, the finally block clears the flag on every exit.
            if (SyncTag.getSyncProductStatusState(config.shopID))
            {
                return;
            }
            try
            {
                // 启动 kkkc 任务
                SyncTag.setSyncProductStatusState(true, config.shopID);
                // The flag is cleared here as well as in finally; both leave it false.
                if (!config.isSyncProductStatus)
                {
                    //不启用商品同步状态
                    SyncTag.setSyncProductStatusState(false, config.shopID);
                    return;
                }
                // Shops with multi mode open get no upload on this path.
                if (!MultiHelper.IsOpenMultiByShopId(config.shopID))
                {
                    IDataBase db = DataBaseHelper.GetDB(config.shopID + "");
                    doSync(db, config);
                }
                return;
            }
            catch (Exception ex)
            {
                WriteLog(config, "同步商品停用", ex.Message, ex);
                return;
            }
            finally
            {
                SyncTag.setSyncProductStatusState(false, config.shopID);
            }
        }

        protected virtual bool doSync(IDataBase db, RaldalinConfig cfg)
        {
            // The product DAL comes from SyncFactory by shop id; the list that GetProductStatus
            // returns, read with the argument 1000, is what gets uploaded.
            var dal = SyncFactory.GetProduct(cfg.shopID.ToString());
            var shopID = cfg.shopID;
            var productList =  dal.GetProductStatus(db,shopID, 1000);
            var count = ProductStatus(db,productList, cfg);
            return count>0;
        }

		/// <summary>
        /// 批量商品上下架信息上传
		/// </summary>
		/// <param name="db"></param>
		/// <param name="productList"></param>
		/// <param name="raldalinConfig"></param>
        public int ProductStatus(IDataBase db, List<RaldalinProductRelations> productList, RaldalinConfig raldalinConfig)
        {
            //商品Id拼接成字符串，最多20个。
            int res = 0;
            if (productList != null && productList.Count > 0)
            {
                RaldalinServiceAPI raldalinServiceAPI = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);
                int page = 1;
                int pageSize = 20;

                string shelveStr = "";
                string undercarriageStr = "";
                while (true)
                {
                    // Groups of 20 are taken with Skip and Take; 45 products give groups of 20, 20
                    // and 5, and the fourth, empty group ends the loop.
                    var batchCode = productList.Skip((page - 1) * pageSize).Take(pageSize)?.ToList();
                    if (batchCode == null || batchCode.Count() == 0) { break; }
                    page++;
                    // WeiDian shops are sent product ids; every other shop type is sent SKU ids.
                    if (raldalinConfig.ecshopType == (int)EnumShopType.WeiDian)
                    {
                        // IsStop 1 items go into the shelved=1 call and IsStop 0 items into the
                        // shelved=0 call; an item with any other IsStop value is in neither.
                        shelveStr = batchCode.Where(p => p.IsStop == 1).Select(i => i.EcShopProductID).ToJoinString(',');
                        undercarriageStr = batchCode.Where(p => p.IsStop == 0).Select(i => i.EcShopProductID).ToJoinString(',');
                    }
                    else
                    {
                        shelveStr = batchCode.Where(p => p.IsStop == 1).Select(i => i.EcShopSkuID).ToJoinString(',');
                        undercarriageStr = batchCode.Where(p => p.IsStop == 0).Select(i => i.EcShopSkuID).ToJoinString(',');
                    }
                    // An empty id string skips the call for that state.
                    if (!shelveStr.IsNullOrEmpty())
                    {
                        var shTmpList = EcPlusProductStatus(raldalinServiceAPI, shelveStr, raldalinConfig, 1);
                        // Only the items of this group are updated from the call's reply.
                        foreach (var item in batchCode.Where(p => p.IsStop == 1))
                        {
                            setErpDeleteProduct(db, item, shTmpList, raldalinConfig);
                        }
                    }
                    if (!undercarriageStr.IsNullOrEmpty())
                    {
                        var unTmpList = EcPlusProductStatus(raldalinServiceAPI, undercarriageStr, raldalinConfig, 0);
                        foreach (var item in batchCode.Where(p => p.IsStop == 0))
                        {
                            setErpDeleteProduct(db, item, unTmpList, raldalinConfig);
                        }
                    }
                }
            }
            return res;
        }

		/// <summary>
		///商品上下架信息上传
		/// </summary>
		/// <param name="raldalinServiceAPI"></param>
		/// <param name="ecShopSkuIDs"></param>
		/// <param name="raldalinConfig"></param>
		/// <param name="shelved"></param>
		private CoreAPIResult<ProductShelvedResult> EcPlusProductStatus(RaldalinServiceAPI raldalinServiceAPI, string ecShopSkuIDs, RaldalinConfig raldalinConfig, int shelved)
        {
            Dictionary<string, string> dicSpecifics = new Dictionary<string, string>();
            dicSpecifics["shelved"] = shelved.ToString();
            // The id list is sent under skuIds even when it holds product ids for a WeiDian shop.
            dicSpecifics["skuIds"] = ecShopSkuIDs;
            var result = raldalinServiceAPI.ProductSkuShelved(dicSpecifics);
            return result;
        }

        private bool setErpDeleteProduct(IDataBase db, RaldalinProductRelations productList, CoreAPIResult<ProductShelvedResult> result, RaldalinConfig qctconfig)
        {
            // A null item or reply leaves the database untouched and returns false.
            if (productList != null && result != null)
            {
                // The one reply for the call supplies the state and message copied onto each item
                // of the group before saving.
                productList.state = result.result.state;
                productList.message = result.result.message;
                RaldalinDal dal = new RaldalinDal();
                // State 1 updates the item's stop flag through RaldalinDal and returns that
                // result; any other state is replaced by 10, stored as a failure, and false is
                // returned.
                if (result.result.state == "1")
                {
                    return dal.UpdateProductIsStop(db,qctconfig.shopID,productList);
                }
                else
                {
                    productList.state = "10";
                    dal.AddProductFail(db,productList, qctconfig);
                    return false;
                }
            }
            else
            {
                return false;
            }
           

        }
    }
}
