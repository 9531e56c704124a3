namespace RALDALIN.Client.Model.APIParam
{
    using System.ComponentModel;

    /// <summary>
    /// 更新库存入参类型
    /// </summary>
    public enum ParamEnumStockType
    {
        /// <summary>
        /// 虚拟库存
        /// </summary>
        stock,

        /// <summary>
        /// 虚拟库存(总额)
        /// </summary>
        virtualStock,
        
        /// <summary>
        /// 实际库存
        /// </summary>
        physicalStock
    }

    /// <summary>
    /// 自定义规格模式下规格类型
    /// </summary>
    public enum EProductSpecType
    {
        /// <summary>
        /// 未定义
        /// </summary>
        [Description("未定义")]
        Undefined= 0,

        /// <summary>
        /// 包装规格
        /// </summary>
        [Description("规格")]
        Package = 1,

        /// <summary>
        /// 终端型号
        /// </summary>
        [Description("型号")]
        ModelType = 2,
        无 = Undefined,
        规格值 = Package,
        型号 = ModelType,
    }
}
