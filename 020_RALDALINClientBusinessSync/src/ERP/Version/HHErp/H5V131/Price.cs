/*
 * Declares Price for H5V131 as a subclass of HH.V131.Price that adds no members, so all its
 * behavior comes from the base.
 */
using System;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V131
{
    public class Price : HH.V131.Price
    {
   
    }
}
