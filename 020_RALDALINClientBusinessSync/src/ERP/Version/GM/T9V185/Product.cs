using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses T9V180.Product unchanged (base class in WLZ.2.cs).
    /// </summary>
    public partial class Product
    {
    }
}
