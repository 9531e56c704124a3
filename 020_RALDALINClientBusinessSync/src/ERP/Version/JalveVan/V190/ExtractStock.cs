/*
 * Uses the V120 stock extraction behaviour for V190 without change; the class declares no members
 * of its own.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Model;
using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V190
{
    public class ExtractStock : V120.ExtractStock
    {

    }
}
