using RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3205
{
    /// <summary>
    /// 3205
    /// </summary>
    public class Customer2 : C9205.Customer2
    {
    }
}
