/*
 * Reuses the FZNET10 member logic unchanged under this version's namespace and adds no members of
 * its own.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using RALDALIN.Client.Infrastructure.Utility;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public class Member : FZ.FZNET10.Member
    {
    }
}
