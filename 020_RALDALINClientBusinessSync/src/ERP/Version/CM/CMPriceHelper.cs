/*
 * Fills a derived price on price-trace rows, chosen by the TrackPriceName extension setting. A
 * taxed setting fills TaxedPrice and a discount setting fills DisPrice. A missing or unparsable
 * setting leaves the rows unchanged. The same result object is changed in place and returned.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    public class CMPriceHelper
    {
        /// <summary>
        /// A null cfg, or a missing ExtInfo, counts as no sync.
        /// </summary>
        public static QueryListResult<RaldalinPriceTrace> GetTracePriceByCfg(IDataBase db, RaldalinConfig cfg, QueryListResult<RaldalinPriceTrace> result)
        {
            var priceConfig = cfg?.ExtInfo?.Find(i => i.KeyWord == EnumIdentification.TrackPriceName.ToString());
            PriceTrackSyncTypeEnum priceTraceSyncType = priceConfig == null ? PriceTrackSyncTypeEnum.不同步 : priceConfig.KeyValue.ToEnum(PriceTrackSyncTypeEnum.不同步);
            if (priceTraceSyncType == PriceTrackSyncTypeEnum.含税执行价)
            {
                return GetTrackTaxedPrice(db, cfg, result);
            }
            else if (priceTraceSyncType == PriceTrackSyncTypeEnum.折扣执行价)
            {
                return GetTrackDisPrice(db, cfg, result);
            }
            return result;
        }

        private static QueryListResult<RaldalinPriceTrace> GetTrackTaxedPrice(IDataBase db, RaldalinConfig cfg, QueryListResult<RaldalinPriceTrace> result)
        {
            // When the ERP's BillPriceCalcMode is 1, Price is copied into TaxedPrice unchanged and
            // no tax rates are looked up.
            var curBillPrice = db.GetInt32("select ISNULL(SubValue,0) SubValue from T_GBL_SysDataCW  WHERE subname = 'BillPriceCalcMode'");
            if (curBillPrice == 1)
            {
                result.list.ForEach(i =>
                {
                    i.TaxedPrice = i.Price;/*含税*/
                });
                return result;
            }
            IEnumerable<string> recs = result.list.Select(r => r.ErpProductID);
            var order = new ERP.Version.CM.Base.Order();
            Dictionary<string, decimal> taxRateDict = order.GetOrderTaxByRecs(db, recs);
            // When every rate is zero, or the lookup returned none, TaxedPrice is left untouched
            // on all rows.
            if (taxRateDict.All(ta => ta.Value == 0M))
            {
                return result;
            }
            foreach (RaldalinPriceTrace priceTrace in result.list)
            {
                if (taxRateDict.ContainsKey(priceTrace.ErpProductID))
                {
                    // The rate is a percentage: Price 100 at rate 13 gives 100 + 100 × 13 / 100 =
                    // 113. Products with no rate keep their TaxedPrice.
                    priceTrace.TaxedPrice
                        = priceTrace.Price + priceTrace.Price * taxRateDict[priceTrace.ErpProductID] / 100M;
                }
            }
            return result;
        }

        private static QueryListResult<RaldalinPriceTrace> GetTrackDisPrice(IDataBase db, RaldalinConfig cfg, QueryListResult<RaldalinPriceTrace> result)
        {
            #region  折扣执行价 = 执行价 * 折扣率
            foreach (RaldalinPriceTrace priceTrace in result.list)
            {
                // DisCount is a multiplier, so Price 50 with DisCount 0.9 gives DisPrice 45.
                priceTrace.DisPrice = priceTrace.Price * priceTrace.DisCount;
            }
            #endregion
            return result;
        }
    }
}
