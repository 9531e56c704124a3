/*
 * Master page with an empty Page_Load; content pages fill head and ContentPlaceHolder1.
 */
using System;
using System.Web;


namespace RALDALIN.Client.UI.UI.master
{
    public partial class page : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
