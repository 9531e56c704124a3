using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;
using RALDALIN.Client.Infrastructure.IO;
using RALDALIN.Client.Model;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Client.Sdk;
using System.Data.SqlClient;
using RALDALIN.SDK.Params.Platform;
using RALDALIN.Client.Model.Config;
using RALDALIN.SDK.ModelPlus.CreateCustomers;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.SDK.Client;
using RALDALIN.Client.Model.ForUpload;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    /// <summary>
    /// Adds nothing: all customer behaviour comes from the S_II_topPlus88 Customer class, so
    /// changes there also apply here.
    /// </summary>
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88.Customer
    {

    }
}
