/*
 * Reads the employee's ID, number, name and Type from the request into public fields that the page
 * markup can read.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using System;

namespace RALDALIN.Client.UI.UI.User
{
    /// <summary>
    /// 三方业务员绑定页面后台
    /// </summary>
    public partial class SetEcShopEmployee : BasePage
    {

        /// <summary>
        /// ERP业务员ID
        /// </summary> 
        public string ErpEtypeID;

        /// <summary>
        /// ERP业务员编码
        /// </summary> 
        public string ErpEtypeNo;

        /// <summary>
        /// ERP业务员名称
        /// </summary> 
        public string ErpEtypeName;

        /// <summary>
        /// 关联类型
        /// </summary> 
        public string setType;
        protected void Page_Load(object sender, EventArgs e)
        {
            // When LoginUser.IsQP() is true, the ID is read from the "ERPType" parameter instead
            // of "ErpEtypeID". Callers for that kind of login must send the value under that name.
            ErpEtypeID = LoginUser.IsQP() ? WebHelper.GetRequestParam("ERPType") : WebHelper.GetRequestParam("ErpEtypeID");
            ErpEtypeNo = WebHelper.GetRequestParam("ErpEtypeNo");
            ErpEtypeName = WebHelper.GetRequestParam("ErpEtypeName");
            setType = WebHelper.GetRequestParam("Type");
        }
    }
}
