/*
 * Exposes the V130 Product class unchanged under V131; every member resolves to the V130
 * implementation.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V131
{
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V130.Product
    {
      
    }
}
