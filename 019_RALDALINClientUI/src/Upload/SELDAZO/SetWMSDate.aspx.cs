/*
 * Captures the BillType request parameter into a public field when the page loads. The page
 * derives from Page directly, not from BasePage.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.UI;
using System;

namespace RALDALIN.Client.UI.Upload.SELDAZO
{
    public partial class SetWMSDate : System.Web.UI.Page
    {
        /// <summary>
        /// 同步类型
        /// </summary>
        public string BillType;
        protected void Page_Load(object sender, EventArgs e)
        {

            BillType = WebHelper.GetRequestParam("BillType");
        }
    }
}
