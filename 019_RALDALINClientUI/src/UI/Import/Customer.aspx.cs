/*
 * Backs the customer import page with an empty Page_Load, so the page shows its markup plus
 * whatever BasePage adds.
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
    public class Customer : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
     
    }
}
