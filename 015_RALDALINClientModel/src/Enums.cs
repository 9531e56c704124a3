/*
 * Declares enums across two namespaces: configuration keys, the option values those settings
 * choose between, and the sync, upload and write-back states of bills, orders, products and cards.
 * Many members carry a Description attribute with Chinese display text, while others, often those
 * added with later numbers, carry none. Several enums declare aliases, names assigned to another
 * member, so one value has more than one name, and ToString may print either. There is no logic
 * here. Any int cast to one of these types becomes whichever member holds that number, so
 * renumbering a member changes the name that every existing number maps to.
 */
namespace RALDALIN.Client.Model
{
    using System.ComponentModel;


    /// <summary>
    /// 上载单据来源类型
    /// </summary>
    public enum RaldalinUploadBillType
    {
        /// <summary>
        /// 销售单
        /// </summary>
        SaleBill = 1,

        /// <summary>
        /// 采购单据
        /// </summary>
        BuyBill = 100,
        /// <summary>
        /// SaleBill is 1 and BuyBill is 100, so the lower-case sale (101) and buy (102) are
        /// distinct values, not aliases. With no member at 0, the default value of this type names
        /// nothing.
        /// </summary>
        sale = 101,
        buy = 102,
    }

    /// <summary>
    /// Success is 1 and failure is -1, which leaves 0, the value any unset field holds, unnamed.
    /// Enum.GetValues orders values as unsigned numbers, so failed (-1, seen as 0xFFFFFFFF) is
    /// listed after success.
    /// </summary>
    public enum RaldalinUploadBillisSync
    {
        /// <summary>
        /// 上载成功
        /// </summary>
        success = 1,

        /// <summary>
        /// 上载失败
        /// </summary>
        failed = -1,
    }

    /// <summary>
    /// Only OrderWarehouse (0) and ProductWarehouse (1) carry Description text. A
    /// DescriptionAttribute lookup on the Chinese-named members 2 to 5 finds none, so any text
    /// shown for them has to come from the member name.
    /// </summary>
    public enum MatchWarehouseEnum
    {
        /// <summary>
        /// 上载匹配仓库按订单仓库
        /// </summary>
        [Description("自动对应订单信息中的仓库信息")]
        OrderWarehouse = 0,

        /// <summary>
        /// 上载匹配仓库按订单商品仓库
        /// </summary>
        [Description("自动对应订单信息中的商品仓库信息")]
        ProductWarehouse = 1,
        引用订单仓库 = 2,
        引用商品仓库 = 3,
        店铺仓库 = 4,
        商家货品资料 = 5,
    }

    /// <summary>
    /// Values 13 to 19 repeat the Description text of values 0 to 6 in a different order. For
    /// example, BuyerMemo (13) and Remarks (0) both read 买家备注, and Contact (19) and Contacts (1)
    /// both read 联系人. A reverse lookup from display text to member therefore finds two candidates
    /// for each of these texts.
    /// </summary>
    public enum SummaryInformationTypeEnum
    {
        [Description("买家备注")]
        Remarks = 0,
        [Description("联系人")]
        Contacts = 1,
        [Description("收货地址")]
        ReceivingAddress = 2,
        [Description("运费信息")]
        FreightInfo = 3,
        [Description("快递公司")]
        DlyCorpName = 4,
        [Description("支付方式")]
        PayType = 5,
        [Description("网店用户")]
        ShopUser = 6,
        [Description("下单类型")]
        Source = 7,
        /// <summary>
        /// Address to UserName (8 to 12) have no Description, so attribute lookups for them return
        /// nothing.
        /// </summary>
        Address = 8,
        BuyMemo = 9,
        Freight = 10,
        ExpressCompany = 11,
        UserName = 12,
        [Description("买家备注")]
        BuyerMemo = 13,
        [Description("运费信息")]
        TransFee = 14,
        [Description("快递公司")]
        DeliverType = 15,
        [Description("收货地址")]
        ReceiverAddr = 16,
        [Description("支付方式")]
        ConsigneeType = 17,
        [Description("网店用户")]
        GuestUID = 18,
        [Description("联系人")]
        Contact = 19,
        /// <summary>
        /// IsCashDelivery's text 下单方式 differs from Source's 下单类型 at 7, so it does not pair with an
        /// earlier member the way 13 to 19 pair with 0 to 6.
        /// </summary>
        [Description("下单方式")]
        IsCashDelivery = 20,
    }

    /// <summary>
    /// 行|商品|物料信息配置
    /// </summary>
    public enum RowSummaryInformationTypeEnum
    { 
        /// <summary>
        /// 行货品编号
        /// </summary>
        [Description("货品编号")]
        SkuNo=0,

        /// <summary>
        /// 行商品名称
        /// </summary>
        [Description("货品名称")]
        SkuName = 1,

        /// <summary>
        /// 行商品规格
        /// </summary>
        [Description("货品规格")]
        SkuSpec = 2,

        /// <summary>
        /// 单据行优惠|折扣信息
        /// </summary>
        [Description("单据行优惠|折扣信息")]
        RowFeeInfo = 3,

        /// <summary>
        /// 优惠活动名称
        /// </summary>
        [Description("优惠活动名称")]
        RowFeeName = 4,

        /// <summary>
        /// 单据行备注信息
        /// </summary>
        [Description("单据行备注信息")]
        RowRemark=5,
        /// <summary>
        /// ShowFee (8) is declared before ShowName (7), and no member takes 6. Enum.GetValues
        /// returns values sorted numerically, not in declaration order, so ShowName is listed
        /// before ShowFee.
        /// </summary>
        ShowFee = 8,
        ShowName = 7,
        Remark = 9,
        /// <summary>
        /// SKUNO (10) differs from SkuNo (0) only in case. A parse with ignoreCase set matches both
        /// spellings, and they hold different values.
        /// </summary>
        SKUNO = 10,
        /// <summary>
        /// GoodsID, GoodsStd, SaleProm and BillRebate reuse the Description text of SkuNo, SkuSpec,
        /// RowFeeName and RowFeeInfo; for example, GoodsID (11) and SkuNo (0) both read 货品编号.
        /// BuyerMemo (13) has no row-level counterpart.
        /// </summary>
        [Description("货品编号")]
        GoodsID = 11,
        [Description("货品规格")]
        GoodsStd = 12,
        [Description("买家备注")]
        BuyerMemo = 13,
        [Description("优惠活动名称")]
        SaleProm = 14,
        [Description("单据行优惠|折扣信息")]
        BillRebate = 15,
    }

    /// <summary>
    /// 同步方式类型
    /// </summary>
    public enum PriceSyncTypeEnum
    {
        [Description("所有单位价格")]
        AllUnit = 0,
        [Description("基础单位价格")]
        BaseUnit = 1,
        /// <summary>
        /// PriceFromERP to ByLevel (2 to 5) carry no Description, while BaseAndAuxiliaryUnit at 6
        /// does. Attribute lookups therefore give text only for 0, 1 and 6.
        /// </summary>
        PriceFromERP = 2,
        主份 = 3,
        Default = 4,
        ByLevel = 5,
        [Description("基础和辅助单位")]
        BaseAndAuxiliaryUnit = 6,
    }

    /// <summary>
    /// 同步方式类型
    /// </summary>
    public enum StockSyncTypeEnum
    {
        [Description("实际库存")]
        ActualQty = 0,
        [Description("虚拟库存")]
        VirtualQty = 1,
        [Description("实际库存总和")]
        ActualQtyTotal = 2,
        /// <summary>
        /// Declaration order is not numeric order here: 9, 10 and 11 come before 6, 12, 7 and 8.
        /// Values 3 to 5 have no member, and the highest value is VirtualStock at 14.
        /// </summary>
        Actual = 9,
        CalculateActualTotal = 10,
        Virtual = 11,
        ErpMinusRaldalinSyncVirQty = 6,
        /// <summary>
        /// Enum.Parse on the text 虚拟库存 gives 12, because that is this member's name. A match on
        /// Description text with the same characters gives VirtualQty (1) or VirtualStock (14)
        /// instead.
        /// </summary>
        虚拟库存 = 12,
        明细明仓 = 7,
        All = 8,
        /// <summary>
        /// ActualStock (13) and VirtualStock (14) carry the same Description text as ActualQty (0)
        /// and VirtualQty (1), so each of those two texts maps back to two values.
        /// </summary>
        [Description("实际库存")]
        ActualStock = 13,
        [Description("虚拟库存")]
        VirtualStock = 14,
    }

    /// <summary>
    /// 生成收款单类型
    /// /// </summary>
    public enum ErpPayBillTypeEnum
    { 
        /// <summary>
        /// 在线支付单
        /// </summary>
        ABill=0,

        /// <summary>
        /// 业务结算单
        /// </summary>
        BizBill=1
    }

    /// <summary>
    /// 价格来源
    /// </summary>
    public enum PriceSourseEnum
    {
        /// <summary>
        /// 物价信息
        /// </summary>
        [Description("物价信息")]
        ProductPrice=0,

        /// <summary>
        /// 分支机构物价信息
        /// </summary>
        [Description("分支机构物价信息")]
        BranchPrice = 1,
        /// <summary>
        /// FromBranch is 7 yet is declared before 3 to 6, and the value 2 has no member.
        /// </summary>
        FromBranch = 7,
        默认基础档案 = 3,
        门店价格 = 4,
        erp = 5,
        系统销售价 = 6,
        /// <summary>
        /// PriceBaseInfo (8) and PriceBranchInfo (9) reuse the Description text of ProductPrice (0)
        /// and BranchPrice (1), so those texts each match two values.
        /// </summary>
        [Description("物价信息")]
        PriceBaseInfo = 8,
        [Description("分支机构物价信息")]
        PriceBranchInfo = 9,
    }

