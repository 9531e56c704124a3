/*
 * Inherits V65.WMS unchanged, overriding nothing and adding no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class WMS : V65.WMS
    {
    }
}
