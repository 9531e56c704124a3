/*
 * Maps SUDA V5395RALLATOR bill type codes to upload order types for the base MiddleETL order
 * extraction.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Model.Enum;
using System.Collections.Generic;
namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V5395RALLATOR
{
    public class ExtractOrder : MiddleETL.Base.ExtractOrder
    {
        /// <summary>
        /// A new dictionary is built on every read, so changing the returned map has no effect on
        /// later reads.
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper { get => new Dictionary<string, EnumUpOrderType>() {

            {"41",EnumUpOrderType.StockReceipt},//采购入库
            {"42",EnumUpOrderType.ReturnGoods}, //采购退货
            {"141",EnumUpOrderType.SaleIssue}, //销售出库
            {"142",EnumUpOrderType.SalesReceipt}, //销售退货
            {"145",EnumUpOrderType.TrnOrder}  //调拔单
                    };
        }
    }
}
