/*
 * Takes the T9V210 AType behaviour as is into T9V215Multi; nothing is added or overridden, so
 * every call runs the base code.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    public class AType : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.AType
    {
    }
}
