/*
 * Online128 customer sync inherits everything from the V128 Customer class, whereas the other
 * Online128 sync classes here derive from V127 classes.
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
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V128;
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Online128
{
    public class Customer : V128.Customer
    {
    }
}
