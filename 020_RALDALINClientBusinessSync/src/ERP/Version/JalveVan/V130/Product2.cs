/*
 * Inherits all behavior from the V120 Product2 class unchanged and adds no members of its own.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
	public class Product2 : V120.Product2
    {

    }
}
