namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 商品数据信息
    /// </summary>
    public class PtypeInfo
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string Prec { get; set; }

        /// <summary>
        /// 商品条码（商品不存在限时份）
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 商品ID
        /// </summary>
        public string PtypeID { get; set; }

        /// <summary>
        /// 拼音码
        /// </summary>
        public string PUserCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string PFullName { get; set; }

        /// <summary>
        /// 子集
        /// </summary>
        public int Soncount { get; set; }

        /// <summary>
        /// 上级ID
        /// </summary>
        public string ParID { get; set; }

        /// <summary>
        /// 选品对应的官方商城条码ID
        /// </summary>
        public string EcShopSkuID { get; set; }

        /// <summary>
        /// 规格个数
        /// </summary>
        public int specNum { get; set; }

        /// <summary>
        /// 已同步条码数量
        /// </summary>
        public int syncNum { get; set; }
        
        /// <summary>
        /// 成本价
        /// </summary>
        public decimal CostPrice { get; set; }

        /// <summary>
        /// 税率
        /// </summary>
        public decimal tax { get; set; }

        /// <summary>
        /// 采购税率
        /// </summary>
        public decimal buytax { get; set; }

        /// <summary>
        /// 零售附属字段
        /// </summary>
        public decimal traceSalePrice { get; set; }
        
        /// <summary>
        /// 颜色编号列表
        /// </summary>
        public string colorIdList { get; set; }

        /// <summary>
        /// 尺寸编号列表
        /// </summary>
        public string sizeIdList { get; set; }

        /// <summary>
        /// ERP仓位ID列表，多个ID使用英文分号分隔
        /// </summary>
        public string ErpKWIds { get; set; }

        /// <summary>
        /// Spare extension fields without a fixed meaning.
        /// </summary>
        public string ext1 { get; set; }

        public string ext2 { get; set; }

        public string ext3 { get; set; }

        /// <summary>
        /// 经销商卡商品用[第二次编码]
        /// </summary>
        public string SRec { get; set; }
        /// <summary>
        /// 分支机构卡商品用[商品全名]
        /// </summary>
        public string SFullName { get; set; }
        /// <summary>
        /// Only true when Soncount is positive, so zero or negative counts read as a leaf item.
        /// </summary>
        public bool IsHasChild
        {
            get
            {
                if (Soncount <= 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        public int IsEcDelete { get; set; }

        /// <summary>
        /// 单位1名称
        /// </summary>
        public string Unit1 { get; set; }

        /// <summary>
        /// 单位2名称
        /// </summary>
        public string Unit2 { get; set; }

        /// <summary>
        /// 单位比率
        /// </summary>
        private decimal _UnitRate = 0;
        /// <summary>
        /// A rate of zero or below reads as 1, and the getter stores that 1 back. For example,
        /// setting 0 and then reading gives 1, so quantities are never multiplied or divided by
        /// zero.
        /// </summary>
        public decimal UnitRate
        {
            get
            {
                if (_UnitRate <= 0)
                {
                    _UnitRate = 1;
                }
                return _UnitRate;
            }
            set
            {
                _UnitRate = value;
            }
        }
        /// <summary>
        /// 保修期
        /// </summary>
        public string Warranty { get; set; }

        /// <summary>
        /// 保修期价格
        /// </summary>
        public string WarrantyP { get; set; }

        /// <summary>
        /// Combo flag stored as an int. ComboPtypeInfo rows describe the parts of a combo.
        /// </summary>
        public int IsComboProduct { get; set; }
    }
}
