/*
 * Fills each price-trace entry's TaxedPrice or DisPrice according to the PriceTraceSyncType
 * setting in the store's extension configuration. GetTracePriceByCfg picks the mode and passes the
 * same result object to one helper, which changes the list items in place and returns that object.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.GM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    public class GMPriceHelper
    {
        /// <summary>
        /// 获取供应商价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static QueryListResult<RaldalinPriceTrace> GetTracePriceByCfg(IDataBase db, RaldalinConfig cfg, QueryListResult<RaldalinPriceTrace> result)
        {
            //货品价格类型0基础售价1含税单价2优惠后单价

            RaldalinExtConfig priceCfg = cfg?.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceTraceSyncType.ToString());
            // A missing setting or config means TracedPrice, which returns the list unchanged.
            var syncType = priceCfg?.KeyValue.ToEnum(PriceTrackSyncTypeEnum.TracedPrice) ?? PriceTrackSyncTypeEnum.TracedPrice;
            switch (syncType)
            {
                case PriceTrackSyncTypeEnum.TaxedPrice:
                    return GetTrackTaxedPrice(db, cfg, result);
                case PriceTrackSyncTypeEnum.DisPrice:
                    return GetTrackDisPrice(db, cfg, result);
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 按照含税价处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private static QueryListResult<RaldalinPriceTrace> GetTrackTaxedPrice(IDataBase db, RaldalinConfig cfg, QueryListResult<RaldalinPriceTrace> result)
        {
            // Reads the ERP bill-price mode. A value of 1 means prices already include tax, so
            // TaxedPrice becomes Price and no tax rates are looked up.
            int isPriceIncludeVat = db.GetInt32(@"select ISNULL(SubValue,0) SubValue from T_GBL_SysDataCW  WHERE subname = 'BillPriceCalcMode'");
            //GM进销价是含税价，ERP二次算税会改变金额，以进销价为准
            if (isPriceIncludeVat == 1)
            {
                result.list.ForEach(i =>
                {
                    i.TaxedPrice = i.Price;
                });
                return result;
            }
            var erpIDs = result.list.Select(r => r.ErpProductID);
            Base.Order baseOrder = new Base.Order();
            var taxs = baseOrder.GetOrderTaxByRecs(db, erpIDs); 
            // If every product's rate is zero, or no rate is found at all, TaxedPrice values are
            // left as they came.
            if (taxs.All(ta => ta.Value == 0))
            {
                return result;
            }
            foreach (var item in result.list)
            {
                if (taxs.ContainsKey(item.ErpProductID))
                {
                    // The rate is a percentage, so Price 10 at rate 13 gives 11.3; products
                    // without a rate keep their TaxedPrice.
                    item.TaxedPrice = item.Price + item.Price * taxs[item.ErpProductID] / 100.0m;
                }
            }
            return result;
        }

        /// <summary>
        /// 处理折后价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private static QueryListResult<RaldalinPriceTrace> GetTrackDisPrice(IDataBase db, RaldalinConfig cfg, QueryListResult<RaldalinPriceTrace> result)
        {
            // DisPrice is Price times the stored discount factor, e.g. 10 × 0.9 = 9, with no
            // database access.
            foreach (var item in result.list)
            {
                //折扣
                item.DisPrice = item.Price * item.DisCount;
            }
            return result;
        }
    }
}
