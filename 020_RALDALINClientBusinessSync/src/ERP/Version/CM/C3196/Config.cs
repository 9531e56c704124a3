namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196版本(直运账套)
    /// 系统参数
    /// </summary>
    public class Config : C9196.Config
    {
    }
}
