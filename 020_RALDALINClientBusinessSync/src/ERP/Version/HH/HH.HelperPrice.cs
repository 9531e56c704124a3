/*
 * Fills a derived price on each record of a price-trace list, chosen by the config entry keyed
 * 优惠指标配置. One option computes a taxed price from the order tax rate; the other computes a
 * discounted price from each record's own discount. The passed-in result is changed in place and
 * returned. With no entry or an unrecognised value it comes back untouched.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    public class HHPriceHelper
    {
        public static QueryListResult<RaldalinPriceTrace> GetTracePriceByCfg(IDataBase db, RaldalinConfig cfg, QueryListResult<RaldalinPriceTrace> result)
        {
            // 1直接转换成含税,2直接转换为折扣  没有值就代表是服务中的值
            var traceKeyWord = cfg?.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.优惠指标配置.ToString());
            // A missing entry or a value that does not parse becomes 服务默认值, which reaches the
            // default case and leaves the records as they are.
            var syncType = traceKeyWord == null ? PriceTrackSyncTypeEnum.服务默认值 : traceKeyWord.KeyValue.ToEnum<PriceTrackSyncTypeEnum>(PriceTrackSyncTypeEnum.服务默认值);
            switch (syncType)
            {
                case PriceTrackSyncTypeEnum.转成含税价: return GetTrackTaxedPrice(db, cfg, result);
                case PriceTrackSyncTypeEnum.转成折扣值: return GetTrackDisPrice(db, cfg, result);
                default: break;
            }
            return result;
        }

        private static QueryListResult<RaldalinPriceTrace> GetTrackTaxedPrice(IDataBase db, RaldalinConfig cfg, QueryListResult<RaldalinPriceTrace> result)
        {
            var taxRate = new Order().GetOrderTax(db);
            // A zero or negative tax rate leaves every TaxedPrice unchanged.
            if (taxRate <= 0) return result;
            // The rate is held as a percentage, so 13 becomes 0.13 and a price of 100 gets
            // TaxedPrice 113.
            taxRate = taxRate / 100;
            foreach (var r in result.list)
            {
                r.TaxedPrice = r.Price + r.Price * taxRate;
            }
            return result;
        }

        private static QueryListResult<RaldalinPriceTrace> GetTrackDisPrice(IDataBase db, RaldalinConfig cfg, QueryListResult<RaldalinPriceTrace> result)
        {
            foreach (var r in result.list)
            {
                // DisCount acts as a multiplier, so price 50 with DisCount 0.9 gives DisPrice 45.
                r.DisPrice = r.Price * r.DisCount;
            }
            return result;
        }
    }
}
