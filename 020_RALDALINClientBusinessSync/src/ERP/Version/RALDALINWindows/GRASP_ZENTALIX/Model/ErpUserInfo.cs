using System.ComponentModel;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX.Model
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class ErpUserInfo
    {
        /// <summary>
        /// 单位名称
        /// </summary>
        [Description("单位名称")]
        public string ErpUserName { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        [Description("地址")]
        public string Address { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        [Description("联系人")]
        public string connectMan { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        [Description("电话")]
        public string connectTel { get; set; }
    }
}
