/*
 * Browses EtypeInfo records of the logged-in shop level by level and returns the picked one to the
 * page hosting this frame. The first load binds the records whose parent is "00000". Each selectok
 * postback splits the posted selection on '^' and, depending on its second part, drills into that
 * record or writes its values into the parent page and closes topDialog. hidparentid keeps the
 * Back target across postbacks, and goback_Click both relists that level and moves the target up
 * to its parent.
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
    /// 职员
    /// </summary>
    public class selectetypeid : BasePage
    {
        protected HtmlForm form1;
        protected Repeater Repeater1;
        /// <summary>
        /// Parent id for the next Back; empty on the first request, so Back does nothing until a
        /// descent.
        /// </summary>
        protected HtmlInputHidden hidparentid;
        protected Button selectok;
        protected Button goback;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Postbacks skip this so the root list does not overwrite what a button handler binds.
            if (IsPostBack)
                return;
            this.LoadEtypes("00000");
        }
        /// <summary>
        /// 装载编码
        /// </summary>
        protected void LoadEtypes(string parid)
        {
            IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            List<EtypeInfo> list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetEmployeeInfoListByParID(MyDB, parid);
            // Nothing is bound for an empty level; the Repeater's data source is left as it was.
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
                // Expected layout: id^flag^backTarget^shownValue^hiddenValue; flag "0" finishes,
                // anything else descends into id.
                string[] select = selectid.Split('^');//选中编码及名称
                if (select[1] == "0")
                {
                    // The hidden field receives [4] when curElementId is missing and [0] when it
                    // is present; the two cases also differ in the ContentPlaceHolder1_ id prefix.
                    if (string.IsNullOrEmpty(WebHelper.GetRequestParam("curElementId")))
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('ContentPlaceHolder1_etypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('ContentPlaceHolder1_hidetypeid').value='" + HttpUtility.JavaScriptStringEncode(select[4]) + "';window.parent.topDialog.close();</script>");
                    else
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('etypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('hidetypeid').value='" + HttpUtility.JavaScriptStringEncode(select[0]) + "';window.parent.topDialog.close();</script>");
                }
                else
                {
                    string selpid = select[0].ToString();
                    LoadEtypes(selpid);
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
                // Trace: descending into X with [2] = P leaves hidparentid = P. Back lists P's
                // children, then stores P's ParID as the next target. At "00000" no lookup runs.
                LoadEtypes(hidparentid.Value.Trim());

                //退回上一级时，根据子级父ID查出父对应ID
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                    EtypeInfo et = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetEmployeeInfoByETypeID(MyDB, hidparentid.Value.Trim());
                    string parid = et.ParID;
                    hidparentid.Value = parid;
                }
            }
        }
    }
}
