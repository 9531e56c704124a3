/*
 * Declares WLZ for H5V132 as a subclass of HH.V132.WLZ with an empty body, so every member and
 * result comes unchanged from that base class.
 */
using System;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V132;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V132
{
    public class WLZ : HH.V132.WLZ
    {
    }
}
