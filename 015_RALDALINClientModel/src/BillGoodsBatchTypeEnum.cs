using System.ComponentModel;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 操作数量的类型
    /// </summary>
    public enum BillGoodsBatchTypeEnum
    {
        /// <summary>
        /// Chooses which batch to fill in automatically. The first member, none, is value 0 and is
        /// the default.
        /// </summary>
        [Description("不自动填入批号/批次信息")]
        none,
        [Description("最大数量的批号/批次信息")]
        MaxQty,
        [Description("最早入库的批号/批次信息")]
        Earliest,
        [Description("效期最近的批号/批次信息")]
        EndDate,
        [Description("生产日期最早的批号/批次信息")]
        OutDate,
    }
}
