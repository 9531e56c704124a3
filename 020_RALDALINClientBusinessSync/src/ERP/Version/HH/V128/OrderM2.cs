using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V128
{
    /// <summary>
    /// Adds nothing; all behaviour comes from V127.OrderM2.
    /// </summary>
    public class OrderM2 : V127.OrderM2
    {
        public OrderM2()
            : base()
        {
        }
    }
}