    /// <summary>
    /// Values 0 to 5 and 10 carry Description text, while NameFactory to NamePackageModelType (6 to
    /// 9) have none. NameAndFacturer's 名称+厂家 is a separate value from NameAndFactory's 名称和厂家 at 1.
    /// </summary>
    public enum ProductNameFormatEnum
    {
        [Description("标准模式")]
        normal=0,
        [Description("名称和厂家")]
        NameAndFactory=1,
        [Description("名称和规格")]
        NameAndSpec=2,
        [Description("名称和型号")]
        NameAndModel=3,
        [Description("名称加规格加型号")]
        NameAndSpecAndModel=4,
        [Description("名称")]
        Name = 5,
        NameFactory = 6,
        NamePackage = 7,
        NameModelType = 8,
        NamePackageModelType = 9,
        [Description("名称+厂家")]
        NameAndFacturer = 10,
    }

    /// <summary>
    /// 错误码
    /// </summary>
    public enum EnumRALDALINErrorCode
    {
        /// <summary>
        /// Member values run from 0 to 13, while each Description holds a separate digit string.
        /// The number produced by casting or storing a member is the member value, never the
        /// Description code.
        /// </summary>
        [Description("001")]
        traceInfo = 0,

        [Description("002")]
        runtimeError = 1,

        /// <summary>
        /// Description codes grow in three-digit groups, each starting with its parent's code:
        /// 002001 begins with runtimeError's 002, and runtimeErrorExtractError's 002001001 begins
        /// with 002001.
        /// </summary>
        [Description("002001")]
        runtimeErrorExtract = 2,
        [Description("002001001")]
        runtimeErrorExtractError = 3,
        [Description("002001002")]
        runtimeErrorExtractTimeout = 4,

        [Description("005001003")]
        dataErrorBillRemoveWarning = 5,

        [Description("003001")]
        extract404 = 6,
        [Description("003002")]
        extractLoginFailed = 7,
        [Description("003003")]
        extractOffline = 8,
        /// <summary>
        /// Members 9 to 13 have no Description, so an attribute-based code lookup returns nothing
        /// for them.
        /// </summary>
        数据库读取超时 = 9,
        数据库不可用 = 10,
        数据库登录失败 = 11,
        抽数代码错误 = 12,
        NetworkException = 13,
    }

    /// <summary>
    /// Numbering starts at 1, so 0, the value of an unset field, names no member.
    /// </summary>
    public enum RaldalinProductFailState
    {
        /// <summary>
        /// 添加
        /// </summary>
        [Description("新增")]
        Add = 1,

        /// <summary>
        /// 修改
        /// </summary>
        [Description("修改")]
        Update = 2,

        /// <summary>
        /// 删除
        /// </summary>
        [Description("删除")]
        Delete = 3,
    }

    /// <summary>
    /// 价格跟踪同步类型
    /// </summary>
    public enum PriceTrackSyncTypeEnum
    {
        /// <summary>
        /// 标准
        /// </summary>
        [Description("标准价格跟踪")]
        normal = 0,
        /// <summary>
        /// 含税
        /// </summary>
        [Description("同步含税价格")]
        taxed = 1,

        /// <summary>
        /// 折后
        /// </summary>
        [Description("同步折后单价")]
        disPrice = 2,
        N = 3,
        T = 4,
        P = 5,
        不同步 = 6,
        含税执行价 = 7,
        折扣执行价 = 8,
        /// <summary>
        /// TracedPrice, TaxedPrice and DisPrice alias 0, 1 and 2, which leaves 9 to 11 unnamed; the
        /// list resumes at 12. The alias fields carry no attribute. A Description lookup through
        /// the field named by ToString finds text only if ToString picks the original name, normal,
        /// rather than TracedPrice. DisPrice and disPrice differ only in case but share the value
        /// 2.
        /// </summary>
        TracedPrice = normal,
        TaxedPrice = taxed,
        DisPrice = disPrice,
        服务默认值 = 12,
        转成含税价 = 13,
        转成折扣值 = 14,
        ERP售价 = 15,
        ERP售价含税 = 16,
        ERP售价不含税 = 17,
        /// <summary>
        /// Like every member from 3 to 20, AllCustomerGroup has no Description. Only 0 to 2 carry
        /// attribute text.
        /// </summary>
        AllCustomerGroup = 18,
        ERP折扣后价格同步商城 = 19,
        ERP使用含税价格同步商城 = 20,
    }

    /// <summary>
    /// Only PriceTrack (0) and CustomerAgreementPrice (1) carry Description text; RaldalinUser to
    /// SalePrice (2 to 9) carry none.
    /// </summary>
    public enum PriceTrackSyncSourceEnum
    {
        [Description("价格跟踪")]
        PriceTrack = 0,
        [Description("客户协议价")]
        CustomerAgreementPrice = 1,
        RaldalinUser = 2,
        ERP = 3,
        price = 4,
        capp = 5,
        CustomerPrice = 6,
        Ess = 7,
        Crm = 8,
        SalePrice = 9,
    }


    /// <summary>
    /// The enum holds one option, 0, which is also the default of an unset value, so an
    /// uninitialised field already selects ErpCode. EnumIdentification has a key with the same name
    /// at 76; the two are separate types.
    /// </summary>
    public enum UpOrderWarehouse
    {
        [Description("ERP仓库编号")]
        ErpCode = 0,
    }

    /// <summary>
    /// Same single-option shape as UpOrderWarehouse: the default 0 is ErpCode. The same-named key
    /// in EnumIdentification is 77.
    /// </summary>
    public enum UpOrderCustomer
    {
        [Description("ERP客户编号")]
        ErpCode = 0,
    }

    /// <summary>
    /// Same single-option shape again: the default 0 is ErpCode. The same-named key in
    /// EnumIdentification is 78.
    /// </summary>
    public enum UpOrderProduct
    {
        [Description("ERP商品编号")]
        ErpCode  = 0,
    }

    /// <summary>
    /// 采购单带出结算中心
    /// </summary>  
    public enum PurchaseStypeByEType
    {
        [Description("根据仓库自动带出分支机构")]
        StockToBranch = 0,
        [Description("根据业务员或往来单位关联职员自动带出分支机构")]
        CusToBranch = 1,
        /// <summary>
        /// BelongStock and BelongEmployee (2, 3) have no Description, unlike StockToBranch and
        /// CusToBranch.
        /// </summary>
        BelongStock = 2,
        BelongEmployee = 3,
    }

