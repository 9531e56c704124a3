/*
 * Lets the user drill through StypeInfo records of the logged-in shop and pass the chosen one to
 * the page hosting this frame. The first request binds the records under "00000". selectok_Click
 * splits the posted selection on '^' and either descends into it or runs a script that fills three
 * parent-page fields and closes topDialog. The hidden hidparentid persists the Back target across
 * postbacks. goback_Click uses it to relist the level above and then advances it to that record's
 * ParID.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.SelectType
{
    /// <summary>
    /// 经营方式
    /// </summary>
    public class selectstypeid : BasePage
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected Repeater Repeater1;
        /// <summary>
        /// Back target; empty on first load.
        /// </summary>
        protected HtmlInputHidden hidparentid;
        protected Button selectok;
        protected Button goback;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Root is loaded once; postbacks are left to the click handlers.
            if (IsPostBack)
                return;
            this.LoadStypes("00000");
        }
        /// <summary>
        /// 装载编码
        /// </summary>
        protected void LoadStypes(string parid)
        {
            IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            List<StypeInfo> list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetStypeInfoListByParID(MyDB, parid);
            // With no records the Repeater is not given a new data source.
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
                // [0] id, [1] "0" to finish, [2] Back target, [3] shown value, [4] hidden value.
                string[] select = selectid.Split('^');//选中编码及名称
                if (select[1] == "0")
                {
                    // Unlike the other selectors, three fields are written: hidstype always gets
                    // [0] and stypeid gets [3]. hidstypeid gets [4] under the ContentPlaceHolder1_
                    // ids and [0] under the plain ids. JavaScriptStringEncode keeps quotes in
                    // values from ending the string literals.
                    if (string.IsNullOrEmpty(WebHelper.GetRequestParam("curElementId")))
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok",
                            "<script>parent.document.getElementById('ContentPlaceHolder1_hidstype').value='" + HttpUtility.JavaScriptStringEncode(select[0]) + "';parent.document.getElementById('ContentPlaceHolder1_stypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('ContentPlaceHolder1_hidstypeid').value='" + HttpUtility.JavaScriptStringEncode(select[4]) + "';window.parent.topDialog.close();</script>");
                    else
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('hidstype').value='" + HttpUtility.JavaScriptStringEncode(select[0]) + "';parent.document.getElementById('stypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('hidstypeid').value='" + HttpUtility.JavaScriptStringEncode(select[0]) + "';window.parent.topDialog.close();</script>");
                }
                else
                {
                    string selpid = select[0].ToString();
                    LoadStypes(selpid);
                    // Stored after the reload so the next Back lists the level that contained the
                    // selected record.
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
                // Example: descending into X with [2] = P sets hidparentid to P. Back then lists
                // P's children and replaces P with P's ParID; at "00000" no lookup runs.
                LoadStypes(hidparentid.Value.Trim());

                //退回上一级时，根据子级父ID查出父对应ID
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                    StypeInfo st = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetStypeInfoBySTypeID(MyDB, hidparentid.Value.Trim());
                    string parid = st.ParID;
                    hidparentid.Value = parid;
                }
            }
        }
    }
}
