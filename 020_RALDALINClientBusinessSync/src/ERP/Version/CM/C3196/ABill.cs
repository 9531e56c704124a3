namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196版本(直运账套)
    /// 库存结存表
    /// </summary>
    public class ABill : C9196.ABill
    {
    }
}
