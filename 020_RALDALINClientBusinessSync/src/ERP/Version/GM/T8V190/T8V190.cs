using System;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.Base;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 客户类
    /// </summary>
    public class Customer : T9V190.Customer
    {

       
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 销售单类
    /// </summary>
    public class ABill : T9V190.ABill
    {

       
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 会计科目类
    /// </summary>
    public class AType : T9V190.AType
    {


    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 采购相关操作类
    /// </summary>
    public class Buy : T9V190.Buy
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 系统配置相关操作类
    /// </summary>
    public class Config : T9V190.Config
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 客户商品对照类
    /// </summary>
    public class Customer2 : T9V190.Customer2
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 导入订单类
    /// </summary>
    public class Order : T9V190.Order
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 获取导入订单中其中一笔删除类
    /// </summary>
    public class OrderM2 : T9V190.OrderM2
    {


    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 价格类
    /// </summary>
    public class Price : T9V190.Price
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 核价单类
    /// </summary>
    public class Price3 : T9V190.Price3
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 商品类
    /// </summary>
    public class Product : T9V190.Product
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 商品对照类
    /// </summary>
    public class Product2 : T9V190.Product2
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 库存相关操作类
    /// </summary>
    public class Stock : T9V190.Stock
    {

        
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V190
{
    /// <summary>
    /// 往来账类
    /// </summary>
    public class WLZ : T9V190.WLZ
    {


    }
}
