/*
 * Backs the order import page; Page_Load is empty, leaving the work to markup and BasePage.
 */
using RALDALIN.Client.Infrastructure;
using System;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
namespace RALDALIN.Client.UI.UI.Import
{
    public class Order : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }

    
}
