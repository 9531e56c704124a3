using RALDALIN.Client.Business.Sync.ERP.Version.CM.C9196;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196版本(直运账套)
    /// 客户
    /// </summary>
    public class Customer2 : C9196.Customer2
    {
    }
}
