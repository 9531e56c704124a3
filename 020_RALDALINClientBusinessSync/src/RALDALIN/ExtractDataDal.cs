/*
 * Routes extract and share operations to a shop-specific implementation. Each method gets that
 * implementation from FactoryQCTDB.GetExtractDataDal, keyed by the shop ID as a string, and
 * forwards its arguments and result unchanged. The shop ID comes from the config, the parameter
 * object or the first warning product. Where that ID is converted with ToStringIfNull, the
 * fallback key "-1" is supplied. CheckShareStatus reads its out values back from the filter object
 * after the call, and the two methods at the end swallow every exception.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.LANMENEX;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class ExtractDataDal
    {
        /// <summary>
        /// 同步预警商品
        /// </summary>
        /// <param name="warningProducts"></param>
        /// <returns></returns>
        public void SyncWarningProducts(IDataBase db, List<RaldalinExtractProductShareWarning> warningProducts)
        {
            // Only the first item's ShopId picks the implementation. An empty list gives a null ID
            // here, which goes to ToStringIfNull with the fallback "-1".
            FactoryQCTDB.GetExtractDataDal((warningProducts.FirstOrDefault()?.ShopId).ToStringIfNull("-1")).SyncWarningProducts(db, warningProducts);
        }

        public BIBillGetDesensitizeDataResult GetEcShopProductKeywords(RaldalinConfig ecShopcfg)
        {
            return FactoryQCTDB.GetExtractDataDal(ecShopcfg.shopID.ToStringIfNull("-1")).GetEcShopProductKeywords(ecShopcfg);
        }

        /// <summary>
        /// 检查商品分享状态(推荐)
        /// </summary>
        /// <returns></returns>
        public EnumProductShareStatus CheckShareStatus(ShareFilterParams shareFilterParams, out string shareRemark, out EnumShareRuleType shareRuleType, out EnumWarningType warningType, out string warningTypeRemark)
        {
            // CheckShareStatusV2 receives only the filter object. The remark, rule type and
            // warning values below are copied from its fields afterward, so they hold whatever the
            // call left there.
            var shareStatus = FactoryQCTDB.GetExtractDataDal(shareFilterParams.shopId.ToStringIfNull("-1")).CheckShareStatusV2(shareFilterParams);
            shareRemark = shareFilterParams.shareRemark;
            shareRuleType = shareFilterParams.shareRuleType;
            warningType = shareFilterParams.warningType;
            warningTypeRemark = shareFilterParams.warningTypeRemark;
            return shareStatus;
        }

        public ErpShareProductRulesNew GetErpShareConfigSetting(IDataBase db, RaldalinConfig cfg)
        {
            return FactoryQCTDB.GetExtractDataDal(cfg.shopID.ToStringIfNull("-1")).GetErpShareConfigSetting(db, cfg);
        }

        /// <summary>
        /// The bool result is passed straight back from the shop's implementation, as is the next
        /// method's.
        /// </summary>
        public bool ExtractDataRedo(IDataBase db, ErpExtractRedoParam param, RaldalinConfig cfg)
        {
            return FactoryQCTDB.GetExtractDataDal(cfg.shopID.ToStringIfNull("-1")).ExtractDataRedo(db, param, cfg);
        }

        /// <summary>
        /// 市场异常补偿方案
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public bool MarketExtractDataRedoToNormal(IDataBase db, ErpExtractRedoParam param, RaldalinConfig cfg)
        {
            return FactoryQCTDB.GetExtractDataDal(cfg.shopID.ToStringIfNull("-1")).MarketExtractDataRedoToNormal(db, param, cfg);
        }

        /// <summary>
        /// 获取提取数据中的预警商品数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public ExtractWarningProductCountResult GetExtractWarningProductCount(IDataBase db, ErpExtractProductWaringCountParam param)
        {
            // The shop ID is converted with plain ToString and no fallback, as it is in the next
            // three methods.
            return FactoryQCTDB.GetExtractDataDal(param.shopId.ToString()).GetExtractWarningProductCount(db, param);
        }

        /// <summary>
        /// 判断订单是否已删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool IsDeleteOrder(IDataBase db, ErpExtractIsDeleteOrderParam param)
        {
            return FactoryQCTDB.GetExtractDataDal(param.shopId.ToString()).IsDeleteOrder(db, param);
        }

        public ErpGetUploadInfoOrderResult GetUploadInfo(IDataBase db, ErpGetUploadInfoOrderParam query)
        {
            return FactoryQCTDB.GetExtractDataDal(query.shopId.ToString()).GetUploadInfo(db, query);
        }

        public List<RaldalinExtractOrder> GetUploadOrders(IDataBase db, ErpTriggerCheckDataParam queryParam)
        {
            return FactoryQCTDB.GetExtractDataDal(queryParam.shopId.ToString()).GetUploadOrders(db, queryParam);
        }

        public List<RaldalinExtractStock> GetUploadStocks(IDataBase db, string shopId)
        {
            // The same shopId string is used both as the factory key and as the query argument.
            return FactoryQCTDB.GetExtractDataDal(shopId).GetUploadStocks(db, shopId);
        }

        public void MarketExtractDeletedDataToNormal(IDataBase db, ErpExtractRedoParam redoParam, RaldalinConfig cfg)
        {
            FactoryQCTDB.GetExtractDataDal(cfg.shopID.ToStringIfNull("-1")).MarketExtractDeletedDataToNormal(db, redoParam, cfg);
        }

        public void ClearExtractStockForFullRedo(IDataBase db, RaldalinConfig cfg)
        {
            // The shop's implementation is picked from cfg.shopID, while db is passed through as
            // given.
            FactoryQCTDB.GetExtractDataDal(cfg.shopID.ToStringIfNull("-1")).ClearExtractStockForFullRedo(db, cfg);
        }

        #region 零星方法

        /// <summary>
        /// 清理日志记录(零星)
        /// </summary>
        public void ClearExtractLog(IDataBase db, int shopId)
        {
            // Any exception is ignored, including one from the factory lookup, so a failed cleanup
            // is silent to the caller.
            try
            {
                FactoryQCTDB.GetExtractDataDal(shopId.ToStringIfNull("-1")).ClearShareLog(db);
            }
            catch { }
        }

        /// <summary>
        /// 统计提取结果中，待上传、已确认的单数(零星)
        /// </summary>
        public virtual RaldalinExtractStockCount TotalRaldalinExtractStockInfo(IDataBase db, int shopId)
        {
            // This method is virtual, so a subclass can replace how the counts are obtained.
            try
            {
                return FactoryQCTDB.GetExtractDataDal(shopId.ToStringIfNull("-1")).TotalRaldalinExtractStockInfo(db, shopId);
            }
            catch { }

            // Reached only when the call throws, so callers must handle null as well as a count
            // object.
            return null;
        }

        #endregion
    }
}
