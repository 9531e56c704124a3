/*
 * Price3 for this version inherits T9V210.Price3 unchanged. The class body is empty and overrides
 * nothing.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using System;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210
{
    public class Price3 : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Price3
    {
       

    }
}
