/*
 * Backs the supplier import page. It derives directly from System.Web.UI.Page rather than
 * BasePage, and its Page_Load is empty.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
namespace RALDALIN.Client.UI.UI.Import
{
    public class Supplier : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

    }
}
