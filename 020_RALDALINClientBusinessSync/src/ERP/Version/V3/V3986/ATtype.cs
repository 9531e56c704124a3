/*
 * Declares ATtype as a subclass of AType with no members of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V986;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3986
{
    public class ATtype : AType
    {
    }
}
