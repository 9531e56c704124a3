/*
 * Reuses V131.WmsBillCode unchanged as the V132 WmsBillCode class, with no members of its own.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V132
{
    public class WmsBillCode : V131.WmsBillCode
    {

    }
}
