/*
 * Customer handling for this version is T9V208.Customer unchanged. The class body is empty, so
 * every member comes from that base.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Data.SqlClient;


namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V208
{
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208.Customer
    {
    }
}
