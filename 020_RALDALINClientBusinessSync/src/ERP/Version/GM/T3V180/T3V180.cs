using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.Base;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T3V180
{
    /// <summary>
    /// 采购相关操作类
    /// </summary>
    public class Buy : T9V180.Buy
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Buy()
        {

        }
     
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T3V180
{
    /// <summary>
    /// 系统配置相关操作类
    /// </summary>
    public class Config : T9V180.Config
    {
       
       /// <summary>
       /// 获取会计科目数据
       /// </summary>
       /// <param name="dbServer">数据库服务器</param>
       /// <param name="dbUser">数据库用户名</param>
       /// <param name="dbPsw">数据库密码</param>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // This override forwards to the four-argument GetAccounting overload with the fixed
            // value "18.0", the same value the T8V180 Config class passes. Keep the two in step
            // unless the editions are meant to differ. Changing the string alters which accounting
            // data this edition reads for every caller that uses the three-argument form. Callers
            // that already call the four-argument overload directly are not affected by this
            // override.
            return  GetAccounting(dbServer, dbUser, dbPsw,"18.0");
        }
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T3V180
{
    /// <summary>
    /// 导入订单类
    /// </summary>
    public class Order : T9V180.Order
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Order()
        {

        }
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T3V180
{
    /// <summary>
    /// 获取导入订单中未使用的的订单
    /// </summary>
    public class OrderM2 :T3V175.OrderM2
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public OrderM2()
        {

        }
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T3V180
{
    /// <summary>
    /// 价格类
    /// </summary>
    public class Price : T9V180.Price
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Price()
        {

        }
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T3V180
{
    /// <summary>
    /// 商品类
    /// </summary>
    public class Product : T9V180.Product
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Product()
        {

        }
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T3V180
{
    /// <summary>
    /// 库存相关操作类
    /// </summary>
    public class Stock : T9V180.Stock
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public Stock()
        {

        }
    }
}

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T3V180
{
    /// <summary>
    /// 往来账类
    /// </summary>
    public class WLZ : T9V180.WLZ
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public WLZ()
        {

        }
    }
}
