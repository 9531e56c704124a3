using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V128
{
    /// <summary>
    /// Adds nothing; all behaviour comes from V127.Product.
    /// </summary>
    public class Product : V127.Product
    {
        public Product()
            : base()
        {
        }
    }
}
