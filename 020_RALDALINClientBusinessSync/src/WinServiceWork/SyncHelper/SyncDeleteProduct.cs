/*
 * Removes products deleted in the ERP from the online store and records each outcome locally.
 * SyncDeleteProduct.TimeCallBack keeps a per-shop in-progress flag and skips the run when
 * IsOpenMatchMutiGoods is set or isSyncDeleteProduct is false. It hands multi-account shops to
 * SyncDeleteProductMulti; otherwise doSync runs on the shop database. doSync fetches a batch of
 * deleted products, DeleteProduct calls the delete API for each one, and setErpDeleteProduct
 * writes success or failure back. SyncDeleteProductMulti runs the same doSync once per account set
 * on parallel tasks and waits for all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Threading.Tasks;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncDeleteProductMulti : SyncDeleteProduct
    {
        public SyncDeleteProductMulti(object _data) : base(_data) { }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            try
            {
                if (cfg.IsOpenMatchMutiGoods)
                {
                    //开启多账套，也不同步商品
                    return;
                }
                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                multiDoSync(db, cfg);
            }
            catch (Exception ex)
            {
                WriteLog(cfg, "多账套同步删除商品", ex.Message,ex);
            }
        }

        private void multiDoSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // An empty account-set list throws a BusinessException, which TimeCallBack catches and
            // logs.
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                //多账套设置为空
                throw new Sync.CustomEx.BusinessException("子账套数据为空", -1);
            }


            List<Task> tkList = new List<Task>();
            var dbList = db.MultiDbList;
            // The master set is copied once and passed to every task as the database it opens.
            var masterDb = dbList.Find(i => i.IsMaster > 0).Copy<RaldalinMultiDBInfo>();
            // With split type order, only the master set is processed: with three sets and one
            // master, this starts one task instead of three.
            bool isSyncByMasterOnly = raldalinConfig.MultiBillSplitType == EnumMultiBillSplitType.order;
            for (int i = 0; i < dbList.Count; i++)
            {
                var tmpItem = dbList[i].Copy<RaldalinMultiDBInfo>();
                if (isSyncByMasterOnly && tmpItem.IsMaster == 0)
                    continue;
                var task = doMultiThread(dbList[i].Copy<MultiDBInfo>(), masterDb, raldalinConfig);
                tkList.Add(task);
            }
            // Blocks until every task finishes, so this callback returns only after all account
            // sets are done.
            Task.WaitAll(tkList.ToArray());
        }

        /// <summary>
        /// 开启需要同步的任务
        /// </summary>
        /// <returns></returns>
        private Task doMultiThread(MultiDBInfo item, RaldalinMultiDBInfo masterInfo, RaldalinConfig qctconfig)
        {
            // Each task gets the master database with MultiDb pointing at the target set, and that
            // set's own database is attached as its DB, so doSync works with both.
            var masterDB = MyDBHelper.RaldalinMultiXMLHelper.Instance.GetDataBase(masterInfo);
            var nTargetDB = MyDBHelper.RaldalinMultiXMLHelper.Instance.GetDataBase(item.Copy<RaldalinMultiDBInfo>());
            item.DB = nTargetDB;
            masterDB.MultiDb = item;
            // The master database object is passed as the task state and cast back inside the
            // task.
            Task task = ThreadHelper.StartNew(o =>
            {
                doSync((IDataBase)o, qctconfig);
            }, masterDB);
            return task;
        }
    }
    /// <summary>
    /// 同步删除商品
    /// </summary>
    public class SyncDeleteProduct : BaseServiceWork
    {
        public SyncDeleteProduct(object _data) : base(_data) { }
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            //如果正在同步中，就层级返回
            if (SyncTag.getSyncProductDeleteState(cfg.shopID))
            {
                // Another delete run for this shop is still active, so this tick returns without
                // logging.
                return;
            }
            try
            {
                SyncTag.setSyncProductDeleteState(true, cfg.shopID);

                // The flag is cleared before these early returns, and the finally block clears it
                // again.
                if (cfg.IsOpenMatchMutiGoods)
                {
                    //开启多账套，也不同步商品
                    SyncTag.setSyncProductDeleteState(false, cfg.shopID);
                    return;
                }

                if (cfg.isSyncDeleteProduct == false)//是否同步删除
                {
                    SyncTag.setSyncProductDeleteState(false, cfg.shopID);
                    return;
                }
                if (MultiHelper.IsOpenMultiByShopId(cfg.shopID))
                {
                    // This runs inside the try, so the flag set above also covers the
                    // multi-account run.
                    new SyncDeleteProductMulti(cfg).timeCallBack.Invoke(cfg);
                    return;
                }
                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                doSync(db, cfg);

            }
            catch (Exception ex)
            {
                WriteLog(cfg,"同步删除商品", ex.Message,ex);
            }
            finally
            {
                SyncTag.setSyncProductDeleteState(false, cfg.shopID);
            }
        }

        protected virtual bool doSync(IDataBase db, RaldalinConfig cfg)
        { 
            IProduct product = SyncFactory.GetProduct(cfg.shopID.ToString());
            int shopId = cfg.shopID;
            // At most 50 deleted products are requested per run.
            List<RaldalinProductRelations> QCTresultList = product.GetDeleteProduct(db, shopId, 50);

            int falgs = DeleteProduct(db, QCTresultList, cfg);
            // Returns true when at least one write-back succeeded: 48 successes out of 50 fetched
            // still return true.
            return falgs > 0;
        }


        /// <summary>
        /// 回写
        /// 删除条码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productList"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        public int DeleteProduct(IDataBase db, List<RaldalinProductRelations> productList, RaldalinConfig qctconfig)
        {
            int falg = 0;
            // A null list yields 0 without any API call.
            if (productList != null)
            {
                foreach (RaldalinProductRelations product in productList)
                {
                    var result = EcPlusDeleteProduct(product, qctconfig);
                    // Only write-backs that return true are counted, so a failed deletion and a
                    // failed database write both leave the count unchanged.
                    if (setErpDeleteProduct(db, product, result, qctconfig))
                    {
                        falg++;
                    }
                }

            }
            return falg;
        }
        /// <summary>
        /// 调用d删除商品信息
        /// </summary>
        /// <param name="product"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        private CoreAPIResult<UpdateProductResult> EcPlusDeleteProduct(RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The online product and SKU ids are sent as strings.
            dic["productID"] = product.EcShopProductID.ToString();
            dic["skuID"] = product.EcShopSkuID.ToString();
            RaldalinServiceAPI api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            var result = api.DeleteProduct(dic);
            return result;
        }


        /// <summary>
        /// 将获取到的信息回写到ERP中
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productList"></param>
        /// <param name="result"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        private bool setErpDeleteProduct(IDataBase db, RaldalinProductRelations productList, CoreAPIResult<UpdateProductResult> result, RaldalinConfig qctconfig)
        {
            // A non-zero API code writes nothing back and returns false.
            if (productList != null && result.code == 0)
            {
                productList.state = result.result.state;
                productList.message = result.result.message;
                RaldalinDal dal = new RaldalinDal();
                // State 1 means the product was deleted, and the success write-back's result is
                // returned. Any other state keeps the API message, replaces the stored state with
                // 3, records a failure and returns false.
                if (result.result.state == "1")
                {
                    return dal.DeleteProductSuccess(db, productList, qctconfig);
                }
                else
                {
                    productList.state = "3";
                    dal.AddProductFail(db, productList, qctconfig);
                    return false;
                }
            }
            return false;
        }
    }
}
