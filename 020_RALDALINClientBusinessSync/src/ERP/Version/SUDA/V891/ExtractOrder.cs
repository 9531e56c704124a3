/*
 * Uses the SUDA base order extraction unchanged for V891.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V891
{
    public class ExtractOrder : Base.ExtractOrder
    {

    }
}
