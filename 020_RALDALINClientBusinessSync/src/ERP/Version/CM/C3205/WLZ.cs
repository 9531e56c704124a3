namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3205
{
    /// <summary>
    /// 3205版本(返回mall)
    /// 往来账
    /// </summary>
    public class WLZ : C9205.WLZ
    {
    }
}
