/*
 * Exposes the base A8 AType under the V98 namespace, adding nothing.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
    public class AType : Base.AType
    {
    }
}
