/*
 * Declares no members; all behaviour comes unchanged from
 * InterFace.RaldalinCustomerSalesManRelationUploadLogDal.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    public class RaldalinCustomerSalesManRelationUploadLogDal : InterFace.RaldalinCustomerSalesManRelationUploadLogDal
    {

    }
}
