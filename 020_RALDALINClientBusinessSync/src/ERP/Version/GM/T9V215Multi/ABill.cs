/*
 * Reuses the T9V215 ABill behaviour unchanged under T9V215Multi; the class declares no members of
 * its own.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    public class ABill : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215.ABill
    {
    }
}
