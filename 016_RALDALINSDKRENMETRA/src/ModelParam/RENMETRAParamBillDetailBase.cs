namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Common bill detail line. The nunit value picks unit 1, 2 or 3.
    /// </summary>
    public class RENMETRAParamBillDetailBase
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string pusercode { get; set; }
        /// <summary>
        /// 商品货品名称
        /// </summary>
        public string pfullname { get; set; }
        /// <summary>
        /// 计量单位，1，2，3
        /// </summary>
        public int nunit { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal qty { get; set; }
        /// <summary>
        /// 手工数量（手工数量需要程序自动计算qty，并传入接口）
        /// </summary>
        public decimal handqualityqty { get; set; }
        /// <summary>
        /// 手工残次数量
        /// </summary>
        public decimal handdefectiveeqty { get; set; }
        /// <summary>
        /// 含税单价
        /// </summary>
        public decimal price { get; set; }
        /// <summary>
        /// 含税金额
        /// </summary>
        public decimal total { get; set; }
        /// <summary>
        /// 折扣率
        /// </summary>
        public decimal discount { get; set; }
        /// <summary>
        /// 折扣单价 不用赋值重算产生
        /// </summary>
        public decimal discountprice { get; set; }
        /// <summary>
        /// 折扣额 不用赋值重算产生
        /// </summary>
        public decimal discounttotal { get; set; }
        /// <summary>
        /// 税率 不用赋值 重算产生
        /// </summary>
        public decimal tax { get; set; }
        /// <summary>
        /// 税(单位)额 不用赋值 重算产生
        /// </summary>
        public decimal taxprice { get; set; }
        /// <summary>
        /// 税  不含税合计额，单价计算，未四舍五入
        /// </summary>
        public decimal taxtotal { get; set; }
        /// <summary>
        /// 税 含税合计额
        /// </summary>
        public decimal tax_total { get; set; }
        /// <summary>
        /// 单价--单价（主计量换算率）
        /// </summary>
        public decimal price_unit { get; set; }
        /// <summary>
        /// 折扣后单位价（单价（主计量换算率））
        /// </summary>
        public decimal discountprice_unit { get; set; }
        /// <summary>
        /// 默认（单价（主计量换算率））
        /// </summary>
        public decimal taxprice_unit { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public string blockno { get; set; }
        /// <summary>
        /// 生产日期 可以不传 传值时格式为 2015-10-10
        /// 只有保质期都有的情况下生产日期才有用
        /// 采购单或产成品入库单等入库单 可以传递生产日期  可以不传
        /// 若有效期属性在商品基本信息中有维护，则必须传递
        /// </summary>
        public string prodate { get; set; }
        /// <summary>
        /// 源单单据代码，若传了源单单据代码，强制源单单据类型以及源单单据行号
        /// </summary>
        public int sourcevchcode { get; set; }
        /// <summary>
        /// 源单单据类型代码
        /// </summary>
        public int sourcevchtype { get; set; }
        /// <summary>
        /// 源单单据行号
        /// </summary>
        public int sourcedlyorder { get; set; }
        /// <summary>
        /// 辅助数量1
        /// </summary>
        public decimal qtyother { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string comment { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string c1usercode { get; set; } = "";
        /// <summary>
        /// c1fullname客户名称
        /// </summary>
        public string c1fullname { get; set; } = "";
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string c2usercode { get; set; } = "";
        /// <summary>
        /// c2fullname
        /// </summary>
        public string c2fullname { get; set; } = "";
        /// <summary>
        /// 备用1
        /// </summary>
        public string custom3 { get; set; } = "";
        /// <summary>
        /// 备用2
        /// </summary>
        public string custom4 { get; set; } = "";
        /// <summary>
        /// 自定义5
        /// </summary>
        public string freedom01 { get; set; } = "";
        /// <summary>
        /// 自定义6
        /// </summary>
        public string freedom02 { get; set; } = "";
        /// <summary>
        /// 自定义7
        /// </summary>
        public string freedom03 { get; set; } = "";
        /// <summary>
        /// 自定义8
        /// </summary>
        public string freedom04 { get; set; } = "";
        /// <summary>
        /// 自定义9
        /// </summary>
        public string freedom05 { get; set; } = "";
        /// <summary>
        /// 自定义10
        /// </summary>
        public string freedom06 { get; set; } = "";
        /// <summary>
        /// 自定义11
        /// </summary>
        public string freedom07 { get; set; } = "";
        /// <summary>
        /// 自定义12
        /// </summary>
        public string freedom08 { get; set; } = "";
        /// <summary>
        /// 自定义13
        /// </summary>
        public string freedom09 { get; set; } = "";
        /// <summary>
        /// 自定义14
        /// </summary>
        public string freedom10 { get; set; } = "";
        /// <summary>
        /// 自定义15
        /// </summary>
        public string freedom11 { get; set; } = "";
        /// <summary>
        /// 自定义16
        /// </summary>
        public string freedom12 { get; set; } = "";
        /// <summary>
        /// 17
        /// </summary>
        public string freedom13 { get; set; } = "";
        /// <summary>
        /// 18
        /// </summary>
        public decimal freedom14 { get; set; }
        /// <summary>
        /// 19
        /// </summary>
        public decimal freedom15 { get; set; }
        /// <summary>
        /// 20
        /// </summary>
        public decimal freedom16 { get; set; }
        /// <summary>
        /// 自定义21
        /// </summary>
        public int freedomdatedif { get; set; }
        /// <summary>
        /// 自定义22
        /// </summary>
        public int usedtype { get; set; }
        /// <summary>
        /// 对方单位 对方单位编码  采购单 为采购订单单号 销售单为供应商编码 采购订单单号
        /// </summary>
        public string btypeothercode { get; set; } = "";

        /// <summary>
        /// 单据头中的部门编码+仓库编码+商品代码 关联商品模式 系统设置中开了关联模式此编码必须2个都有值 保存就会把库存数量加起来 如果不开关联模式 此编码不起效果
        /// </summary>
        public int pdetail { get; set; }
        /// <summary>
        /// -1时重新计算,0不计算，1重新计算
        /// </summary>
        public int detailsign { get; set; }
        /// <summary>
        /// 价格追溯 0 不追溯， 1 追溯 订单追溯采购价格 与库存无关 单据会发生采购成本的改变 两个字段都需要赋值
        /// </summary>
        public int pricetracesign { get; set; }
        /// <summary>
        /// 保质期
        /// </summary>
        public string shelflife { get; set; } = string.Empty;
    }
}
