using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    /// <summary>
    /// 库存抽取：T1 沿用抽取的基础实现，T1110、T1126 在其上派生
    /// </summary>
    public class ExtractStock : IExtractStock
    {
    }
}
