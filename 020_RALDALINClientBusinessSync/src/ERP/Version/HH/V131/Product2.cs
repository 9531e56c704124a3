/*
 * Exposes the Base Product2 class under V131 with no changes, skipping the V130 layer.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class Product2 : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.Base.Product2
    {
    }
}
