/*
 * Derives from the A8 V993 SType class unchanged, adding no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3993
{
    public class Stype : ERP.Version.A8.V993.SType
    {
    }
}
