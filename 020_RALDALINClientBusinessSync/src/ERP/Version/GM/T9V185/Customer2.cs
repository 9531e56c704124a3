using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.Customer2 unchanged.
    /// </summary>
    public partial class Customer2 : Base.Customer2
    {
    }
}
