using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V128
{
    /// <summary>
    /// Adds nothing; all behaviour comes from V127.Buy.
    /// </summary>
    public class Buy : V127.Buy
    {
        public Buy()
            : base()
        {
        }
    }
}
