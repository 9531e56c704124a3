/*
 * Reuses the HH V131 Buy unchanged under H3V131; it adds no members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V131;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V131
{
    public class Buy : HH.V131.Buy
    {
        public Buy() { }
    }
}
