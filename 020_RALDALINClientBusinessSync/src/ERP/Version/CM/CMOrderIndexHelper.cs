/*
 * Works out the amounts for posting an online order as an ERP bill, and provides static helpers
 * for voucher-type mapping, serial-number binding and due-date calculation. The constructor
 * computes total and fee from an OrderIndexResult, and BillTotal is total minus fee. It also loads
 * a difatype row from the shop's database, and in discount-calculation mode it folds the discounts
 * into total and clears that row's Memo. The database-backed GetSerialNo consumes the caller's
 * serialNo list and may set goodsBatch.productIsUpdate. GetGatheringDate derives a due date from
 * the btype row's RDate and SettleMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    public class CMOrderIndexHelper
    {
        /// <summary>
        /// Order matters: fee must be set before the discount branch, because the non-wave path
        /// subtracts it from total.
        /// </summary>
        public CMOrderIndexHelper(RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index)
        {
            // Null amounts count as 0; for example, pmtFee 5 and couponFaceValue 3 give fee 8.
            fee = index.pmtFee.ToDecimalIfNull(0) + index.couponFaceValue.ToDecimalIfNull(0);

            total = index.itemsFee.ToDecimalIfNull(0);

            // This runs one or two queries against the shop's database on every construction.
            difatype = GetDifatype(cfg.shopID);

            #region 抹零
            if (OrderImportUtil.isCalculationDiscount(cfg) )
            {
                var calculationDiscount = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CalculationDiscount.ToString());
                // If the setting's value can't be parsed, it falls back to 销售. Only 根据优惠金额 moves
                // discounts into total and zeroes fee, so that BillTotal equals total: itemsFee
                // 100 with fee 8 gives total 92, fee 0, BillTotal 92.
                if (calculationDiscount != null && calculationDiscount.KeyValue.ToEnum(CalculationDiscountType.销售) == CalculationDiscountType.根据优惠金额)
                {
                    total = index.itemsFee.ToDecimalIfNull(0);
                    if (index.IsWaveOrder)
                    {
                        // Wave orders subtract per-item discounts weighted by quantity; for
                        // example, two lines with pmtFee 1, couponFaceValue 0.5 and qty 2 remove
                        // 6.
                        total -= index.orderItems.Sum(i => (i.pmtFee.ToDecimalIfNull(0) + i.couponFaceValue.ToDecimalIfNull(0)) * i.qty.ToDecimalIfNull(0));
                    }
                    else
                    {
                        total -= fee;
                    }
                    fee = 0;


                }

                if (difatype == null)
                {
                    difatype = new CMdifatype();
                }
                // This mutates the object returned by GetDifatype, which may be a row read from
                // the database, so callers see an empty Memo whenever discount calculation is on.
                difatype.Memo = "";
            }
            #endregion

            // The delivery fee is added only when the setting is on and the fee is positive;
            // itemsFee 100, fee 8 and dlyFee 10 give BillTotal 102 - 8 = 94.
            if (OrderImportUtil.isDlyFeePrec(cfg) && index.dlyFee.ToDecimalIfNull(0) > 0)
            {
                total += index.dlyFee.ToDecimalIfNull(0);
            }
        }

        /// <summary>
        /// Tries the row whose Memo is '销售抹零' first, then any row with the same Vchtype, and
        /// otherwise builds an unsaved object with that Memo, so the result is never null.
        /// </summary>
        private CMdifatype GetDifatype(int shopId)
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            string sql = "select top 1 * from difatype where Vchtype=11 and Memo='销售抹零'";
            var dt = db.GetDataTable(sql).ToEntity<CMdifatype>();
            if (dt != null)
            { return dt; }

            sql = "select top 1 * from difatype where Vchtype=11";
            dt = db.GetDataTable(sql).ToEntity<CMdifatype>();
            if (dt != null)
            { return dt; }

            return new CMdifatype { Memo = "销售抹零" };
        }

        public decimal total
        {
            get; set;
        }

        public decimal fee { get; set; }

        public decimal BillTotal
        {
            get
            {
                return total - fee;
            }
        }

        public CMdifatype difatype
        {
            get;
            set;
        }

        /// <summary>
        /// 赤道单据类型与erp单据类型对照（erp单据，赤道单据）
        /// </summary>
        public static readonly Dictionary<string, EnumUpOrderType> _EnumUpOderType = new Dictionary<string, EnumUpOrderType>()
        {
            { "150", EnumUpOrderType.销售单},
            { "34", EnumUpOrderType.零售单},
            { "6", EnumUpOrderType.销售出库单},
            { "25", EnumUpOrderType.餐饮销售单},
            { "151", EnumUpOrderType.销售退货单},
            { "11", EnumUpOrderType.零售退货单},
            { "45", EnumUpOrderType.餐饮退菜单},
            { "26", EnumUpOrderType.零售退货单},
            { "30", EnumUpOrderType.餐饮退菜单},
            { "17", EnumUpOrderType.采购入库单},
            { "21", EnumUpOrderType.采购入库单},
            { "140", EnumUpOrderType.采购退货单},
            { "141", EnumUpOrderType.其他出库单},
            { "14", EnumUpOrderType.调拨单},
            { "9", EnumUpOrderType.盘点单},
            { "16", EnumUpOrderType.其他入库单},//（库管盘点）
            { "300", EnumUpOrderType.报价单}
        };

        /// <summary>
        /// 上传单据类型对应erp单据编号
        /// </summary>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        public static string UpOrderCode(string orderCode)
        {
            // Unmapped codes are returned unchanged, so callers get either a mapped number or
            // their own input.
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                // The result is the integer value of the mapped enum member, not the ERP key.
                return ((int)_EnumUpOderType[orderCode]).ToString();
            }
            return orderCode;
        }
        /// <summary>
        /// 上传单据类型对应erp单据类型
        /// </summary>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        public static string UpOrderName(string orderCode)
        {
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                // The result is the member's description text, which is looked up through
                // EnumHelper.
                return EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOderType[orderCode]);
            }
            return orderCode;
        }
        /// <summary>
        /// 获取erp单据类型
        /// </summary>
        /// <param name="enumUp"></param>
        /// <returns></returns>
        public static string GetErpVchType(EnumUpOrderType enumUp)
        {
            // Several keys share one value (零售退货单, 餐饮退菜单, 采购入库单), so this returns whichever
            // matching key the enumeration reaches first. It returns an empty string when nothing
            // matches.
            foreach (var item in _EnumUpOderType)
            {
                if (item.Value == enumUp)
                {
                    return item.Key;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 绑定条码 RENMETRA  数量为1直接绑定
        /// </summary>
        /// <param name="qty"></param>
        /// <param name="serialNo"></param>
        /// <returns></returns>
        public static List<ParamSerialNo> GetSerialNo(decimal qty, List<string> serialNo)
        {
            // qty is only tested for zero; every serial becomes one entry with sn and comment
            // equal, whatever the quantity.
            if (serialNo == null || serialNo.Count == 0 || qty == 0)
            {
                return null;
            }
            var list = new List<ParamSerialNo>();
            foreach (var item in serialNo)
            {
                list.Add(new ParamSerialNo { sn = item, comment = item });
            }
            return list;
        }

        /// <summary>
        /// 条码处理(账本不存在的序列号更新到ERP)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchtype"></param>
        /// <param name="serialNo"></param>
        /// <param name="goodsBatch"></param>
        /// <returns></returns>
        public static List<ParamSerialNo> GetSerialNo(IDataBase db, int vchtype, List<string> serialNo, GoodsBatchQuery goodsBatch)
        {
            if (serialNo == null || serialNo.Count == 0)
            {
                return null;
            }
            // A non-positive batch quantity yields null even when serials are given.
            if (goodsBatch.qty <= 0)
            {
                return null;
            }
            var list = new List<ParamSerialNo>();
            foreach (var item in serialNo)
            {
                list.Add(new ParamSerialNo { sn = item, comment = item });
            }

            // When vchtype is 0, the plain list is returned without querying, and the caller's
            // list is left untouched.
            if (vchtype == 0)
            {
                //无仓库过账
                return list;
            }

            //Jxc.AAAA_账本可用的条码新
            db.AddInParam("nMode", 0);
            // Parameters accumulate on db and are consumed by the following GetDataTableByProc
            // call, so they must all be added before it.
            db.AddInParam("Vchtype", vchtype);
            db.AddInParam("Vchcode", 0);
            db.AddInParam("DlyOrder", 0);
            db.AddInParam("PtypeId", goodsBatch.ptypeId);
            db.AddInParam("KtypeId", goodsBatch.ktypeId);
            db.AddInParam("Custom01", "");
            db.AddInParam("Custom02", "");
            db.AddInParam("Custom03", "");
            db.AddInParam("Custom04", goodsBatch.OutFactoryDate);
            db.AddInParam("BlockNo", goodsBatch.JobNumber);
            db.AddInParam("ProDate", goodsBatch.UsefulEndDate);
            db.AddInParam("Position", "");//储位？
            db.AddInParam("SourceVchtype", 0);
            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceDlyOrder", 0);
            db.AddInParam("Draft", 1);
            db.AddInParam("SerialNoXml", "<Root></Root>");
            db.AddInParam("operatorid", "00000");

            // An empty or null result keeps the plain list built above and leaves serialNo
            // unconsumed.
            var dt = db.GetDataTableByProc("P_Jxc_LoadBillSerialNo");
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }
            // From here on, the list is rebuilt and the caller's serialNo is emptied from the
            // front, one item per unit of quantity.
            list = new List<ParamSerialNo>();
            // The loop runs once per unit, truncating a fractional qty; each pass consumes the
            // head of serialNo, and the loop ends early once serialNo is used up.
            for (int i = 0; i < (int)goodsBatch.qty && serialNo.Count > 0; i++)
            {
                // Once every returned row has been used up, the remaining serials are passed
                // through as given and the batch is flagged for update.
                if (dt == null || dt.Rows.Count == 0)
                {
                    list.Add(new ParamSerialNo { sn = serialNo[0], comment = serialNo[0] });
                    goodsBatch.productIsUpdate = true;
                    serialNo.RemoveAt(0);
                    continue;
                }
                // Single quotes are doubled so the serial can sit inside a DataTable.Select string
                // literal.
                var dr = dt.Select("SN='" + serialNo[0].Replace("'", "''") + "'").FirstOrDefault();
                if (dr != null)
                {
                    list.Add(new ParamSerialNo { sn = serialNo[0], comment = serialNo[0] });
                }
                else
                {
                    // If the requested serial isn't among the returned rows, another available row
                    // is substituted. For example, serialNo [A], rows [B, C] and qty 1 give the
                    // list [B]; B is removed and A is consumed.
                    dr = dt.Select("SN<>'" + serialNo[0].Replace("'", "''") + "'").FirstOrDefault();
                    if (dr != null)
                    {
                        list.Add(new ParamSerialNo { sn = dr["SN"].ToString(), comment = dr["SN"].ToString() });
                    }
                }
                if (dr != null)
                {
                    // Removing the used row keeps the same serial from being assigned to two
                    // units.
                    dt.Rows.Remove(dr);
                }
                else
                {
                    // This is reached only when neither filter matched any remaining row; the
                    // given serial is kept and the batch is flagged.
                    list.Add(new ParamSerialNo { sn = serialNo[0], comment = serialNo[0] });
                    goodsBatch.productIsUpdate = true;
                    //更新
                }
                serialNo.RemoveAt(0);
            }
            return list;
        }

        /// <summary>
        /// 获取收款日期 RDate收取方式1按天、2按几号/月底、3按月
        /// </summary>
        /// <param name="db"></param>
        /// <param name="btypeId"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string GetGatheringDate(IDataBase db, string btypeId, string date)
        {
            // An empty string is returned when the btype row is missing, RDate is 0 or less, or
            // SettleMode is not 1, 2 or 3.
            var result = "";
            db.AddInParam("btypeId", btypeId);
            string cmdText = @"select top 1 RDate,SettleMode
                                from btype where typeId=@btypeId";
            var bt = db.GetDataTable(cmdText);
            if (bt == null || bt.Rows == null || bt.Rows.Count == 0) { return result; }

            var r = bt.Rows[0];
            int RDate = r["RDate"].ToInt32IfNull(0);
            int SettleMode = r["SettleMode"].ToInt32IfNull(0);

            // If the date string can't be converted, the current time is used instead.
            DateTime _date = date.ToDateTimeIfNull(DateTime.Now);

            if (RDate > 0)
            {
                switch (SettleMode)
                {
                    case 1:
                        // Mode 1 adds RDate days; for example, RDate 30 puts the due date 30 days
                        // after the given date.
                        result = _date.AddDays(RDate).ToString("yyyy-MM-dd");
                        break;
                    case 2:
                        // Mode 2 treats RDate as a day within the same month, clamped to the
                        // month's length: RDate 31 in a 30-day month becomes the 30th, and values
                        // of 28 or less are used as they are.
                        if (RDate > 28)
                        {
                            var days_month = new DateTime(_date.Year, _date.Month, DateTime.DaysInMonth(_date.Year, _date.Month)).Day;
                            if (RDate > days_month)
                            {
                                RDate = days_month;
                            }
                        }
                        result = new DateTime(_date.Year, _date.Month, RDate).ToString("yyyy-MM-dd");
                        break;
                    case 3:
                        // Mode 3 adds RDate whole months, and the day is adjusted by AddMonths
                        // when the target month is shorter.
                        result = _date.AddMonths(RDate).ToString("yyyy-MM-dd");
                        break;
                    default:

                        break;
                }
            }
            return result;
        }
    }
}
