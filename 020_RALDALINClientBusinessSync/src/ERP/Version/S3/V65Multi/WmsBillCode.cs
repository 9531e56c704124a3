/*
 * Inherits V65.WmsBillCode as is, with no added or overridden members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class WmsBillCode : V65.WmsBillCode
    {
    }
}
