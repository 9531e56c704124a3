using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.OrderM2 unchanged.
    /// </summary>
    public class OrderM2 : Base.OrderM2
    {
    }
}
