/*
 * Carries the HH V133 WLZ into H7V150 unchanged, declaring only an empty constructor.
 */
using System;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class WLZ : HH.V133.WLZ
    {
        public WLZ() { }
    }
}
