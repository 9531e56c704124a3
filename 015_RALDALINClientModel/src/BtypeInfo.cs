namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 往来单位Etype
    /// </summary>
    public class BtypeInfo
    {
        /// <summary>
        /// 往来单位主表记录ID
        /// </summary>
        public string Brec { get; set; }

        /// <summary>
        /// Code and full name of the trading partner.
        /// </summary>
        public string BUserCode { get; set; }

        public string BFullName { get; set; }

        /// <summary>
        /// 下级数量
        /// </summary>
        public int Soncount { get; set; }

        /// <summary>
        /// Parent node id within the partner tree. Soncount gives the number of children.
        /// </summary>
        public string ParID { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string BtypeID { set; get; }

        /// <summary>
        /// 供应商ID
        /// </summary>
        public string BtypeID2 { set; get; }

        /// <summary>
        /// 会员ID
        /// </summary>
        public string BtypeID3 { get; set; }
        /// <summary>
        /// 会员ID
        /// </summary>
        public string BtypeID4 { get; set; }

        /// <summary>
        /// 往来单位类型
        /// （用法：以按位取值，，前端想使用该字段需要自行转换为Int32位运算）
        /// (1：表示往来单位是客户，2:表示往来单位是供应商，4:表示会员)
        /// </summary>
        public string BtypeType { get; set; }

        /// <summary>
        /// Contact person. The phone number is held in LinkManTel.
        /// </summary>
        public string LinkMan { get; set; }

        /// <summary>
        /// 联系方式
        /// </summary>
        public string LinkManTel { get; set; }

        /// <summary>
        /// 业务员记录ID
        /// </summary>
        public int Erec { get; set; }

        /// <summary>
        /// Id of the salesperson assigned to this partner.
        /// </summary>
        public string EtypeID { get; set; }

        /// <summary>
        /// 往来单位业务员代码
        /// </summary>
        public string EUserCode { set; get; }

        /// <summary>
        /// 往来单位业务员名称
        /// </summary>
        public string EFullName { set; get; }

        /// <summary>
        /// 往来单位业务员扩展对象
        /// </summary>
        public EtypeInfo EtypeInfo { get; set; }

        /// <summary>
        /// Identifier stored as given and not read anywhere in this model.
        /// </summary>
        public string DtypeID { set; get; }

        /// <summary>
        /// 往来单位部门记录ID
        /// </summary>
        public string STypeId { get; set; }

        /// <summary>
        /// 往来单位部门ID
        /// </summary>
        public string STypeNO { get; set; }

        /// <summary>
        /// 往来单位部门名称
        /// </summary>
        public string STypeName { get; set; }

        /// <summary>
        /// 往来单位仓库ID
        /// </summary>
        public string KtypeId { set; get; }

        /// <summary>
        /// 是否有下级节点树
        /// </summary>
        public bool IsHasChild => Soncount > 0;
        /// <summary>
        /// 往来单位当前价格类型Id
        /// </summary>
        public string EcShopPriceId { get; set; }
        /// <summary>
        /// 往来单位余额
        /// </summary>
        public string ApTotal { get; set; }
        /// <summary>
        /// 往来单位价格模式,0:整单统一价；1:选中商品单价
        /// </summary>
        public int PriceMode { get; set; }
        /// <summary>
        /// 往来单位关联会员卡ID
        /// </summary>
        public int? VipCardID { get; set; }
        /// <summary>
        /// 发货方式
        /// </summary>
        public string SendWay { get; set; }
        /// <summary>
        /// 客户编码->用来关联物流
        /// </summary>
        public string CID { get; set; }

    }

    /// <summary>
    /// 往来单位关联属性
    /// </summary>
    public class BtypeRelations : BtypeInfo
    {
        /// <summary>
        /// 往来单位关联店铺仓库ID
        /// </summary>
        public int EcShopStoreID { get; set; }
    }
    /// <summary>
    /// Stock update request. With type 0 the row is matched by EcShopSkuID and EcShopStorageID, and
    /// with type 1 by SKU number and OwnerID.
    /// </summary>
    public class UpdateStockParam
    {
        /// <summary>
        /// SKUID
        /// </summary>
        public string EcShopSkuID { set; get; }

        /// <summary>
        /// 电商仓库ID
        /// </summary>
        public string EcShopStorageID { set; get; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal Qty { set; get; }

        /// <summary>
        /// 往来单位ID  
        /// </summary>
        public int OwnerID { get; set; } = 0;

        /// <summary>
        /// 0：根据SkuId+仓库ID更新，1：根据SkuNo+往来单位更新
        /// </summary>
        public int type { get; set; } = 0;
    }
}
