using System;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.Base;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 销售单类
    /// </summary>
    public class ABill : T9V185.ABill
    {

       
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 会计科目类
    /// </summary>
    public class AType : T9V185.AType
    {


    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 采购相关操作类
    /// </summary>
    public class Buy : T9V185.Buy
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 系统配置相关操作类
    /// </summary>
    public class Config : T9V185.Config
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 客户类
    /// </summary>
    public class Customer : T9V185.Customer
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 客户商品对照类
    /// </summary>
    public class Customer2 : T9V185.Customer2
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 导入订单类
    /// </summary>
    public class Order : T9V185.Order
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 获取导入订单中其中一笔删除类
    /// </summary>
    public class OrderM2 : T9V185.OrderM2
    {


    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 价格类
    /// </summary>
    public class Price : T9V185.Price
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 核价单类
    /// </summary>
    public class Price3 : T9V185.Price3
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 商品类
    /// </summary>
    public class Product : T9V185.Product
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 商品对照类
    /// </summary>
    public class Product2 : T9V185.Product2
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 库存相关操作类
    /// </summary>
    public class Stock : T9V185.Stock
    {

        
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V185
{
    /// <summary>
    /// 往来账类
    /// </summary>
    public class WLZ : T9V185.WLZ
    {


    }
}
