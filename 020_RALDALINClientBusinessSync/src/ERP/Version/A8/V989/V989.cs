/*
 * Sets up ERP release V989 by deriving every class from the class of the same name in the V988
 * namespace, with no members of its own. Behaviour therefore comes through V988, V986 and V985
 * unchanged. To change behaviour for V989 alone, override members in the matching class here.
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
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V989
{
    #region 基础
    public class ABill : V988.ABill { }
    public class AType : V988.AType { }
    public class Buy : V988.Buy { }
    public class Config : V988.Config { }
    public class Customer : V988.Customer { }
    public class Customer2 : V988.Customer2 { }
    public class Order : V988.Order { }
    public class OrderM2 : V988.OrderM2 { }
    public class Price : V988.Price { }
    public class Price2 : V988.Price2 { }
    public class Price3 : V988.Price3 { }
    public class Product : V988.Product { }
    public class Product2 : V988.Product2 { }
    public class Stock : V988.Stock { }
    public class SType : V988.SType { }
    public class UploadSaleBill : V988.UploadSaleBill { }
    public class UploadBuyBill : V988.UploadBuyBill { }
    public class WLZ : V988.WLZ { }
    public class WMS : V988.WMS { }
    #endregion
}
