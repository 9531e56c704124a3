/*
 * Adds nothing to the base Config, so all its settings behaviour comes from the parent class.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.WHTR
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base.Config
    {
       
    }
}
