/*
 * Gathers catalog data for one shop. It asks the mall for its product catalog through the SDK,
 * reads the ERP's top-level product types from the shop's database, and passes the ERP list to
 * SyncERPCatalog. The run is skipped while SyncTag reports a catalog upload in progress for the
 * shop, and that flag is cleared in finally.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 同步类目
    /// </summary>
    public class SyncProductCatalog : BaseServiceWork
    {
        /// <summary>
        /// Catalog sync job for one shop, run on a timer with an RaldalinConfig as its state object.
        /// </summary>
        public SyncProductCatalog(object _data)
            : base(_data)
        {

        }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // 执行任务
            if (SyncTag.GetUploadProductCatalogState(cfg.shopID))
                return;
            try
            {
                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

                var ecClassIDs = this.GetECCatalog(cfg);

                var classList = this.GetERPCatalog(db, cfg.shopID);

                this.SyncERPCatalog(db, cfg, classList);
            }
            catch (Exception ex)
            {
                // Errors are written to the trace log under a fixed caption and not rethrown.
                SyncTag.SetUploadProductCatalogState(false, cfg.shopID);
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncProductCatalog出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Trace);
            }
            finally
            {
                SyncTag.SetUploadProductCatalogState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 获取商城的商品类目
        /// </summary>
        /// <returns></returns>
        private CoreAPIResult<ProductCatalogResult> GetECCatalog(RaldalinConfig cfg)
        {
            try
            {
                CoreAPIResult<ProductCatalogResult> result = new CoreAPIResult<ProductCatalogResult>();
                Dictionary<string, string> param = new Dictionary<string, string>();

                // The request is sent with an empty parameter dictionary and the shop's secret and
                // token. Any exception from the SDK is trace-logged and null is returned, so
                // callers must allow a null result.
                return new SDK.RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).GetProductCatalog(param);
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().WriteTraceLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 获取ERP商品类目
        /// </summary>
        /// <returns></returns>
        private List<PtypeInfo> GetERPCatalog(IDataBase db, int shopId)
        {
            string parentID = "00000";//顶级分类的Parent值

            var st = SyncFactory.GetConfig(shopId.ToString());
            // Only top-level types are read, by parent code 00000, through the shop's configured
            // ERP source.
            List<PtypeInfo> list = st.GetPtypeInfoListByParID(db, parentID, true);

            // A null result becomes an empty list, so SyncERPCatalog never receives null from this
            // path.
            return list ?? new List<PtypeInfo>();
        }

        /// <summary>
        /// 开始同步
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="list"></param>
        public void SyncERPCatalog(IDataBase db, RaldalinConfig cfg, List<PtypeInfo> list)
        {
            // An empty ERP list ends the sync at once.
            if (list.Count < 1)
                return;
        }
    }
}
