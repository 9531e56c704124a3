using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.WLZ unchanged.
    /// </summary>
    public partial class WLZ : Base.WLZ
    {
    }
}