    /// <summary>
    /// 配置项标识
    /// </summary>
    public enum EnumIdentification
    {
        /// <summary>
        /// Keys rise by one in declaration order from 0 to 452 with no gaps, so a key appended
        /// after 门店ID_PJ_ID would take 453. Inserting a key mid-list and renumbering the rest would
        /// change which key each later number casts to.
        /// </summary>
        ErpApiUrl = 0,
        ErpAppId = 1,
        ErpAppSecret = 2,
        ErpApiToken = 3,
        ReceivingSystemIdentification = 4,
        ETypeId = 5,
        isMatchUnit = 6,
        isDownPayBill = 7,
        isDownRefundBill = 8,
        /// <summary>
        /// Keys 0 to 8 carry no Description. PayBillWayType at 9 is the first key with display
        /// text, and later keys are annotated only in part.
        /// </summary>
        [Description("生成收款单方式")]
        PayBillWayType = 9,
        isDownOrderZZHK = 10,
        AutoSelectStypeByEType = 11,
        [Description("(客户名称相同、编号相同、手机号相同）自动设置对应关系")]
        autoDownLoadCustomer = 12,
        [Description("客户下载后指定目录配置信息")]
        CustomerParent = 13,
        [Description("新客户前缀")]
        CustomerPrefix = 14,
        DownLoadOrderType = 15,
        BillGoodsBatchType = 16,
        SummaryInformation = 17,
        RowSummaryInformation = 18,
        isMatchWarehouse = 19,
        MatchWarehouseType = 20,
        isOpenFastSync = 21,
        StockSyncType = 22,
        PriceSyncType = 23,
        isBillDraft = 24,
        isABillDraft = 25,
        isAddBuyBillBySaleBill = 26,
        /// <summary>
        /// ApiUrl, AppId and AppSecret (27 to 29) are separate keys from ErpApiUrl, ErpAppId and
        /// ErpAppSecret (0 to 2), each with its own value.
        /// </summary>
        ApiUrl = 27,
        AppId = 28,
        AppSecret = 29,
        Consignor_Id = 30,
        ConsignorCode = 31,
        ConsignorName = 32,
        Storage_Id = 33,
        StorageName = 34,
        isUploadSaleBill = 35,
        isUploadBuyBill = 36,
        UploadBuyBillType = 37,
        UploadSaleBillType = 38,
        isSyncMember = 39,
        PriceSourse = 40,
        /// <summary>
        /// productNameFormat (41) and ProductNameFormat (324) differ only in case but are different
        /// keys. The same holds for priceTrackSyncType (60) and PriceTrackSyncType (320), and for
        /// autoDownLoadCustomer (12) and AutoDownLoadCustomer (196). A parse with ignoreCase set
        /// matches both spellings of each pair.
        /// </summary>
        productNameFormat = 41,
        CalculationDiscount = 42,
        CalculationDiscountType = 43,
        CustomFields = 44,
        ToDayHandSyncFullOrderCount = 45,
        ToMonthTimeHandSyncFullOrderCount = 46,
        ToMonthTimeHandSyncFullReturnOrderCount = 47,
        ToMonthTimeHandSyncFullAbillCount = 48,
        syncAllStylePriceTrack = 49,
        productSpecAutoAnlysisType = 50,
        dlyCorp = 51,
        waybill = 52,
        isSplitBill = 53,
        SyncCustomerType = 54,
        [Description("同步订单收款状态")]
        isSyncOrderPayState = 55,
        isOpenMatchMutiGoods = 56,
        [Description("是否计算单据的优惠信息")]
        isCalcBillFeeInfo = 57,
        /// <summary>
        /// isSyncOrderStopOutStorage (58) and IsSyncOrderStopOutStorage (318) differ only in case
        /// and hold different values.
        /// </summary>
        [Description("同步订单终止状态")]
        isSyncOrderStopOutStorage = 58,
        [Description("价格跟踪同步来源")]
        PriceTrackSyncSource = 59,
        [Description("价格跟踪同步类型")]
        priceTrackSyncType = 60,
        [Description("同步实际库存总和时不包含以下仓库的数量")]
        excloudWarehouse = 61,
        [Description("财贸双全Api配置信息")]
        RENMETRAApiInfo = 62,
        [Description("是否开启上传客户最后下单时间")]
        isSyncCustomerOrderLastTime = 63,
        [Description("配置消息推送")]
        MsgPushCfg = 64,
        [Description("(商品名称相同、编号相同、条码相同）自动设置对应关系")]
        autoDownLoadProduct = 65,
        [Description("商品下载后指定目录配置信息")]
        productParent = 66,
        ExtractOrderStartTime = 67,
        PrePriceMaxCount = 68,
        IsSyncOrderModify = 69,
        [Description("回传序列号")]
        SyncOrderDetailSerial = 70,
        [Description("同步收款单例外的收款方式")]
        ExcloudPayBill = 71,
        [Description("多账套拆分类型")]
        MultiBillSplitType = 72,
        /// <summary>
        /// This key shares its name with the enum PurchaseStypeByEType declared above. Here it is
        /// only the key 73, and IPurchaseStypeByEType at 157 is a further, separate key.
        /// </summary>
        [Description("采购单自动带出分支机构")]
        PurchaseStypeByEType = 73,
        [Description("订单仅同步一次")]
        isSyncOrderOnlyOne = 74,
        [Description("退货单仅同步一次")]
        isSyncReturnedOrderOnlyOne = 75,
        [Description("上载单据仓库对应规则")]
        UpOrderWarehouse = 76,
        [Description("上载单据客户对应规则")]
        UpOrderCustomer = 77,
        [Description("上载单据商品对应规则")]
        UpOrderProduct = 78,
        [Description("WMS或第三方调用接口生成ERP新单据时的默认制单人")]
        BillDefaultEtype = 79,
        [Description("上载单据在WMS或第三方显示的来源")]
        BillSource = 80,
        [Description("回执仓库来源")]
        BackWarehouseSource = 81,
        [Description("允许上载库存相关的单据")]
        UpAllowWarehouse = 82,
        [Description("上载商品体积字段")]
        UpVolume = 83,
        [Description("是否跳过erp的审核流程配置")]
        IsSkipErpBillAudit = 84,
        [Description("当订单满足审核条件时，不自动提交erp审核")]
        IsNotSubmitErpBillAudit = 85,
        [Description("是否开启同步库存时同步成本单价")]
        IsSyncErpCostPriceWhileSyncStock = 86,
        [Description("单据表头自定义字段对应关系")]
        BillHeaderCustomFieldRelation = 87,
        [Description("单据表体自定义字段对应关系")]
        BillBodyCustomFieldRelation = 88,
        [Description("订单发货同时修改订单")]
        isSyncOrderCallBackModifyOrder = 89,
        [Description("虚拟库存下同步库存预占")]
        StockCampOn = 90,
        [Description("上载商品重量字段")]
        UpWeight = 91,
        [Description("数据分享设置")]
        ShareProductsConfig = 92,
        [Description("设置例外仓库不同步订单")]
        ExceptWarehouse = 93,
        [Description("是否同步移库单")]
        isSyncMoveBill = 94,
        [Description("是否同步采购退货单")]
        isSyncBuyReturn = 95,
        [Description("是否同步付款单")]
        isSyncPayment = 96,
        [Description("往来账查询默认显示分支机构")]
        DefaultStypeIdByWLZ = 97,
        [Description("运费分配模式")]
        FreightDistributeType = 98,
        [Description("有优惠时自动标记为促销价")]
        IsMarkPromoPrice = 99,
        [Description("设置退货单例外仓库不同步订单")]
        ReturnOrderExceptWarehouse = 100,
        [Description("单据过账不进行验证编码")]
        NotVerifyCode = 101,
        [Description("第三方回写备注写入摘要或说明")]
        SummaryOrComment = 102,
        [Description("是否添加API日志")]
        IsAddRaldalinApiLog = 103,
        [Description("是否开启修改ec订单")]
        isSyncUpdateEcOrder = 104,
        [Description("是否开启客户分类修改")]
        IsOpenModifyEcShopStoreType = 105,
        [Description("分支机构默认收款账户")]
        DefaultStypeAtype = 106,
        [Description("同步到商城商品批次信息配置")]
        ToEcShopGoodsBatchNo = 107,
        [Description("是否开启一品多条码")]
        IsMultipleBarCodes = 108,
        [Description("货主对应关系类型")]
        OwnerRelationsType = 109,
        [Description("货主对应关系")]
        OwnerRelations = 110,
        [Description("基础信息默认货主")]
        BaseInfoOwner = 111,
        [Description("开启上传商品默认仓库")]
        IsOpenUpdateProductDefStorage = 112,
        [Description("虚拟库存发货时扣减库存")]
        VirtualQtyIsDeductStock = 113,
        [Description("自动下载新客户是否关联业务员")]
        AutoDownLoadCustomerRelatedEmp = 114,
        [Description("是否读取商品里面的默认库位")]
        IsOpenProductCargo = 115,
        [Description("第三方回写单据时，是否写入生产日期/效期等")]
        IsSetDate = 116,
        [Description("库存同步商品单位类型")]
        StockSyncUnitType = 117,
        [Description("仅同步副单位")]
        ProductOnlySyncSideUnit = 118,
        [Description("仅同步副单位")]
        IsOpenDataPush = 119,
        [Description("第三方回写单据回写时，是否原单日期为准")]
        IsBillDate = 120,
        [Description("退货单失败重试次数，0表示不限制")]
        ReturnOrderFaildRetryTimes = 121,
        [Description("是否在服务端重新计算退货订单价格，金额，默认不计算")]
        CalculateReturnedOrder = 122,
        [Description("辉煌示例专版Api配置信息")]
        SymeViaApiInfo = 123,
        [Description("下载退货单订单类型")]
        DownLoadReturnedOrderType = 124,
        [Description("回写状态使用ERP仓配管理")]
        IsErpWarehouseManagement = 125,
        /// <summary>
        /// From PassA_Bill (126) to the last key (452), no key carries a Description, so attribute
        /// lookups for any of these 327 keys return nothing.
        /// </summary>
        PassA_Bill = 126,
        ABill_Download_Mode = 127,
        AutoDownCtm = 128,
        AutoDownCtmParentId = 129,
        AutoDownCtmPrefix = 130,
        PayStatus = 131,
        SCT = 132,
        QUERY_STOCK_WITH_ERP_COST_PRICE = 133,
        GoodsBatchMRQD = 134,
        /// <summary>
        /// UPLOADBUYBILLTYPE (135), UploadBuyBillType (37) and UPLOAD_BUY_BILL_TYPE (437) are three
        /// spellings with three values. Likewise, UPLOADSALEBILLTYPE (136), UploadSaleBillType (38)
        /// and UPLOAD_SALE_BILL_TYPE (438) are distinct, as are isUploadSaleBill (35) and
        /// IS_UPLOAD_SALE_BILL (435).
        /// </summary>
        UPLOADBUYBILLTYPE = 135,
        UPLOADSALEBILLTYPE = 136,
        ProductSpecBaseSku = 137,
        IsImportBill = 138,
        SwitchSpecialChar = 139,
        BillOwnerBaseInfo = 140,
        BillOwnerSetType = 141,
        ThirdOrderMD5 = 142,
        BusinessLib107 = 143,
        返回仓库编号来源 = 144,
        默认制单人编号 = 145,
        默认值 = 146,
        OutSetWarehouseManagementStatus = 147,
        IsSetBillDate = 148,
        STypeATypeRelation = 149,
        AtypeID = 150,
        BtypeID = 151,
        ParID = 152,
        IsStypeControl = 153,
        MatchKeys = 154,
        CustomColumns = 155,
        PTC入库单出库单批次不一致不推送 = 156,
        IPurchaseStypeByEType = 157,
        IPriceSyncType = 158,
        ProductQuery_2 = 159,
        SKIP_AUDIT_OREDER = 160,
        配置自动选择组织职员方式 = 161,
        配置职员匹配账户TypeIDs = 162,
        AutoSelectAtypeByEType = 163,
        ProductParentID = 164,
        default_Atype = 165,
        商城客户对应ERP的联系人类型 = 166,
        ButtonCancel = 167,
        UpInOutOrderBillKids = 168,
        DownABillType = 169,
        StypeAtypeModel = 170,
        /// <summary>
        /// EtypeID (171) and ETypeId (5) differ only in case and hold different values.
        /// </summary>
        EtypeID = 171,
        PaynameF4Unused = 172,
        Payments = 173,
        /// <summary>
        /// The keys atype, AtypeID, Atype, AtypeId and atypeId hold 174, 150, 194, 195 and 277. A
        /// parse with ignoreCase set on any of these spellings meets several members with different
        /// values.
        /// </summary>
        atype = 174,
        ex_erp_expId = 175,
        ex_erp_waybill = 176,
        ccPriceTrackSync = 177,
        CMPriceNum = 178,
        CM_DEFAULT_PARID = 179,
        OutboundDefaultEtypeID = 180,
        EnableMatchWarehouse = 181,
        SetDlyCorpFiled = 182,
        SetWaybillFiled = 183,
        是否启用商品优惠计算 = 184,
        商品优惠价计算方式 = 185,
        TrackPriceName = 186,
        SaveErpBTypeID = 187,
        RENMETRAWldwfl = 188,
        IsWmsInstockKtypes = 189,
        MGT46 = 190,
        orderDlyCropNo = 191,
        AccountingApplyDeptNo = 192,
        CustomerParentType = 193,
        Atype = 194,
        AtypeId = 195,
        AutoDownLoadCustomer = 196,
        YSBtypeDefault = 197,
        /// <summary>
        /// CardTypeID (198) and CardTypeId (245) differ only in the case of the final letter and
        /// are different keys.
        /// </summary>
        CardTypeID = 198,
        OStore连接地址 = 199,
        商品自定义字段 = 200,
        往来单位仓库Id = 201,
        _AccountType = 202,
        CreateName = 203,
        EtypeInfo = 204,
        FZDRP58PchUserConfilInfo = 205,
        RALDALINExtConfTenantERPETypeIdField = 206,
        签收ETypeId = 207,
        AccountConfig = 208,
        CustomerCfg = 209,
        insertCustomerAdvancedCfg = 210,
        tms_dlycorpName = 211,
        tms_dlyCode = 212,
        PriceTrackAuthoSource = 213,
        PriceShowLimit = 214,
        PRICETRACKCUSTOMER = 215,
        OpenStorageRelation = 216,
        MatchWarehouse = 217,
        IsCalculationDiscountType = 218,
        OrderIndex_ExpressCompany = 219,
        OrderIndex_Waybill = 220,
        IsERPPriceValid = 221,
        PriceTraceSyncType = 222,
        ERPCUSTOMERSKSSTYPEID = 223,
        ShopCustomerHigherStoreNo = 224,
        PARAM_BTYPE_DEID = 225,
        AId = 226,
        WEBSITE_YWLX = 227,
        团队 = 228,
        客户绑定业务员类别 = 229,
        ERPPayGatheringClear = 230,
        ExpressCompany = 231,
        IsLineOrder = 232,
        HHDlyCorpName = 233,
        HHDlyCorpNumber = 234,
        OrderM2ErpDlyCorpCodeField = 235,
        OrderM2ErpWaybillCodeField = 236,
        PriceCount = 237,
        _raldalin_product_volume = 238,
        _raldalin_product_weight = 239,
        _raldalin_addEcShopSku_customField = 240,
        _raldalin_erp_add_product = 241,
        优惠指标配置 = 242,
        FreightApportionment = 243,
        IsSubStandardPriceFromFee = 244,
        CardTypeId = 245,
        SeldaZoBatchControlBillNo = 246,
        V004 = 247,
        OrderDeductionFee = 248,
        ErpLogisticsBodyNumbersFldName = 249,
        ErpLogisticsSingularNumbersFldName = 250,
        ErpDlyCorpcode = 251,
        ErpWayBillCode = 252,
        PRESALEPRICENUM = 253,
        VELUMK = 254,
        WEIGHTK = 255,
        扩展仓库体积 = 256,
        扩展仓库重量 = 257,
        ABill = 258,
        AUTO_CUSTOMER_CREATE_CUSTOMERID = 259,
        AUTO_DOWNLOAD_CUSTOMER_CLASSID = 260,
        PartnerClassId = 261,
        付款科目 = 262,
        ERP_PARENT_CATID = 263,
        OrderTaxInclude = 264,
        OrderImportRowSummaryInformationTypeEnum = 265,
        ImportOrderDetailSerial = 266,
        MarkPromoPrice = 267,
        OrderImportSummaryInformationTypeEnum = 268,
        AutoSelectStkInRecord = 269,
        CommonConfig_IsMatchUnit = 270,
        CommonConfig_IsMatchWarehouse = 271,
        PlaceOrder_CalculationDiscount = 272,
        SuZhouSR = 273,
        DownAutoCustomerMode = 274,
        ReadOnlyTradeMemo = 275,
        不计算折扣 = 276,
        atypeId = 277,
        PriceSource = 278,
        OrderUpdatePriceAllStore = 279,
        SyncProduct_CustomField = 280,
        Btype = 281,
        Vip = 282,
        Default = 283,
        SendShopSell = 284,
        ExpressSfee = 285,
        SymeVia = 286,
        RaldalinExtConfigKey = 287,
        ShopPreSalePriceCount = 288,
        IS_USE_ACTUAL_AMOUNT = 289,
        IsMulti2Delivery = 290,
        ErpProductShareRule = 291,
        SyncDataTime = 292,
        暖贝实体店自发单生成采购单 = 293,
        财捷lWMS接口API = 294,
        财捷lWMS接口API用户ID = 295,
        财捷lWMS接口API用户密钥 = 296,
        IsAutoCreateBuyBill = 297,
        MsgConfig = 298,
        设置组织机构 = 299,
        SyncBuyReturn = 300,
        SyncPaymentBill = 301,
        FastSync = 302,
        SyncProductMultipleBarCodes = 303,
        RaldalinFlag_OptionsSyncRefundBill = 304,
        RaldalinFlag_OptionsSyncABill = 305,
        RaldalinFlag_ExcPayBiz = 306,
        RaldalinFlag_Follow_OnlinePayWay = 307,
        IsInsertTime = 308,
        EnabledSetStoreType = 309,
        syncCustomerOrderLastTimeMoreApi = 310,
        UpInStockNormalAllowWarehouse = 311,
        isAddAPILog = 312,
        isDownOrderAboutContainSplit = 313,
        ListIsSyncOrderModify = 314,
        isAutoCreateImportOrder = 315,
        orderNoVerifyRegEx = 316,
        AutoSyncOrderCollect = 317,
        IsSyncOrderStopOutStorage = 318,
        RALDALIN_PIC_FAST_UPLOAD = 319,
        PriceTrackSyncType = 320,
        FastSyncProductCatalog = 321,
        s15_推普通件品为可用库存 = 322,
        d22_库存同步类型 = 323,
        ProductNameFormat = 324,
        AuditSuccessUpdateEcOrder = 325,
        EC返回条码列表 = 326,
        UploadBuy = 327,
        NoneConfig = 328,
        CJL_WMS_ApiUrl = 329,
        CJL_WMS_AppId = 330,
        CJL_WMS_AppSecret = 331,
        CJL_WMS_Consignor_Id = 332,
        CJL_WMS_ConsignorCode = 333,
        CJL_WMS_ConsignorName = 334,
        CJL_WMS_Storage_Id = 335,
        CJL_WMS_StorageName = 336,
        UploadSale = 337,
        isOpenSplitOrder = 338,
        AccountID = 339,
        EnableRefund = 340,
        EnableSyncPayState = 341,
        EnableOrderStopOutStorage = 342,
        EnableSyncMoveBill = 343,
        EnableSyncBuyReturn = 344,
        EnableSyncPayment = 345,
        ABillIdentification = 346,
        KCP = 347,
        BPJMDM = 348,
        ChangeOilFillSubCompany = 349,
        CommonSetting = 350,
        SCSK = 351,
        SYNCSTORE = 352,
        ENABLED_SERVICE_VERSION = 353,
        RaldalinOwner = 354,
        RaldalinOwnerRelationsType = 355,
        AutoSelectStype = 356,
        AddActionLogtype = 357,
        /// <summary>
        /// This key shares its name with the enum PriceSourseEnum declared above. As a key it is
        /// only 358, unrelated to that type's values 0 to 9, and it is separate from PriceSourse
        /// (40) and PriceSource (278).
        /// </summary>
        PriceSourseEnum = 358,
        RaldalinExtConfigQueryWithSKU = 359,
        RaldalinExtConfigMode = 360,
        RaldalinExtFreightCalculateRule = 361,
        Erec = 362,
        CustomFieldOrder = 363,
        CustomFieldOrderHeader = 364,
        RaldalinExtConfigItemId = 365,
        RaldalinExtConfigTagID = 366,
        RaldalinExtConfigESModifiable = 367,
        queryCustomerField = 368,
        RaldalinExtConfigProductNameFormat = 369,
        RaldalinExtConfigStockSyncType = 370,
        RaldalinExtConfigintegerCustomerType = 371,
        RaldalinExtConfigIsOpenMatchMutiGoods = 372,
        RaldalinExtIsSyncCustomerOrderLastTimeSP = 373,
        RaldalinExtStockSyncUnit = 374,
        IsSyncBranchPrice = 375,
        ReturnedOrderOrderNoField = 376,
        OrderStockOutDateField = 377,
        SaleMan = 378,
        CusParent = 379,
        FeeSaleType = 380,
        ReturnedOrderTypeODropShip = 381,
        OrderType = 382,
        OrderModifySyncToERP = 383,
        isSplitOrder = 384,
        OutStockBillType = 385,
        OrderDiscountCalculation = 386,
        IgnoreCustomerRALDALINCustomerId = 387,
        IsSyncGoodsWithOdd = 388,
        /// <summary>
        /// IsOpenMatchMutiGoods (389) and isOpenMatchMutiGoods (56) differ only in case, and
        /// RaldalinExtConfigIsOpenMatchMutiGoods (372) is a third key. Likewise,
        /// IsSyncCustomerOrderLastTime (390) and isSyncCustomerOrderLastTime (63) are different
        /// values.
        /// </summary>
        IsOpenMatchMutiGoods = 389,
        IsSyncCustomerOrderLastTime = 390,
        CustomerType = 391,
        PushMsgConfig = 392,
        UpKtype = 393,
        RaldalinOwnerRelation = 394,
        OrderCall = 395,
        OrderCallB = 396,
        OrderCallC = 397,
        OrderC = 398,
        FullOrderCompared = 399,
        SynUpdateOrderStatus = 400,
        AutoSelectRate = 401,
        UnitFare = 402,
        IsDownReturnOrder = 403,
        todaySyncFullOrderCount = 404,
        强制同步订单当月已同步次数 = 405,
        SyncUpdateSalePrice = 406,
        SyncUpdateCostDetailAmount = 407,
        IsOpenMatchMutiStore = 408,
        GoodsBatchNo = 409,
        k55555 = 410,
        IsSameWithPurchase = 411,
        ReturnedOrderMonthSyncCount = 412,
        ShopCusParent = 413,
        CuszTypeID = 414,
        ParentID = 415,
        ExcludeStockQtyKIds = 416,
        UpStockKtypeId = 417,
        E8DynamicType = 418,
        AssociatedDepots = 419,
        ShopAuthority = 420,
        商城价格同步价格类型 = 421,
        /// <summary>
        /// API_URL to STORAGE_ID (422 to 426), apiUrl to storageName (427 to 434) and the CJL_WMS_
        /// keys (329 to 336) are further groups with similar names. Every key in them has its own
        /// value.
        /// </summary>
        API_URL = 422,
        APP_ID = 423,
        SECRET_ID = 424,
        CONSIGNOR_ID = 425,
        STORAGE_ID = 426,
        apiUrl = 427,
        appId = 428,
        appSecret = 429,
        consignorId = 430,
        consigorCode = 431,
        consigorName = 432,
        storageId = 433,
        storageName = 434,
        IS_UPLOAD_SALE_BILL = 435,
        IS_UPLOAD_BUY_BILL = 436,
        UPLOAD_BUY_BILL_TYPE = 437,
        UPLOAD_SALE_BILL_TYPE = 438,
        AutoDownLoadCustomerType = 439,
        ErpDownLoadOrderType = 440,
        DateBatchDefault = 441,
        ExcelSummaryInformationType = 442,
        ExcelRowSummaryInformationType = 443,
        ErpPriceSyncType = 444,
        ErpPriceSyncSourceType = 445,
        SkuNameFormat = 446,
        ExcludeSyncPayBillPayMannerName = 447,
        StypeAtypeRelation = 448,
        SyncABillTimesNumByTimeRangeMonthLimit = 449,
        Url = 450,
        AppConfig = 451,
        /// <summary>
        /// This is the highest key, 452. Enum.GetValues lists keys in declaration order here,
        /// because declaration order and numeric order agree across this enum.
        /// </summary>
        门店ID_PJ_ID = 452,
    }

