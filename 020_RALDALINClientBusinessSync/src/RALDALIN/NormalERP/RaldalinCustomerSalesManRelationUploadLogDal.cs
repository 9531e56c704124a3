using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Serializers;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpApi.CustomerSaleManRelationUpload;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 客销关系
    /// </summary>
    public class RaldalinCustomerSalesManRelationUploadLogDal : InterFace.RaldalinCustomerSalesManRelationUploadLogDal
    {
    }
}
