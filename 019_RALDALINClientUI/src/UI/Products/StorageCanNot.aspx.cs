/*
 * Sets BtnSTypeDeafultStork for the markup on each load. It turns true only when the login is A8
 * and the ExtInfo entry keyed k55555 exists and converts to true. A null ExtInfo, a missing entry
 * or a false value all leave it false.
 */
using RALDALIN.Client.UI.UI.master;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SyncObject = RALDALIN.Client.Model;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.Products
{
    public class StorageCanNot : BasePage
    {
        protected bool BtnSTypeDeafultStork = false;

        protected void Page_Load(object sender, EventArgs e)
        {
            var config = GetRaldalinConfig().ExtInfo?.FirstOrDefault(x => x.KeyWord == EnumIdentification.k55555.ToString());

            if (LoginUser.IsA8() && config != null && config.KeyValue.ToBoolean() == true)
            {
                BtnSTypeDeafultStork = true;
            }
        }
    }
}
