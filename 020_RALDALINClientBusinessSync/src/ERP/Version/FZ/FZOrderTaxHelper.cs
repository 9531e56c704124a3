/*
 * Builds a line's amounts for a return callback. It reads stored totals from one row and unit
 * prices and rates from another, and recomputes the totals when the requested quantity differs
 * from the stored one. The number of decimal places used for rounding comes from SysData settings,
 * cached per shop for 30 × 60 and defaulting to 6 for prices and 2 for totals. GetBackTaxHelper
 * uses the database constructor, because the parameterless one leaves DitDefFomat null.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ
{
    public class FZOrderTaxHelper
    {
        public decimal Qty { get; set; }

        public decimal CostTotal { get; set; }

        public decimal Total { get; set; }

        public decimal TaxTotal { get; set; }

        public decimal Tax_Total { get; set; }

        public decimal BargainTotal { get; set; }

        public decimal Convert { get; set; }

        public decimal DiscountTotal { get; set; }

        public decimal SaleMoney { get; set; }

        public decimal JoinCostTotal { get; set; }

        public decimal Tax { get; set; }

        public decimal Discount { get; set; }

        public decimal Price { get; set; }

        public decimal DiscountPrice { get; set; }

        public decimal TaxPrice { get; set; }

        public decimal CostPrice { get; set; }

        public decimal JoinCostPrice { get; set; }

        public bool isQtyUpdate { get; set; } = false;

        public FZOrderTaxHelper()
        {
        }

        public Dictionary<string, int> DitDefFomat { get; set; }

        public FZOrderTaxHelper(IDataBase db, int shopId)
        {
            // A cached non-empty dictionary for this shop skips the database query entirely.
            DitDefFomat = CacheManager.GetCache<Dictionary<string, int>>("DitDefFomat_"+ shopId);
            if (DitDefFomat == null || DitDefFomat.Count == 0)
            {
                // When SysData has no matching rows, the method returns before the cache is set,
                // so these defaults are used but the query runs again on the next construction.
                DitDefFomat = new Dictionary<string, int>() { { "DitPrice", 6 }, { "DitTotal", 2 } };
                DataTable dt = db.GetDataTable("select * from SysData where SubName in ('DecimalPrice','DecimalTotal')");
                if (dt == null || dt.Rows.Count == 0) return;
                DataRow row = dt.Select("SubName='DecimalPrice'")?.FirstOrDefault();
                if (row != null)
                {
                    // Remove followed by Add replaces the default entry with the stored setting.
                    DitDefFomat.Remove("DitPrice");
                    DitDefFomat.Add("DitPrice", row["SubValue"].ToInt32IfNull(0));
                }

                row = dt.Select("SubName='DecimalTotal'")?.FirstOrDefault();
                if (row != null)
                {
                    DitDefFomat.Remove("DitTotal");
                    DitDefFomat.Add("DitTotal", row["SubValue"].ToInt32IfNull(0));
                }
                CacheManager.SetCache<Dictionary<string, int>>("DitDefFomat_" + shopId, DitDefFomat, 30 * 60);
            }
        }

        /// <summary>
        /// Returns totals from rowSku and per-unit values from rowBakDly, rescaled to param.qty
        /// when that quantity differs from the stored Qty.
        /// </summary>
        public static FZOrderTaxHelper GetBackTaxHelper(IDataBase db, int shopId, ParamCallBackDetail param, DataRow rowBakDly, DataRow rowSku)
        {
            FZOrderTaxHelper fZOrderTaxHelper = new FZOrderTaxHelper(db, shopId);
            fZOrderTaxHelper.Qty = rowSku["Qty"].ToDecimalIfNull(0);
            fZOrderTaxHelper.CostTotal = rowSku["CostTotal"].ToDecimalIfNull(0);
            fZOrderTaxHelper.Total = rowSku["Total"].ToDecimalIfNull(0);
            fZOrderTaxHelper.TaxTotal = rowSku["TaxTotal"].ToDecimalIfNull(0);
            fZOrderTaxHelper.Tax_Total = rowSku["Tax_Total"].ToDecimalIfNull(0);
            fZOrderTaxHelper.BargainTotal = rowSku["BargainTotal"].ToDecimalIfNull(0);
            fZOrderTaxHelper.Convert = rowSku["Convert"].ToDecimalIfNull(0);
            fZOrderTaxHelper.DiscountTotal = rowSku["DiscountTotal"].ToDecimalIfNull(0);
            fZOrderTaxHelper.SaleMoney = rowSku["SaleMoney"].ToDecimalIfNull(0);
            fZOrderTaxHelper.JoinCostTotal = rowSku["JoinCostTotal"].ToDecimalIfNull(0);
            fZOrderTaxHelper.Price = rowBakDly["Price"].ToDecimalIfNull(0);
            fZOrderTaxHelper.Discount = rowBakDly["Discount"].ToDecimalIfNull(0);
            fZOrderTaxHelper.DiscountPrice = rowBakDly["DiscountPrice"].ToDecimalIfNull(0);
            fZOrderTaxHelper.Tax = rowBakDly["Tax"].ToDecimalIfNull(0);
            fZOrderTaxHelper.TaxPrice = rowBakDly["TaxPrice"].ToDecimalIfNull(0);
            fZOrderTaxHelper.JoinCostPrice = rowBakDly["JoinCostPrice"].ToDecimalIfNull();
            // The recalculation runs only when the quantity changed and Price is nonzero.
            // Otherwise every value is returned as read from the rows.
            if (fZOrderTaxHelper.Qty!=param.qty.ToDecimalIfNull() && fZOrderTaxHelper.Price != 0)
            {
                int ditPrice = fZOrderTaxHelper.DitDefFomat["DitPrice"];
                int ditTotal = fZOrderTaxHelper.DitDefFomat["DitTotal"];
                if (fZOrderTaxHelper.Convert > 0)
                {
                    // isQtyUpdate is set only when Convert is positive. It stays false for a zero
                    // or negative Convert, even though the totals are still recalculated.
                    fZOrderTaxHelper.isQtyUpdate = true;
                }
                // For example, qty 3, Price 10, Discount 90, Convert 0 and Tax 10 give Total 30,
                // DiscountTotal 27, BargainTotal 27, Tax_Total 29.70 and TaxTotal 2.70, each kept
                // to ditTotal places.
                fZOrderTaxHelper.Total = (param.qty.ToDecimalIfNull() * fZOrderTaxHelper.Price).ToKeepDecimalPlaces(ditTotal);
                fZOrderTaxHelper.DiscountTotal = (fZOrderTaxHelper.Total* (fZOrderTaxHelper.Discount/100)).ToKeepDecimalPlaces(ditTotal);
                // BargainTotal is not rounded again here. Convert is subtracted from the
                // already-rounded DiscountTotal.
                fZOrderTaxHelper.BargainTotal = fZOrderTaxHelper.DiscountTotal- fZOrderTaxHelper.Convert;
                fZOrderTaxHelper.Tax_Total = (fZOrderTaxHelper.BargainTotal * (fZOrderTaxHelper.Tax==0? 1: (fZOrderTaxHelper.Tax / 100m + 1))).ToKeepDecimalPlaces(ditTotal);
                fZOrderTaxHelper.SaleMoney = fZOrderTaxHelper.Tax_Total;
                fZOrderTaxHelper.TaxTotal = fZOrderTaxHelper.Tax_Total- fZOrderTaxHelper.BargainTotal;
                // A nonzero cost is scaled by the ratio of the new quantity to the stored Qty,
                // while a zero cost stays zero.
                fZOrderTaxHelper.CostTotal = fZOrderTaxHelper.CostTotal == 0?0: (fZOrderTaxHelper.CostTotal / fZOrderTaxHelper.Qty * param.qty.ToDecimalIfNull()).ToKeepDecimalPlaces(ditTotal);
                // JoinCostTotal is zeroed whenever CostTotal is zero. Otherwise it is
                // JoinCostPrice times the new quantity rather than a scaled stored value.
                fZOrderTaxHelper.JoinCostTotal= fZOrderTaxHelper.CostTotal == 0 ? 0 : (fZOrderTaxHelper.JoinCostPrice * param.qty.ToDecimalIfNull()).ToKeepDecimalPlaces(ditTotal);
                // Qty is overwritten last because the CostTotal line above still divides by the
                // stored quantity.
                fZOrderTaxHelper.Qty = param.qty.ToDecimalIfNull();
            }
            return fZOrderTaxHelper;
        }
    }
}
