/*
 * Spreads a positive freight amount over a bill's detail lines, held either as ErpBakdly objects
 * or as DataTable rows, and records each line's share along with its freight-inclusive total and
 * unit price. The mode comes from the FreightApportionment entry in the platform extension
 * settings. Mode 1 weights by AssQty across every line; modes 2 and 3 weight by discounttotal or
 * Tax_total across only lines with PStutas 0; any other number behaves like 1. Both overloads
 * round every share except the last, which takes the remainder so the shares add up to the freight
 * amount. The static methods work only on their arguments, not on the instance properties.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    public class HHOrderDetailHelper
    {
        /// <summary>
        /// 数量
        /// </summary>
        public decimal qty { get; set; }

        /// <summary>
        /// 赠品数量
        /// </summary>
        /// <value></value>
        public decimal MQty { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        /// <value></value>
        public decimal tax { get; set; }
        /// <summary>
        /// 无税单价
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        /// <value></value>
        public string unitId { get; set; }
        /// <summary>
        /// 单位换算
        /// </summary>
        /// <value></value>
        public decimal unitRate { get; set; }
        /// <summary>
        /// 赠品单价
        /// </summary>
        /// <value></value>
        public decimal MPrice { get; set; }
        /// <summary>
        /// 无税小计
        /// </summary>
        /// <value></value>
        public decimal Money { get; set; }
        /// <summary>
        /// 赠品金额 为正 为负
        /// </summary>
        /// <value></value>
        public decimal MMoney { get; set; }
        /// <summary>
        /// 折后金额
        /// </summary>
        /// <value></value>
        public decimal disMoney { get; set; }
        /// <summary>
        /// 赠品折后金额
        /// </summary>
        /// <value></value>
        public decimal MdisMoney { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        /// <value></value>
        public decimal disCount { get; set; }
        /// <summary>
        /// 折扣额：折扣=（折扣额/无税金额）。
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        public decimal disAmount { get; set; }
        /// <summary>
        /// 折后单价
        /// </summary>
        /// <value></value>
        public decimal disPrice { get; set; }
        /// <summary>
        /// 赠品折后单价 为负
        /// </summary>
        /// <value></value>
        public decimal MdisPrice { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        /// <value></value>
        public decimal TaxMoney { get; set; }
        /// <summary>
        /// 含税单价
        /// </summary>
        /// <value></value>
        public decimal TaxedPrice { get; set; }
        /// <summary>
        /// 含税赠品单价 可用原来的
        /// </summary>
        /// <value></value>
        public decimal MTaxedPrice { get; set; }
        /// <summary>
        /// 含税金额
        /// </summary>
        /// <value></value>
        public decimal TaxedMoney { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal RetailPrice { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string UBarCode { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        /// <value></value>
        public string comment { get; set; }
        /// <summary>
        /// 是否匹配到单位
        /// </summary>
        /// <value></value>
        public bool MatchedUnit { get; set; }
        /// <summary>
        /// 订单状态:有赠品给1或者折扣额给1
        /// </summary>
        public int nPstatus { get; set; }
        public bool IsUpdate { get; set; }

        /// <summary>
        /// Works in place on the list and returns nothing; lines the mode excludes keep their
        /// existing FeeTotal, InTotal and InPrice.
        /// </summary>
        public static void GetFreightPrice(decimal feeTotals, List<RaldalinExtConfig> raldalinExts, List<ErpBakdly> erpBakdlyList)
        {
            // Zero or negative freight leaves every line untouched, including any FeeTotal already
            // present.
            if (feeTotals <= 0)
            {
                return;
            }
            #region 物流分摊比例
            // Mode 1 applies unless a non-empty FreightApportionment setting is found.
            int freightTypeSet = 1;
            RaldalinExtConfig freightSetting = raldalinExts.Find(x => x.KeyWord == EnumIdentification.FreightApportionment.ToString());
            bool isPStutas = false;
            //仅当查询到物流分摊平台配置才会覆盖默认方式
            if (freightSetting != null && !freightSetting.KeyValue.IsNullOrEmpty())
            {
                // ToInt32IfNull is given 1 as its fallback; a number outside 1 to 3 reaches the
                // default branch, which repeats mode 1.
                freightTypeSet = freightSetting.KeyValue.ToInt32IfNull(1);
            }

            decimal totals = 0;
            switch (freightTypeSet)
            {
                case 1://1-按数量分摊
                    totals = erpBakdlyList.Sum(p => p.AssQty.ToDecimalIfNull());
                    // isPStutas true means every line is both weighted and visited, whatever its
                    // PStutas.
                    isPStutas = true;
                    break;
                case 2://2-按折后金额分摊
                    // Amount modes leave isPStutas false, so only PStutas 0 lines are summed here
                    // and later given freight.
                    totals = erpBakdlyList.Where(p => p.PStutas == 0).Sum(p => p.discounttotal.ToDecimalIfNull());
                    break;
                case 3://3-按含税金额分摊
                    totals = erpBakdlyList.Where(p => p.PStutas == 0).Sum(p => p.Tax_total.ToDecimalIfNull());
                    break;
                default:
                    totals = erpBakdlyList.Sum(p => p.AssQty.ToDecimalIfNull());
                    isPStutas = true;
                    break;
            }
            #endregion

            //默认全部分配物流价格，如果存在赠品则分配到订单状态0的赠品行（如果配置了按数量分摊，则分配到所有行）
            int lineId = 1;
            int lineCount = erpBakdlyList.Count;
            if (!isPStutas)
            {
                // The weight total above sums the same lines that are visited here.
                lineCount = erpBakdlyList.Where(p => p.PStutas == 0).Count();
            }

            decimal FeeTotal = 0;
            // A zero weight total, for example every AssQty being 0, returns before any line
            // changes and before the division below.
            if (totals == 0)
            {
                return;
            }
            // Freight per unit of weight. Example: feeTotals 10 over AssQty 2, 3 and 5 gives
            // totals 10 and freightPrice 1, so the lines get 2, 3 and then the remainder 10 - 5 =
            // 5.
            decimal freightPrice = feeTotals / totals;
            foreach (var info in erpBakdlyList.Where(p => isPStutas || p.PStutas == 0).ToList())
            {
                // Reset first so that, when freightPrice is not positive (a negative weight
                // total), the line ends with no freight but still gets InTotal and InPrice.
                info.FeeTotal = 0;
                if (freightPrice > 0)
                {
                    // lineCount equals the number of visited lines, so only the last one takes
                    // this branch.
                    if (lineId == lineCount)
                    {
                        // feeTotals minus the rounded shares already given, which absorbs the
                        // rounding so the shares sum exactly to feeTotals.
                        info.FeeTotal = feeTotals - FeeTotal;
                    }
                    else
                    {
                        // Each non-last share is the line's weight times freightPrice, rounded by
                        // ToKeepDecimalPlaces.
                        switch (freightTypeSet)
                        {
                            case 1://1-按数量分摊
                                info.FeeTotal = (info.AssQty * freightPrice).ToKeepDecimalPlaces();
                                break;
                            case 2://2-按折后金额分摊
                                info.FeeTotal = (info.discounttotal * freightPrice).ToKeepDecimalPlaces();
                                break;
                            case 3://3-按含税金额分摊
                                info.FeeTotal = (info.Tax_total * freightPrice).ToKeepDecimalPlaces();
                                break;
                            default:
                                info.FeeTotal = (info.AssQty * freightPrice).ToKeepDecimalPlaces();
                                break;
                        }
                        // Only the rounded non-last shares are accumulated, and that sum is what
                        // the last line's remainder subtracts.
                        FeeTotal += info.FeeTotal;
                    }
                }
                info.InTotal = info.discounttotal + info.FeeTotal;
                // Divides by AssQty, so a visited line with AssQty 0 makes the decimal division
                // throw.
                info.InPrice = info.InTotal / info.AssQty;
                lineId++;
            }

        }
        /// <summary>
        /// 获取物流部分
        /// </summary>
        /// <param name="feeTotals">物流价</param>
        /// <param name="raldalinExts">平台配置</param>
        public static void GetFreightPrice(decimal feeTotals, List<RaldalinExtConfig> raldalinExts, DataTable dataTable)
        {
            // Same allocation as the list overload, but it reads and writes the AssQty,
            // discounttotal, Tax_total, PStutas, FeeTotal, InTotal and InPrice columns, which must
            // all exist. Zero or negative freight returns without touching any row.
            if (feeTotals <= 0)
            {
                return;
            }
            #region 物流分摊比例
            int freightTypeSet = 1;
            RaldalinExtConfig freightSetting = raldalinExts.Find(x => x.KeyWord == EnumIdentification.FreightApportionment.ToString());
            bool isPStutas = false;
            //仅当查询到物流分摊平台配置才会覆盖默认方式
            if (freightSetting != null && !freightSetting.KeyValue.IsNullOrEmpty())
            {
                freightTypeSet = freightSetting.KeyValue.ToInt32IfNull(1);
            }
            decimal totals = 0;
            switch (freightTypeSet)
            {
                case 1://1-按数量分摊
                    // The weight totals count the same rows that the loop below visits.
                    totals = dataTable.Compute("Sum(AssQty)", "").ToDecimalIfNull();
                    isPStutas = true;
                    break;
                case 2://2-按折后金额分摊
                    // Compute sums the column only over rows matching the PStutas=0 filter;
                    // quantity mode passes an empty filter to sum every row.
                    totals = dataTable.Compute("Sum(discounttotal)", "PStutas=0").ToDecimalIfNull();
                    break;
                case 3://3-按含税金额分摊
                    totals = dataTable.Compute("Sum(Tax_total)", "PStutas=0").ToDecimalIfNull();
                    break;
                default:
                    totals = dataTable.Compute("Sum(AssQty)", "").ToDecimalIfNull();
                    isPStutas = true;
                    break;
            }
            #endregion
            //默认全部分配物流价格，如果存在赠品则分配到订单状态0的赠品行（如果配置了按数量分摊，则分配到所有行）
            int lineId = 1;
            // Matches the rows the loop selects: all rows in quantity mode, PStutas=0 rows
            // otherwise.
            int lineCount = dataTable.Rows.Count;
            if (!isPStutas)
            {
                lineCount = dataTable.Select("PStutas=0").Count();
            }
            decimal sumFeeTotal = 0;
            decimal AssQty = 0;
            decimal discounttotal = 0;
            decimal Tax_total = 0;
            // Declared outside the loop and reassigned on each row when freightPrice is positive;
            // otherwise it stays 0 for every row.
            decimal FeeTotal = 0;
            if (totals == 0)
            {
                return;
            }
            decimal freightPrice = feeTotals / totals;
            // Select with an empty filter returns every row, so one loop serves both the all-rows
            // case and the PStutas=0 case.
            foreach (DataRow dr in dataTable.Select(isPStutas ? "" : "PStutas=0"))
            {
                dr["FeeTotal"] = 0;
                AssQty = dr["AssQty"].ToDecimalIfNull();
                discounttotal = dr["discounttotal"].ToDecimalIfNull();
                Tax_total = dr["Tax_total"].ToDecimalIfNull();
                if (freightPrice > 0)
                {
                    if (lineId == lineCount)
                    {
                        // The last selected row takes the remainder, as in the list overload.
                        FeeTotal = feeTotals - sumFeeTotal;
                    }
                    else
                    {
                        switch (freightTypeSet)
                        {
                            case 1://1-按数量分摊
                                FeeTotal = (AssQty * freightPrice).ToKeepDecimalPlaces();
                                break;
                            case 2://2-按折后金额分摊
                                FeeTotal = (discounttotal * freightPrice).ToKeepDecimalPlaces();
                                break;
                            case 3://3-按含税金额分摊
                                FeeTotal = (Tax_total * freightPrice).ToKeepDecimalPlaces();
                                break;
                            default:
                                FeeTotal = (AssQty * freightPrice).ToKeepDecimalPlaces();
                                break;
                        }
                        sumFeeTotal += FeeTotal;
                    }
                }
                // InTotal is this row's discounttotal plus its share. InPrice then reads it back
                // and divides by AssQty, which must be non-zero.
                dr["InTotal"] = discounttotal + FeeTotal;
                dr["InPrice"] = (dr["InTotal"].ToDecimalIfNull() / AssQty);
                // Written after the zero placeholder set at the start of the iteration.
                dr["FeeTotal"] = FeeTotal;
                lineId++;
            }
        }
    }
}
