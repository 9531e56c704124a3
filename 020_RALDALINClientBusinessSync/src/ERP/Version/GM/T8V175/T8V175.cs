using System;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.Base;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V175
{
    /// <summary>
    /// 获取导入订单中未使用的的订单
    /// </summary>
    public class OrderM2 : Base.OrderM2
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public OrderM2()
        {

        }


    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V175
{
    /// <summary>
    /// 采购相关操作类
    /// </summary>
    public class Buy : Base.Buy
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Buy()
        {

        }
     
       
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V175
{
    /// <summary>
    /// 系统配置相关操作类
    /// </summary>
    public class Config : Base.Config
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Config()
        {

        }
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V175
{
    /// <summary>
    /// 导入订单类
    /// </summary>
    public class Order : Base.Order
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Order()
        {

        }
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V175
{
    /// <summary>
    /// 价格类
    /// </summary>
    public class Price : Base.Price
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Price()
        {

        }
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V175
{
    /// <summary>
    /// 商品类
    /// </summary>
    public class Product : Base.Product
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Product()
        {

        }
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T8V175
{
    /// <summary>
    /// 库存相关操作类
    /// </summary>
    public class Stock : Base.Stock
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Stock()
        {

        }
    }
}
