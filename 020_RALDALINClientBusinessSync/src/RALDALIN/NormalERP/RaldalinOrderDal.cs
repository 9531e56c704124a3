using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Serializers;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Cache;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpApi.CreateBill;

using RALDALIN.Client.Infrastructure.Logger;
using RALDALIN.Client.Model.ErpApi.pubs.Customer;
using RALDALIN.Client.Model.ErpApi.pubs.Config;
using RALDALIN.Client.Model.ErpApi.pubs.Product;
using RALDALIN.Client.Model.ErpApi.VipCard;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 单据DAL
    /// </summary>
    public class RaldalinOrderDal : InterFace.RaldalinOrderDal
    {
    }
}
