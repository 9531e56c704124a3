/*
 * Reuses the HH V132 ABill unchanged under H3V132; it adds no members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V132;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V132
{
    public class ABill : HH.V132.ABill
    {
        public ABill() { }
    }
}
