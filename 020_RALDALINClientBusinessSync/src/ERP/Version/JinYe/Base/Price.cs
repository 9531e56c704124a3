/*
 * Declares the Price type for this ERP version, adding no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JinYe.Base
{
    public class Price : IPrice
    {
    }
}
