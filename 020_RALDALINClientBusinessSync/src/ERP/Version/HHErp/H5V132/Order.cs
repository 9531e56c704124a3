/*
 * Declares Order for H5V132 as a subclass of HH.V132.Order that overrides nothing, so all order
 * handling is inherited unchanged.
 */
using System;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V132
{
    public class Order : HH.V132.Order
    {
    }
}
