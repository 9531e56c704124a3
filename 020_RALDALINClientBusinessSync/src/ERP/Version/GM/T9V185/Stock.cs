using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses T9V180.Stock unchanged (base class in Stock.Constructor.cs).
    /// </summary>
    public partial class Stock
    {
    }
}
