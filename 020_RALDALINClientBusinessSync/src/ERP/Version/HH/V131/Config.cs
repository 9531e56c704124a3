/*
 * Makes V130.Config available as the V131 Config, without adding or overriding any member, so its
 * behaviour is exactly that base class's.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class Config : V130.Config
    {
    }
}
