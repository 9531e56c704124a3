/*
 * Declares this version's WLZ type. It adds no members, so it keeps all behaviour inherited from
 * the V992 base class unchanged.
 */
using System;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class WLZ : V992.WLZ
    {
    }
}