    /// <summary>
    /// 同步订单修改内容
    /// </summary>
    public enum IsSyncOrderModify
    {
        [Description("明细数量修改")]
        UpdateOrderItemQty = 0,
        [Description("订单备注、收货信息等")]
        UpdateOrderMemo = 1,
        [Description("订单金额")]
        UpdateOrderPrice = 2,
        [Description("订单明细")]
        UpdateOrderItem = 3,
        /// <summary>
        /// TranferInfo to OrderInfo (4 to 7) carry no Description, unlike the first four members.
        /// EnumIdentification has a key named IsSyncOrderModify at 69, which is a different type.
        /// </summary>
        TranferInfo = 4,
        OrderModifyPrice = 5,
        OrderModifyBuyNum = 6,
        OrderInfo = 7,
    }

    /// <summary>
    /// 库存同步商品单位类型
    /// </summary>
    public enum StockSyncUnitType
    {
        /// <summary>
        /// BaseUnit is 0, so an unset value selects the base unit.
        /// EnumIdentification.StockSyncUnitType (117) is a separate key with the same name.
        /// </summary>
        [Description("基础单位")]
        BaseUnit = 0,
        [Description("浮动单位")]
        SideUnit = 1,
    }

    /// <summary>
    /// 回写单据枚举
    /// </summary>
    public enum UploadBackBillTypeEnum
    {
        /// <summary>
        /// 通用通知单
        /// </summary>
        [Description("通知单")]
        notice = 0,

