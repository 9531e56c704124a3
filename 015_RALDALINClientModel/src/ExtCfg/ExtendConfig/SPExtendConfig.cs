/*
 * Declares a settings type that adds no properties of its own to BaseExtendedConfig.
 */
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    public class SPExtendConfig : BaseExtendedConfig
    {

    }
}
