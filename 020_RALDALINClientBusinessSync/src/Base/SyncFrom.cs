/*
 * Groups the detail-row UsedType numbers under one class, so callers name them as
 * SyncFrom.SDOrderUsedType.
 */
namespace RALDALIN.Client.Business.Sync.Base
{
    /// <summary>
    /// 抽取单据的来源分类
    /// </summary>
    public static class SyncFrom
    {
        /// <summary>
        /// 抽取单据明细的出入库类型（UsedType）：入库为1，消耗（出库）为2
        /// </summary>
        public enum SDOrderUsedType
        {
            入库 = 1,
            消耗 = 2,
        }
    }
}
