/*
 * Declares fourteen classes deriving from the same-named classes in the C9200 namespace. Only
 * Config adds code. It overrides the three-argument GetAccounting so that it passes a fixed fourth
 * argument to the base overload. Every other class inherits C9200 behavior unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C8200
{
    public class ABill : ERP.Version.CM.C9200.ABill
    {
    }

    public class AType : ERP.Version.CM.C9200.AType
    {
    }

    public class Buy : ERP.Version.CM.C9200.Buy
    {
    }

    public class Config : ERP.Version.CM.C9200.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Forwards the server, user and password unchanged to the four-argument GetAccounting
            // inherited from C9200, with the last argument fixed to "20.0". The base overload
            // decides how that argument shapes the returned ZTModel list.
            return GetAccounting(dbServer, dbUser, dbPsw, "20.0");
        }
    }

    public class Customer : ERP.Version.CM.C9200.Customer
    {
    }

    public class Customer2 : ERP.Version.CM.C9200.Customer2
    {
    }

    public class Order : ERP.Version.CM.C9200.Order
    {
    }

    public class OrderM2 : ERP.Version.CM.C9200.OrderM2
    {
    }

    public class Price : ERP.Version.CM.C9200.Price
    {
    }

    public class Price3 : ERP.Version.CM.C9200.Price3
    {
    }

    public class Product : ERP.Version.CM.C9200.Product
    {
    }

    public class Product2 : ERP.Version.CM.C9200.Product2
    {
    }

    public class Stock : ERP.Version.CM.C9200.Stock
    {
    }

    public class WLZ : ERP.Version.CM.C9200.WLZ
    {
    }
}
