namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200版本(直运账套)
    /// 仓库
    /// </summary>
    public class AType : C9200.AType
    {
    }
}
