using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.Order unchanged.
    /// </summary>
    public class Order : Base.Order
    {
    }
}
