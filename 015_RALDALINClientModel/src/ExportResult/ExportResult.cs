using RALDALIN.Client.Infrastructure;


namespace RALDALIN.Client.Model.ExportResult
{
    /// <summary>
    /// 导出后返回给客户端的结果集
    /// </summary>
    public class ExportResult
    {
        /// <summary>
        /// Download URL for the exported file; PhysicsPath keeps the file's location on disk.
        /// </summary>
        public string DownLoadFileUrl { get; set; }

        public string PhysicsPath { get; set; }

        /// <summary>
        /// RALDALIN 返回导出状态
        /// </summary>
        public ExportStateType State { get; set; }

        /// <summary>
        /// 异常信息
        /// </summary>
        public string ErrorMsg { get; set; }
    }
}
