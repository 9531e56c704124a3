using System;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// Feature switches sent by the server, nearly all as strings, so callers compare text rather
    /// than test a bool. isSyncPayBill and isSyncRefundBill are the only int members, and JSON
    /// carrying them as strings or null will not bind the same way. isUploadBuyBill and
    /// isUploadSaleBill work together: when neither is set, in-stock and out-stock bills are
    /// uploaded in their place. Renaming any property changes the JSON key it binds to, so every
    /// name must match the server's spelling exactly, including isOpenMatchMutiGoods and
    /// isOpenMatchMutiStorage.
    /// </summary>
    [Serializable]
    public class Authority
    {
        /// <summary>
        /// 查询商品
        /// </summary>
        public string isQueryProduct { get; set; }

        /// <summary>
        /// 同步商品
        /// </summary>
        public string isSyncProduct { get; set; }

        /// <summary>
        /// 更新商品
        /// </summary>
        public string isSyncUpdateProduct { get; set; }

        /// <summary>
        /// 删除商品
        /// </summary>
        public string isSyncDeleteProduct { get; set; }


        /// <summary>
        /// 同步商品状态
        /// </summary>
        public string isSyncProductStatus { get; set; }

        /// <summary>
        /// 是否匹配多商品工一一对应店铺
        /// </summary>
        public string isOpenMatchMutiGoods { get; set; }

        /// <summary>
        /// 同步商品进价
        /// </summary>
        public string isSyncProductBasePrice { get; set; }

        /// <summary>
        /// 同步商品售价
        /// </summary>
        public string isSyncProductPrice { get; set; }

        /// <summary>
        /// 同步商品调价单
        /// </summary>
        public string isSyncPriceTrace { get; set; }

        /// <summary>
        /// 查询仓库
        /// </summary>
        public string isQueryStorage { get; set; }

        /// <summary>
        /// 同步仓库
        /// </summary>
        public string isSyncStorage { get; set; }

        /// <summary>
        /// 更新仓库
        /// </summary>
        public string isSyncUpdateStorage { get; set; }

        /// <summary>
        /// 删除仓库
        /// </summary>
        public string isSyncDeleteStorage { get; set; }


        /// <summary>
        /// 同步订单
        /// </summary>
        public string isSyncOrder { get; set; }

        /// <summary>
        /// 同步订单回调
        /// </summary>
        public string isSyncOrderCallBack { get; set; }

        /// <summary>
        /// 同步库存
        /// </summary>
        public string isSyncStock { get; set; }

        /// <summary>
        /// 查询客户
        /// </summary>
        public string isQueryCustomer { get; set; }

        /// <summary>
        /// 同步客户
        /// </summary>
        public string isSyncCustomer { get; set; }

        /// <summary>
        /// 更新客户
        /// </summary>
        public string isSyncUpdateCustomer { get; set; }

        /// <summary>
        /// 删除客户
        /// </summary>
        public string isSyncDeleteCustomer { get; set; }


        /// <summary>
        /// 同步取消单据
        /// </summary>
        public string isSyncCancel { get; set; }


        /// <summary>
        /// 同步WMS销售退单
        /// </summary>
        public string isSyncReturnedOrder { get; set; }

        /// <summary>
        /// 同步WMS销售退单回调
        /// </summary>
        public string isSyncReturnedOrderCallBack { get; set; }

        /// <summary>
        /// 同步采购单
        /// </summary>
        public string isSyncBuy { get; set; }

        /// <summary>
        /// 同步采购退单
        /// </summary>
        public string isSyncBuyReturn { get; set; }

        /// <summary>
        /// 同步移仓单
        /// </summary>
        public string isSyncMoveBill { get; set; }

        /// <summary>
        /// 同步调拨单
        /// </summary>
        public string isSyncABill { get; set; }

        // 同步调拨单
        public string isSyncBackABill { get; set; }


        // 查询供应商
        public string isQuerySupplier { get; set; }

        // 同步供应商
        public string isSyncSupplier { get; set; }

        // 更新供应商
        public string isSyncUpdateSupplier { get; set; }

        // 删除供应商
        public string isSyncDeleteSupplier { get; set; }


        /// <summary>
        /// 波次订单同步
        /// </summary>
        public string isSyncWaveOrder { get; set; }

        /// <summary>
        /// 员工查询
        /// </summary>
        public string isQueryEmployee { get; set; }

        /// <summary>
        /// 员工上传
        /// </summary>
        public string isSyncEmployee { get; set; }

        /// <summary>
        /// 员工更新
        /// </summary>
        public string isSyncUpdateEmployee { get; set; }

        /// <summary>
        /// 员工删除
        /// </summary>
        public string isSyncDeleteEmployee { get; set; }

        /// <summary>
        /// 是否上传采购单销售单，如果都没有勾选，则会上传出入库单
        /// </summary>
        public string isUploadBuyBill { get; set; }

        /// <summary>
        /// 是否上传采购单销售单，如果都没有勾选，则会上传出入库单
        /// </summary>
        public string isUploadSaleBill { get; set; }

        /// <summary>
        /// 是否上传会员
        /// </summary>
        public string isSyncMember { get; set; }

        /// <summary>
        /// 提取订单
        /// </summary>
        public string isExtractOrder { get; set; }

        /// <summary>
        /// 提取库存
        /// </summary>
        public string isExtractStock { get; set; }


        /// <summary>
        /// 更新订单
        /// </summary>
        public string isSyncOrderModify { get; set; }

    
        /// <summary>
        /// 更新商城订单状态结果
        /// </summary>
        public string isSyncUpdateEcOrder { get; set; }



        /// <summary>
        /// T+开启多数据源
        /// </summary>
        public string isOpenMultiDb { get; set; }

        /// <summary>
        /// 推送订单回滚
        /// </summary>
        public int isSyncPayBill { get; set; }

        /// <summary>
        /// 退货单回滚
        /// </summary>
        public int isSyncRefundBill { get; set; }

        /// <summary>
        /// 是否订阅入库单
        /// </summary>
        public string isUpInStock { get; set; }

        /// <summary>
        /// 是否订阅出库单
        /// </summary>
        public string isUpOutStock { get; set; }

        /// <summary>
        /// 同步商城商品
        /// </summary>
        public string isSyncEcProduct { get; set; }

        /// <summary>
        /// 同步商城客户
        /// </summary>
        public string isSyncEcCustomer { get; set; }

        /// <summary>
        /// 是否匹配多仓库一一对应店铺
        /// </summary>
        public string isOpenMatchMutiStorage { get; set; }
    }
}
