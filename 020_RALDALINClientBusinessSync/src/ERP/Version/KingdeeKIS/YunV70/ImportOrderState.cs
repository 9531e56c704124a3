namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70
{
    /// <summary>
    /// 订单导入日志状态（status）：成功为1
    /// </summary>
    public enum ImportOrderState
    {
        Success = 1,
    }
}
