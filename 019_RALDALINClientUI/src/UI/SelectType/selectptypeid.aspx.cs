/*
 * Walks the PtypeInfo tree of the logged-in shop, binding one level at a time to Repeater1, and
 * sends the selected record to the parent page. On the first request LoadBtypes lists the children
 * of "00000". After that, selectok_Click either moves down into the posted record or, if its flag
 * part is "0", fills the parent page's fields and closes topDialog. hidparentid carries the Back
 * target between postbacks, and goback_Click relists that level and then moves the target to its
 * ParID.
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
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.UI.UI.SelectType
{
    /// <summary>
    /// 产品类别编码
    /// </summary>
    public class selectptypeid : BasePage
    {
        protected HtmlForm form1;
        protected Repeater Repeater1;
        /// <summary>
        /// Back target; stays empty until selectok_Click descends, so Back is a no-op on the first
        /// list.
        /// </summary>
        protected HtmlInputHidden hidparentid;
        protected Button selectok;
        protected Button goback;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Prevents the root list from being rebound on postbacks.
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
            List<PtypeInfo> list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetPtypeInfoListByParID(MyDB, parid);
            // When the level is empty or null, the Repeater keeps its old data source because
            // DataBind is skipped.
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
                // Index [1] "0" ends the choice; otherwise [0] becomes the new parent and [2] the
                // Back target. [3] and [4] are the values sent to the parent page.
                string[] select = selectid.Split('^');//选中编码及名称
                if (select[1] == "0")
                {
                    // Without curElementId, the ContentPlaceHolder1_ ids are filled and the hidden
                    // one gets [4]; with it, the plain ids are filled and the hidden one gets [0].
                    if (string.IsNullOrEmpty(WebHelper.GetRequestParam("curElementId")))
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('ContentPlaceHolder1_ptypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('ContentPlaceHolder1_hidptypeid').value='" + HttpUtility.JavaScriptStringEncode(select[4]) + "';window.parent.topDialog.close();</script>");
                    else
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('ptypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('hidptypeid').value='" + HttpUtility.JavaScriptStringEncode(select[0]) + "';window.parent.topDialog.close();</script>");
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
                // Example: with hidparentid P, P's children are listed and the field becomes P's
                // ParID; "00000" is left as is.
                LoadBtypes(hidparentid.Value.Trim());

                //退回上一级时，根据子级父ID查出父对应ID
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                    PtypeInfo pt = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetPtypeInfoByPTypeID(MyDB, hidparentid.Value.Trim());
                    string parid = pt.ParID;
                    hidparentid.Value = parid;
                }
            }
        }
    }
}
