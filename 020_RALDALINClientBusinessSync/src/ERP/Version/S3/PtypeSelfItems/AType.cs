/*
 * Inherits V50.AType as is, with no added or overridden members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public class AType : V50.AType
    {

    }
}
