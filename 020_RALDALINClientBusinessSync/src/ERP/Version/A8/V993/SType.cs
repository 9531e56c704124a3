/*
 * Declares the V993 SType as a plain subclass of the V992 one, adding no members, so all logic is
 * inherited.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class SType : V992.SType
    {
    }
}