        /// <summary>
        /// 出入库单
        /// </summary>
        [Description("出入库单")]
        inOrOutBill = 1,
        生成相关入库单 = 2,
        采购进货退单 = 3,
        采购退货出库单 = 4,
        ErpSale = 5,
        销售通知单 = 6,
        /// <summary>
        /// 出入库单 (7) matches the Description text of inOrOutBill but is a separate value: Enum.Parse
        /// on 出入库单 returns 7, while a Description match returns 1.
        /// </summary>
        出入库单 = 7,
    }

    /// <summary>
    /// 采购单类型
    /// </summary>
    public enum UploadBuyBillTypeEnum
    {
        /// <summary>
        /// 采购入库单
        /// </summary>
        [Description("采购入库单")]
        buy = 0,

        /// <summary>
        /// 采购订单+回写采购入库单
        /// </summary>
        [Description("采购订单+回写采购入库单")]
        buyOrderAndCallBack = 1,

        /// <summary>
        /// 采购退货单
        /// </summary>
        [Description("采购退货单")]
        buyOrderReturn = 2,

        /// <summary>
        /// 采购订单+回写估价入库单
        /// </summary>
        [Description("采购订单+回写估价入库单")]
        evaluateOrderAndCallBack = 3,
        /// <summary>
        /// PurStockIn to 估价入库单 (4 to 8) have no Description and are separate values, not aliases of
        /// 0 to 3.
        /// </summary>
        PurStockIn = 4,
        BuyOrder = 5,
        BuyReturnOrder = 6,
        采购单 = 7,
        估价入库单 = 8,
    }

    /// <summary>
    /// 销售单类型
    /// </summary>
    public enum UploadSaleBillTypeEnum
    {
        /// <summary>
        /// 销售出库单
        /// </summary>
        [Description("销售出库单")]
        sale = 0,

        /// <summary>
        /// 销售订单+回写销售出库单
        /// </summary>
        [Description("销售订单+回写销售出库单")]
        saleOrderAndCallBack = 1,

        /// <summary>
        /// 销售退货单
        /// </summary>
        [Description("销售退货单")]
        saleOrderReturn = 2,
        /// <summary>
        /// Values jump from 2 to 7, 8 and 9, then to 6 and 10, which leaves 3 to 5 unnamed.
        /// Enum.GetValues lists Purchase (6) before SalBill (7), even though Purchase is declared
        /// after SalRetOrder.
        /// </summary>
        SalBill = 7,
        SalOrder = 8,
        SalRetOrder = 9,
        Purchase = 6,
        /// <summary>
        /// 销售出库单 (10) has the same text as sale's Description at 0: Enum.Parse of that text gives
        /// 10, while a Description match gives 0.
        /// </summary>
        销售出库单 = 10,
    }

    /// <summary>
    /// 会员卡同步状态
    /// </summary>
    public enum VipCardSyncState
    {
        /// <summary>
        /// 未同步
        /// </summary>
        [Description("未同步")]
        NotSync = 0,

        /// <summary>
        /// 同步成功
        /// </summary>
        [Description("同步成功")]
        Success = 1,

        /// <summary>
        /// 同步失败
        /// </summary>
        [Description("同步失败")]
        Failed = 2,
        sameSyncFailed = 3,
        /// <summary>
        /// Fail and Succeed alias 2 and 1, so converting the value 2 to a string may give Failed or
        /// Fail. The alias fields carry no Description.
        /// </summary>
        Fail = Failed,
        Succeed = Success,
    }
}

