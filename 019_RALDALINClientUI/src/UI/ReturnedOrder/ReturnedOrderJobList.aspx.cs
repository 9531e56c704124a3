/*
 * Code-behind for the returned-order job batch list page. Unlike its sibling pages it derives from
 * BasePage rather than Page, and its Page_Load is empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.UI.Utils;


namespace RALDALIN.Client.UI.UI.ReturnedOrder
{
    /// <summary>
    /// 退货单，拉取记录列表
    /// @date 2015-10-10
    /// </summary>
    public partial class ReturnedOrderJobList : BasePage
    {

        protected void Page_Load(object sender, EventArgs e)
        {
          

        }


      

    }
}
