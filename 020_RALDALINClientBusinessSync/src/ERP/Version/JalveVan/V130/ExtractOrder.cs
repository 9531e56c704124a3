using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.U8API;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model.U8API.ERPOrder.BusinessOrder;
using RALDALIN.Client.Infrastructure.Utility;
using RALDALIN.Client.Model.U8API.ERPOrder.OrderForm;
using RALDALIN.Client.Model.Project.Common.API;
using RALDALIN.Client.Model.FileToServer.APIRequestResult;
using RALDALIN.Client.Report;
using RALDALIN.Client.Business.Sync.DataOperation;
using RALDALIN.Client.Model.Enum.OrderTypeEnum;
using RALDALIN.Client.Model.RaldalinSync;
using RALDALIN.Client.Model.RaldalinClientToServer;
using RALDALIN.Service.SDK.Entity.POP.Orders;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130

{
    /// <summary>
    /// 提物单类
    /// </summary>
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120.ExtractOrder
    {
      
    }
}
