using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Base Customer2 behaviour applies unchanged.
    /// </summary>
    public partial class Customer2 : Base.Customer2
    {
    }
}
