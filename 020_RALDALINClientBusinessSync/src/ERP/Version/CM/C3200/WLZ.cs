namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200版本(直运账套)
    /// 往来账
    /// </summary>
    public class WLZ : C9200.WLZ
    {
    }
}
