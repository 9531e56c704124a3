/*
 * Declares WLZ for H7V150Multi as a subclass of H7V150.WLZ with no members, so it behaves exactly
 * like its base.
 */
using System;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V150;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class WLZ : H7V150.WLZ
    {

    }
}
