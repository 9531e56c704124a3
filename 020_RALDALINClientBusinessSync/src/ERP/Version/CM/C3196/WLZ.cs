namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196版本(直运账套)
    /// 往来账
    /// </summary>
    public class WLZ : C9196.WLZ
    {
    }
}
