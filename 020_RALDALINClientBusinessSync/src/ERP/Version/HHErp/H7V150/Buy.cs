/*
 * Carries the HH V133 Buy into H7V150 unchanged, adding no members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class Buy : HH.V133.Buy
    {
        public Buy() { }
    }
}
