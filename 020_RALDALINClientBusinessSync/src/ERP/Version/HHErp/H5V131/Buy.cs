/*
 * Declares Buy for H5V131 as a subclass of HH.V131.Buy that overrides nothing, so every member and
 * result comes from the base class.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V131
{
    public class Buy : HH.V131.Buy
    {
        
    }
}
