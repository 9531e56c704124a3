/*
 * Exposes the FZNET10 OrderM2 behaviour unchanged under the FZDRP V58 namespace.
 */
using System;
using RALDALIN.Client.Model;


namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public class OrderM2 : Version.FZ.FZNET10.OrderM2
    {
        public OrderM2()
        {
            
        }
    }
}
