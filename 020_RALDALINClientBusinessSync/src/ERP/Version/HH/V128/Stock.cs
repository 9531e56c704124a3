using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V128
{
    /// <summary>
    /// Adds nothing; all behaviour comes from V127.Stock.
    /// </summary>
    public class Stock : V127.Stock
    {
        public Stock()
            : base()
        {
        }
    }
}
