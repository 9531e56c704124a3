/*
 * Chooses the price column for price tracing from the shop's IPriceSyncType setting: T selects
 * a.TaxPrice, P selects a.DiscountPrice, and anything else, including a missing setting, selects
 * a.Price.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8
{
	public class IxsaVanPriceHelper
	{
		public static string GetTracePriceField(RaldalinConfig cfg)
		{
			var priceType = cfg?.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.IPriceSyncType.ToString());
			PriceTrackSyncTypeEnum priceTrackType = priceType == null ? PriceTrackSyncTypeEnum.N : priceType.KeyValue.ToEnum(PriceTrackSyncTypeEnum.N);
			string priceField = priceTrackType == PriceTrackSyncTypeEnum.T ? "a.TaxPrice" :
				(priceTrackType == PriceTrackSyncTypeEnum.P ? "a.DiscountPrice" : "a.Price");
			return priceField;
		}
	}
}
