/*
 * Exposes the S_II_topPlus88 Customer2 behaviour for FZNET97 unchanged. The class declares nothing
 * of its own, so all members resolve to the base class.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;
using RALDALIN.Client.Model;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    public class Customer2 : global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88.Customer2
    {

    }
}
