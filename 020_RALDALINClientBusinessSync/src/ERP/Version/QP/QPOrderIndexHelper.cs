/*
 * Derives an order's header totals for the QP import from its index record. The fee is promotion
 * plus coupon value, and totalmoney and itemsQty come from the item fields. Two config switches
 * may fold the fee into the total and count shipping as one extra item. GetTax reads a shared tax
 * rate from the Userconfig table.
 */
using System;

using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP
{
     public class QPOrderIndexHelper
    {
        public QPOrderIndexHelper()
        {

        }
        public QPOrderIndexHelper(RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index) {
            var _fee = index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0);
            this.fee = _fee;
            this.totalmoney = index.itemsFee.ToDecimalIfNull();
            this.itemsQty = index.itemsQty.ToDecimalIfNull();
            //计算折扣，挪到这里计算
            if (OrderImportUtil.isCalculationDiscount(cfg))
            {
                // A worked example with both switches on: itemsFee 100, pmtFee 5, couponFaceValue
                // 10 and dlyFee 8 give fee 15. That becomes totalmoney 85 with fee 0, then
                // totalmoney 93 with itemsQty raised by 1. A total of zero or less keeps the fee
                // separate.
                if (this.totalmoney > 0)
                {
                    this.totalmoney = this.totalmoney - this.fee;
                    this.fee = 0;
                }
            }
            //加上运费
        
            if (OrderImportUtil.isDlyFeePrec(cfg)) {
                if (index.dlyFee.ToDecimalIfNull() > 0)
                {
                    this.totalmoney += index.dlyFee.ToDecimalIfNull();
                    this.itemsQty = this.itemsQty + 1;
                }
            }

        }
        /// <summary>
        /// 订单商品总金额
        /// </summary>
        public decimal totalmoney { get; set; }
        /// <summary>
        /// 预留费用
        /// </summary>
        public decimal fee { get; set; }
        /// <summary>
        /// 商品总数量
        /// </summary>
        public decimal itemsQty { get; set; }


        public decimal GetTax(IDataBase db)
        {

            // isnull turns a stored null into 0, and top 1 is SQL Server syntax.
            string sqlCmd = "select top 1 isnull(value,0) from Userconfig where ConfigName='alltaxrate'";
            var dbtax = db.GetDecimal(sqlCmd);
            return dbtax;
        }

    }
}
