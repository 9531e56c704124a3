using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.Price3 unchanged.
    /// </summary>
    public partial class Price3 : Base.Price3
    {
    }
}
