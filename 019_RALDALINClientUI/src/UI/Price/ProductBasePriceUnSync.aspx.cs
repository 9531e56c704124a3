/*
 * Code-behind for a page built on BasePage; its load handler is empty, so no price data is loaded
 * here.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.UI.UI.Price
{
    /// <summary>
    /// 未同步的基础价格
    /// </summary>
    public partial class ProductBasePriceUnSync : BasePage
    {
        /// <summary>
        /// Empty on every request, including postbacks, so the page fetches nothing here.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
