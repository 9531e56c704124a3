/*
 * Declares fourteen empty classes, each deriving from the same-named class in the C9208 namespace
 * and adding nothing, so every member behaves exactly as in C9208. Any change to a C9208 class
 * therefore reaches its counterpart here. To alter behavior for this namespace alone, add an
 * override in the matching class below rather than editing C9208.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.C9208;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C8208
{
    public class ABill : ERP.Version.CM.C9208.ABill
    {
    }

    public class AType : ERP.Version.CM.C9208.AType
    {
    }

    public class Buy : ERP.Version.CM.C9208.Buy
    {
    }

    public class Config : ERP.Version.CM.C9208.Config
    {
    }

    public class Customer : ERP.Version.CM.C9208.Customer
    {
    }

    public class Customer2 : ERP.Version.CM.C9208.Customer2
    {
    }

    public class Order : ERP.Version.CM.C9208.Order
    {
    }

    public class OrderM2 : ERP.Version.CM.C9208.OrderM2
    {
    }

    public class Price : ERP.Version.CM.C9208.Price
    {
    }

    public class Price3 : ERP.Version.CM.C9208.Price3
    {
    }

    public class Product : ERP.Version.CM.C9208.Product
    {
    }

    public class Product2 : ERP.Version.CM.C9208.Product2
    {
    }

    public class Stock : ERP.Version.CM.C9208.Stock
    {
    }

    public class WLZ : ERP.Version.CM.C9208.WLZ
    {
    }
}
