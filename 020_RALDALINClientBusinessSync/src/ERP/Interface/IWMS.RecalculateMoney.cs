using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.RENMETRA.ModelParam;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IWMS
    {
        /// <summary>
        /// 重新计算数量和金额: once a callback's lines are built, the amounts are set against the
        /// source bill's lines (sourceLines: skuNo, Unit, Qty, Total, DiscountTotal, TaxTotal,
        /// Tax_Total, UsedType). Where the non-gift lines of a product and unit add up to exactly the
        /// quantity of its source lines (of the given used type, any when 0), they get the source
        /// amounts back to the cent: the last of them takes what rounding left over. Gifts, part
        /// quantities and products not on the source bill keep the amounts they were built with.
        /// </summary>
        public static void RecalculateMoney<T>(List<T> details, DataTable sourceLines, int usedtype = 0) where T : RENMETRAParamBillDetailBase
        {
            if (details == null || details.Count == 0 || sourceLines == null || sourceLines.Rows.Count == 0)
                return;
            foreach (var group in details.Where(d => d.detailsign == 0).GroupBy(d => new { d.pusercode, d.nunit }))
            {
                List<DataRow> rows = sourceLines.Select()
                    .Where(r => r["skuNo"].ToString() == group.Key.pusercode && r["Unit"].ToInt32IfNull(0) == group.Key.nunit
                        && (usedtype <= 0 || r["UsedType"].ToInt32IfNull(0) == usedtype))
                    .ToList();
                if (rows.Count == 0 || group.Sum(d => d.qty) != rows.Sum(r => r["Qty"].ToDecimalIfNull(0)))
                    continue;
                List<T> lines = group.ToList();
                T last = lines[lines.Count - 1];
                List<T> others = lines.Take(lines.Count - 1).ToList();
                last.total = rows.Sum(r => r["Total"].ToDecimalIfNull(0)) - others.Sum(d => d.total);
                last.discounttotal = rows.Sum(r => r["DiscountTotal"].ToDecimalIfNull(0)) - others.Sum(d => d.discounttotal);
                last.taxtotal = rows.Sum(r => r["TaxTotal"].ToDecimalIfNull(0)) - others.Sum(d => d.taxtotal);
                last.tax_total = rows.Sum(r => r["Tax_Total"].ToDecimalIfNull(0)) - others.Sum(d => d.tax_total);
            }
        }
    }
}
