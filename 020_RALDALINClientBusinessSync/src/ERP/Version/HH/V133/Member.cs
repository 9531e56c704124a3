/*
 * Reuses the V132 Member behaviour unchanged for version V133.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class Member : V132.Member
    {
    }
}
