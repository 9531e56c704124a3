using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.GARVENEX
{
    /// <summary>
    /// 获取商品
    /// </summary>
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base.ExtractProduct
    {}
}
