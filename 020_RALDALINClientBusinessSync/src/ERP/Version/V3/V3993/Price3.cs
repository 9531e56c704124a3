/*
 * Inherits the A8 V993 Price3 class unchanged, with no members added.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3993
{
    public class Price3 : ERP.Version.A8.V993.Price3
    {
    }
}
