/*
 * Online128 product sync inherits from V127 Product, which itself adds nothing to the HH Base
 * Product, so the base behavior applies throughout.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V127;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Online128
{
    public class Product : V127.Product
    {
    }
}
