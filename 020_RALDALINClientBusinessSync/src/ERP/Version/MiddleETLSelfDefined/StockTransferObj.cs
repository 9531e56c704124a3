using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETLSelfDefined
{
    /// <summary>
    /// Values are explicit, so reordering members keeps their numbers.
    /// </summary>
    public enum EnumQueryType
    {
        stockQuery=0,
        billQuery=1
    }
    public enum EnumQueryStatus
    {
        /// <summary>
        /// 已完成
        /// </summary>
        finished=0,
        /// <summary>
        /// Finished is 0, so a default value reads as finished.
        /// </summary>
        unFinished=1,
        /// <summary>
        /// No paged query is under way (no marker file): the same state as finished.
        /// </summary>
        noPageQuery=finished,
        notStart=finished
    }
    /// <summary>
    /// For the date ranges, Description holds a field name. ErpBillNo and ErpBillId carry no
    /// Description.
    /// </summary>
    public enum EnumQueryFilterType
    {
        /// <summary>
        /// 业务发生日期
        /// </summary>
        [System.ComponentModel.Description("BillDate")]
        BillDateRange=0,
        /// <summary>
        /// 单据创建时间
        /// </summary>
        [System.ComponentModel.Description("BillCreateTime")]
        BillCreateTimeRange=1,
        /// <summary>
        ///  单据修改时间
        /// </summary>
        [System.ComponentModel.Description("BillUpdateTime")]
        BillUpdateTimeRange=2,
        /// <summary>
        /// ERP单据编号
        /// </summary>
        ErpBillNo=3,
        ErpBillId=4
    }
}
