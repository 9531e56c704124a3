using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses Base.Product2 unchanged.
    /// </summary>
    public partial class Product2 : Base.Product2
    {
    }
}
