/*
 * Inherits ERP.Version.S3.V53.ABill unchanged, adding no members of its own.
 */
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public class ABill : ERP.Version.S3.V53.ABill
    {
    }
}
