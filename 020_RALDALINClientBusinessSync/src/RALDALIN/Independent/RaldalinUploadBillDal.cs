using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

using RALDALIN.Client.Infrastructure;
using System.Transactions;

using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// 上传账单
    /// </summary>
    public class RaldalinUploadBillDal:InterFace.RaldalinUploadBillDal
    {

    }
}
