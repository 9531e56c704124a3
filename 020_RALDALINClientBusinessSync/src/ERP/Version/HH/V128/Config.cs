using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V128
{
    /// <summary>
    /// Adds nothing; all behaviour comes from V127.Config.
    /// </summary>
    public class Config : V127.Config
    {
        public Config()
            : base()
        {
        }
    }
}
