using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.WebErpService;
using RALDALIN.Client.Infrastructure.Factory;
using RALDALIN.Client.Business.Sync.WebErpServiceV7;
using RALDALIN.Client.Model.SyncModel;


namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// Inherits price sync unchanged from FZNET10 Price; editing that base also changes this
    /// version.
    /// </summary>
    public class Price : Version.FZ.FZNET10.Price
    {
        public Price()
        {
            
        }
    }
}
