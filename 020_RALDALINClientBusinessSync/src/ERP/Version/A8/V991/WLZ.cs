/*
 * Reuses the V99 WLZ behaviour unchanged as the V991 WLZ.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class WLZ : V99.WLZ
    {
    }
}
