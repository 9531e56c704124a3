/*
 * Supplies the bill-type mapping for SUDA 5395 to the MiddleETL order extractor.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V5395
{
    public class ExtractOrder : Version.MiddleETL.Base.ExtractOrder
    {

        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                // Only the codes 41, 42, 141 and 142 are mapped, and the getter builds a new
                // dictionary on each read.
                return new Dictionary<string, EnumUpOrderType>()
                {
                    { "41",  EnumUpOrderType.采购入库},
                    { "42", EnumUpOrderType.采购退货},
                    { "141", EnumUpOrderType.销售出库},
                    { "142", EnumUpOrderType.销售退货},
                };
            }
        }
    }
}
