using System.ComponentModel.DataAnnotations;

namespace RALDALIN.Client.UI.Models.MiniApi
{
    /// <summary>
    /// 登录参数
    /// </summary>
    public class LoginParam
    {
        /// <summary>
        /// 账号
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string psw { get; set; }

        /// <summary>
        /// 店铺
        /// </summary>
        public int shop { get; set; }
    }



}
