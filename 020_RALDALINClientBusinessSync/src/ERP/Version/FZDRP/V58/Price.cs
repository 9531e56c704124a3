/*
 * Exposes the FZNET10 Price behaviour unchanged under the FZDRP V58 namespace.
 */
using System;
using RALDALIN.Client.Model;


namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public class Price : Version.FZ.FZNET10.Price
    {
        public Price()
        {
            
        }
    }
}
