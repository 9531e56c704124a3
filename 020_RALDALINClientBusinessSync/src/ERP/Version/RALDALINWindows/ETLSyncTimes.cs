/*
 * Enums that classify ETL sync-count records by kind (stock or bill) and by run state: start,
 * finished or error.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows
{
    /// <summary>
    /// ETL同步次数表的类型
    /// </summary>
    public enum EnumETLSyncTimesType
    {
        stock,
        bill
    }
    /// <summary>
    /// ETL同步次数表的状态
    /// </summary>
    public enum EnumETLSyncTimesStatus
    {
        start,
        finshed,
        error
    }
}
