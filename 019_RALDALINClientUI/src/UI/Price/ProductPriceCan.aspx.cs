/*
 * On each load, picks the logged-in shop's database, reads the shop ID from the sync config, and
 * replaces the protected PreSalePriceRelations list with that shop's price relations.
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
    public partial class ProductPriceCan : BasePage
    {

        /// <summary>
        /// 销售价格
        /// </summary>
        protected List<RaldalinPriceRelations> PreSalePriceRelations = new List<RaldalinPriceRelations>();
        protected void Page_Load(object sender, EventArgs e)
        {
            // The database is chosen per shop, keyed by the login shop ID turned into a string.
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            RaldalinConfig c = GetRaldalinConfig();
            // The query is keyed by the config's shopID, not by the login shop ID used to pick the
            // database.
            PreSalePriceRelations = dal.GetPriceRelations(db, c.shopID);
        }

    }
}
