/*
 * Defines the body that AddOrder posts: credentials, one order header and its goods lines. Every
 * value, including dates, quantities and prices, is typed as a string, so callers must format
 * numbers and dates themselves.
 */
using RALDALIN.SDK.AlneRix.Model;
using System.Collections.Generic;

namespace RALDALIN.SDK.AlneRix.Param
{
    public class ParamAddOrder
    {
        /// <summary>
        /// AddOrder replaces username and token before sending.
        /// </summary>
        public string username { get; set; }
        public string token { get; set; }
        public BillInfo bill { get; set; }
        public List<GoodsItem> goodsjson { get; set; }
    }

    public class BillInfo
    {
        public string businessdate { get; set; }
        public string customerid { get; set; }
        public string salesdept { get; set; }
        public string salesuser { get; set; }
        public string storageid { get; set; }
        public string sourceid { get; set; }
        public string remark { get; set; }
    }
    public class GoodsItem
    {
        public string goodsid { get; set; }
        public string unitnum { get; set; }
        public string taxprice { get; set; }
        public string deliverytype { get; set; }
        public string remark { get; set; }

    }
}
