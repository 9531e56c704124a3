using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    /// <summary>
    /// 第三方开发平台抽取销售订单相关操作
    /// (Hopson、J6、OpenPlant、奕阳通)多账套版本
    /// </summary>
    [global::RALDALIN.Client.Infrastructure.Version("3.9.9.5")]
    public class ExtractOrder : A8.V993.ExtractOrder
    {
    }
}