namespace RALDALIN.Client.Model.Enum
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// 多账套抓取方式
    /// </summary>
    public enum EnumExtractDataTimesType
    {
        /// <summary>
        /// 持续抓取
        /// </summary>
        none = 0,

        /// <summary>
        /// 执行一次
        /// </summary>
        once = 1,
    }

    /// <summary>
    /// Numbering starts at 1, so 0, the value of an unset field, names no member. Only WMS and ERP
    /// (1, 2) carry Description text.
    /// </summary>
    public enum EnumBackWarehouseSource
    {
        /// <summary>
        /// 以传入仓库为准
        /// </summary>
        [Description("以回执传入仓库为准")]
        WMS = 1,

        /// <summary>
        /// 以ERP原单仓库为准
        /// </summary>
        [Description("以ERP原单仓库为准")]
        ERP = 2,
        指定仓库 = 3,
        自定义参数 = 4,
    }

    /// <summary>
    /// SyncFailOrDelete is -1, so Enum.GetValues lists it last, after MarkDeleted (5), because
    /// values are ordered as unsigned numbers.
    /// </summary>
    public enum EnumErpBillSyncExtractStatus 
    {
        /// <summary>
        /// 同步失败或删除状态
        /// </summary>
        SyncFailOrDelete = -1,

        /// <summary>
        /// 同步成功/未持续数据
        /// </summary>
        SyncSuccess = 0,

        SyncNotShare = 1,
        DataRedo = 2,
        Nomal = 3,
        NoNeedShare = 4,
        MarkDeleted = 5,
    }

    /// <summary>
    /// 接入的ERP类型
    /// </summary>
    public enum EnumErpType
    {
        /// <summary>
        /// 原版
        /// </summary>
        ixsaVanA8 = 0,

        /// <summary>
        /// v1 版
        /// </summary>
        ixsaVanV1 = 1,

        /// <summary>
        /// V3 版
        /// </summary>
        ixsaVanV3 = 2,

        /// <summary>
        /// S3版
        /// </summary>
        ixsaVanS3 = 3,

        /// <summary>
        /// 迪硕D9版
        /// </summary>
        D9 = 4,

        /// <summary>
        /// 财贸双全
        /// </summary>
        CM = 5,

        /// <summary>
        /// 方正环球DRP系统（原恒立）
        /// </summary>
        FZ = 6,

        /// <summary>
        /// 方正DRP
        /// </summary>
        FZDRP = 7,

        /// <summary>
        /// mymall商城单店铺版
        /// </summary>
        MY = 8,

        /// <summary>
        /// 管家婆君临ERP
        /// </summary>
        GM = 9,

        /// <summary>
        /// 管家婆君临ERP专业版
        /// </summary>
        GMPRO = 10,

        /// <summary>
        /// 辉煌ERP
        /// </summary>
        HHErp = 11,

        /// <summary>
        /// 辉煌五金建材商城DRP
        /// </summary>
        HH = 12,

        /// <summary>
        /// 辉煌PG版
        /// </summary>
        HHPG = 13,

        /// <summary>
        /// 亦展卡典(亦展科技，亦展设计)
        /// </summary>
        YZKD = 14,

        /// <summary>
        /// 千方科技（企航财贸）
        /// </summary>
        QF = 15,

        /// <summary>
        /// 千方科技（企航财贸）
        /// </summary>
        QFQX = 16,

        /// <summary>
        /// 千方科技（企航财贸）-商品版商城
        /// </summary>
        QFSP = 17,

        /// <summary>
        /// 全品华睿
        /// </summary>
        QP = 18,

        /// <summary>
        /// 全品华睿
        /// </summary>
        QP1S = 19,

        /// <summary>
        /// 全品华睿
        /// </summary>
        QP2S = 20,

        /// <summary>
        /// 易飞ERP（用友早期产品)
        /// </summary>
        YY = 21,

        /// <summary>
        /// 用友U8
        /// </summary>
        YYU8 = 22,

        /// <summary>
        /// 用友T+
        /// </summary>
        JalveVan = 23,

        /// <summary>
        /// 优嘉
        /// </summary>
        YouJia = 24,

        /// <summary>
        /// 金蝶V7
        /// </summary>
        KingdeeKIS = 25,

        /// <summary>
        /// 金蝶K3
        /// </summary>
        KingdeeK3 = 26,

        /// <summary>
        /// 金蝶商云
        /// </summary>
        SP = 27,

        AlneRix = 28,

        /// <summary>
        /// 卓亿金蝶
        /// </summary>
        ZYJS = 29,

        /// <summary>
        /// 恒远商务ERP
        /// </summary>
        HYSW = 30,

        /// <summary>
        /// 捷科软件
        /// </summary>
        BelvaLix = 31,


        /// <summary>
        /// 中智软件
        /// </summary>
        ZZRJ = 32,


        /// <summary>
        /// 金润软件
        /// </summary>
        JRSPRJ = 33,

        /// <summary>
        /// 优售软件
        /// </summary>
        YSRJ = 34,

        /// <summary>
        /// 伟邦
        /// </summary>
        WBDRP = 35,

        /// <summary>
        /// 思迅
        /// </summary>
        SiXun = 36,

        /// <summary>
        /// 金叶
        /// </summary>
        JinYe = 37,

        /// <summary>
        /// 青苹果
        /// </summary>
        QSZG = 38,


        /// <summary>
        /// 塑工达人软件(科茂)、
        /// </summary>
        KmJxc = 39,


        /// <summary>
        /// 时速软件
        /// </summary>
        BSE3 = 40,


        /// <summary>
        /// 恒速
        /// </summary>
        SUDA = 41,


        /// <summary>
        /// 亿飞
        /// </summary>
        YiFei = 42,

        /// <summary>
        /// 日月通
        /// </summary>
        SOLMEVIO = 43,

        /// <summary>
        /// 中进
        /// </summary>
        ZYRJ = 44,

        JWPOS = 45,

        /// <summary>
        ///狮腾狼途
        /// </summary>
        EVSALOR = 46,

        /// <summary>
        /// 易飞
        /// </summary>
        CALDERIX = 47,

        /// <summary>
        /// Macola
        /// </summary>
        Macola = 48,

        /// <summary>
        /// 金蝶KIS专业版
        /// </summary>
        KingdeeWisdom = 49,

        /// <summary>
        /// 捷作软件
        /// </summary>
        [Description("捷作软件")]
        JIEZUO = 50,

        /// <summary>
        /// 泰格软件
        /// </summary>
        [Description("泰格软件")]
        TIGER = 51,

        /// <summary>
        /// 佳境软件
        /// </summary>
        [Description("佳境软件")]
        JJSMB = 52, 


        /// <summary>
        /// 辛巴软件
        /// </summary>
        [Description("辛巴软件")]
        SINBA = 53,

        /// <summary>
        /// 第三方中间库 ETL
        /// </summary>
        [Description("第三方中间库 ETL")]
        MiddleETL = 54,

        /// <summary>
        /// 时速S4
        /// </summary>
        [Description("时速S4")]
        SSS4 = 55,

        /// <summary>
        /// 智能分析-ETL-独立库
        /// </summary>
        [Description("智能分析-ETL-独立库")]
        MiddleETLIndependent = 56,

        /// <summary>
        /// 商米通
        /// </summary>
        JALLAREX = 57,

        /// <summary>
        /// 飘舞手机进销存（第三方ERP）
        /// </summary>
        PFSJXC = 58,

        /// <summary>
        /// 单机抽数版
        /// </summary>
        [Description("单机抽数版")]
        RALDALINWindows = 59,

        /// <summary>
        /// 通用抽数版本
        /// </summary>
        [Description("通用抽数版本")]
        MiddleETLSelfDefined = 60,

        /// <summary>
        /// 辉煌五金建材
        /// </summary>
        [Description("辉煌五金建材")]
        SYREREX = 61,

        /// <summary>
        /// 辉煌示例专版
        /// </summary>
        [Description("辉煌示例专版")]
        SymeVia =62,
        /// <summary>
        /// From DataStage (63) to QuanFang (161), values rise by one per line with no summary or
        /// Description. Together with the annotated members above, the type covers every value from
        /// 0 to 161.
        /// </summary>
        DataStage = 63,
        SkuERP = 64,
        ERPPlus = 65,
        ZhangMei = 66,
        HuDunT3 = 67,
        BelvaLixV2 = 68,
        Kisdee = 69,
        HuiTong = 70,
        YYT = 71,
        Ido8 = 72,
        FlyV = 73,
        XiaoFeiQin = 74,
        EurC8 = 75,
        JinXiuC8 = 76,
        HuXinC8 = 77,
        FlyC8 = 78,
        JianMei = 79,
        DuMei = 80,
        DuMeiC8 = 81,
        MeiLite = 82,
        JieEMallC8 = 83,
        QinYuanChunC8 = 84,
        WantDeMao = 85,
        HuDunT10 = 86,
        Firebird = 87,
        PostgreSQL = 88,
        IndependentMySQL = 89,
        MYC8 = 90,
        WuMei = 91,
        FuRain = 92,
        PhoenixSoft = 93,
        FlyJinDi = 94,
        Excel = 95,
        JiRun = 96,
        A8 = 97,
        Zhiyuan = 98,
        S3 = 99,
        CTM = 100,
        BTB_CM = 101,
        Galaxy = 102,
        BTB_HH = 103,
        Kingdee_KIS = 104,
        Kingdee_K3 = 105,
        Heguang_FZDRP = 106,
        Heguang_FZ = 107,
        Heguang_FZSale = 108,
        Senpon = 109,
        YunYong = 110,
        YunYongPlus = 111,
        TranSync = 112,
        /// <summary>
        /// None is 113, not 0. The value an unset field holds, 0, is ixsaVanA8.
        /// </summary>
        None = 113,
        DataHub = 114,
        Ecp = 115,
        Ywerp = 116,
        Sttrp = 117,
        V3 = 118,
        V1 = 119,
        V3Plus = 120,
        V1Plus = 121,
        CMPlus = 122,
        Kingdee7 = 123,
        HBN = 124,
        Cangmei = 125,
        GuanMai = 126,
        FuZhuang = 127,
        KebangMail = 128,
        YYT_JSS = 129,
        Qipai = 130,
        QFang = 131,
        SaiPan = 132,
        A81 = 133,
        A82 = 134,
        /// <summary>
        /// HHERP (135) and HHErp (11) differ only in case and hold different values, so a parse
        /// with ignoreCase set matches both.
        /// </summary>
        HHERP = 135,
        Hdb = 136,
        ALL = 137,
        A8GF = 138,
        A8GFNC = 139,
        V3Cloud = 140,
        K3 = 141,
        K3Cloud = 142,
        KIS = 143,
        KIS9 = 144,
        KIS11 = 145,
        KIS12 = 146,
        KISCloud = 147,
        KingdeeClw = 148,
        SqlErpClw = 149,
        SqlErp = 150,
        ISales9 = 151,
        ISales = 152,
        JuShuiTanSTPLAppId = 153,
        WDT = 154,
        Cloudt100 = 155,
        YonyouU8pNet = 156,
        Feizhu = 157,
        WangDingYT = 158,
        XiaoYunOld = 159,
        /// <summary>
        /// Default is 160. default(EnumErpType) is still 0, which is ixsaVanA8, not this member.
        /// </summary>
        Default = 160,
        QuanFang = 161,
    }

    /// <summary>
    /// 商城类型
    /// </summary>
    public enum EnumShopType
    {
        /// <summary>
        /// 未知
        /// </summary>
        [Description("未知")]
        UnKnown = -1,

        /// <summary>
        /// 不参与登录的商城（登录与切换商城的列表都不列出）
        /// </summary>
        No = 5,

        /// <summary>
        /// 快马批发
        /// </summary>
        [Description("快马批发")]
        KM = 13,

        /// <summary>
        /// 快马WMS
        /// </summary>
        [Description("快马WMS")]
        KMWMS = 17,

        /// <summary>
        /// 快马批发-供应商
        /// </summary>
        [Description("快马批发-供应商")]
        KMSUPPLIER = 18,

        /// <summary>
        /// 安得OTP
        /// </summary>
        [Description("安得OTP")]
        ANNTOWMS = 19,

        /// <summary>
        /// 快马安得
        /// </summary>
        [Description("快马安得")]
        KMANNTO = 21,
        /// <summary>
        /// WMS aliases KMWMS, so both names equal 17. Values 0 to 4, 6 to 12, 14 to 16 and 20 have
        /// no member, and 0, the default of an unset value, is among them.
        /// </summary>
        WMS = KMWMS,
        PDA = 22,
        抖音电商 = 23,
        企迈 = 24,
        有赞2_0 = 25,
        WeiDian = 26,
        BaiduHuabei = 27,
        CloudAntNestOrder = 28,
        EcShopDefault = 29,
        GuangYueYuMeiRen = 30,
        ICBC = 31,
        JDGX = 32,
        JDWLZGZT = 33,
        JM_Sf = 34,
        Rong360 = 35,
        ShijiguoKuaimai = 36,
        TopSection = 37,
        XiaNiTuanGou = 38,
        YeeeAutoDeliver = 39,
        微信商城 = 40,
        /// <summary>
        /// 微店 aliases WeiDian (26), which leaves 41 without a member. Enum.GetValues lists UnKnown
        /// (-1) last, because values are ordered as unsigned numbers.
        /// </summary>
        微店 = WeiDian,
        跨境通 = 42,
        Qianniu = 43,
    }

    /// <summary>
    /// 采购单商品下载状态
    /// </summary>
    public enum EnumOrderIsAddBuyBill
    {
        /// <summary>
        /// 失败
        /// </summary>
        [Description("未生成")]
        unSync = 0,

        /// <summary>
        /// 成功
        /// </summary>
        [Description("已生成")]
        Synced = 1,

        /// <summary>
        /// 不满足条件
        /// </summary>
        [Description("不满足条件")]
        unWanted = 9999,
        /// <summary>
        /// These members continue from unWanted's 9999 at 10000 to 10003, so every value from 2 to
        /// 9998 names nothing.
        /// </summary>
        表示此为不存在用不处理 = 10000,
        否 = 10001,
        Disable = 10002,
        Enable = 10003,
    }

    /// <summary>
    /// 是否自动同步成功状态
    /// </summary>
    public enum EnumOrderLastTimeState
    {
        /// <summary>
        /// 失败
        /// </summary>
        [Description("失败")]
        Fail = 0,

        /// <summary>
        /// 成功
        /// </summary>
        [Description("成功")]
        Success = 1,
    }

    /// <summary>
    /// 线上支付收款单状态
    /// </summary>
    public enum EnumOrderSyncPayState
    {
        /// <summary>
        /// 失败
        /// </summary>
        [Description("回写失败")]
        syncFail = -1,

        /// <summary>
        /// 未回写
        /// </summary>
        [Description("未回写")]
        unSync = 0,

        /// <summary>
        /// 已回写
        /// </summary>
        [Description("已回写")]
        synced = 1,

        /// <summary>
        /// 线上已支付
        /// </summary>
        [Description("线上已收款")]
        onlinePayed = 100,
        NoNeedSync = 101,
        /// <summary>
        /// FailedSync, NoSync and Sync alias -1, 0 and 1, so 102 is skipped between NoNeedSync
        /// (101) and 否 (103), and ToString of those three values may print either name.
        /// </summary>
        FailedSync = syncFail,
        否 = 103,
        发生失败 = 104,
        是 = 105,
        NoSync = unSync,
        Sync = synced,
    }

    /// <summary>
    /// 订单是否同步失败或终止状态
    /// </summary>
    public enum EnumSyncOrderStopOutStorage
    {
        /// <summary>
        /// 失败
        /// </summary>
        [Description("终止失败")]
        SyncFail = -1,

        /// <summary>
        /// 未强制终止
        /// </summary>
        [Description("未终止")]
        UnSync = 0,

        /// <summary>
        /// 已强制终止
        /// </summary>
        [Description("已终止")]
        Synced = 1,
        CancelSucceeded = 2,
        NoNeedSync = 3,
        /// <summary>
        /// FailedSync aliases -1, so 4 has no member between NoNeedSync (3) and 发货作废 (5). Sync and
        /// NoSync at the end alias 1 and 0.
        /// </summary>
        FailedSync = SyncFail,
        发货作废 = 5,
        否 = 6,
        发生失败 = 7,
        Normal = 8,
        Sync = Synced,
        NoSync = UnSync,
    }

    /// <summary>
    /// 货主关系类型
    /// </summary>
    public enum EnumOwnerRelationsType
    {
        /// <summary>
        /// 默认
        /// </summary>
        [Description("默认")]
        Default = 0,

        /// <summary>
        /// 统一货主
        /// </summary>
        [Description("统一货主")]
        ByUnified = 1,

        /// <summary>
        /// 按分支机构区分货主
        /// </summary>
        [Description("按分支机构区分货主")]
        ByBranch = 2,

        /// <summary>
        /// 按仓库区分货主
        /// </summary>
        [Description("按仓库区分货主")]
        ByWarehouse = 3,

        /// <summary>
        /// 按供应商区分货主
        /// </summary>
        [Description(" 按供应商区分货主")]
        BySupplier = 4,
        First = 5,
        Match = 6,
        /// <summary>
        /// Unified (7) is a separate value from ByUnified (1), not an alias. First to ERP回写货主名称 (5
        /// to 14) carry no Description.
        /// </summary>
        Unified = 7,
        Association = 8,
        CurrentAccount = 9,
        CurrentWarehouse = 10,
        OwnerLabel = 11,
        货主ID = 12,
        全部 = 13,
        ERP回写货主名称 = 14,
    }

    /// <summary>
    /// payBill and bizBill hold 0 and 1, like ErpPayBillTypeEnum's ABill and BizBill, but the two
    /// are different types, so moving a value between them takes a cast. allBill (2) and All (7)
    /// are separate values, and None is 8, not 0.
    /// </summary>
    public enum EnumPayBillWayType
    {
        /// <summary>
        /// 在线支付单
        /// </summary>
        payBill = 0,

        /// <summary>
        /// 业务结算单
        /// </summary>
        bizBill = 1,
        allBill = 2,
        ByOrder = 3,
        ByPayMode = 4,
        ByPayModeOrOrder = 5,
        Order = 6,
        All = 7,
        None = 8,
        NoTransfer = 9,
        Paid = 10,
        订单模式 = 11,
        单据确认模式 = 12,
        手工确认模式 = 13,
        FollowBizOnlyOnline = 14,
        FollowBizAll = 15,
    }

    /// <summary>
    /// 0 is None, the value an unset field holds. Only ShareAllSKU (5) lacks Description text.
    /// </summary>
    public enum EnumShareRuleType
    {
        /// <summary>
        /// 未命中规则
        /// </summary>
        [Description("未命中规则")]
        None = 0,

        /// <summary>
        /// 按照 全部商品 分享规则命中
        /// </summary>
        [Description("按照 全部商品 分享规则命中")]
        CheckAll = 1,

        /// <summary>
        /// 按照 品类选择 规则命中
        /// </summary>
        [Description("按照 品类选择 规则命中")]
        CheckById = 2,

        /// <summary>
        /// 通过 关键词编号 命中
        /// </summary>
        [Description("通过 关键词编号 命中")]
        CheckByKeywordForNo = 3,

        /// <summary>
        /// 通过 关键词商品名称 命中
        /// </summary>
        [Description("通过 关键词商品名称 命中")]
        CheckByKeywordForName = 4,
        ShareAllSKU = 5,
    }

    /// <summary>
    /// 订单|退货单相关单据
    /// </summary>
    public enum EOtherBill
    {
        /// <summary>
        /// 移库单
        /// </summary>
        [Description("移库单")]
        MoveBill = 0,

        /// <summary>
        /// 采购单
        /// </summary>
        [Description("采购单")]
        BuyBill = 1,

        /// <summary>
        /// 采购退货单
        /// </summary>
        [Description("采购退货单")]
        BuyReturnBill = 2,

        /// <summary>
        /// 费用单
        /// </summary>
        [Description("费用单")]
        UtilityBill = 3,

        /// <summary>
        /// 现金费用单
        /// </summary>
        [Description("现金费用单")]
        CashUtilityBill = 4,

        /// <summary>
        /// 付款单
        /// </summary>
        [Description("付款单")]
        PaymentBill = 5,
        /// <summary>
        /// 移库单 (6) and 采退单 (7) are separate from MoveBill (0) and BuyReturnBill (2). Because 移库单
        /// also equals MoveBill's Description text, Enum.Parse of 移库单 returns 6, while a
        /// Description match returns 0.
        /// </summary>
        移库单 = 6,
        采退单 = 7,
        BuyReturn = 8,
        Move = 9,
        Utility = 10,
        CashUtility = 11,
        Payment = 12,
        /// <summary>
        /// move, buyreturn, utility, cashutility and payment (13, 14, 16, 17, 18) differ only in
        /// case from Move, BuyReturn, Utility, CashUtility and Payment (9, 8, 10, 11, 12). A parse
        /// of "move" with ignoreCase set therefore meets both 9 and 13.
        /// </summary>
        move = 13,
        buyreturn = 14,
        buy = 15,
        utility = 16,
        cashutility = 17,
        payment = 18,
        采购 = 19,
        采购退货 = 20,
    }

    /// <summary>
    /// 商品分享状态
    /// </summary>
    public enum EnumProductShareStatus
    {
        /// <summary>
        /// 未分享
        /// </summary>
        [Description("未分享")]
        No = 0,

        /// <summary>
        /// 分享
        /// </summary>
        [Description("分享")]
        Shared = 1,

        /// <summary>
        /// 部分分享
        /// </summary>
        [Description("部分分享")]
        PartShared = 2,
        Refuse = 3,
        Success = 4,
        Yes = 5,
        True = 6,
        False = 7,
        Cancel = 8,
        Fail = 9,
        /// <summary>
        /// share and Share both alias Shared (1), and noshare and NotShare alias No (0). Because
        /// the spellings agree in value, a parse with ignoreCase set gives the same result for
        /// either form.
        /// </summary>
        share = Shared,
        noshare = No,
        NotShare = No,
        Share = Shared,
    }

    /// <summary>
    /// 同步客户到商城菜单列表
    /// </summary>
    public enum ESyncCustomerType
    {
        /// <summary>
        /// 客户
        /// </summary>
        Customer = 0,

        /// <summary>
        /// 会员
        /// </summary>
        Member = 1,
        /// <summary>
        /// Members (2) is a separate value from Member (1), not an alias.
        /// </summary>
        Members = 2,
        All = 3,
    }

    /// <summary>
    /// 商品排序方式
    /// </summary>
    public enum EProductSortType
    {
        /// <summary>
        /// 商品编号排序
        /// </summary>
        [Description("根据编号排序")]
        ByNo = 0,

        /// <summary>
        /// 商品创建日期排序
        /// </summary>
        [Description("根据创建时间排序")]
        ByCreateTime = 1,

        /// <summary>
        /// 商品品牌排序
        /// </summary>
        [Description("根据品牌排序")]
        ByBrand = 2,

        /// <summary>
        /// ERP自定义排序
        /// </summary>
        [Description("根据管家婆自定义排序")]
        ByErpCustom = 3,
    }

    /// <summary>
    /// 多账套抓取单据,主表状态
    /// </summary>
    public enum EnumErpOrderStatus
    {
        /// <summary>
        /// 未知类型
        /// </summary>
        [Description("未知类型")]
        Unknown = 9999999,

        /// <summary>
        /// 默认值
        /// </summary>
        Default = 10000000,

        /// <summary>
        /// 单据更新
        /// </summary>
        IsUpdate = 10000001,

        /// <summary>
        /// 单据删除
        /// </summary>
        IsDelete = 10000002,

        /// <summary>
        /// 单据作废
        /// </summary>
        IsRed = 10000003,

        /// <summary>
        /// 单据废除
        /// </summary>
        IsCancel = 10000004,
        /// <summary>
        /// Values continue by one from IsCancel's 10000004 up to 10000018, and Unknown sits one
        /// below Default at 9999999. Nothing is 0, so an unset field of this type holds an unnamed
        /// value.
        /// </summary>
        NoChange = 10000005,
        HasUpdate = 10000006,
        HasDeleted = 10000007,
        OrderInvalid = 10000008,
        Filter = 10000009,
        GetNewBill = 10000010,
        NotUpdate = 10000011,
        CancleBill = 10000012,
        BillStateChange = 10000013,
        UpdateBill = 10000014,
        WMSOrderChanged = 10000015,
        已经改变 = 10000016,
        EnumErpOrderStatus1 = 10000017,
        订单信息发生变化 = 10000018,
    }

    /// <summary>
    /// 多账套单据同步状态
    /// </summary>
    public enum EnumErpOrderSyncStatus
    {
        /// <summary>
        /// 未回写
        /// </summary>
        [Description("未回写")]
        UnSync = 0,

        /// <summary>
        /// 已回写
        /// </summary>
        [Description("已回写")]
        Synced = 1,

        /// <summary>
        /// 部分回写
        /// </summary>
        [Description("部分回写")]
        PartSync = 2,
    }

    /// <summary>
    /// 功能模块
    /// </summary>
    public enum EnumModule
    {
        [Description("销售单模块")]
        order = 0,

        [Description("采购单模块")]
        buy = 1,

        [Description("配置模块")]
        config = 2,

        [Description("基础信息模块")]
        baseInfo = 3,

        [Description("价格模块")]
        price = 4,

        [Description("上载模块")]
        UploadStock = 5,
        /// <summary>
        /// Normal (6) has no Description, unlike 0 to 5.
        /// </summary>
        Normal = 6,
    }

    /// <summary>
    /// 多账套拆分类型
    /// </summary>
    public enum EnumMultiBillSplitType
    {
        /// <summary>
        /// 未设置拆分规则
        /// </summary>
        [Description("未设置拆分规则")]
        none = 0,

        /// <summary>
        /// 按客户拆分
        /// </summary>
        [Description("按客户拆分")]
        customer = 1,

        /// <summary>
        /// 按商品拆分
        /// </summary>
        [Description("按商品拆分")]
        product = 2,

        /// <summary>
        /// 按收货人地址拆分
        /// </summary>
        [Description("按收货人地址")]
        consignee = 3,
        Unknown = 4,
        splitType2 = 5,
        Both = 6,
        按SKU = 7,
        BillSplitByErpProductId = 8,
        BillSplitByEcshopStoreID = 9,
        /// <summary>
        /// None (19), Customer (20) and Product (21) differ only in case from none, customer and
        /// product (0 to 2) and hold other values. Declaration then jumps to 13 to 15, 22 and 23,
        /// and back to 18, which leaves 10 to 12, 16 and 17 unnamed.
        /// </summary>
        None = 19,
        Customer = 20,
        Product = 21,
        AccountSpecifyAuth = 13,
        file = 14,
        order = 15,
        ByProduct = 22,
        NotSpilt = 23,
        MasterBillSplitSon = 18,
    }

    /// <summary>
    /// 多账套同步状态
    /// </summary>
    public enum EnumMultiBillSysncState
    {
        /// <summary>
        /// 同步失败
        /// </summary>
        [Description("同步失败")]
        fail = 0,

        /// <summary>
        /// 部分订单同步失败
        /// </summary>
        [Description("部分订单同步失败")]
        PartSucceesful = 10000011,

        /// <summary>
        /// 未回写
        /// </summary>
        [Description("未回写")]
        Successful = 10000010,

        /// <summary>
        /// 部分未回写
        /// </summary>
        [Description("部分未回写")]
        PartStateSuccessful = 20000021,

        /// <summary>
        /// 已回写
        /// </summary>
        [Description("已回写")]
        StateSuccessful = 20000020,

        /// <summary>
        /// 部分取消成功
        /// </summary>
        [Description("部分取消成功")]
        PartCancleSuccessful = 30000031,

        /// <summary>
        /// 已取消
        /// </summary>
        [Description("已取消")]
        CancleSuccessful = 30000030,
        /// <summary>
        /// From None (30000032), values rise by one to Cancel (30000057). The one exception is
        /// Fail, an alias of fail (0), which leaves 30000041 unnamed.
        /// </summary>
        None = 30000032,
        ErpSaveSale = 30000033,
        ErpPartSaveSale = 30000034,
        FaHuoUp = 30000035,
        NoSync = 30000036,
        FaHuo = 30000037,
        Failure = 30000038,
        Success = 30000039,
        Processing = 30000040,
        Fail = fail,
        PartSuccess = 30000042,
        账套同步完成 = 30000043,
        无 = 30000044,
        账套_销售单生成 = 30000045,
        账套 = 30000046,
        SuccessCustomer = 30000047,
        NotAuditSysncCurrentFail = 30000048,
        NotSync = 30000049,
        拆单作废 = 30000050,
        部分拆单成功 = 30000051,
        拆单成功未发送 = 30000052,
        拆单成功未处理 = 30000053,
        master_erp_payed = 30000054,
        master_erp_part_fail = 30000055,
        master_erp_await = 30000056,
        Cancel = 30000057,
    }

    /// <summary>
    /// 上载库存匹配规则
    /// </summary>
    public enum EnumUpFilterCriteria
    {
        /// <summary>
        /// 仓库
        /// </summary>
        Warehouse = 0,

        /// <summary>
        /// 客户
        /// </summary>
        Customer = 1,

        /// <summary>
        /// 商品
        /// </summary>
        Product = 2,

        /// <summary>
        /// 商品库存
        /// </summary>
        ProductWarehouse = 3,

        /// <summary>
        /// 商品库存数量
        /// </summary>
        ProductQty = 4,

        /// <summary>
        /// 商品单位
        /// </summary>
        ProductUnit = 5,

        /// <summary>
        /// 商品状态
        /// </summary>
        ProductStutas = 6,

        /// <summary>
        /// 商品业务员编码
        /// </summary>
        ProductJobManCode = 7,

        /// <summary>
        /// 商品价格
        /// </summary>
        ProductPrice = 8,
        /// <summary>
        /// Values continue by one from ProductPrice (8) up to 商品数量 (26). WarehouseNo (9) and
        /// DetailWarehouseNo (15) are separate from Warehouse (0).
        /// </summary>
        WarehouseNo = 9,
        ErpUserCode = 10,
        OrderTaxTotal = 11,
        Detail = 12,
        Qty = 13,
        TaxTotal = 14,
        DetailWarehouseNo = 15,
        SaleUnitName = 16,
        ProductType = 17,
        BatchInfo = 18,
        WarehouseID = 19,
        Unit = 20,
        GoodsKinds = 21,
        BatchValidity = 22,
        Number = 23,
        数量 = 24,
        SkuCount = 25,
        商品数量 = 26,
    }

    /// <summary>
    /// 上损益单据方向
    /// </summary>
    public enum EnumUpInOrOut
    {
        /// <summary>
        /// 未知类型
        /// </summary>
        [Description("未知类型")]
        Unknown = 9999999,

        /// <summary>
        /// 入库
        /// </summary>
        In = 1,

        /// <summary>
        /// 出库
        /// </summary>
        Out = 2,

        /// <summary>
        /// 出入库
        /// </summary>
        InAndOut = 3,
        sync_in_callback = 10000000,
        sync_out = 10000001,
        /// <summary>
        /// 入库, 出库 and 出入库 alias 1, 2 and 3, and InBound and OutBound alias 1 and 2, so 10000002,
        /// 10000003 and 10000005 have no member. Nothing is 0.
        /// </summary>
        入库 = In,
        出库 = Out,
        None = 10000004,
        出入库 = InAndOut,
        入库订单 = 10000006,
        出库订单 = 10000007,
        ReceiptOrder = 10000008,
        UpOutput = 10000009,
        InBound = In,
        OutBound = Out,
    }

    /// <summary>
    /// 上载，单据状态
    /// </summary>
    public enum EnumUpOrderStatus
    {
        /// <summary>
        /// 上载失败
        /// </summary>
        [Description("上载失败")]
        Fail = -1,

        /// <summary>
        /// 已上载
        /// </summary>
        [Description("已上载")]
        UnSync = 0,

        /// <summary>
        /// 已回写
        /// </summary>
        [Description("已回写")]
        Synced = 1,

        /// <summary>
        /// 部分回写
        /// </summary>
        [Description("部分回写")]
        PartSync = 2,

        /// <summary>
        /// 回写失败
        /// </summary>
        [Description("回写失败")]
        FailSync = 3,

        /// <summary>
        /// 单据取消
        /// </summary>
        [Description("单据取消成功")]
        Cancel = 4,

        /// <summary>
        /// 单据取消失败
        /// </summary>
        [Description("单据取消失败")]
        FaliCancel = 5,

        /// <summary>
        /// 单据终止
        /// </summary>
        [Description("单据终止成功")]
        Stop = 6,

        /// <summary>
        /// 单据终止失败
        /// </summary>
        [Description("单据终止失败")]
        FailStop = 7,

        /// <summary>
        /// 添加
        /// </summary>
        [Description("添加成功")]
        Add = 8,

        /// <summary>
        /// 添加失败
        /// </summary>
        [Description("添加失败")]
        FailAdd = 9,

        /// <summary>
        /// 单据处理中
        /// </summary>
        [Description("单据处理中")]
        Processing = 99,
        /// <summary>
        /// After Processing (99), values rise by one from 100 to 117 with no Description. Fail is
        /// -1, so Enum.GetValues lists it after CallBackFinish.
        /// </summary>
        Acceptance = 100,
        StopBillSuccess = 101,
        更新备注 = 102,
        出库确认 = 103,
        AlreadyUploaded = 104,
        作废 = 105,
        作废异常 = 106,
        ERP处理完成 = 107,
        ERP处理失败 = 108,
        ConfirmRed = 109,
        ConfirmReFailed = 110,
        CallBackDocumentCreation = 111,
        HandInSuccess = 112,
        回调 = 113,
        RedBill = 114,
        RedBillFail = 115,
        Error = 116,
        CallBackFinish = 117,
    }
}
