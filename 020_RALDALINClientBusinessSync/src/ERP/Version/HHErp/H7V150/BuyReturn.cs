/*
 * Reuses the HH V133 BuyReturn unchanged under H7V150; it adds no members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class BuyReturn : HH.V133.BuyReturn
    {
        public BuyReturn() { }
    }
}
