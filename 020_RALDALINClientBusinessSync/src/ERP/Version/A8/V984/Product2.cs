/*
 * Passes V98's Product2 through to V984 unchanged; V985's Product2 subclasses this type without
 * additions.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V98;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V984
{
    public class Product2 : V98.Product2
    {
    }
}
