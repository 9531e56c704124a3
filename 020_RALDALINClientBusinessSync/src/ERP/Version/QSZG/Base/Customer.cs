using RALDALIN.Client.Business.Sync.Resources;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using RALDALIN.Client.Model.LANMENEXWebApi;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.SyncModel;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.TaskMgr;
using RALDALIN.Client.Model.QueryObject;
using RALDALIN.Client.Infrastructure.JSON;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base
{
    /// <summary>
    /// Empty implementation of ICustomer for this ERP version; whatever behaviour the interface
    /// gives is used unchanged.
    /// </summary>
    public class Customer : Interface.ICustomer
    {
    }
}
