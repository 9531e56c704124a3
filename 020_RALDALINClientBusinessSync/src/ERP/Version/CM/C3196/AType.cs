namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196版本(直运账套)
    /// 仓库
    /// </summary>
    public class AType : C9196.AType
    {
    }
}
