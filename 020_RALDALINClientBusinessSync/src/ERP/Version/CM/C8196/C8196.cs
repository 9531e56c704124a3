/*
 * Declares fourteen empty classes, each deriving from the same-named class in the C9196 namespace,
 * so all behavior comes from there. For example, Customer here uses the C9196 AddBtype, which
 * returns null instead of throwing when no customer row is created, and the C9196 paged
 * price-configuration query. Overrides for this namespace alone belong in the matching class
 * below.
 */
using System;
using System.Text;using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C8196
{
    public class ABill : ERP.Version.CM.C9196.ABill
    {
    }

    public class AType : ERP.Version.CM.C9196.AType
    {
    }

    public class Buy : ERP.Version.CM.C9196.Buy
    {
    }

    public class Config : ERP.Version.CM.C9196.Config
    {
    }

    public class Customer : ERP.Version.CM.C9196.Customer
    {
    }

    public class Customer2 : ERP.Version.CM.C9196.Customer2
    {
    }

    public class Order : ERP.Version.CM.C9196.Order
    {
    }

    public class OrderM2 : ERP.Version.CM.C9196.OrderM2
    {
    }

    public class Price : ERP.Version.CM.C9196.Price
    {
    }

    public class Price3 : ERP.Version.CM.C9196.Price3
    {
    }

    public class Product : ERP.Version.CM.C9196.Product
    {
    }

    public class Product2 : ERP.Version.CM.C9196.Product2
    {
    }

    public class Stock : ERP.Version.CM.C9196.Stock
    {
    }

    public class WLZ : ERP.Version.CM.C9196.WLZ
    {
    }
}
