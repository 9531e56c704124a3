/*
 * Reuses the HH V133 ExtractOrder unchanged under H7V150; it adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class ExtractOrder : HH.V133.ExtractOrder
    {
        public ExtractOrder() { }
    }
}
