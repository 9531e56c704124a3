/*
 * Uses the A8 V993 ABill behaviour as is, with nothing overridden here.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3993
{
    public class ABill : ERP.Version.A8.V993.ABill
    {
    }
}
