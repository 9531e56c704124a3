using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 查询商品自定义信息操作Dal
    /// </summary>
    public class RaldalinProductCustomFieldLogDal : InterFace.RaldalinProductCustomFieldLogDal
    {
    }
}
