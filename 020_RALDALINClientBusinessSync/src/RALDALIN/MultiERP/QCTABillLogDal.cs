/*
 * Adds no members, so every call runs the inherited InterFace.QCTABillLogDal code.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    public class QCTABillLogDal : InterFace.QCTABillLogDal
    {
        
    }
}
