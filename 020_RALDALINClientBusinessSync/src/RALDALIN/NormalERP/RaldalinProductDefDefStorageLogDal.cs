using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 商品存储区设置
    /// </summary>
    public class RaldalinProductDefDefStorageLogDal : InterFace.RaldalinProductDefDefStorageLogDal
    {
    }
}
