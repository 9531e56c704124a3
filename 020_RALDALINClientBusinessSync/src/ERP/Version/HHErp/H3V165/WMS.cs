/*
 * Overrides GetBillInOrOut on the V163 WMS. It maps the ERP bill type to an upload order code with
 * HHOrderIndexHelper and parses that code into EnumUpOrderType, which is also returned through the
 * out parameter. It then converts IWMS.GetOrderType's result, called with true, into the in-or-out
 * direction.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V165
{
    public class WMS : HH.V163.WMS
    {
        public override EnumUpInOrOut GetBillInOrOut(string erpBillType, out EnumUpOrderType upOderType)
        {
            var upOderTypeStr = HHOrderIndexHelper.UpOrderCode(erpBillType);
            upOderType = upOderTypeStr.ToEnum(default(EnumUpOrderType));
            return IWMS.GetOrderType(upOderType, true).ToEnum(default(EnumUpInOrOut));
        }
    }
}
