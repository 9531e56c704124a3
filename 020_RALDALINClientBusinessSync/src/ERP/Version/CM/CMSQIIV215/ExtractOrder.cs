/*
 * Subclasses Base.ExtractOrder with an empty constructor; all behaviour is inherited.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    public class ExtractOrder : Base.ExtractOrder
    {
        public ExtractOrder()
        {

        }
    }
}
