using RALDALIN.Client.Business.Sync.ERP.Version.CM.C9200;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200版本(直运账套)
    /// 客户
    /// </summary>
    public class Customer2 : C9200.Customer2
    {
    }
}
