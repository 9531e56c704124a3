using System;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.Base;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 售货单类
    /// </summary>
    public class ABill : T9V210.ABill
    {

      
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 会计科目类
    /// </summary>
    public class AType : T9V210.AType
    {


    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 采购相关操作类
    /// </summary>
    public class Buy : T9V210.Buy
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 系统配置相关操作类
    /// </summary>
    public class Config : T9V210.Config
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 客户类
    /// </summary>
    public class Customer : T9V210.Customer
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 客户商品对照类
    /// </summary>
    public class Customer2 : T9V210.Customer2
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 导入订单类
    /// </summary>
    public class Order : T9V210.Order
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 获取导入订单中其中一笔删除类
    /// </summary>
    public class OrderM2 : T9V210.OrderM2
    {


    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 价格类
    /// </summary>
    public class Price : T9V210.Price
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 核价单类
    /// </summary>
    public class Price3 : T9V210.Price3
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 商品类
    /// </summary>
    public class Product : T9V210.Product
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 商品对照类
    /// </summary>
    public class Product2 : T9V210.Product2
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 报表类
    /// </summary>
    public class Report : T8V208.Report
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 库存相关操作类
    /// </summary>
    public class Stock : T9V210.Stock
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 采购上传类
    /// </summary>
    public class UploadBuyBill : T9V210.UploadBuyBill
    {

       
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 销售单类
    /// </summary>
    public class UploadSaleBill : T9V210.UploadSaleBill
    {

        
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{
    /// <summary>
    /// 往来账类
    /// </summary>
    public class WLZ : T9V210.WLZ
    {

    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V210
{

    /// <summary>
    /// WMS接口调用类
    /// </summary>
    public class WMS : T8V208.WMS
    {

    }
}
