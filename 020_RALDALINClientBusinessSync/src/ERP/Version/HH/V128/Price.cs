using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V128
{
    /// <summary>
    /// Adds nothing; all behaviour comes from V127.Price2.
    /// </summary>
    public class Price2 : V127.Price2
    {
        public Price2()
            : base()
        {
        }
    }

    /// <summary>
    /// Adds nothing; all behaviour comes from V127.Price.
    /// </summary>
    public class Price : V127.Price
    {
        public Price()
            : base()
        {
        }
    }
}
