/*
 * Sets up ERP release V988 by deriving every class from the class of the same name in the V986
 * namespace. Config, UploadSaleBill, UploadBuyBill and Buy have empty bodies like the rest, so
 * nothing is overridden and all behaviour is inherited. A change for V988 alone belongs in the
 * matching class here, while changes further up the chain reach V988 too.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V988
{
    #region 基础
    public class ABill : V986.ABill { }
    public class AType : V986.AType { }

    public class Config : V986.Config
    {

    }
    public class Customer : V986.Customer { }
    public class Customer2 : V986.Customer2 { }
    public class Order : V986.Order { }
    public class OrderM2 : V986.OrderM2 { }

    public class Price : V986.Price { }
    public class Price2 : V986.Price2 { }
    public class Price3 : V986.Price3 { }
    public class Product : V986.Product { }
    public class Product2 : V986.Product2 { }
    public class Stock : V986.Stock { }
    public class SType : V986.SType { }

    public class UploadSaleBill : V986.UploadSaleBill
    {

    }
    public class UploadBuyBill : V986.UploadBuyBill
    {

    }

    public class WLZ : V986.WLZ { }
    public class WMS : V986.WMS { }
    public class Buy : V986.Buy
    {
       
    }


    #endregion
}
