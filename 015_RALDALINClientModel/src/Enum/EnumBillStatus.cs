namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 上载单据的查询状态 (the numbers the upload bill lists take: 0 all, 1 waiting, 2 uploaded, 3 failed)
    /// </summary>
    public enum EnumBillStatus
    {
        All = 0,
        SyncWaiting = 1,
        SyncSuccess = 2,
        SyncFail = 3,
    }
}
