namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200版本(直运账套)
    /// 库存结存表
    /// </summary>
    public class ABill : C9200.ABill
    {
    }
}
