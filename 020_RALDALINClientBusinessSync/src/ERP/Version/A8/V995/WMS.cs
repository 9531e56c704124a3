/*
 * Maps an ERP bill type to an upload order type and to an in-or-out direction for warehouse sync.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V995
{
    public class WMS : V993.WMS
    {
        public override EnumUpInOrOut GetBillInOrOut(string erpBillType, out EnumUpOrderType upOderType)
        {
            // Unrecognised codes fall back to the first enum default given below, and the
            // direction falls back to the second.
            var upOrderBillType = IxsaVanOrderIndexHelper.UpOrderCode(erpBillType);
            upOderType = upOrderBillType.ToEnum(EnumUpOrderType.入库单);
            return IWMS.GetOrderType(upOderType).ToEnum(EnumUpInOrOut.入库);
        }
    }
}
