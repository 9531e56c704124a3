/*
 * Takes stock extraction from the A8 V993 base as is; every call resolves to the inherited
 * implementation.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3993
{
    public class ExtractStock : ERP.Version.A8.V993.ExtractStock
    {
    }
}
