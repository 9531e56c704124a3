/*
 * Code-behind for a page built on BasePage; its load handler is empty, so requests run no price
 * logic here.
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

namespace RALDALIN.Client.UI.UI.Price
{
    /// <summary>
    /// 商品基础价格
    /// </summary>
    public partial class ProductBasePrice : BasePage
    {
        /// <summary>
        /// Takes no action on load, so this class reads no data.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
