/*
 * Lets the user walk the employee tree in a dialog and return a chosen employee to the parent
 * page. Page_Load lists the level under 00000. The OK button drills into a row that is not a leaf,
 * and for a leaf writes the name and ID into the parent page and closes its topDialog. hidparentid
 * holds the parent ID that Back reloads before climbing one level through
 * GetEmployeeInfoByETypeID.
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
    public partial class selectePersonId : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack)
            {
                return;
            }

            LoadEtypes("00000");
        }

        protected void LoadEtypes(string parid)
        {
            IDataBase idb = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            List<EtypeInfo> list = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetEmployeeInfoListByParID(idb, parid);
            // A null or empty list skips binding, leaving the repeater's rows as they were.
            if (list != null && list.Count != 0)
            {
                this.Repeater1.DataSource = list;
                this.Repeater1.DataBind();
            }
        }

        protected void selectok_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Request.Form["selectid"]))
            {
                string[] infos = Server.HtmlDecode(Request.Form["selectid"]).Split('^');
                // Index 1 equal to "0" marks a row to return rather than open; any other value
                // drills down into that row's children.
                if (infos[1] == "0")
                {
                    if (string.IsNullOrEmpty(WebHelper.GetRequestParam("curElementId"))) //如果curElementId为空是单据A8,V3格式的
                    {
                        //将客户ID，客户名称写入相应的元素生成单据选择后返回指定值，隐藏的元素存储了单据的编号
                        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('" + "ContentPlaceHolder1_ETypeName" + "').value='" + HttpUtility.JavaScriptStringEncode(infos[3]) + "';parent.document.getElementById('" + "ContentPlaceHolder1_hiddenETypeId" + "').value='" + HttpUtility.JavaScriptStringEncode(infos[4]) + "';window.parent.topDialog.close();</script>");
                    }
                    else //单据XX通用格式的
                    {
                        // Only whether curElementId is empty matters: the empty case fills the
                        // ContentPlaceHolder1_ prefixed inputs and sends index 4 as the ID, the
                        // other fills ETypeName and hiddenETypeId and sends index 0.
                        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>parent.document.getElementById('" + "ETypeName" + "').value='" + HttpUtility.JavaScriptStringEncode(infos[3]) + "';parent.document.getElementById('" + "hiddenETypeId" + "').value='" + HttpUtility.JavaScriptStringEncode(infos[0]) + "';window.parent.topDialog.close();</script>");

                    }
                }
                else
                {
                    string strbtypeid = infos[0];
                    LoadEtypes(strbtypeid);
                    // Index 2 becomes the Back target, so Back reloads the list under that ID.
                    hidparentid.Value = infos[2];
                }
            }
        }

        protected void goback_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.hidparentid.Value.Trim()))
            {
                LoadEtypes(this.hidparentid.Value.Trim());
                // Climbing stops at 00000; otherwise hidparentid becomes the ParID of the employee
                // record it named.
                if (this.hidparentid.Value.Trim() != "00000")
                {
                    IDataBase idb = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                    string curParid = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetEmployeeInfoByETypeID(idb, this.hidparentid.Value.Trim()).ParID;
                    this.hidparentid.Value = curParid;
                }
            }
        }
    }
}
