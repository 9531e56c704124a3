/*
 * Uses the A8 base configuration for this version without any overrides.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3820
{
    public class Config : A8.Base.Config
    {
    }
}
