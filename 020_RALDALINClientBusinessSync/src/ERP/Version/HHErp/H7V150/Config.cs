/*
 * Reuses the HH V133 Config unchanged under H7V150; it adds no members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class Config : HH.V133.Config
    {
        public Config() { }
    }
}
