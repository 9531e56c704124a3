using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Serializers;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpApi.PriceTrace;
using RALDALIN.Client.Infrastructure.Logger;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.Cache;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 价格追溯Dal
    /// </summary>
    public class RaldalinPriceTraceDal : InterFace.RaldalinPriceTraceDal
    {
    }
}
