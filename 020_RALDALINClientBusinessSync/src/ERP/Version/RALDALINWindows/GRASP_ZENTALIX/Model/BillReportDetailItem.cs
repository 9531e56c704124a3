/*
 * One row of a stock-ledger spreadsheet, with text properties tagged by Description labels and
 * three computed values that ExtractOrder reads. BillDateString normalises the date cell, while
 * TradeMoney and Qty pick the in or out money and quantity columns according to the bill type.
 */
using RALDALIN.Client.Infrastructure.Extension;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX.Model
{
    public class BillReportDetailItem
    {
        [System.ComponentModel.Description("单据编号")]
        public string BillCode { get; set; }

        [System.ComponentModel.Description("日期")]
        public string BillDate { get; set; }
        /// <summary>
        /// Parses BillDate exactly as day, abbreviated month name and four-digit year under zh-CN
        /// culture, then formats it with ToDateStr; a cell that does not match, including null,
        /// yields today's date instead of an error.
        /// </summary>
        public string BillDateString
        {
            get
            {
                if (DateTime.TryParseExact(BillDate, "dd-MMM-yyyy", System.Globalization.CultureInfo.GetCultureInfo("zh-CN"), System.Globalization.DateTimeStyles.None, out var date) == false)
                {
                    return DateTime.Now.ToDateStr();
                }
                return date.ToDateStr();
            }
        }

        [System.ComponentModel.Description("单据类型")]
        public string BillType { get; set; }

        [System.ComponentModel.Description("单位名称")]
        public string ErpUserName { get; set; }

        [System.ComponentModel.Description("商品编号")]
        public string ProductCode { get; set; }

        [System.ComponentModel.Description("商品名称")]
        public string ProductName { get; set; }

        [System.ComponentModel.Description("单位")]
        public string UnitName { get; set; }

        [System.ComponentModel.Description("入库数量")]
        public string InQty { get; set; }

        [System.ComponentModel.Description("出库数量")]
        public string OutQty { get; set; }

        [System.ComponentModel.Description("入库金额")]
        public string InMoney { get; set; }

        [System.ComponentModel.Description("出库金额")]
        public string OutMoney { get; set; }

        [System.ComponentModel.Description("仓库名称")]
        public string warehouseName { get; set; }

        /// <summary>
        /// Purchase, other inbound and sales return bills read InMoney; other outbound, retail,
        /// sales and purchase return bills read OutMoney; any other type gives 0.
        /// </summary>
        public decimal TradeMoney
        {
            get
            {
                switch (BillType)
                {
                    case ("进货单"):
                    case ("其它入库单"):
                    case ("销售退货"):
                        return InMoney.ToDecimalIfNull(0);
                    case ("其它出库单"):
                    case ("零售单"):
                    case ("销售单"):
                    case ("进货退货"):
                        return OutMoney.ToDecimalIfNull(0);
                }
                return 0;
            }
        }

        /// <summary>
        /// Same split as TradeMoney but over InQty and OutQty, so money and quantity always come
        /// from the same side for a given bill type.
        /// </summary>
        public decimal Qty
        {
            get
            {
                switch (BillType)
                {
                    case "进货单":
                    case "其它入库单":
                    case "销售退货":
                        return InQty.ToDecimalIfNull(0);
                    case "其它出库单":
                    case "零售单":
                    case "销售单":
                    case "进货退货":
                        return OutQty.ToDecimalIfNull(0);
                }
                return 0;
            }
        }
    }
}
