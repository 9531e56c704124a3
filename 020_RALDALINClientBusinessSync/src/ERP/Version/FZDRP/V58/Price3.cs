/*
 * Exposes the FZNET10 Price3 behaviour unchanged under the FZDRP V58 namespace.
 */
using System;
using RALDALIN.Client.Model;


namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public class Price3 : Version.FZ.FZNET10.Price3
    {
        public Price3()
        {
            
        }
    }
}
