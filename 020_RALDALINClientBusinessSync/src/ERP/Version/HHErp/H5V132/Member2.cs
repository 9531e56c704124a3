/*
 * Declares Member2 for H5V132 as a subclass of HH.V132.Member2 with no members, so it behaves
 * exactly like its base.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V132
{
    public class Member2 : HH.V132.Member2
    {    
    }
}
