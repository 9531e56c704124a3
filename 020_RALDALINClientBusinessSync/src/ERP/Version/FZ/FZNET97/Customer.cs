/*
 * Publishes the S_II_topPlus88 customer logic under the FZNET97 namespace with no changes. The
 * class adds no members, so every call runs the base implementation.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;
using RALDALIN.Client.Model;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88.Customer
    {

    }
}
