/*
 * Reuses the V120 customer behaviour unchanged for version 13.0, with no overrides of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120.Customer
    {

    }
}
