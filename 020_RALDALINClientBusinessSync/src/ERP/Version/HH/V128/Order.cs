using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V128
{
    /// <summary>
    /// Adds nothing; all behaviour comes from V127.Order.
    /// </summary>
    public class Order : V127.Order
    {
        public Order()
            : base()
        {
        }
    }
}
