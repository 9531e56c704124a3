/*
 * Presents DtypeInfo records of the logged-in shop as a tree, one level at a time, inside a frame
 * whose parent page owns topDialog. Page_Load lists the level under "00000" once. selectok_Click
 * reads a '^'-separated value posted by the markup and either reloads the list one level down or
 * writes the choice into the parent page and closes the dialog. goback_Click uses the hidparentid
 * field, which survives postbacks, to relist the previous level and then advance the field to that
 * level's own parent.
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
    /// 往来部门类别编码
    /// </summary>
    public class selectdtypeid : BasePage
    {
        protected HtmlForm form1;
        protected Repeater Repeater1;
        /// <summary>
        /// Back target for goback_Click; empty until a descent sets it.
        /// </summary>
        protected HtmlInputHidden hidparentid;
        protected Button selectok;
        protected Button goback;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack)
                return;
            this.LoadDtypes("00000");
        }
        /// <summary>
        /// 装载编码
        /// </summary>
        protected void LoadDtypes(string parid)
        {
            // The shop id picks both the database and the config object that runs the query.
            IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            List<DtypeInfo> list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetDtypeInfoListByParID(MyDB, parid);
            // A level with no records leaves the Repeater without a new data source.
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
                // [0] is the record id used as the next parent, [1] equal to "0" ends the choice,
                // [2] becomes the Back target, [3] and [4] go to the parent page.
                string[] select = selectid.Split('^');//选中编码及名称
                if (select[1] == "0")
                {
                    // Every value passes through JavaScriptStringEncode, so a quote in it cannot
                    // end the script's string literal early. The hidden field gets [4] under the
                    // ContentPlaceHolder1_ ids and [0] under the plain ids.
                    if (string.IsNullOrEmpty(WebHelper.GetRequestParam("curElementId")))
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('ContentPlaceHolder1_dtypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('ContentPlaceHolder1_hiddtypeid').value='" + HttpUtility.JavaScriptStringEncode(select[4]) + "';window.parent.topDialog.close();</script>");
                    else
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('dtypeid').value='" + HttpUtility.JavaScriptStringEncode(select[3]) + "';parent.document.getElementById('hiddtypeid').value='" + HttpUtility.JavaScriptStringEncode(select[0]) + "';window.parent.topDialog.close();</script>");
                }
                else
                {
                    string selpid = select[0].ToString();
                    LoadDtypes(selpid);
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
                // Relists the level that held the current parent, then climbs: hidparentid P
                // becomes P's ParID, unless it is already "00000".
                LoadDtypes(hidparentid.Value.Trim());

                //退回上一级时，根据子级父ID查出父对应ID
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase MyDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                    DtypeInfo dt = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetDtypeInfoByDTypeID(MyDB, hidparentid.Value.Trim());
                    string parid = dt.ParID;
                    hidparentid.Value = parid;
                }
            }
        }
    }
}
