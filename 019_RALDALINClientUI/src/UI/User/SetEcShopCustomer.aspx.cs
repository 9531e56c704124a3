/*
 * Reads the customer's ID, number, name and Type from the request into public fields that the page
 * markup can read.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using System;

namespace RALDALIN.Client.UI.UI.User
{
    /// <summary>
    /// 商城店铺客户关联
    /// </summary>
    public partial class SetEcShopCustomer : BasePage
    {

        /// <summary>
        /// ERP客户ID
        /// </summary> 
        public string ErpBtypeID;

        /// <summary>
        /// ERP客户编码
        /// </summary> 
        public string ErpBtypeNo;

        /// <summary>
        /// ERP客户名称
        /// </summary> 
        public string ErpBtypeName;

        /// <summary>
        /// 类型
        /// </summary> 
        public string Type;
        protected void Page_Load(object sender, EventArgs e)
        {
            // When LoginUser.IsQP() is true, the ID is read from the "ERPType" parameter instead
            // of "ErpBtypeID". Callers for that kind of login must send the value under that name.
            ErpBtypeID = LoginUser.IsQP() ? WebHelper.GetRequestParam("ERPType") : WebHelper.GetRequestParam("ErpBtypeID");
            ErpBtypeNo = WebHelper.GetRequestParam("ErpBtypeNo");
            ErpBtypeName = WebHelper.GetRequestParam("ErpBtypeName");
            Type = WebHelper.GetRequestParam("Type");
        }
    }
}
