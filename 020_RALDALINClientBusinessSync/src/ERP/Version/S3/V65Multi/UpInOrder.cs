namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    /// <summary>
    /// 单据下载
    /// </summary>
    public class UpInOrder : V65.UpInOrder
    {
    }
}
