using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.Stock unchanged.
    /// </summary>
    public class Stock : Base.Stock
    {
    }
}
