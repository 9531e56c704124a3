/*
 * Classifies an ERP bill type for upload by mapping it to an upload order code through
 * HHOrderIndexHelper, parsing that code as an EnumUpOrderType, and deriving the in/out direction
 * from IWMS.GetOrderType.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V152
{
    //继承上一版
    public class WMS : V133.WMS
    {

        public override EnumUpInOrOut GetBillInOrOut(string erpBillType, out EnumUpOrderType upOderType)
        {
            string ecOrderType = HHOrderIndexHelper.UpOrderCode(erpBillType);
            upOderType = ecOrderType.ToEnum<EnumUpOrderType>();
            return Interface.IWMS.GetOrderType(upOderType, true).ToEnum<EnumUpInOrOut>();
        }
    }
}
