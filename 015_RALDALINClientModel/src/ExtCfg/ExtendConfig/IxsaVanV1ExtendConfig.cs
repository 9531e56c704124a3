/*
 * Declares nothing of its own, so it carries the same settings as A8ExtendConfig.
 */
namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    public class IxsaVanV1ExtendConfig: A8ExtendConfig
    {
     
    }
}
