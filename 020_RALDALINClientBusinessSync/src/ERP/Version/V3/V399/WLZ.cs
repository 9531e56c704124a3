/*
 * Exports the A8.V99 WLZ implementation under IWLZ through MEF for this version, unchanged. It
 * does not inherit the D9.V62 account-statement logic.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.ComponentModel.Composition;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V399
{
    [Export(typeof(ERP.Interface.IWLZ))]
    public class WLZ : A8.V99.WLZ
    {
    }
}
