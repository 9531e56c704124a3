/*
 * Converts one returned item from a sale-return feed into ERP detail fields: product, stock and
 * partner ids, unit, quantities, prices, amounts and tax. The constructor maps the item's shop SKU
 * to an ERP product and throws BusinessException when the mapping or the product id is missing. It
 * then filters the unit tables, picks the booking unit through GetPtypeUnit and fills the base and
 * larger-unit values. isMatchedUnit, set only by the match-unit overload, decides which side of
 * the prices is taken from the item. Finally, the config's OrderTaxType either zeroes the tax,
 * adds it on top of the discounted amounts (PositiveCalc), or takes it out of a tax-inclusive
 * total (CounterCalc).
 */
using System.Data;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
	public class IxsaVanSaleBackDetailHelper
	{
		public string stypeId { get; set; }

		public string btypeId { get; set; }

		public string ptypeId { get; set; }

		public string baseUnitId { get; set; }

		public decimal qty { get; set; }

		public decimal unitRate { get; set; }

		public string MUnitID { get; set; }

		public decimal MQty { get; set; }

		public decimal tax { get; set; }

		public decimal Price { get; set; }

		public decimal MPrice { get; set; }

		public decimal Money { get; set; }

		public decimal MMoney { get; set; }

		public decimal disMoney { get; set; }

		public decimal MdisMoney { get; set; }

		public decimal disCount { get; set; }

		public decimal disAmount { get; set; }

		public decimal disPrice { get; set; }

		public decimal MdisPrice { get; set; }

		public decimal TaxMoney { get; set; }

		public decimal TaxedPrice { get; set; }

		public decimal MTaxedPrice { get; set; }

		public decimal TaxedMoney { get; set; }

		public int nUnitID { get; set; }

		public decimal nQty { get; set; }

		public decimal nUnitRate { get; set; }

		public string remark { get; set; }

		public bool isMatchedUnit { get; set; }

		public int IsGift { get; set; }

		/// <summary>
		/// Stock and partner ids come from the ERP config, not from the item.
		/// </summary>
		public IxsaVanSaleBackDetailHelper(returnedItemsResult item, PtypeQuery ptypeInfo, RaldalinConfigErp erpcfg, RaldalinConfig cfg)
		{
			stypeId = erpcfg.STypeId;
			btypeId = erpcfg.BTypeId;
			// A line whose returned price is zero is flagged as a gift (IsGift 1).
			IsGift = item.returnedPrice.ToDecimal(0m) == 0m ? 1 : 0;
			// Uses the first ERP product whose EcShopSkuID equals the item's skuId; any later
			// matches are ignored.
			PtypeInfo ptypeInfo2 = ptypeInfo.ptype.ToEntitiyList<PtypeInfo>().Find((PtypeInfo x) => x.EcShopSkuID == item.skuId);
			if (ptypeInfo2 == null)
			{
				throw new BusinessException("商品：【" + item.skuName + "】未设置商品对应关系", -1);
			}
			ptypeId = ptypeInfo2.PtypeID;
			if (string.IsNullOrEmpty(ptypeId))
			{
				throw new BusinessException("商品：【" + item.skuName + "】未在erp中查询到", -1);
			}
			DataTable dataTable = ptypeInfo.ptypeUnits.FilterDataTable("ptypeid='" + ptypeId + "'");
			DataTable dataTable2 = ptypeInfo.Ext2.FilterDataTable("ptypeid='" + ptypeId + "'");
			// The unit row with Rate 1 serves as the base unit, or "0" when there is none, so
			// every fallback result carries that id.
			string currentPtypeUnitID = GetCurrentPtypeUnitID(dataTable);
			PtypeUnitAdpterResult ptypeUnit = GetPtypeUnit(cfg, dataTable, currentPtypeUnitID, item);
			if (dataTable2 != null && dataTable2.Rows.Count > 0)
			{
				ptypeUnit.nUnitId = dataTable2.Rows[0]["UnitsId"].ToString();
				ptypeUnit.nUnitRate = dataTable2.Rows[0]["Rate"].ToString().ToDecimalIfNull(0m);
			}
			baseUnitId = ptypeUnit.baseUnitId;
			MUnitID = ptypeUnit.unitId;
			unitRate = ptypeUnit.Rate;
			int num = cfg.OrderTaxType;
			// The tax rate comes from the ERP product, not from the item; it stays 0 when the
			// product has no positive rate.
			if (ptypeInfo2 != null && ptypeInfo2.tax > 0m)
			{
				tax = ptypeInfo2.tax;
			}
			string text = "";
			qty = item.returnedQty.ToDecimalIfNull(0m);
			// When the extra-unit table yields a positive id, nQty is the base quantity expressed
			// in that unit, e.g. qty 36 with rate 6 gives 6. Otherwise all three extra-unit fields
			// are set to 0.
			nUnitID = (string.IsNullOrEmpty(ptypeUnit.nUnitId) ? 0 : ptypeUnit.nUnitId.ToInt32IfNull(0));
			if (nUnitID > 0)
			{
				nUnitRate = ptypeUnit.nUnitRate;
				nQty = qty / nUnitRate;
			}
			else
			{
				nUnitID = 0;
				nUnitRate = 0m;
				nQty = 0m;
			}
			if (isMatchedUnit)
			{
				// Matched unit: the item's larger-unit price and quantity are kept and the base
				// values are derived. For example, returnedMaxPrice 24 with rate 12 gives Price 2,
				// and returnedMaxQty 3 gives qty 36.
				MPrice = item.returnedMaxPrice.ToDecimalIfNull(0m);
				MdisPrice = MPrice;
				MTaxedPrice = MPrice;
				Price = MPrice / unitRate;
				disPrice = Price;
				TaxedPrice = Price;
				Money = item.returnedTotal.ToDecimalIfNull(0m);
				disMoney = Money;
				TaxedMoney = Money;
				MQty = item.returnedMaxQty.ToDecimalIfNull(0m);
				qty = MQty * unitRate;
			}
			else
			{
				// Unmatched: the base price and quantity come from the item and the larger-unit
				// values are derived by the rate.
				Price = item.returnedPrice.ToDecimalIfNull(0m);
				disPrice = Price;
				TaxedPrice = disPrice;
				MQty = item.returnedQty.ToDecimalIfNull(0m) / unitRate;
				MPrice = Price * unitRate;
				MdisPrice = MPrice;
				MTaxedPrice = MPrice;
				Money = item.returnedTotal.ToDecimalIfNull(0m);
				disMoney = item.returnedTotal.ToDecimalIfNull(0m);
			}
			disCount = 1m;
			remark = text;
			// TaxedMoney starts equal to disMoney. PositiveCalc treats it as pre-tax and
			// recomputes it with tax added. CounterCalc treats it as tax-inclusive and splits the
			// tax out.
			TaxedMoney = disMoney;
			switch (num)
			{
			// Any tax type other than 1 or 2 clears the rate, so the taxed and untaxed values stay
			// equal.
			default:
				tax = 0m;
				break;
			case 1:
				PositiveCalc();
				break;
			case 2:
				CounterCalc();
				break;
			}
		}

		/// <summary>
		/// Returns the UnitsId of the first unit row with Rate 1, or "0" when the filter yields no
		/// rows.
		/// </summary>
		public string GetCurrentPtypeUnitID(DataTable dt)
		{
			DataTable dataTable = dt.FilterDataTable("Rate=1");
			if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
			{
				return "0";
			}
			return dataTable.Rows[0]["UnitsId"].ToString();
		}

		/// <summary>
		/// When the config enables unit matching, this hands off to the matching overload.
		/// Otherwise it returns the first IsDefaultUnit='1' row, or the base unit with rate 1 when
		/// the table is empty or has no default row.
		/// </summary>
		public PtypeUnitAdpterResult GetPtypeUnit(RaldalinConfig cfg, DataTable dtMUnit, string baseUnitId, returnedItemsResult orderDetail)
		{
			if (OrderImportUtil.isMatchUnit(cfg))
			{
				return GetPtypeUnit(dtMUnit, baseUnitId, orderDetail);
			}
			DataTable dataTable = dtMUnit;
			PtypeUnitAdpterResult ptypeUnitAdpterResult = new PtypeUnitAdpterResult
			{
				unit = "",
				unitId = baseUnitId,
				Rate = 1m,
				qty = orderDetail.returnedQty.ToDecimalIfNull(0m),
				baseUnitId = baseUnitId
			};
			if (dataTable == null || dataTable.Rows.Count == 0)
			{
				return ptypeUnitAdpterResult;
			}
			DataRow[] array = dataTable.Select(" IsDefaultUnit='1' ");
			if (array != null && array.Length != 0)
			{
				ptypeUnitAdpterResult.unit = array[0]["unit"].ToString();
				ptypeUnitAdpterResult.unitId = array[0]["UnitsId"].ToString();
				ptypeUnitAdpterResult.Rate = array[0]["Rate"].ToString().ToDecimalIfNull(0m);
				return ptypeUnitAdpterResult;
			}
			return ptypeUnitAdpterResult;
		}

		/// <summary>
		/// Tries four lookups in order and returns the first hit: name and rate both equal the
		/// item's returnedMaxUnit and returnedUnitRate, then name alone, then rate alone, then the
		/// default unit. The first three set isMatchedUnit. The default-unit fallback and the
		/// empty-table fallback leave it false. Each hit is re-checked against the item after
		/// Select.
		/// </summary>
		public PtypeUnitAdpterResult GetPtypeUnit(DataTable dtMUnit, string baseUnitId, returnedItemsResult orderDetail)
		{
			isMatchedUnit = false;
			string returnedMaxUnit = orderDetail.returnedMaxUnit;
			DataTable dataTable = dtMUnit;
			PtypeUnitAdpterResult ptypeUnitAdpterResult = new PtypeUnitAdpterResult
			{
				unit = "",
				unitId = baseUnitId,
				Rate = 1m,
				qty = orderDetail.returnedQty.ToDecimalIfNull(0m),
				baseUnitId = baseUnitId
			};
			if (dataTable == null || dataTable.Rows.Count == 0)
			{
				return ptypeUnitAdpterResult;
			}
			DataRow[] array = dataTable.Select(string.Format(" unit='{0}' and  Rate={1} ", returnedMaxUnit, orderDetail.returnedUnitRate.ToDecimalIfNull(0m)));
			if (array != null && array.Length != 0 && array[0]["Rate"].ToString().ToDecimalIfNull(0m) == orderDetail.returnedUnitRate.ToDecimalIfNull(0m) && array[0]["unit"].ToString() == orderDetail.returnedMaxUnit)
			{
				ptypeUnitAdpterResult.unit = array[0]["unit"].ToString();
				ptypeUnitAdpterResult.unitId = array[0]["UnitsId"].ToString();
				ptypeUnitAdpterResult.Rate = array[0]["Rate"].ToString().ToDecimalIfNull(0m);
				isMatchedUnit = true;
				return ptypeUnitAdpterResult;
			}
			array = dataTable.Select(" unit='" + returnedMaxUnit + "' ");
			if (array != null && array.Length != 0 && array[0]["unit"].ToString() == orderDetail.returnedMaxUnit)
			{
				ptypeUnitAdpterResult.unit = array[0]["unit"].ToString();
				ptypeUnitAdpterResult.unitId = array[0]["UnitsId"].ToString();
				ptypeUnitAdpterResult.Rate = array[0]["Rate"].ToString().ToDecimalIfNull(0m);
				isMatchedUnit = true;
				return ptypeUnitAdpterResult;
			}
			// Matching on rate alone can choose a unit whose name differs from the item's, as long
			// as it converts the same number of base units.
			array = dataTable.Select(string.Format("  Rate={0} ", orderDetail.returnedUnitRate.ToDecimalIfNull(0m)));
			if (array != null && array.Length != 0 && array[0]["Rate"].ToString().ToDecimalIfNull(0m) == orderDetail.returnedUnitRate.ToDecimalIfNull(0m))
			{
				ptypeUnitAdpterResult.unit = array[0]["unit"].ToString();
				ptypeUnitAdpterResult.unitId = array[0]["UnitsId"].ToString();
				ptypeUnitAdpterResult.Rate = array[0]["Rate"].ToString().ToDecimalIfNull(0m);
				isMatchedUnit = true;
				return ptypeUnitAdpterResult;
			}
			array = dataTable.Select(" IsDefaultUnit='1' ");
			if (array != null && array.Length != 0)
			{
				ptypeUnitAdpterResult.unit = array[0]["unit"].ToString();
				ptypeUnitAdpterResult.unitId = array[0]["UnitsId"].ToString();
				ptypeUnitAdpterResult.Rate = array[0]["Rate"].ToString().ToDecimalIfNull(0m);
				return ptypeUnitAdpterResult;
			}
			return ptypeUnitAdpterResult;
		}

		/// <summary>
		/// Adds tax on top of the discounted values. For example, disPrice 10, disMoney 100 and tax
		/// 13 give TaxedPrice 11.3, TaxedMoney 113 and TaxMoney 13. Larger-unit taxed prices are
		/// left unchanged. Returns at once when tax is 0.
		/// </summary>
		public void PositiveCalc()
		{
			if (tax == 0m)
			{
				return;
			}
			TaxedPrice = disPrice + disPrice * (tax / 100m);
			TaxedMoney = disMoney + disMoney * (tax / 100m);
			TaxMoney = disMoney * (tax / 100m);
		}

		/// <summary>
		/// Treats TaxedMoney as tax-inclusive and backs out the net amount. With tax 13 and
		/// TaxedMoney 113, disMoney becomes 100 and TaxMoney 13. With qty 10 and MQty 2, disPrice
		/// becomes 10 and MdisPrice 50. Price, MPrice and Money are then overwritten with these net
		/// values, while TaxedPrice keeps the price from before the split.
		/// </summary>
		public void CounterCalc()
		{
			if (tax == 0m)
			{
				return;
			}
			decimal num = tax / 100m;
			TaxedPrice = Price;
			disMoney = TaxedMoney / (1m + num);
			TaxMoney = TaxedMoney - disMoney;
			disPrice = disMoney / qty;
			MdisPrice = disMoney / MQty;
			Price = disPrice;
			MPrice = MdisPrice;
			Money = disMoney;
		}

		/// <summary>
		/// Returns an empty string unless IsOpenMatchMutiGoods is on. Otherwise it joins the
		/// non-blank props, skuNo and skuName in that order, each prefixed by a space and a Chinese
		/// label for spec, SKU number or SKU name.
		/// </summary>
		public string GetCommentStr(RaldalinConfig cfg, OrderDetailResult item)
		{
			if (!cfg.IsOpenMatchMutiGoods)
			{
				return "";
			}
			string text = "";
			if (!string.IsNullOrWhiteSpace(item.props))
			{
				text = text + " 规格：" + item.props;
			}
			if (!string.IsNullOrWhiteSpace(item.skuNo))
			{
				text = text + " sku编号：" + item.skuNo;
			}
			if (!string.IsNullOrWhiteSpace(item.skuName))
			{
				text = text + " sku名称：" + item.skuName;
			}
			return text;
		}
	}
}
