namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// 【零售商客户档案】导入工具类
    /// </summary>
    public class BtypeImportUtil
    {
    }
}
