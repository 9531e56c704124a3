/*
 * Converts one purchase line from the order feed into ERP booking fields: the unit, base and
 * larger-unit quantities, prices and amounts. The constructor filters the product's unit table and
 * extra-unit table by the ERP product id, then asks GetPtypeUnit which unit to book in. It then
 * fills the price fields from the line. GetPtypeUnit switches on the config between a default-unit
 * lookup and a unit-name match. Only the name-matching overload sets isMatchedUnit, and the
 * constructor reads that flag right afterwards to decide which side of the prices comes straight
 * from the line. At the end, the discount and taxed fields are overwritten with the line's own
 * discount figures.
 */
using System.Data;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
	public class IxsaVanBuyTaxHelper
	{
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

		/// <summary>
		/// baseUnitId is the caller's ERP base unit. It becomes the booked unit, with rate 1,
		/// whenever no unit row is chosen.
		/// </summary>
		public IxsaVanBuyTaxHelper(buyItemResult item, PtypeQuery ptypeInfo, PtypeInfo erpPtype, RaldalinConfig cfg, string baseUnitId)
		{
			string text = erpPtype.PtypeID;
			DataTable dtMUnit = ptypeInfo.ptypeUnits.FilterDataTable("ptypeid='" + text + "'");
			DataTable dataTable = ptypeInfo.Ext2.FilterDataTable("ptypeid='" + text + "'");
			// Must run before the isMatchedUnit check below. Only the match-unit overload sets
			// that flag; otherwise it keeps its default false and the base-price branch runs.
			PtypeUnitAdpterResult ptypeUnit = GetPtypeUnit(cfg, dtMUnit, baseUnitId, item);
			if (dataTable != null && dataTable.Rows.Count > 0)
			{
				ptypeUnit.nUnitId = dataTable.Rows[0]["UnitsId"].ToString();
				ptypeUnit.nUnitRate = dataTable.Rows[0]["Rate"].ToString().ToDecimalIfNull(0m);
			}
			this.baseUnitId = ptypeUnit.baseUnitId;
			MUnitID = ptypeUnit.unitId;
			unitRate = ptypeUnit.Rate;
			// Tax is copied from the line only when both the ERP product and the line carry a
			// positive rate; otherwise it stays 0.
			if (erpPtype != null && erpPtype.tax > 0m && item.tax.ToDecimalIfNull(0m) > 0m)
			{
				tax = item.tax.ToDecimalIfNull(0m);
			}
			qty = item.qty.ToDecimalIfNull(0m);
			if (isMatchedUnit)
			{
				// Matched unit: the line's larger-unit price and quantity are taken as given and
				// the base values are derived from the rate. For example, maxPrice 24 with rate 12
				// gives Price 2, and maxQty 3 gives qty 36.
				MPrice = item.maxPrice.ToDecimalIfNull(0m);
				MdisPrice = MPrice;
				MTaxedPrice = MPrice;
				Price = MPrice / unitRate;
				disPrice = Price;
				TaxedPrice = Price;
				Money = item.total.ToDecimalIfNull(0m);
				disMoney = Money;
				TaxedMoney = Money;
				MQty = item.maxQty.ToDecimalIfNull(0m);
				qty = MQty * unitRate;
			}
			else
			{
				// Unmatched: the base price and quantity come from the line and the larger-unit
				// values are derived. For example, price 2, qty 36 and rate 12 give MQty 3 and
				// MPrice 24.
				Price = item.price.ToDecimalIfNull(0m);
				disPrice = Price;
				TaxedPrice = disPrice;
				MQty = item.qty.ToDecimalIfNull(0m) / unitRate;
				MPrice = Price * unitRate;
				MdisPrice = MPrice;
				MTaxedPrice = MPrice;
				Money = item.total.ToDecimalIfNull(0m);
				disMoney = item.total.ToDecimalIfNull(0m);
			}
			// These lines replace the discount values set in either branch with the line's own
			// discount fields. MdisPrice is the discounted total spread over the larger-unit
			// quantity, e.g. 60 / 3 = 20.
			disCount = item.discount.ToDecimalIfNull(0m);
			disMoney = item.discountTotal.ToDecimalIfNull(0m);
			disPrice = item.discountPrice.ToDecimalIfNull(0m);
			MdisPrice = disMoney / MQty;
			remark = item.remark;
			// The taxed figures are set equal to the discounted ones; no tax amount is added here.
			TaxedPrice = disPrice;
			MTaxedPrice = MdisPrice;
			TaxedMoney = disMoney;
		}

		/// <summary>
		/// When the config enables unit matching, this hands off to the name-matching overload.
		/// Otherwise it returns the first row flagged IsDefaultUnit='1', or the base unit with rate
		/// 1 when the table is empty or has no default row. In every case the result's qty is the
		/// line's base quantity.
		/// </summary>
		public PtypeUnitAdpterResult GetPtypeUnit(RaldalinConfig cfg, DataTable dtMUnit, string baseUnitId, buyItemResult orderDetail)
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
				qty = orderDetail.qty.ToDecimalIfNull(0m),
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
		/// Resets isMatchedUnit and sets it true only when a row's unit name equals the line's
		/// skuUnit. The string comparison after Select re-checks the name with an exact match.
		/// Otherwise it falls back to the default unit, then to the base unit with rate 1, and the
		/// flag stays false.
		/// </summary>
		public PtypeUnitAdpterResult GetPtypeUnit(DataTable dtMUnit, string baseUnitId, buyItemResult orderDetail)
		{
			isMatchedUnit = false;
			string skuUnit = orderDetail.skuUnit;
			DataTable dataTable = dtMUnit;
			PtypeUnitAdpterResult ptypeUnitAdpterResult = new PtypeUnitAdpterResult
			{
				unit = "",
				unitId = baseUnitId,
				Rate = 1m,
				qty = orderDetail.qty.ToDecimalIfNull(0m),
				baseUnitId = baseUnitId
			};
			if (dataTable == null || dataTable.Rows.Count == 0)
			{
				return ptypeUnitAdpterResult;
			}
			DataRow[] array = dataTable.Select(" unit='" + skuUnit + "' ");
			if (array != null && array.Length != 0 && array[0]["unit"].ToString() == orderDetail.skuUnit)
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
	}
}
