/*
 * Pushes a shop's preset sales prices, one per customer price type, from ERP data to the mall, and
 * records failures back in the rows. TimeCallBack uses a per-shop flag in SyncTag to keep runs
 * from overlapping, and hands off to SyncProductPriceMulti when multiple account sets are open.
 * SyncData chooses FastSync, which reads up to 10 pages, posts each in its own task and waits for
 * all of them, or NormalSync, which posts one page. PostToServer crosses every row with every
 * configured price relation, sends them in groups of up to 10, and writes failed prices back as
 * negative values.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 预设销售价格同步小任务
    /// </summary>
    public class SyncProductPrice : BaseServiceWork
    {
        public SyncProductPrice(object _data)
            : base(_data)
        {

        }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;
            if (SyncTag.getSyncPrePriceState(raldalinConfig.shopID))
                return;
            
            try
            {
                SyncTag.setSyncPrePriceState(true, raldalinConfig.shopID);
               
                var db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                int shopID = raldalinConfig.shopID;
                // 判断是否开启了多帐套
                if (MultiHelper.IsOpenMultiByShopId(raldalinConfig.shopID))
                {
                    var task = new SyncProductPriceMulti(raldalinConfig);
                    task.TimeCallBack(raldalinConfig);
                }
                else
                {
                    // The single-database path starts at page 1 with 200 rows per page and empty
                    // name and number criteria.
                    SyncData(db, raldalinConfig, "", "", 1, 200);
                }

            }
            catch (Exception ex)
            {

                this.WriteLog(raldalinConfig, "同步预设售价", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncPrePriceState(false, raldalinConfig.shopID);
            }
        }

        /// <summary>
        /// 同步
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="erpName"></param>
        /// <param name="erpNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        public void SyncData(IDataBase db, RaldalinConfig raldalinConfig, string erpName, string erpNo, int pageIndex, int pageSize)
        {
            //先判断合并是否开启
            if (RaldalinSettingHelper.IsOpen(raldalinConfig, EnumIdentification.FastSyncProductCatalog))
            {
                // Fast mode is chosen by the same FastSyncProductCatalog setting that the
                // base-price job uses.
                this.FastSync(db, raldalinConfig, erpName, erpNo, pageIndex, pageSize);
                return;
            }
            else
            {
                this.NormalSync(db, raldalinConfig, erpName, erpNo, pageIndex, pageSize);
            }
        }

        private void FastSync(IDataBase db, RaldalinConfig raldalinConfig, string erpName, string erpNo, int pageIndex, int pageSize)
        {
            int shopID = raldalinConfig.shopID;
            IPrice price = SyncFactory.GetPrice(shopID.ToString());
            var para = new QueryUnSyncPreSalePriceParam() { pageIndex = pageIndex, pageSize = pageSize, ErpProductNo = erpNo, ErpProductName = erpName };

            List<DataTable> groupTask = new List<DataTable>();
            int count = 1;
            // At most 10 pages per run. Starting from page 1 with pageSize 200 and pageCount 14,
            // pages 1 to 10 are read, up to 2000 rows.
            int maxPageIndex = 10;
            do
            {
                var data = price.GetUnSyncPreSalePrice(db, raldalinConfig, para);
                var dt = data.data;
                count = data?.pageCount ?? 0;
                // Every page is kept, even null or empty ones; those are skipped when tasks are
                // started.
                groupTask.Add(dt);
                para.pageIndex++;

            } while (para.pageIndex <= count && para.pageIndex <= maxPageIndex);

            List<Task> tasks = new List<Task>();
            foreach (var item in groupTask)
            {
                if (item != null && item.Rows.Count > 0)
                {
                    // Each non-empty page runs in its own task with a fresh database handle, and
                    // sets the per-shop flag while it works.
                    Task task = ThreadHelper.StartNew(o =>
                    {
                        try
                        {
                            SyncTag.setSyncPrePriceState(true, raldalinConfig.shopID);
                            IDataBase _db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());

                            PostToServer(_db, item, raldalinConfig);
                            Thread.Sleep(10);

                        }
                        catch (Exception ex)
                        {
                            this.WriteLog(raldalinConfig, "同步预设售价--Fast-" + raldalinConfig.shopID.ToString(), ex.Message, ex);
                        }
                        finally
                        {
                            SyncTag.setSyncPrePriceState(false, raldalinConfig.shopID);
                        }
                    }, raldalinConfig);

                    tasks.Add(task);
                }
            }

            // Blocks until every page task finishes, so TimeCallBack's finally runs only after all
            // pages are posted.
            Task.WaitAll(tasks.ToArray());
        }
        private void NormalSync(IDataBase db, RaldalinConfig raldalinConfig, string erpName, string erpNo, int pageIndex, int pageSize)
        {
            int shopID = raldalinConfig.shopID;
            IPrice price = SyncFactory.GetPrice(shopID.ToString());
            var para = new QueryUnSyncPreSalePriceParam() { pageIndex = pageIndex, pageSize = pageSize, ErpProductNo = erpNo, ErpProductName = erpName };

            var data = price.GetUnSyncPreSalePrice(db, raldalinConfig, para).data;
            if (data != null && data.Rows.Count > 0)
            {
                PostToServer(db, data, raldalinConfig);
            }
        }
        private void PostToServer(IDataBase db, DataTable Pricelist, RaldalinConfig raldalinConfig)
        {
            int shopID = raldalinConfig.shopID;
            IPrice price = SyncFactory.GetPrice(shopID.ToString());

            List<ParamProductTypePrice> allParas = new List<ParamProductTypePrice>();
            RaldalinDal dal = new RaldalinDal();

            // The relations map each ERP price column (ErpPriceCode) to a mall customer type
            // (EcshopPriceID). Every row is posted once per relation.
            List<RaldalinPriceRelations> priceList = dal.GetPriceRelations(db, raldalinConfig.shopID);
            ParamProductTypePrice para = new ParamProductTypePrice();
            int syncCount = 1;
            bool bErro = false;//检测有无推送失败
            List<ProcutTypePriceResult> result = new List<ProcutTypePriceResult>();


            //根据是否有ErpUnti判断更新哪个单位的售价
            bool hasUntiColumn = Pricelist.Columns.Contains("erpunit");

            foreach (DataRow dr in Pricelist.Rows)
            {
                foreach (RaldalinPriceRelations item in priceList)
                {
                    para = new ParamProductTypePrice();
                    para.skuId = dr["EcshopSkuID"].ToString();
                    // The row's unit is sent only when an erpunit column exists.
                    // DataColumnCollection lookups ignore case, so erpunit and ErpUnit name the
                    // same column.
                    para.unit = hasUntiColumn ? dr["ErpUnit"].ToString() : "";
                    para.customerTypeId = item.EcshopPriceID.ToString();
                    // The price is read from the column named by the relation's ErpPriceCode.
                    para.price = dr[item.ErpPriceCode].ToString();
                    // Prices below zero are left out of the request, so a batch can hold fewer
                    // than 10 entries.
                    if (para.price.ToDecimalIfNull(0) >= 0)
                    {
                        allParas.Add(para);
                    }
                    //正在处理
                    if (syncCount % 10 == 0 || syncCount == priceList.Count * Pricelist.Rows.Count)
                    {
                        // A batch is sent on every 10th row-relation pair and on the last pair.
                        // For example, 3 rows and 4 relations make 12 pairs, so calls go out at
                        // pairs 10 and 12.
                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        dic["PriceInfo"] = allParas.GetJsonByObj();
                        // The pending list is replaced after serializing, so the next batch starts
                        // empty.
                        allParas = new List<ParamProductTypePrice>();

                        var sss = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID).SetTypePrice(dic);
                        // A null response adds nothing, so the pairs in that batch find no result
                        // entry below.
                        if (sss != null)
                        {
                            result.AddRange(sss);
                        }
                    }
                    syncCount++;
                }
            }

            foreach (DataRow dr in Pricelist.Rows)
            {
                string unit = hasUntiColumn ? dr["ErpUnit"].ToString() : "";
                // Results are matched by SKU and unit, with a null result unit treated as empty.
                List<ProcutTypePriceResult> skus = result.FindAll(x => x.skuID == dr["EcshopSkuID"].ToString() && (string.IsNullOrEmpty(x.unit) ? "" : x.unit) == unit);
                foreach (var sku in skus)
                {
                    // A positive success value means the price was accepted, and the row is left
                    // unchanged for that type.
                    if (sku.success > 0) continue;

                    string erpName = priceList.Find(x => x.EcshopPriceID.ToString() == sku.customerTypeId).ErpPriceCode;
                    // The failed price column is overwritten with the failure code, with 0
                    // becoming -1, so the stored value is negative.
                    dr[erpName] = sku.success == 0 ? -1 : sku.success;
                    bErro = true;
                }

                // Every row is written back through SetRaldalinProductPrice, whether it changed or
                // not.
                price.SetRaldalinProductPrice(db, dr);
            }
            
            //报错信息-根据需求只发送商城售价回写失败的消息
            if (bErro)
            {
                MsgPushHelper.instance(raldalinConfig).SendPrePriceFail("");
            }
        }

    }
}
