/*
 * Sets up ERP release V986 by deriving every class from the class of the same name in the V985
 * namespace. Classes with braces on separate lines declare no members either, so all behaviour,
 * including the Product queries, is inherited unchanged. To change behaviour for V986 alone,
 * override members in the matching class here; changes made in V985 reach V986 through this chain.
 */
using System;
using System.Data.Common;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using NLog;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V986
{
    #region 基础
    public class ABill : V985.ABill { }
    public class AType : V985.AType { }
    public class Customer : V985.Customer { }
    public class Customer2 : V985.Customer2 { }
    public class OrderM2 : V985.OrderM2 { }

    public class Price2 : V985.Price2 { }
    public class Price3 : V985.Price3 { }
    public class Product2 : V985.Product2 { }
    public class SType : V985.SType { }

    public class UploadSaleBill : V985.UploadSaleBill
    {

    }
    public class UploadBuyBill : V985.UploadBuyBill { }

    public class WMS : V985.WMS { }

    public class Buy : V985.Buy { }
    public class Config : V985.Config { }

    public class Order : V985.Order
    {
       
    }
    public class Price : V985.Price { }

    public class Product : V985.Product
    {
 
    }
    public class Stock : V985.Stock { }
    public class WLZ : V985.WLZ { }
    #endregion
}
