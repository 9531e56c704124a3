/*
 * Prepares the storage settings page on its first request. For an A8 login it fills the StypeType
 * dropdown with the categories stored under parent ID "00000" in the shop's database. It then
 * preselects the category whose Srec matches the Raldalin configuration and sets two flags that
 * the markup reads. A postback returns at once, so on postbacks both flags keep their false
 * defaults.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using SyncObject = RALDALIN.Client.Model;
using RALDALIN.Client.UI.UI.master;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.UI.UI.Products
{
    public class SetStorage : BasePage
    {
        /// <summary>
        /// True exactly when the login is A8; the dropdown is only filled in that case.
        /// </summary>
        protected bool IsStypeType; 
        protected bool BtnSTypeDeafultStork = false;

        protected HtmlSelect StypeType;

        protected void Page_Load(object sender, EventArgs e)
        {

            if (IsPostBack)
                return;

            //获取数据库
            IDataBase database = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IConfig config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            List<SyncObject.StypeInfo> SyncStypeInfoList = new List<StypeInfo>();
            // Non-A8 logins skip this query and leave the list empty, so the block below adds no
            // items, not even "全部".
            if (IsA8())
                //分类
                SyncStypeInfoList = config.GetStypeInfoListByParID(database, "00000");

            if (SyncStypeInfoList != null && SyncStypeInfoList.Count > 0)
            {
                // The "全部" entry, value "0", always sits at position 0, ahead of every category.
                StypeType.Items.Add(new ListItem("全部", "0"));
                for (int i = 0; i < SyncStypeInfoList.Count; i++)
                {
                    ListItem item = new ListItem(SyncStypeInfoList[i].SFullName, SyncStypeInfoList[i].StypeID);
                    StypeType.Items.Add(item);
                }
            }

            var cqctConfig = GetRaldalinConfig();
            var StypeTypeParam = cqctConfig.Srec;

            if (!String.IsNullOrEmpty(StypeTypeParam))
            {
                var index = SyncStypeInfoList.FindIndex(x => x.Srec == int.Parse(StypeTypeParam));
                // Adding one steps past the "全部" entry. A match at list index 2 selects dropdown
                // item 3, and no match (FindIndex returns -1) selects item 0, the "全部" entry.
                StypeType.SelectedIndex = index + 1;
            }
            IsStypeType = IsA8();

            // If ExtInfo is null or holds no entry with the k55555 keyword, config1 is null and
            // BtnSTypeDeafultStork stays false.
            var config1 = cqctConfig.ExtInfo?.FirstOrDefault(x => x.KeyWord == EnumIdentification.k55555.ToString());

            // All three conditions must hold: the login is A8, the entry exists, and its KeyValue
            // converts to true.
            if (IsStypeType && config1 != null && config1.KeyValue.ToBoolean() == true)
            {
                BtnSTypeDeafultStork = true;
            }
        }

        private bool IsA8()
        {
            return LoginUser.IsA8();
        }
    }
}
