/*
 * Declares Buy for H5V132 as a subclass of HH.V132.Buy that overrides nothing, so every member
 * comes from the base class.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V132
{
    public class Buy : HH.V132.Buy
    {
        
    }
}
