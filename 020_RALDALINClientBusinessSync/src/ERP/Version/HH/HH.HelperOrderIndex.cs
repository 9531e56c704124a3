/*
 * Works out an order's discount and payable totals from an order index result, maps partner
 * document-type codes to EnumUpOrderType values and back, and computes a collection due date for a
 * business partner. The constructor reads config switches through OrderImportUtil to decide
 * whether the discount is taken off the item total and whether a positive delivery fee is added to
 * it. UpOrderCode, UpOrderName and GetErpVchType all read the one static _EnumUpOderType
 * dictionary. GetGatheringDate looks up the partner's row in btype and applies either a day offset
 * or a fixed day of the month to a base date.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.MethodResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    /// <summary>
    /// 惠聚订单--
    /// </summary>
    public class HHOrderIndexHelper
    {
        public HHOrderIndexHelper(RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index)
        {
            // Missing pmtFee or couponFaceValue counts as zero, so pmtFee 5 with couponFaceValue 3
            // gives fee 8.
            fee = index.pmtFee.ToDecimalIfNull(decimal.Zero) + index.couponFaceValue.ToDecimalIfNull(decimal.Zero);
            total = index.itemsFee.ToDecimalIfNull(decimal.Zero);

            // The discount is subtracted only when this switch is on; for example, itemsFee 100
            // with fee 8 gives total 92, and otherwise total stays 100.
            if (OrderImportUtil.isCalculationDiscount(cfg))
            {
                //京东是 订单付款= 明细金额总计 - 店铺优惠  
                total -= fee;
            }

            if (OrderImportUtil.isDlyFeePrec(cfg))
            {
                // Only a positive delivery fee is added, so a zero or negative dlyFee leaves total
                // as it was.
                if (index.dlyFee.ToDecimalIfNull(decimal.Zero) > new Decimal(0))
                {
                    total += index.dlyFee.ToDecimalIfNull(decimal.Zero);
                }
            }
        }

        /// <summary>
        /// 优惠合计
        /// </summary>
        public decimal fee { get; set; }

        /// <summary>
        /// 合计
        /// </summary>
        public decimal total { get; set; }

        /// <summary>
        /// 合作伙伴的字典
        /// </summary>
        public readonly static Dictionary<string, EnumUpOrderType> _EnumUpOderType = new Dictionary<string, EnumUpOrderType>
        {
            {"7",EnumUpOrderType.零售退货单   },{"34",EnumUpOrderType.开单  },
            {"6",EnumUpOrderType.零售单},   {"143",EnumUpOrderType.运费单},
            {"8",EnumUpOrderType.销售退货单},{"11", EnumUpOrderType.销售单},
            {"45", EnumUpOrderType.组合单},{"142", EnumUpOrderType.换货单},
            {"17",EnumUpOrderType.直接入库单 },{"21",EnumUpOrderType.直接入库单 },
            {"126", EnumUpOrderType.采购入库单 },{"139", EnumUpOrderType.采购退出单 },
            {"14",EnumUpOrderType.盘点单 },{"9",EnumUpOrderType.零售退货凭单 },
            {"16", EnumUpOrderType.其他入库单 },{"300", EnumUpOrderType.调拨单 },
            {"14201", EnumUpOrderType.盘盈单 },{"14202", EnumUpOrderType.盘亏单 },
            {"152", EnumUpOrderType.借入单 },{"153", EnumUpOrderType.归还借入单 },
            {"154", EnumUpOrderType.归还出借单 },{"102", EnumUpOrderType.费用单 },
            {"71", EnumUpOrderType.订金退款单 },{"72", EnumUpOrderType.订金余额退款单 },
            {"87", EnumUpOrderType.发货单签收单 },{"88", EnumUpOrderType.退货单签收单 },
        };

        /// <summary>
        ///  B2B零售单合作伙伴的单据类型代码转换
        /// </summary>
        public static string UpOrderCode(string orderCode)
        {
            // A code found in the dictionary comes back as its enum member's integer value in text
            // form. Any other code is returned unchanged, so callers get the input back rather
            // than an error.
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                return ((int)HHOrderIndexHelper._EnumUpOderType[orderCode]).ToString();
            }
            return orderCode;
        }

        /// <summary>
        /// B2B零售单合作伙伴的单据类型代码转换
        /// </summary>
        public static string UpOrderName(string orderCode)
        {
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                // Mapped codes return the enum member's description from EnumHelper; unmapped
                // codes return the input code itself.
                return EnumHelper.GetMemberDescription<EnumUpOrderType>(HHOrderIndexHelper._EnumUpOderType[orderCode]);
            }
            return orderCode;
        }

        /// <summary>
        /// 获取ERP根据合作伙伴类型找
        /// </summary>
        /// <param name="enumUp"></param>
        /// <returns></returns>
        public static string GetErpVchType(EnumUpOrderType enumUp)
        {
            // Both "17" and "21" map to 直接入库单, so for that value this reverse lookup returns
            // whichever of those keys the enumeration reaches first.
            foreach (var item in _EnumUpOderType)
            {
                if (item.Value == enumUp)
                {
                    return item.Key;
                }
            }
            // An empty string means no code in the dictionary maps to the given enum value.
            return string.Empty;
        }

        public static string GetGatheringDate(IDataBase db, string btypeId, string date)
        {
            // Today's date is the fallback whenever no partner row is found or no rule applies,
            // not the passed-in date.
            string res = DateTime.Now.ToString("yyyy-MM-dd");
            // The parameter has to be added before GetDataTable runs so that @btypeId is bound in
            // the query.
            db.AddInParam("btypeId", btypeId);
            string strsql = "select top 1 SKQX,skqxType,skqxMonthDay from btype where btypeId=@btypeId";
            DataTable dt = db.GetDataTable(strsql);

            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return res;
            }

            DataRow row = dt.Rows[0];
            Int32 skqx = row["SKQX"].ToInt32IfNull(0);
            Int32 skqxType = row["skqxType"].ToInt32IfNull(0);
            Int32 skqxMonthDay = row["skqxMonthDay"].ToInt32IfNull(0);
            // An empty or unparsable date falls back to the current time as the base date.
            DateTime dateTime = date.ToDateTimeIfNull(DateTime.Now);

            // Type 0 is a day offset, so skqx 30 gives the base date plus 30 days. Type 1 sets the
            // day of the month within the base date's own month.
            if (skqxType == 0 && skqx > 0)
            {
                res = dateTime.AddDays(skqx).ToString("yyyy-MM-dd");
            }
            else if (skqxType == 1 && skqxMonthDay > 0)
            {
                // Days 1 to 28 exist in every month, so only larger values are clamped;
                // skqxMonthDay 31 in a 30-day month becomes 30.
                if (skqxMonthDay > 28)
                {
                    var lastDay = new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month)).Day;
                    if (skqxMonthDay > lastDay)
                    {
                        skqxMonthDay = lastDay;
                    }
                }
                res = new DateTime(dateTime.Year, dateTime.Month, skqxMonthDay).ToString("yyyy-MM-dd");
            }

            // Any other combination, such as an unknown type or a zero count, keeps today's date.
            return res;
        }
    }
}
