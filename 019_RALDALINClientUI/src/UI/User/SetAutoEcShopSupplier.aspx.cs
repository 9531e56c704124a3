/*
 * Reads comma-separated lists of supplier IDs, numbers and names from the request into public
 * fields that the page markup can read.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using System;

namespace RALDALIN.Client.UI.UI.User
{
    /// <summary>
    /// 供应商关联
    /// </summary>
    public partial class SetAutoEcShopSupplier : System.Web.UI.Page
    {

        /// <summary>
        /// 供应商ID-集合
        /// </summary> 
        public string ErpBtypeIDs;
        /// <summary>
        /// 供应商编码-集合
        /// </summary> 
        public string ErpBtypeNos;
        /// <summary>
        /// 供应商名称-集合
        /// </summary> 
        public string ErpBtypeNames;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only trailing commas are removed, for example "3,5," becomes "3,5", and empty
            // entries inside a list stay as they are.
            ErpBtypeIDs = WebHelper.GetRequestParam("ErpBtypeIDs").TrimEnd(',');
            ErpBtypeNos = WebHelper.GetRequestParam("ErpBtypeNos").TrimEnd(',');
            ErpBtypeNames = WebHelper.GetRequestParam("ErpBtypeNames").TrimEnd(',');
        }
    }
}
