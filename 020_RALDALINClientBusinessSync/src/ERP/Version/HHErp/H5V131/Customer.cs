/*
 * Declares Customer for H5V131 as a subclass of HH.V131.Customer with no members, so it acts
 * exactly like its base.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V131
{
    public class Customer : HH.V131.Customer
    {

    }
}
