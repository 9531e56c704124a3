using System;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V150;
using RALDALIN.Client.Business.Sync.Member;
using RALDALIN.Client.Business.Sync.Order.Function.OrderExportK3;
using RALDALIN.Client.Business.Sync.Order.Function.OrderTask;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodParam;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.Order;
using RALDALIN.Client.Utility;
using RALDALIN.Client.Model.ErpAccount;
using RALDALIN.Client.Business.Sync.Order.Function.OrderPartDelete;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Business.Sync.Product.Function.ProductQuery;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    /// <summary>
    /// Unlike most classes in this edition, which build on V133, this one takes OrderM2 from
    /// HH.V150. Changing that base changes order behaviour for this edition.
    /// </summary>
    public class OrderM2 : HH.V150.OrderM2
    {
        public OrderM2() { }
    }
}
