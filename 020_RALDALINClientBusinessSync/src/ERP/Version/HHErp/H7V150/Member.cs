/*
 * Carries the HH V133 Member into H7V150 unchanged. The empty parameterless constructor is its
 * only member, so every behaviour is inherited.
 */
using System;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class Member : HH.V133.Member
    {
        public Member() { }
    }
}
