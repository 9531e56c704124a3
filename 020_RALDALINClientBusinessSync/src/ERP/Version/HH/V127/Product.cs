using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V127
{
    /// <summary>
    /// V127 product paging and unit lookup are the base behaviour, unchanged.
    /// </summary>
    public class Product : ERP.Version.HH.Base.Product
    {
    }
}
