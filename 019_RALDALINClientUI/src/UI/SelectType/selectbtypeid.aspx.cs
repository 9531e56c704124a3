/*
 * Lets the user walk a tree of BtypeInfo records for the logged-in shop from inside a frame, then
 * hands the chosen record to the parent page. The first request lists the children of "00000".
 * Each selectok postback either descends into the posted record or, when its second field is "0",
 * fills fields in the parent page and closes the parent's topDialog. hidparentid carries the Back
 * target between postbacks, and goback_Click relists that level and moves the target one step up.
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
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.UI.UI.SelectType
{
    /// <summary>
    /// 往来客户类别编码
    /// </summary>
    public class selectbtypeid : BasePage
    {
        protected HtmlForm form1;
        protected Repeater Repeater1;
        /// <summary>
        /// Holds the parent id of the level now shown; it stays empty until the first descent.
        /// </summary>
        protected HtmlInputHidden hidparentid;
        protected Button selectok;
        protected Button goback;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request binds the root level; on postbacks the button handlers choose
            // which level is bound.
            if (IsPostBack)
                return;
            this.LoadBtypes("00000");
        }

        /// <summary>
        /// 装载编码
        /// </summary>
        protected void LoadBtypes(string parid)
        {
            IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            List<BtypeInfo> list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetBtypeInfoListByParID(MyDB, parid);
            // On a null or empty result DataBind is not called, so the Repeater gets no new data
            // source.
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
                // Split positions: [0] id to descend into, [1] "0" to finish, [2] next Back
                // target, [3] shown value, [4] hidden value.
                string[] select = selectid.Split('^');//选中编码及名称
                if (select[1] == "0")
                {
                    // With no curElementId, the fields with the ContentPlaceHolder1_ prefix are
                    // filled and the hidden one gets [4]; otherwise the plain ids are used and it
                    // gets [0].
                    if (string.IsNullOrEmpty(WebHelper.GetRequestParam("curElementId")))
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('ContentPlaceHolder1_btypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('ContentPlaceHolder1_hidbtypeid').value='" + HttpUtility.JavaScriptStringEncode(select[4]) + "';window.parent.topDialog.close();</script>");
                    else
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('btypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('hidbtypeid').value='" + HttpUtility.JavaScriptStringEncode(select[0]) + "';window.parent.topDialog.close();</script>");
                }
                else
                {
                    string selpid = select[0].ToString();
                    LoadBtypes(selpid);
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
                // Example: after descending into X with [2] = P, Back lists P's children. It then
                // sets hidparentid to P's ParID, so the next Back goes one level higher. At
                // "00000" the lookup is skipped.
                LoadBtypes(hidparentid.Value.Trim());

                //退回上一级时，根据子级父ID查出父对应ID
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                    BtypeInfo bt = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetBtypeInfoByBTypeID(MyDB, hidparentid.Value.Trim());
                    string parid = bt.ParID;
                    hidparentid.Value = parid;
                }
            }
        }
    }
}
