/*
 * Carries V98's WLZ into V984 without adding any members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V984
{
    public class WLZ : V98.WLZ
    {
    }
}
