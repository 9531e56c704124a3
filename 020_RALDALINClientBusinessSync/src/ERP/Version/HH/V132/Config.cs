/*
 * Reuses V131.Config unchanged as the V132 Config class, declaring no members of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V132
{
    public class Config : V131.Config
    {

    }
}
