using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.ABill unchanged.
    /// </summary>
    public partial class ABill : Base.ABill
    {
    }
}
