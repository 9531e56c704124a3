/*
 * Decides on each load whether the default-storage control is shown: BtnSTypeDeafultStork starts
 * false and becomes true only for an A8 login whose shop has a ShopAuthority extension entry that
 * converts to true.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.Stock
{
    public class STypeList : BasePage
    {
        public bool BtnSTypeDeafultStork { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            BtnSTypeDeafultStork = false;
            // FirstOrDefault takes the first ShopAuthority entry, or null when there is none, and
            // the null check below treats that as off.
            RaldalinExtConfig raldalinExtCon = GetRaldalinConfig().ExtInfo.FirstOrDefault(x => x.KeyWord == EnumIdentification.ShopAuthority.ToString());
            if (LoginUser.IsA8() && raldalinExtCon != null && raldalinExtCon.KeyValue.ToBoolean(false))
            {
                BtnSTypeDeafultStork = true;
            }
        }
    }
}
