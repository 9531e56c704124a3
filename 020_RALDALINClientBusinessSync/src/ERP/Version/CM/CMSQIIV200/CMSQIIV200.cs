using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;


namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV200
{
    /// <summary>
    /// Each class in this file reuses the V190 behaviour unchanged, apart from Config.
    /// </summary>
    public class UploadBuyBill : ERP.Version.CM.CMSQIIV190.UploadBuyBill { }

    // <summary>
    /// 业务单据上传
    /// 采购入库单，采购退货单
    /// </summary>
    public class UploadSaleBill : ERP.Version.CM.CMSQIIV190.UploadSaleBill { }

    // <summary>
    /// WMS模块接口
    /// </summary>
    public class WMS : ERP.Version.CM.CMSQIIV190.WMS { }
    // <summary>
    /// 单号类
    /// </summary>
    public class ABill : ERP.Version.CM.CMSQIIV190.ABill { }

    // <summary>
    /// 往来单位类型
    /// </summary>
    public class AType : ERP.Version.CM.CMSQIIV190.AType { }

    // <summary>
    /// 采购任务单 录入 审核 列表 详情接口
    /// </summary>
    public class Buy : ERP.Version.CM.CMSQIIV190.Buy { }

    /// <summary>
    /// Only the accounting version string differs from V190.
    /// </summary>
    public class Config : ERP.Version.CM.CMSQIIV190.Config
    {
        /// <summary>
        /// 获取认证信息 20.0
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // "20.0" is the version tag passed to the base account lookup for this adapter.
            return GetAccounting(dbServer, dbUser, dbPsw, "20.0");
        }

    }

    // <summary>
    /// 往来单位(供应商客户)信息
    /// </summary>
    public class Customer : ERP.Version.CM.CMSQIIV190.Customer { }

    // <summary>
    /// 往来单位(供应商客户)信息 - 新架构，java做的
    /// </summary>
    public class Customer2 : ERP.Version.CM.CMSQIIV190.Customer2 { }

    // <summary>
    /// 销售订单上传
    /// </summary>
    public class Order : ERP.Version.CM.CMSQIIV190.Order { }

    // <summary>
    /// 销售订单2（辅助功能）
    /// </summary>
    public class OrderM2 : ERP.Version.CM.CMSQIIV190.OrderM2 { }

    // <summary>
    /// 商品价格 - 价格量贩店
    /// </summary>
    public class Price : ERP.Version.CM.CMSQIIV190.Price { }

    // <summary>
    /// 商品价格 - 新架构
    /// </summary>
    public class Price3 : ERP.Version.CM.CMSQIIV190.Price3 { }

    // <summary>
    /// 商品操作
    /// </summary>
    public class Product : ERP.Version.CM.CMSQIIV190.Product { }

    // <summary>
    /// 商品操作
    /// </summary>
    public class Product2 : ERP.Version.CM.CMSQIIV190.Product2 { }

    // <summary>
    /// 仓库操作
    /// </summary>
    public class Stock : ERP.Version.CM.CMSQIIV190.Stock { }



    /// <summary>
    /// 往来单位分类操作
    /// </summary>
    public class WLZ : ERP.Version.CM.CMSQIIV190.WLZ { }
}
