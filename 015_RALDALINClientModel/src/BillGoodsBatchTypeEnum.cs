/*
 * Lists the modes for filling batch or lot data on bill goods lines. Only the first five members
 * carry Description text, and they take the implicit values 0 to 4. The rest are numbered
 * explicitly and no member has value 8. none (0) and None (18) are separate values that differ
 * only in case.
 */
using System.ComponentModel;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 操作数量的类型
    /// </summary>
    public enum BillGoodsBatchTypeEnum
    {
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
        MRQD_YXQZFIFO = 5,
        MRQD_SCRQFIFO = 6,
        MRQD_SLDDFIFO = 7,
        None = 18,
        OrderByQtyASC = 9,
        OrderByUsefulEndDateASC = 10,
        OrderByUsefulEndDateDESC = 11,
        OrderByOutFactoryDateASC = 12,
        按商品默认批次生成 = 13,
        约束模式 = 14,
        Exact = 15,
        Clear = 16,
        严格匹配回传批次 = 17,
        最早入库的批次 = 19,
        库存数量最多的批次 = 20,
        效期最近的批次 = 21,
        生产日期最早的批次 = 22,
        NotInputBatch = 23,
        BatchWithEarliestArrivalTime = 24,
        BatchWithGreatestInventory = 25,
        BatchWithNewestValidity = 26,
    }
}
