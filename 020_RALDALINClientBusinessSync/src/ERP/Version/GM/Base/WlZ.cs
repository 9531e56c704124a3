/*
 * Declares WLZ in this namespace as an implementation of IWLZ with no members of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    public class WLZ : IWLZ
    {
    }
}
