using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    /// <summary>
    /// Uses the base logic unchanged.
    /// </summary>
    public class Customer2 : V50.Customer2
    {
    }
}
