using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Base Product2 behaviour applies unchanged.
    /// </summary>
    public partial class Product2 : Base.Product2
    {
    }
}
