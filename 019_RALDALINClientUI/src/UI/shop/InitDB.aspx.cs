/*
 * Initialises a shop's database and settings while streaming progress to the browser. Page_Load
 * first sends and flushes a complete HTML page whose setNumber function shows a progress string,
 * or navigates to the shop home URL when given an empty string. setdb then checks that the shop
 * belongs to the user and that the ERP type and version in the shop's Web.config are supported.
 * After that it runs the DB scripts, writes the initial config row and the Web.config flags, and
 * restarts the service. Each step reports through writInfo, and the final empty message ends the
 * request and triggers the redirect.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.UI.UI.sys;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using System;
using System.Web;
using System.Web.Services;
using System.Web.UI;


namespace RALDALIN.Client.UI.UI.shop
{
    public partial class InitDB : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The page shell must reach the browser before setdb runs, because each later writInfo
            // call only appends a script that calls the setNumber defined in it.
            Response.Clear();
            Response.Write(gethtml());
            Response.Flush();
            setdb();


        }
        private void setdb()
        {
            // 获取shopID
            int loginShopID = LoginUser.getLoginShopId;
            Model.APIResult.RaldalinUserEcshopResult shopModel = new CoreAPI().GetUserEcshopByID(loginShopID);
            // The shop must exist and belong to the logged-in user; otherwise the message is shown
            // and the response ends. Because the message isn't empty, the page stays put instead
            // of redirecting.
            if (shopModel == null || shopModel.UserID != LoginUser.getInfo.ID)
            {
                writInfo("商城不存在！", true);
                return;
            }
            // Each shop has its own Web.config under App_Data/User/<shop id>, which holds the
            // Version and erptype read next.
            string webConfigPath = HttpContext.Current.Server.MapPath("~/App_Data/User/" + loginShopID.ToString() + "/Web.config");
            // The db request parameter is later saved as both ErpCode and ErpName.
            string db = WebHelper.GetRequestParam("db");
            string Version = WebConfigHelper.GetAppSetting(webConfigPath, "Version");
            string erpType = WebConfigHelper.GetAppSetting(webConfigPath, "erptype");
            var currErp = SuppportErpHelper.SuppportErp.Find(x => x.erpType == erpType);
            if(currErp == null)
            {
                writInfo("不支持该Erp！", true);
                return;
            }
            // An unknown erptype and an unknown version for that type both end with the same
            // message.
            var currVersion = currErp.version.Find(x => x.versionCode == Version);
            if (currVersion == null)
            {
                writInfo("不支持该Erp！", true);
                return;
            }

            // Script progress from DBScriptInitHelper is forwarded through ExecSqlEvent, so the
            // handler is attached before SetDB runs.
            var initService = new DBScriptInitHelper(loginShopID, shopModel.EcshopAuthorityText);
            initService.ExecSqlEvent += ExecSqlEvent;
            initService.SetDB();      

            ////初始化配置文件
            writInfo("读取对应配置信息中...");
            initShopCfg(loginShopID, shopModel.EcshopUrl, db);
            // IsSetting becomes 1 and isimport 0 only after initShopCfg has run.
            WebConfigHelper.SetAppSetting(webConfigPath, "IsSetting", "1");
            WebConfigHelper.SetAppSetting(webConfigPath, "isimport", "0");
            writInfo("启动相关服务中...");
            ReStartService();
            // The empty message makes setNumber redirect to the home URL, and isEnd stops the
            // request.
            writInfo("", true);
        }

        /// <summary>
        /// Writes every script message as progress whatever isSuccess is, and never ends the
        /// response.
        /// </summary>
        public void ExecSqlEvent(string msg, bool isSuccess)
        {
            writInfo(msg, false);
        }

        /// <summary>
        /// 初始化商铺配置
        /// </summary>
        /// <returns></returns>
        private bool initShopCfg(int sid, string shopurl, string erpcode)
        {
            IDataBase RaldalinDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            // Builds a brand-new config from the login user's app credentials and the shop's
            // details, carrying nothing over from an earlier row, and inserts it with AddConfig,
            // returning that call's result.
            RaldalinConfig raldalinConfig = new RaldalinConfig();
            raldalinConfig.appKey = LoginUser.getInfo.appId;
            raldalinConfig.appSecret = LoginUser.getInfo.appsercet;
            raldalinConfig.userID = LoginUser.getInfo.ID;
            raldalinConfig.userName = LoginUser.getInfo.UserName;
            // A fresh access token is fetched with the app id and secret, then also written into
            // the login info through LoginUser.setLoginInfo.
            raldalinConfig.AccessToken = getToken(LoginUser.getInfo.appId, LoginUser.getInfo.appsercet);
            raldalinConfig.shopID = sid;
            raldalinConfig.shopName = LoginUser.GetLoginShop.EcshopName;
            raldalinConfig.ecshopType = LoginUser.GetLoginShop.EcshopType;
            raldalinConfig.shopUrl = shopurl;
            raldalinConfig.ErpCode = erpcode;
            raldalinConfig.ErpName = erpcode;
            raldalinConfig.Authority = LoginUser.GetLoginShop.EcshopAuthorityText;
            var userInfo = LoginUser.getInfo;
            userInfo.AccessToken = raldalinConfig.AccessToken;
            LoginUser.setLoginInfo(userInfo);
            return raldalinDal.AddConfig(RaldalinDB, raldalinConfig);
        }
        /// <summary>
        /// Saves the given name as an extended config entry with KeyWord "dbname" for the current
        /// shop.
        /// </summary>
        private bool setDBName(string dbName)
        {
            int loginShopID = LoginUser.getLoginShopId;
            IDataBase RaldalinDB = DataBaseHelper.GetDB(loginShopID.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            var raldalin_ExtConfig = new RaldalinExtConfig() { KeyValue = dbName, KeyWord = "dbname", KeyDesc = "", ShopId = loginShopID };
            return raldalinDal.SaveExtConfig(RaldalinDB, raldalin_ExtConfig);
        }
        /// <summary>
        /// Builds the service API with the secret, requests a token for the app id and returns
        /// result.newAccessToken.
        /// </summary>
        private string getToken(string appID, string appSercet)
        {
            RaldalinServiceAPI RALDALINServiceApi = new RaldalinServiceAPI(appSercet);
            var tokenResult = RALDALINServiceApi.GetRaldalinAccessToken(appID);
            string accessToken_New = tokenResult.result.newAccessToken;
            return accessToken_New;
        }
        /// <summary>
        /// JavaScriptStringEncode escapes quotes and line breaks, so a message cannot close the
        /// single-quoted setNumber argument early. Clear drops only output buffered since the last
        /// Flush; earlier output has already reached the browser.
        /// </summary>
        private void writInfo(string info, bool isEnd = false)
        {
            Response.Clear();
            Response.Write("<script>" + "setNumber('" + HttpUtility.JavaScriptStringEncode(info) + "')" + "</script>");
            Response.Flush();
            if (isEnd)
            {
                // Response.End stops the rest of the request, so no code after an isEnd call runs.
                Response.End();
            }
        }
        /// <summary>
        /// Restarts the receiver through the ajax page class. An InvalidOperationException becomes
        /// a text saying the config is saved but the Windows service must be restarted by hand, or
        /// the site run as administrator and saved again.
        /// </summary>
        private string ReStartService()
        {
            try
            {
                return new ajax().resetReceiver();
            }
            catch (System.InvalidOperationException)
            {
                return "windows服务启动失败!配置已保存，但是由于权限不足，需要手动重启“全程通服务”。或者以管理员身份重新运行全程通web服务，然后重新保存！";
            }
        }
        /// <summary>
        /// Returns the progress page shell; the setNumber script is split around the home URL so
        /// that URL can come from LoginUser.GetHomeUrl for the current shop.
        /// </summary>
        private string gethtml()
        {
            var html = @"<!DOCTYPE html>
                            <html xmlns='http://www.w3.org/1999/xhtml'>
                            <head>
	                            <meta http-equiv='Content-Type' content='text/html; charset=utf-8'>
                                <title>网店账套初始化数据</title>
	                            <link href='/UI/css/style.css?t=201701162058' rel='stylesheet'>
                                <script src='/UI/js/jquery-1.8.0.min.js' type='text/javascript'></script>
                                    <style type='text/css'>
                                        .clear { clear: both; height: 0; visibility: hidden; display: block; }
                                        #container ul { list-style: none; list-style-position: outside; }
                                        #container ul.menu li { float: left; margin-right: 5px; margin-bottom: -1px; }
                                        #container ul.menu li { font-weight: 700; display: block; padding: 5px 10px 5px 10px; background: #efefef; margin-bottom: -1px; border: 1px solid #d0ccc9; border-width: 1px 1px 1px 1px; position: relative; color: #898989; cursor: pointer; }
                                        #container ul.menu li.active { background: #fff; top: 1px; border-bottom: 0; color: #5f95ef; }
                                        .content { background: #efefef; background: #fff; text-align: left; padding: 10px; padding-bottom: 20px; font-size: 11px; }
                                        .content h1 { line-height: 1em; vertical-align: middle; height: 48px; padding: 10px 10px 10px 52px; font-size: 32px; }
                                        .content.news { display: block; }
                                        .content.tutorials { display: none; }
                                        .content.prods { display: none; }
                                        .content.links { display: none; }
                                        .content.links a { color: #5f95ef; }
                                        .news input, .news select { width: 400px; height: 30px; padding: 2px 5px; }
                                        .news select { width: 412px; }
                                        .news td, .news th { padding: 5px 0px; }
                                        .none { display: none; }
                                        .btnnext { background-position: -99px -81px; width: 74px; }
                                        .btnnext { display: inline-block; text-align: center; color: #fff; height: 33px; line-height: 33px; text-decoration: none; margin-right: 5px; }
                                        #shopinfo { width: 600px; margin: 0 auto; margin-top: 50px; color: #333; }
                                        .tit, .tit-tips { width: 400px; }
                                        .tit { color: #248acd; font-size: 18px; }
                                        .tit-tips { color: #666; font-size: 14px; margin-bottom: 10px; }
                                    </style>
                            </head>
                            <body style='width: 100%;'>
                                <div class='right_content' style='height: 100%; margin-left: 0px; position: relative;'>
                                    <div class='right_content_title sprite'>
                                        网店账套初始化数据
                                    </div>
                                    <div id='container'>
                                        <span class='clear'></span>
                                        <div class='settingframe'>
                                            <div class='content news'>
                                                <table id='shopinfo' cellpadding='0' cellspacing='0'>
                                                    <tbody>
                          
                                                        <tr class='ecplus-ecshop '>
                                                            <th>
                                                                <label class='label'></label></th>
                                                            <td>
                                                                <label class='label' id='lbNumber'>0%</label>
                                                            </td>
                                                        </tr>
                                                    </tbody>
                                                </table>
                                            </div>
                                        </div>
                                    </div>
                                </div>
                                <script type='text/javascript'>
                                    function setNumber(str) {
                                        if (str == '') {";
            // 获取shopID
            int loginShopID = LoginUser.getLoginShopId;
            // Inserted between the empty-string branch and the else branch of setNumber.
            string shopUrl = LoginUser.GetHomeUrl(loginShopID.ToString());

            return html += "window.location.href = '" + shopUrl + "'" + @"      } else {
                                            $('#lbNumber').text(str);
                                                    }
                                                }
                                </script>
                            </body>
                            </html>";
        }
    }
}
