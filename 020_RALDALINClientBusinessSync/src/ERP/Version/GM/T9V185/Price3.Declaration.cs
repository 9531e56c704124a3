using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Base Price3 behaviour applies unchanged.
    /// </summary>
    public partial class Price3 : Base.Price3
    {
    }
}
