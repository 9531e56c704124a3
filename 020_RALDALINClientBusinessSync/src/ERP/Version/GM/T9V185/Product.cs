using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.Product unchanged.
    /// </summary>
    public class Product : Base.Product
    {
    }
}
