using System;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.Member;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// Uses FZNET10's Member2 unchanged for this version; exists so version lookup finds a type in
    /// this namespace.
    /// </summary>
    public class Member2 : FZ.FZNET10.Member2
    {
    }
}
