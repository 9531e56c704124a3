/*
 * On each load, opens the logged-in shop's database, takes the shop ID from the sync config, and
 * fills the protected PreSalePriceRelations list with that shop's price relations. The list starts
 * empty, so code that reads it before Page_Load sees an empty list rather than null.
 */
using System;
using System.Collections.Generic;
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
    /// 未同步底价
    /// </summary>
    public partial class ProductPriceUnSync : BasePage
    {
        /// <summary>
        /// 销售价格
        /// </summary>
        protected List<RaldalinPriceRelations> PreSalePriceRelations = new List<RaldalinPriceRelations>();
        protected void Page_Load(object sender, EventArgs e)
        {
            // The database is picked by the login shop ID, given as a string.
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            RaldalinConfig c = GetRaldalinConfig();
            // Uses the config's shopID, not the login shop ID, as the query key.
            PreSalePriceRelations = dal.GetPriceRelations(db, c.shopID);
           

        }
    }
}
