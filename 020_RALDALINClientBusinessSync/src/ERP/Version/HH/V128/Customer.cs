using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V128
{
    /// <summary>
    /// Adds nothing; all behaviour comes from V127.Customer.
    /// </summary>
    public class Customer : V127.Customer
    {
        public Customer()
            : base()
        {
        }
    }
}
