/*
 * Prepares the header amounts for importing an online order into the ERP, and provides static
 * lookups between ERP voucher type codes and EnumUpOrderType. The constructor derives total and
 * fee from the order's item, promotion, coupon and delivery fees, and picks a difatype row from
 * the shop's database. BillTotal is total minus fee. The static helpers translate voucher codes to
 * and from the API enum, build serial number parameters, and compute a payment due date from a
 * customer's settlement terms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    public class GMOrderIndexHelper
    {
        /// <summary>
        /// ERP和API单据类型对应表
        /// </summary>
        public static readonly Dictionary<string, EnumUpOrderType> _EnumUpOderType = new Dictionary<string, EnumUpOrderType>()
        {
            {"150", EnumUpOrderType.RETAIL},
            {"34", EnumUpOrderType.PURCHASE},
            {"6", EnumUpOrderType.PURCHASERETURN},
            {"151", EnumUpOrderType.RETAILRETURN},
            {"11", EnumUpOrderType.SALE},
            {"45", EnumUpOrderType.SALERETURN},
            {"17", EnumUpOrderType.ALLOCATE},
            {"21", EnumUpOrderType.ALLOCATE},
            {"140", EnumUpOrderType.ALLOCATEIN},
            {"141", EnumUpOrderType.ALLOCATEOUT},
            {"14", EnumUpOrderType.INVENTORYLOSS},
            {"9", EnumUpOrderType.INVENTORYPROFIT},
            {"16", EnumUpOrderType.PICKUPGOODS},
            {"300", EnumUpOrderType.ASSEMBLE},
            {"172", EnumUpOrderType.OTHERIN1},
            {"173", EnumUpOrderType.OTHEROUT1},
            {"174", EnumUpOrderType.ASSEMBLE1},
            {"210000", EnumUpOrderType.OTHERIN1},
            {"210001", EnumUpOrderType.OTHEROUT1},
            {"160001", EnumUpOrderType.ASSEMBLE1}
            ,{"181",EnumUpOrderType.FIXTHSSTART}
            ,{"184",EnumUpOrderType.FIXSTHEND}
        };

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        public GMOrderIndexHelper(RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index)
        {
            // fee starts as the order-level promotion plus coupon value, and total as the items
            // fee; for example, itemsFee 100, pmtFee 8 and couponFaceValue 2 give total 100, fee
            // 10 and BillTotal 90.
            this.fee = index.pmtFee.ToDecimalIfNull(decimal.Zero) + index.couponFaceValue.ToDecimalIfNull(decimal.Zero);
            this.total = index.itemsFee.ToDecimalIfNull(decimal.Zero);

            // Each construction opens the shop's database through DataBaseHelper for this lookup.
            difatype = GetDifatype(cfg.shopID);
            if (OrderImportUtil.isCalculationDiscount(cfg))
            {
                var info = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsCalculationDiscountType.ToString());
                // In this mode the discount is taken off total and fee is reset to zero; in the
                // example above total becomes 90 and fee 0, so BillTotal is still 90. A wave order
                // instead subtracts each item's (pmtFee + couponFaceValue) * qty, so two units
                // each carrying 3 discount remove 6.
                if (info != null && info.KeyValue.ToEnum(CalculationDiscountType.未知) == CalculationDiscountType.旧单黑五抹零)
                {
                    this.total = index.itemsFee.ToDecimalIfNull(decimal.Zero);
                    if (index.IsWaveOrder)
                    {
                        total = total - index.orderItems.Sum(i => (i.pmtFee.ToDecimalIfNull(decimal.Zero) + i.couponFaceValue.ToDecimalIfNull(decimal.Zero)) * i.qty.ToDecimalIfNull(decimal.Zero));
                    }
                    else
                    {
                        total -= fee;

                    }
                    fee = decimal.Zero;
                }

                // With discount calculation enabled, Memo is cleared on whichever row was found,
                // or on a new empty object.
                if (this.difatype == null)
                {
                    this.difatype = new GMdifatype();
                }
                this.difatype.Memo = "";

            }

            // 基础设置 - 通用模式下处理运费 运费会被加到优惠中
            if (OrderImportUtil.isDlyFeePrec(cfg) && index.dlyFee.ToDecimalIfNull(Decimal.Zero) > 0)
            {
                // The delivery fee raises total, and with it BillTotal, for example 90 + 5 = 95;
                // fee is left unchanged.
                this.total = this.total + index.dlyFee.ToDecimalIfNull(Decimal.Zero);
            }
        }

        GMdifatype GetDifatype(int shopId)
        {
            // Prefers the voucher type 11 row whose Memo is 销售抹零, then any voucher type 11 row,
            // and otherwise returns a new object with only Memo set, so the result is never null.
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            string sql = "select top 1 * from difatype where Vchtype=11 and Memo='销售抹零'";
            GMdifatype result = db.GetDataTable(sql).ToEntity<GMdifatype>();
            if (result != null)
            {
                return result;
            }
            sql = "select top 1 * from difatype where Vchtype=11";
            result = db.GetDataTable(sql).ToEntity<GMdifatype>();
            if (result != null)
            {
                return result;
            }
            return new GMdifatype() { Memo = "销售抹零" };
        }
        /// <summary>
        /// 总额
        /// </summary>
        public decimal total { get; set; }
        /// <summary>
        /// 折扣金额
        /// </summary>
        public decimal fee { get; set; }
        /// <summary>
        /// 主单金额
        /// </summary>
        public decimal BillTotal
        {
            get
            {
                return this.total - this.fee;
            }
        }

        /// <summary>
        /// 抹零
        /// </summary>
        public GMdifatype difatype { get; set; }

        #region 用于搜索的帮助方法
        /// <summary>
        /// 转换成对开方单据的类型
        /// </summary>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        public static string UpOrderCode(string orderCode)
        {
            // Known codes become the enum's integer value as text, and unknown codes pass through
            // unchanged.
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                return ((int)_EnumUpOderType[orderCode]).ToString();
            }
            return orderCode;
        }

        /// <summary>
        /// 转换成对方单据的名称
        /// </summary>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        public static string UpOrderName(string orderCode)
        {
            // An unknown code returns the code itself rather than a name.
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                return EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOderType[orderCode]);
            }
            return orderCode;
        }

        /// <summary>
        /// 根据API的单据类型获取对应ERP单据类型
        /// </summary>
        /// <param name="enumUp"></param>
        /// <returns></returns>
        public static string GetErpVchType(EnumUpOrderType enumUp)
        {
            // Because several codes share one enum value, this returns the first matching key that
            // enumeration reaches; if none matches it returns an empty string.
            foreach (KeyValuePair<string, EnumUpOrderType> pair in _EnumUpOderType)
            {
                if (pair.Value == enumUp)
                {
                    return pair.Key;
                }
            }
            return string.Empty;
        }
        #endregion


        /// <summary>
        /// 获取序列号
        /// </summary>
        /// <param name="qty">数量</param>
        /// <param name="serialNo">序列号</param>
        /// <returns></returns>
        public static List<ParamSerialNo> GetSerialNo(decimal qty, List<string> serialNo)
        {
            // Returns null when there are no serials or the quantity is not positive. Otherwise it
            // makes one entry per serial, with the serial also used as the comment, whatever qty
            // is; qty 2 with three serials gives three entries.
            if (serialNo == null || serialNo.Count == 0)
            {
                return null;
            }
            if (qty <= 0)
            {
                return null;
            }
            List<ParamSerialNo> param1 = new List<ParamSerialNo>();
            foreach (string sn in serialNo)
            {
                param1.Add(new ParamSerialNo()
                {
                    sn = sn,
                    comment = sn
                });
            }

            return param1;
        }

        public static string GetGatheringDate(IDataBase db, string btypeId, string date)
        {
            string result = "";
            db.AddInParam("btypeId", btypeId);
            string sql = @"select top 1 RDate,SettleMode
                                from btype where typeId=@btypeId";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return result;
            }
            DataRow row = dt.Rows[0];
            int rDate = row["RDate"].ToInt32IfNull(0);
            int settleMode = row["SettleMode"].ToInt32IfNull(0);
            // A missing or unparsable date falls back to the current time.
            DateTime time = date.ToDateTimeIfNull(DateTime.Now);
            // A RDate of zero or less, an unknown SettleMode, or a missing customer row all give
            // an empty string.
            if (rDate > 0)
            {
                if (settleMode == 1)//按固定天数加账期天数
                {
                    // Mode 1 adds RDate days to the order date; for example, 30 gives the date 30
                    // days later.
                    result = time.AddDays(rDate).ToString("yyyy-MM-dd");
                }
                else if (settleMode == 2)//按月+账期天数或账期指点日
                {
                    // Mode 2 picks that day of the order's own month; values over 28 are capped at
                    // the month's length, so 31 in a 30-day month becomes 30.
                    if (rDate > 28)
                    {
                        var day = new DateTime(time.Year, time.Month, DateTime.DaysInMonth(time.Year, time.Month)).Day;
                        if (rDate > day)
                            rDate = day;
                    }
                    result = new DateTime(time.Year, time.Month, rDate).ToString("yyyy-MM-dd");
                }
                else if (settleMode == 3) //按固定月数加账期月数
                {
                    // Mode 3 adds RDate whole months to the order date.
                    result = time.AddMonths(rDate).ToString("yyyy-MM-dd");
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Mirrors the columns of the difatype row that GetDifatype reads.
    /// </summary>
    public class GMdifatype
    {
        public int Rec
        {
            get;
            set;
        }

        public int VchType
        {
            get; set;
        }
        public string Memo
        {
            get; set;
        }
        public string Atype
        {
            get; set;
        }
        public string DefaultTag
        {
            get; set;
        }
        public string FeeTypeID
        {
            get; set;
        }
        public int UpdateTag
        {
            get; set;
        }
    }
}
