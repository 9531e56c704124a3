/*
 * Reuses V131.Product unchanged as the V132 Product class, with no members of its own.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V132
{
    public class Product : V131.Product
    {
    }
}
