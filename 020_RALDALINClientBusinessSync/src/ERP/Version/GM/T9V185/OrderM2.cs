using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses T9V180.OrderM2 unchanged (base class in OrderM2.Declaration.cs).
    /// </summary>
    public partial class OrderM2
    {
    }
}
