/*
 * Declares no members of its own, so it behaves exactly as its InterFace base class.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class RaldalinUploadBillDal:InterFace.RaldalinUploadBillDal
    {
    }
}
