/*
 * Sale receipt input: a bill with a loosely typed detail list, plus three detail classes that
 * differ mainly by the usedtype each presets. Because detail is List<object>, instances of any of
 * the three, or other objects, can be mixed in one list. The defaults are 1, 3 and 2 respectively,
 * and callers can overwrite them.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamSaleReceiptAdd : RENMETRAParamBillBase
    {
        /// <summary>
        /// 系统参数 销售收款单是否对整单操作
        /// </summary>
        public int isprearap { get; set; }
        /// <summary>
        /// Typed as object, so nothing here stops an entry of the wrong type.
        /// </summary>
        public List<object> detail { get; set; }
    }
    public class ParamSaleReceiptAddDetail1
    {
        /// <summary>
        /// Preset to 1 at construction; the matching defaults are 3 and 2 in the other two detail
        /// classes.
        /// </summary>
        public int usedtype { get; set; } = 1;
        public string ausercode { get; set; }
        public string afullname { get; set; }
        public decimal total { get; set; }
        public decimal discounttotal { get; set; }
        public decimal tax_total { get; set; }
        public string comment { get; set; }
    }
    public class ParamSaleReceiptAddDetail2
    {
        public int usedtype { get; set; } = 3;
        public string sourcevchcode { get; set; }
        public string sourcevchtype { get; set; }
        public int sourcedlyorder { get; set; }
        /// <summary>
        /// Stored as an int, unlike the string source fields above it.
        /// </summary>
        public int sourcetimestamp { get; set; }
        public decimal total { get; set; }
    }
    public class ParamSaleReceiptAddDetail3
    {
        public int usedtype { get; set; } = 2;
        public decimal total { get; set; }
    }
}
