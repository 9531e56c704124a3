using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.Price unchanged.
    /// </summary>
    public class Price : Base.Price
    {
    }
}
