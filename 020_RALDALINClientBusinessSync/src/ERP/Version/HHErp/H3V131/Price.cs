/*
 * Reuses the HH V131 Price unchanged under H3V131; it adds no members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V131;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V131
{
    public class Price : HH.V131.Price
    {
        public Price() { }
    }
}
