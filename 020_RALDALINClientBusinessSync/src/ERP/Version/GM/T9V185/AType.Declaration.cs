using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Base AType behaviour applies unchanged.
    /// </summary>
    public partial class AType : Base.AType
    {
    }
}
