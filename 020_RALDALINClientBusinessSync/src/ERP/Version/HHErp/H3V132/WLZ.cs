/*
 * Reuses the HH V132 WLZ unchanged under H3V132; it adds no members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V132;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V132
{
    public class WLZ : HH.V132.WLZ
    {
        public WLZ() { }
    }
}
