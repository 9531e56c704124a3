/*
 * Reuses V130.Member2 unchanged as the V131 Member2 class, with no members of its own.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class Member2 : V130.Member2
    {
    }
}
