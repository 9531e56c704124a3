/*
 * Represents an order bill header whose Details list holds FxERPS3OrderDetail rows. VipId always
 * returns -1 and AlertDay always returns 9999; neither has a setter, so both values are fixed.
 * SkipVirtualStock starts true through a backing field, while SkipCostPrice starts false. Unlike
 * FxERPS3BuyIndex and FxERPS3SaleBackIndex, it does not inherit FxERPS3IndexBast.
 */
using System;
using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    public class FxERPS3OrderIndex
    {
        public string BillCode { get; set; }
        public string EID { get; set; }
        //单据内码
        public int BillNumberId { get; set; }
        public bool IsIni { get; set; }
        //单据类型
        public int BillType { get; set; }
        //供应商
        public int SID { get; set; }
        public string SFullName { get; set; }
        //出库仓库
        public string KOutID { get; set; }
        public string KOutFullName { get; set; }
        //日期
        public String BillDate { get; set; }
        public string EFullName { get; set; }
        public int Maker { get; set; }
        public string MakerName { get; set; }
        public string DID { get; set; }
        public string DFullName { get; set; }
        public string Comment { get; set; }
        public string Explain { get; set; }
        public int CheckIndex { get; set; }
        /// <summary>
        /// Draft is a bool with no initializer, so a new order starts with Draft false.
        /// FxERPS3SaleBackIndex initialises it to true.
        /// </summary>
        public bool Draft { get; set; }
        public string BID { get; set; }
        public string BFullName { get; set; }
        public string DealBID { get; set; }
        public string DealBName { get; set; }
        public string AID { get; set; }
        public int CID { get; set; }
        public string CFullName { get; set; }

        /// <summary>
        /// TotalInMoney and NTotalInMoney are nullable decimals, so an unset value stays null
        /// rather than reading 0.
        /// </summary>
        public decimal? TotalInMoney { get; set; }
        public decimal? NTotalInMoney { get; set; }
        public string IniCompleteTotal { get; set; }
        public string IniNCompleteTotal { get; set; }
        /// <summary>
        /// TotalMoney, NTotalMoney, DiscountMoney, NDiscountMoney, TaxMoney and NTaxMoney are
        /// strings here, although they are decimal in FxERPS3BuyIndex.
        /// </summary>
        public string TotalMoney { get; set; }
        public string NTotalMoney { get; set; }
        public decimal PreferenceMoney { get; set; }
        public decimal NPreferenceMoney { get; set; }
        public decimal Tax { get; set; }
        public decimal Discount { get; set; }
        public decimal Rate { get; set; }
        public string TotalQty { get; set; }
        public bool IfMulAccount { get; set; }
        public string MultAType { get; set; }
        /// <summary>
        /// VipId has only a getter that returns -1, so every instance reports the same value.
        /// </summary>
        public int VipId { get { return -1; } }
        public string DiscountMoney { get; set; }
        public string NDiscountMoney { get; set; }
        public decimal ServiceDiscountMoney { get; set; }
        public decimal NServiceDiscountMoney { get; set; }
        public string TaxMoney { get; set; }
        public string NTaxMoney { get; set; }
        public bool CostSale { get; set; }
        /// <summary>
        /// AlertDay has only a getter and always yields 9999. FxERPS3SaleBackIndex makes it a
        /// settable int instead.
        /// </summary>
        public int AlertDay { get { return 9999; } }
        public int PrePriceNum { get; set; }
        /// <summary>
        /// Details has no initializer and is null until a list is assigned.
        /// </summary>
        public List<FxERPS3OrderDetail> Details { get; set; }

        /// <summary>
        /// The backing field makes SkipVirtualStock true on every new instance unless a caller sets
        /// it false.
        /// </summary>
        private bool _SkipVirtualStock = true;
        public bool SkipVirtualStock
        {
            get
            {
                return _SkipVirtualStock;
            }
            set
            {
                _SkipVirtualStock = value;//跳过虚拟库存检查
            }
        }
        /// <summary>
        /// ndeposit is a string with no default and starts null.
        /// </summary>
        public string ndeposit { get; set; }//微信定金
        public bool SkipCostPrice { get; set; }//跳过成本价格检查

    }
}
