/*
 * WLL configuration that inherits the base Config unchanged and adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.WLL
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base.Config
    {

    }
}
