/*
 * Shows the Btype tree one level at a time inside a dialog and sends the chosen entry back to the
 * parent page. Page_Load stores the target element IDs and lists the level under 00000. The OK,
 * Back and Next buttons post back and read the clicked row from the selectid form field as a
 * '^'-separated string. hidparentid holds the parent ID that Back reloads.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.SelectType
{
    public partial class selectbtype : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack)
            {
                return;
            }

            // Copied into hidden fields on first load so the target element IDs survive the
            // buttons' postbacks.
            this.showElementId.Value = WebHelper.GetRequestParam("showElementId");
            this.valElementId.Value = WebHelper.GetRequestParam("valElementId");
            LoadBtypes("00000");
        }

        protected void LoadBtypes(string parid)
        {
            IDataBase idb = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            List<BtypeInfo> list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetBtypeInfoListByParID(idb, parid);
            // On a null or empty result Repeater1 is not rebound, so the level already shown stays
            // on screen.
            if (list == null || list.Count == 0)
            {
                return;
            }

            this.Repeater1.DataSource = list;
            this.Repeater1.DataBind();
        }

        protected void selectok_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Request.Form["selectid"]))
            {
                return;
            }

            // After HtmlDecode and the split, index 0 goes to valElementId's input and index 3 to
            // showElementId's input; both are JavaScript-encoded before entering the script.
            string[] infos = Server.HtmlDecode(Request.Form["selectid"]).Split('^');
            //将客户ID，客户名称写入相应的元素
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>\r\n                        parent.document.getElementById('" + HttpUtility.JavaScriptStringEncode(this.showElementId.Value) + "').value='" + HttpUtility.JavaScriptStringEncode(infos[3]) + "';\r\n                        parent.document.getElementById('" + HttpUtility.JavaScriptStringEncode(this.valElementId.Value) + "').value='" + HttpUtility.JavaScriptStringEncode(infos[0]) + "';\r\n                       window.parent.topDialog.close();\r\n                 </script>");
        }

        protected void goback_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.hidparentid.Value.Trim()))
            {
                return;
            }

            LoadBtypes(this.hidparentid.Value.Trim());
            // Back lists the children of hidparentid, then moves hidparentid up to that record's
            // ParID unless it is 00000; e.g. from X, X's children show and hidparentid becomes X's
            // ParID.
            if (this.hidparentid.Value.Trim() != "00000")
            {
                IDataBase idb = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                string curParid = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetBtypeInfoByBTypeID(idb, this.hidparentid.Value.Trim()).ParID;
                this.hidparentid.Value = curParid;
            }
        }

        protected void gonext_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Request.Form["selectid"]))
            {
                return;
            }

            string[] infos = Server.HtmlDecode(Request.Form["selectid"]).Split('^');
            if (infos[1] == "0")
            {
                //叶子节点没有下一层
                return;
            }

            string strbtypeid = infos[0].ToString();
            LoadBtypes(strbtypeid);
            // Index 2 becomes the Back target, so Back reloads the list under that ID.
            this.hidparentid.Value = infos[2].ToString();
        }
    }
}
