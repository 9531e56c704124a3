/*
 * Declares ABill for H5V131 as a subclass of HH.V131.ABill that adds no members, so every call
 * runs the inherited code.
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
    public class ABill : HH.V131.ABill
    {
    }
}
