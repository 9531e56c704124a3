namespace RALDALIN.Client.Model.Report
{
    /// <summary>
    /// Menu entry: the label to show and the route it opens.
    /// </summary>
    public class BaseMenuModel
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// 路由
        /// </summary>
        public string Path { set; get; }
    }
}
