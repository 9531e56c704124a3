using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V128
{
    /// <summary>
    /// Adds nothing; all behaviour comes from V127.WLZ.
    /// </summary>
    public class WLZ : V127.WLZ
    {
        public WLZ()
            : base()
        {
        }
    }
}
