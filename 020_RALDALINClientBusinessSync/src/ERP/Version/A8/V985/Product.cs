/*
 * Inherits V984's Product, itself built on V98's Product, as V985's class without changes.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    public class Product : V984.Product
    {
    }
}
