/*
 * Navigates KtypeInfo records of the logged-in shop as a tree and reports the chosen record to the
 * parent page through a startup script. Unlike the sibling pages, LoadKtypes itself writes the
 * requested parent id into hidparentid. That field therefore holds "00000" after the first load,
 * and the Back button relists the root even before any descent. selectok_Click then overwrites the
 * field with the posted Back target, and goback_Click relists the stored level before looking up
 * its parent.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.UI.UI.SelectType
{
    /// <summary>
    /// 实体类别编码
    /// </summary>
    public class selectktypeid : BasePage
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected Repeater Repeater1;
        protected HtmlInputHidden hidparentid;
        protected Button selectok;
        protected Button goback;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request loads the root; postbacks rely on the button handlers.
            if (IsPostBack)
                return;
            this.LoadKtypes("00000");
        }
        /// <summary>
        /// 装载编码
        /// </summary>
        protected void LoadKtypes(string parid)
        {
            IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            List<KtypeInfo> list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetKtypeInfoListByParID(MyDB, parid);
            // Set before the empty check, so hidparentid follows the requested level even when
            // that level has no records.
            hidparentid.Value = parid;
            if (list == null || list.Count == 0)
            {
                return;
            }

            Repeater1.DataSource = list;
            Repeater1.DataBind();
        }

        /// <summary>
        /// 选择确定
        /// </summary>
        protected void selectok_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Request.Form["selectid"]))
            {
                string selectid = Server.HtmlDecode(Request.Form["selectid"]);
                // [0] id to descend into, [1] "0" to finish, [2] Back target, [3] shown value, [4]
                // hidden value used under the ContentPlaceHolder1_ ids.
                string[] select = selectid.Split('^');//选中编码及名称
                if (select[1] == "0")
                {
                    // With curElementId present, the plain ids are targeted and the hidden field
                    // gets [0] instead of [4].
                    if (string.IsNullOrEmpty(WebHelper.GetRequestParam("curElementId")))
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('ContentPlaceHolder1_ktypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('ContentPlaceHolder1_hidktypeid').value='" + HttpUtility.JavaScriptStringEncode(select[4]) + "';window.parent.topDialog.close();</script>");
                    else
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('ktypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('hidktypeid').value='" + HttpUtility.JavaScriptStringEncode(select[0]) + "';window.parent.topDialog.close();</script>");
                }
                else
                {
                    string selpid = select[0].ToString();
                    LoadKtypes(selpid);
                    // Replaces the parid that LoadKtypes just stored with the posted Back target.
                    hidparentid.Value = select[2].ToString();
                }
            }
        }

        /// <summary>
        /// 返回
        /// </summary>
        protected void goback_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(hidparentid.Value.Trim()))
            {
                // LoadKtypes writes the same value back into hidparentid, so the lookup below
                // still reads the level just listed and then replaces it with that record's ParID.
                LoadKtypes(hidparentid.Value.Trim());

                //退回上一级时，根据子级父ID查出父对应ID
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                    KtypeInfo kt = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetKtypeInfoByKTypeID(MyDB, hidparentid.Value.Trim());
                    string parid = kt.ParID;
                    hidparentid.Value = parid;
                }
            }
        }
    }
}
