/*
 * Forwards API log writes and clearing to the QCTAPILogDal implementation in the shop's namespace.
 * Each call resolves a new instance through FactoryQCTDB.GetInstance, and that object does the
 * storage.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class QCTAPILogDal
    {
        public virtual bool AddAPILog(int shopId, string wmsBillNo, string erpBillNo, string url, string data, string method, string result, string ip, int code)
        {
            return FactoryQCTDB.GetInstance<InterFace.QCTAPILogDal>("QCTAPILogDal", shopId.ToString()).AddAPILog(shopId, wmsBillNo, erpBillNo, url, data, method, result, ip,code);
        }
        public virtual bool ClearAPILog(int shopId)
        {
            return FactoryQCTDB.GetInstance<InterFace.QCTAPILogDal>("QCTAPILogDal", shopId.ToString()).ClearAPILog(shopId);
        }
    }
}
