/*
 * Reads the supplier's ID, number, name and Type from the request into public fields that the page
 * markup can read.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using System;

namespace RALDALIN.Client.UI.UI.User
{
    /// <summary>
    /// 商城店铺供应商关联
    /// </summary>
    public partial class SetEcShopSupplier : System.Web.UI.Page
    {

        /// <summary>
        /// ERP供应商ID
        /// </summary> 
        public string ErpBtypeID;

        /// <summary>
        /// ERP供应商编码
        /// </summary> 
        public string ErpBtypeNo;

        /// <summary>
        /// ERP供应商名称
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
