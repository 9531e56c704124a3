/*
 * V133 Stock reuses the V132 Stock as it is, declaring no members.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V132.Stock
    {
    }
}
