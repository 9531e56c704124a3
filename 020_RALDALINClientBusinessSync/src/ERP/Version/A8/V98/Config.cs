/*
 * V98 configuration adds nothing and inherits all of its behaviour from V97.Config.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
    public class Config : V97.Config
    {
    }
}
