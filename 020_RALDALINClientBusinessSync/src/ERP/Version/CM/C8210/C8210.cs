/*
 * Declares fourteen empty classes, each deriving from the same-named class in the C9210 namespace
 * and adding nothing, so every member behaves exactly as in C9210. A change to any C9210 class
 * reaches its counterpart here. To change behavior for this namespace alone, add an override in
 * the matching class below.
 */
using System;
using System.Text;using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C8210
{
    public class ABill : ERP.Version.CM.C9210.ABill
    {
    }

    public class AType : ERP.Version.CM.C9210.AType
    {
    }

    public class Buy : ERP.Version.CM.C9210.Buy
    {
    }

    public class Config : ERP.Version.CM.C9210.Config
    {
    }

    public class Customer : ERP.Version.CM.C9210.Customer
    {
    }

    public class Customer2 : ERP.Version.CM.C9210.Customer2
    {
    }

    public class Order : ERP.Version.CM.C9210.Order
    {
    }

    public class OrderM2 : ERP.Version.CM.C9210.OrderM2
    {
    }

    public class Price : ERP.Version.CM.C9210.Price
    {
    }

    public class Price3 : ERP.Version.CM.C9210.Price3
    {
    }

    public class Product : ERP.Version.CM.C9210.Product
    {
    }

    public class Product2 : ERP.Version.CM.C9210.Product2
    {
    }

    public class Stock : ERP.Version.CM.C9210.Stock
    {
    }

    public class WLZ : ERP.Version.CM.C9210.WLZ
    {
    }
}
