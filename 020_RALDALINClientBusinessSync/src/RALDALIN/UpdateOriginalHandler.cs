using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    #region 工作相关
    /// <summary>
    /// 更新原始表
    /// </summary>
    /// <param name="cfg"></param>
    /// <param name="item"></param>
    public delegate void UpdateOriginalHandler(IDataBase db, RaldalinConfig cfg, OrderIndexResult item, RaldalinNewOrder newInfo, RaldalinNewOrder oldInfo);

    #endregion
}
