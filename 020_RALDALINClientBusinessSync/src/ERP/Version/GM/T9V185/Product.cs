using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses T9V180.Product unchanged (base class in WLZ.AccountStatements.cs).
    /// </summary>
    public partial class Product
    {
    }
}
