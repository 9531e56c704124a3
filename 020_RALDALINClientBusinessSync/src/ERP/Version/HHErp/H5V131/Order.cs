/*
 * Declares Order for H5V131 as a subclass of HH.V131.Order that overrides nothing, so all order
 * handling comes from the base class unchanged.
 */
using System;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V131
{
    public class Order : HH.V131.Order
    {
        
    }
}
