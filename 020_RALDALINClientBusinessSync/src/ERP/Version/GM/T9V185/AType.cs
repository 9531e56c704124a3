using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.AType unchanged.
    /// </summary>
    public partial class AType : Base.AType
    {
    }
}
