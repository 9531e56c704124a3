/*
 * Turns an order index result into an order total, a discount figure and an item count, and maps
 * ERP document type codes to EnumUpOrderType values and back. The constructor computes totalmoney,
 * fee and itemsQty once from the index. It applies the discount and freight rules only when the
 * matching OrderImportUtil settings on cfg allow them. The static methods all read the one shared
 * _EnumUpOderType dictionary. ProductA8Helper hands out one shared instance whose method builds an
 * empty unit-conversion DataTable schema.
 */
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8
{
    public class IxsaVanOrderIndexHelper
    {
        public IxsaVanOrderIndexHelper(RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index)
        {
            // fee starts as pmtFee plus couponFaceValue, each converted with ToDecimal(0), while
            // totalmoney starts as itemsFee and itemsQty as the item count. Example: pmtFee 5 and
            // couponFaceValue 10 give fee 15.
            var Discount = index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0);
            this.fee = Discount;
            this.totalmoney = index.itemsFee.ToDecimalIfNull();
            this.itemsQty = index.itemsQty.ToDecimalIfNull();
            // When discount calculation is on, the discount is taken out of the order total and
            // fee is reset to 0. Example: itemsFee 100 and fee 15 give totalmoney 85 and fee 0. A
            // total of zero or less leaves both values unchanged.
            if (OrderImportUtil.isCalculationDiscount(cfg)) //以下是订单金额和优惠金额的计算规则
            {               
                // This test sees the items fee before freight is added, because the freight step
                // runs after this block.
                if (totalmoney > 0)
                {
                    totalmoney -= fee;
                    fee = 0;
                }
            }
            //运费计算
            if (OrderImportUtil.isDlyFeePrec(cfg) &&
                index.dlyFee.ToDecimalIfNull() > 0)
            {
                // Freight is added to the total and counted as one extra item. Continuing the
                // example, dlyFee 8 gives totalmoney 93 and itemsQty one higher. Freight of zero
                // or less changes nothing.
                totalmoney += index.dlyFee.ToDecimalIfNull();
                itemsQty += 1;
            }
        }


        /// <summary>
        /// These are public settable properties, so callers can overwrite the constructor's
        /// results.
        /// </summary>
        public decimal totalmoney { set; get; }
        public decimal fee { set; get; }
        public decimal itemsQty { get; set; }

        //单据类型编号
        public readonly static Dictionary<string, EnumUpOrderType> _EnumUpOderType = new Dictionary<string, EnumUpOrderType>()
        {
            {"301", EnumUpOrderType.盘亏单 },
            {"34", EnumUpOrderType.其他零售单 },
            {"6", EnumUpOrderType.零售单 },
            {"161", EnumUpOrderType.采购订单 },
            {"126", EnumUpOrderType.采购单 },
            {"144", EnumUpOrderType.采购退货单 },
            {"146", EnumUpOrderType.采购发票退货单 },
            {"71", EnumUpOrderType.采购发票单 },
            {"88", EnumUpOrderType.调拨入库单 },
            {"300", EnumUpOrderType.盘盈单 },
            {"11", EnumUpOrderType.报溢单 },
            {"45", EnumUpOrderType.零售报溢单 },
            {"160", EnumUpOrderType.零售订单 },
            {"139", EnumUpOrderType.零售退货单 },
            {"140", EnumUpOrderType.其他零售退货单 },
            {"142", EnumUpOrderType.零售订单退货单 },
            {"313", EnumUpOrderType.盘点单 },
            {"12",  EnumUpOrderType.其他出库单},
            {"46",  EnumUpOrderType.零售其他出库单},
            {"87", EnumUpOrderType.采购入库单},
            {"72", EnumUpOrderType.进货发票单 },
            {"17", EnumUpOrderType.其他收入单 },
            {"21", EnumUpOrderType.其他收入单 },
            {"201", EnumUpOrderType.其他零售出库单 },
            {"202", EnumUpOrderType.其他零售入库单 },
            {"14", EnumUpOrderType.其他入库单 },
            {"9", EnumUpOrderType.报损单 },
            {"16", EnumUpOrderType.其他支出单 },
            {"187", EnumUpOrderType.销售发票单 },
            {"188",  EnumUpOrderType.销售发票退货单},
            {"16001",  EnumUpOrderType.销售出库单},
            {"16002",  EnumUpOrderType.销售退货单},
            {"306",  //不一定是调价单子
                EnumUpOrderType.成本调整单 },

        };
        /// <summary>
        /// 订单类型枚举
        /// </summary>
        public static string UpOrderCode(string orderCode)
        {
            // A known code returns the enum member's integer value as text, and an unknown code is
            // returned unchanged, so callers get a string either way. A null code makes
            // ContainsKey throw.
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                return ((int)_EnumUpOderType[orderCode]).ToString();
            }
            else
            {
                return orderCode;
            }
        }

        /// <summary>
        /// 订单类型枚举
        /// </summary>
        public static string UpOrderName(string orderCode)
        {
            // Same lookup as UpOrderCode, but a known code yields the member description from
            // EnumHelper instead of its number.
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                return
                    EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOderType[orderCode]);
            }
            else
            {
                return orderCode;
            }
        }

        /// <summary>
        /// 获取单据类型编号
        /// </summary>
        /// <returns></returns>
        public static string GetErpVchType(EnumUpOrderType enumUp)
        {
            // Reverse lookup by linear scan, returning the key of the first entry whose value
            // matches. Keys "17" and "21" share one enum member, so only one of them can be
            // returned for it.
            foreach (var item in _EnumUpOderType)
            {
                if (item.Value == enumUp)
                {
                    return item.Key;
                }
            }
            // An enum member with no mapped code yields an empty string rather than null.
            return string.Empty;
        }
    }

    public class ProductA8Helper
    {
        /// <summary>
        /// Created on first access and reused for every later call.
        /// </summary>
        public static ProductA8Helper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProductA8Helper();
                }
                return _instance;
            }
        }

        static ProductA8Helper _instance;

        /// <summary>
        /// 创建计量单位关系表结构
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetType_UnitConvertSet()
        {
            // Each call returns a new table that has only the column schema and no rows. The
            // method is virtual, so a subclass can supply different columns.
            DataTable table = new DataTable
            {
                Columns =
                {
                    {"UnitsId", typeof (int)},
                    {"oldunitsid", typeof (int)},
                    {"RateType", typeof(int)},
                    {"Rate", typeof(decimal)},
                    {"IsDefaultUnit", typeof (int)},
                    {"EntryCode", typeof(string) },
                    {"IsUse", typeof(int) },
                    {"PreBuyPrice1", typeof(decimal) },
                    {"PreBuyPrice2", typeof(decimal) },
                    {"PreBuyPrice3", typeof(decimal) },
                    {"PreBuyPrice4", typeof(decimal) },
                    {"PreBuyPrice5", typeof(decimal) },
                    {"PreSalePrice1", typeof(decimal) },
                    {"PreSalePrice2", typeof(decimal) },
                    {"PreSalePrice3", typeof(decimal) },
                    {"PreSalePrice4", typeof(decimal) },
                    {"PreSalePrice5", typeof(decimal) },
                    {"PreSalePrice6", typeof(decimal) },
                    {"PreSalePrice7", typeof(decimal) },
                    {"PreSalePrice8", typeof(decimal) },
                    {"PreSalePrice9", typeof(decimal) },
                    {"PreSalePrice10", typeof(decimal)},
                    {"RetailPrice",typeof(decimal) },
                    {"TopSalePrice",typeof(decimal) },
                    {"LowSalePrice",typeof(decimal) },
                    {"TopBuyPrice",typeof(decimal) }
                }
            };
            return table;
        }
    }
}
