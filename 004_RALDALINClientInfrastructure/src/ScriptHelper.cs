/*
 * Builds small JavaScript snippets on the server, such as alerts, redirects, focus changes and
 * window opening, and attaches them to the Web Forms page handling the current request. Every
 * snippet goes through one of the registration methods. These find the page via
 * HttpContext.Current.Handler and do nothing when the handler is not a Page. The plain variants
 * use the page's ClientScriptManager and skip a key already registered for the page type, so
 * within one request the first call with a given key wins. The _AJAX variants register through
 * ScriptManager.RegisterStartupScript, the route that UpdatePanel partial postbacks use. Text
 * placed inside script literals is escaped with HttpUtility.JavaScriptStringEncode or passed
 * through StringHelper.GetValidScriptMsg.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 页面脚本助手类
    /// </summary>
    public class ScriptHelper
    {
        #region Common Script Methods

        #region RegisterScript 注册页面脚本

        /// <summary>
        /// 注册页面的客户端脚本
        /// </summary>
        /// <param name="key"></param>
        /// <param name="scriptText"></param>
        public static void RegisterStartupScript(string key, string scriptText)
        {
            // Defaults isScriptTag to true, so ClientScriptManager wraps the text in script tags;
            // pass false when scriptText already carries its own tags.
            RegisterStartupScript(key, scriptText, true);
        }

        /// <summary>
        /// 注册页面的客户端脚本
        /// </summary>
        /// <param name="key"></param>
        /// <param name="scriptText"></param>
        /// <param name="isScriptTag"></param>
        public static void RegisterStartupScript(string key, string scriptText, bool isScriptTag)
        {
            try
            {
                // The as cast yields null when the handler is not a Page, such as a generic
                // handler. The registration is then skipped without error.
                System.Web.UI.Page page = HttpContext.Current.Handler as System.Web.UI.Page;

                if (!ValidationHelper.IsNullOrEmpty(page))
                {
                    ClientScriptManager script = page.ClientScript;
                    Type type = page.GetType();
                    // Keys are scoped to the concrete page type. A second registration with the
                    // same key in the same request is ignored, which is why helpers below that
                    // share a fixed key such as focus or MsgBox only take effect once per request.
                    if (!(script.IsStartupScriptRegistered(type, key)))
                    {
                        script.RegisterStartupScript(type, key, scriptText, isScriptTag);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions propagate to the caller. This includes the NullReferenceException
                // raised when HttpContext.Current is null outside a request.
                throw ex;
            }
        }
        #endregion

        #region RegisterClientScriptBlock 注册客户端脚本块

        /// <summary>
        /// 注册客户端脚本块
        /// </summary>
        /// <param name="key"></param>
        /// <param name="scriptText"></param>
        public static void RegisterClientScriptBlock(string key, string scriptText)
        {
            // Client script blocks render near the top of the form, before its controls, whereas
            // startup scripts render near its end. Use this method for function definitions and
            // the startup variants for code that touches elements.
            RegisterClientScriptBlock(key, scriptText, true);
        }

        /// <summary>
        /// 注册客户端脚本块
        /// </summary>
        /// <param name="key"></param>
        /// <param name="scriptText"></param>
        /// <param name="isScriptTag"></param>
        public static void RegisterClientScriptBlock(string key, string scriptText, bool isScriptTag)
        {
            try
            {
                System.Web.UI.Page page = HttpContext.Current.Handler as System.Web.UI.Page;

                if (!ValidationHelper.IsNullOrEmpty(page))
                {
                    ClientScriptManager script = page.ClientScript;
                    Type type = page.GetType();
                    // Same per-key, per-page-type duplicate check as the startup variant, but
                    // tracked separately, so one key can hold both a block and a startup script.
                    if (!(script.IsClientScriptBlockRegistered(type, key)))
                    {
                        script.RegisterClientScriptBlock(type, key, scriptText, isScriptTag);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region IncludeJsFile 包含js文件

        /// <summary>
        /// 包含js文件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="fileName"></param>
        public static void IncludeJsFile(string key, string fileName)
        {
            try
            {
                System.Web.UI.Page page = HttpContext.Current.Handler as System.Web.UI.Page;

                if (!ValidationHelper.IsNullOrEmpty(page))
                {
                    // The path is run through WebHelper.ResolveURL before registration. The
                    // include is keyed by key, not by file name, so two different files under the
                    // same key register only the first.
                    fileName = WebHelper.ResolveURL(fileName);
                    ClientScriptManager script = page.ClientScript;
                    Type type = page.GetType();
                    if (!(script.IsClientScriptIncludeRegistered(type, key)))
                    {
                        script.RegisterClientScriptInclude(type, key, fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #endregion

        #region RegisterClientScript Common Helper Methods

        #region MsgBox 弹出提示框

        /// <summary>
        /// 弹出提示框
        /// </summary>
        /// <param name="message"></param>
        public static void MsgBox(string message)
        {
            // The message goes through StringHelper.GetValidScriptMsg before being placed between
            // single quotes in alert(...).
            string validMsg = StringHelper.GetValidScriptMsg(message);
            // Fixed key MsgBox: only the first MsgBox call in a request produces an alert.
            RegisterStartupScript("MsgBox", string.Format("alert('{0}');", validMsg));
        }
        #endregion

        #region MsgBox_Close 提示后关闭窗口

        /// <summary>
        /// 提示后关闭窗口
        /// </summary>
        /// <param name="message"></param>
        public static void MsgBox_Close(string message)
        {
            string validMsg = StringHelper.GetValidScriptMsg(message);

            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("alert('{0}');", validMsg);
            // Appended after the alert. Since alert blocks, the window closes only once the user
            // dismisses the message.
            builder.Append("window.opener=null;window.close();");
            RegisterStartupScript("MsgBox_Close", builder.ToString());
        }
        #endregion

        #region MsgBox_Back 提示后返回前一个页面

        /// <summary>
        /// 提示后返回前一个页面
        /// </summary>
        /// <param name="message"></param>
        public static void MsgBox_Back(string message)
        {
            string validMsg = StringHelper.GetValidScriptMsg(message);

            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("alert('{0}');", validMsg);
            // history.go(-2) moves two entries back in the browser history, not one.
            builder.Append("history.go(-2);");
            RegisterStartupScript("MsgBox_Back", builder.ToString());
        }
        #endregion

        #region MsgBox_Redirect 提示后跳转到指定的URL

        /// <summary>
        /// 提示后跳转到指定的URL
        /// </summary>
        /// <param name="message"></param>
        /// <param name="url"></param>
        public static void MsgBox_Redirect(string message, string url)
        {
            string validMsg = StringHelper.GetValidScriptMsg(message);

            StringHelper stringHelper = new StringHelper();
            stringHelper.Append("alert('{0}');", validMsg);
            // Encoding the URL for a JavaScript string means a quote inside it can't end the
            // single-quoted literal it is placed in.
            string scriptUrl = HttpUtility.JavaScriptStringEncode(url);
            // The generated script navigates the current window when parent is null and otherwise
            // navigates the parent frame.
            stringHelper.Append("if (parent==null) {");
            stringHelper.Append("window.location.href='{0}';", scriptUrl);
            stringHelper.Append(" }");
            stringHelper.Append("else { ");
            stringHelper.Append(" parent.location.href='{0}';", scriptUrl);
            stringHelper.Append(" }");
            RegisterStartupScript("MsgBox_Redirect", stringHelper.ToString());
        }
        #endregion

        #region SetFocus 设置控件焦点

        /// <summary>
        /// 设置控件焦点
        /// </summary>
        /// <param name="controlID"></param>
        public static void SetFocus(string controlID)
        {
            StringBuilder builder = new StringBuilder();
            // The id is used as given, so callers must pass the control's client-side id. The
            // fixed key focus means only the first focus request per page request takes effect.
            builder.AppendFormat("document.getElementById('{0}').focus();", HttpUtility.JavaScriptStringEncode(controlID));
            RegisterStartupScript("focus", builder.ToString());

        }

        /// <summary>
        /// 设置控件焦点
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="controlID"></param>
        public static void SetFocus<T>(T controlID)
        { 
            StringBuilder builder = new StringBuilder();
            // Each supported control type is tested in turn and its ClientID used; the first match
            // registers and returns. RadioButton derives from CheckBox, so radio buttons hit the
            // RadioButton test, though both branches emit the same script. Any other type, and
            // null, registers nothing.
            if ((controlID as object) is TextBox)
            {
                builder.AppendFormat("document.getElementById('{0}').focus();", ((controlID as object) as TextBox).ClientID);
                RegisterStartupScript("focus", builder.ToString());
                return;
            }

            if ((controlID as object) is DropDownList)
            {
                builder.AppendFormat("document.getElementById('{0}').focus();", ((controlID as object) as DropDownList).ClientID);
                RegisterStartupScript("focus", builder.ToString());
                return;
            }

            if ((controlID as object) is RadioButton)
            {
                builder.AppendFormat("document.getElementById('{0}').focus();", ((controlID as object) as RadioButton).ClientID);
                RegisterStartupScript("focus", builder.ToString());
                return;
            }

            if ((controlID as object) is CheckBox)
            {
                builder.AppendFormat("document.getElementById('{0}').focus();", ((controlID as object) as CheckBox).ClientID);
                RegisterStartupScript("focus", builder.ToString());
                return;
            }

            if ((controlID as object) is Button)
            {
                builder.AppendFormat("document.getElementById('{0}').focus();", ((controlID as object) as Button).ClientID);
                RegisterStartupScript("focus", builder.ToString());
                return;
            }
        }
        #endregion

        #region SetFocus_Enter 生成Enter键相当于Tab键

        /// <summary>
        /// 生成Enter键相当于Tab键
        /// </summary>
        /// <param name="page"></param>
        public static void SetFocus_Enter(Page page)
        {
            // page must be non-null; its whole control tree is walked recursively.
            EnterConvertToTab(page.Controls);
        }

        /// <summary>
        /// Enter转换为Tab键
        /// </summary>
        /// <param name="controls"></param>
        private static void EnterConvertToTab(System.Web.UI.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                // Only leaf controls are examined. A control that has children is recursed into
                // and never gets the handler itself.
                if (control.HasControls())
                {
                    EnterConvertToTab(control.Controls);
                }
                else
                {
                    // The handler rewrites key code 13 (Enter) to 9 (Tab) during keydown on the
                    // client.
                    if (control is TextBox)
                    {
                        (control as TextBox).Attributes.Add("onkeydown", "if(event.keyCode==13) event.keyCode=9;");
                    }
                    
                    // DropDownList gets the same handler; every other control type is left
                    // unchanged.
                    if (control is DropDownList)
                    {
                        (control as DropDownList).Attributes.Add("onkeydown", "if(event.keyCode==13) event.keyCode=9;");
                    }
                }
            }
        }
        #endregion

        #region SetFocus_TextBox 限制文本框的字符长度并将焦点转移

        /// <summary>
        /// 限制文本框的字符长度并将焦点转移
        /// </summary>
        /// <param name="textboxID">TextBox控件Id</param>
        /// <param name="length">控件限制的字符长度</param>
        /// <param name="receiveFocusControlID">接收焦点的控件Id</param>
        public static void SetFocus_TextBox(TextBox textboxID, int length, string receiveFocusControlID)
        {
            StringBuilder builder = new StringBuilder();
            // Defines the client function NewLine_TextBox under the key newline. Later calls in
            // the same request skip this registration and only add their own onkeyup attribute.
            builder.Append("function NewLine_TextBox( txt,length,reiceveFocusControlID ) {");
            builder.Append("if ( txt.value.length == length ) {");
            builder.Append("document.getElementById( reiceveFocusControlID ).focus(); } }");
            RegisterStartupScript("newline", builder.ToString());

            StringBuilder attribute = new StringBuilder();
            // Example: length 4 and target txtZip produce the onkeyup handler
            // javascript:NewLine_TextBox(this,4,'txtZip'), and focus moves when the fourth
            // character is typed. The test is ==, so text that jumps past the length, as by
            // pasting, does not move focus. Nothing limits how much can be typed.
            attribute.AppendFormat(
                                     "javascript:NewLine_TextBox(this,{0},'{1}')",
                                     length.ToString(),
                                     HttpUtility.JavaScriptStringEncode(receiveFocusControlID)
                                  );
            // The handler is attached to the source TextBox instance itself, which must not be
            // null.
            textboxID.Attributes.Add("onkeyup", attribute.ToString());
        }

        /// <summary>
        /// 限制文本框的字符长度并将焦点转移
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="textboxID"></param>
        /// <param name="length"></param>
        /// <param name="receiveFocusControlID"></param>
        public static void SetFocus_TextBox<T>(TextBox textboxID, int length, T receiveFocusControlID)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("function NewLine_TextBox( txt,length,reiceveFocusControlID ) {");
            builder.Append("if ( txt.value.length == length ) {");
            builder.Append("document.getElementById( reiceveFocusControlID ).focus(); } }");
            // Same function registration as the string overload. It happens even when the target
            // type is unsupported and no attribute is added.
            RegisterStartupScript("newline", builder.ToString());

            StringBuilder attribute = new StringBuilder();
            // Target types are tried in order, and the matching control's ClientID becomes the
            // focus target. A type outside these five adds no attribute.
            if ((receiveFocusControlID as object) is TextBox)
            {
                attribute.AppendFormat(
                                           "javascript:NewLine_TextBox(this,{0},'{1}')",
                                           length.ToString(),
                                           ((receiveFocusControlID as object) as TextBox).ClientID
                                      );
                textboxID.Attributes.Add("onkeyup", attribute.ToString());
                return;
            }

            if ((receiveFocusControlID as object) is DropDownList)
            {
                attribute.AppendFormat(
                                           "javascript:NewLine_TextBox(this,{0},'{1}')",
                                           length.ToString(),
                                           ((receiveFocusControlID as object) as DropDownList).ClientID
                                      );
                textboxID.Attributes.Add("onkeyup", attribute.ToString());
                return;
            }

            if ((receiveFocusControlID as object) is RadioButton)
            {
                attribute.AppendFormat(
                                           "javascript:NewLine_TextBox(this,{0},'{1}')",
                                           length.ToString(),
                                           ((receiveFocusControlID as object) as RadioButton).ClientID
                                      );
                textboxID.Attributes.Add("onkeyup", attribute.ToString());
                return;
            }

            if ((receiveFocusControlID as object) is CheckBox)
            {
                attribute.AppendFormat(
                                           "javascript:NewLine_TextBox(this,{0},'{1}')",
                                           length.ToString(),
                                           ((receiveFocusControlID as object) as CheckBox).ClientID
                                      );
                textboxID.Attributes.Add("onkeyup", attribute.ToString());
                return;
            }

            if ((receiveFocusControlID as object) is Button)
            {
                attribute.AppendFormat(
                                           "javascript:NewLine_TextBox(this,{0},'{1}')",
                                           length.ToString(),
                                           ((receiveFocusControlID as object) as Button).ClientID
                                      );
                textboxID.Attributes.Add("onkeyup", attribute.ToString());
                return;
            }
        }
        #endregion

        #region Redirect 转向到指定的URL

        /// <summary>
        /// 跳转到指定的URL
        /// </summary>
        /// <param name="url"></param>
        public static void Redirect(string url)
        {
            StringHelper stringHelper = new StringHelper();
            string scriptUrl = HttpUtility.JavaScriptStringEncode(url);
            // If self.parent exists, the parent frame navigates; otherwise the current window
            // does. The URL sits inside double quotes, which JavaScriptStringEncode escapes.
            stringHelper.Append("if( self.parent ) {  ");
            stringHelper.Append("self.parent.location.href=\"{0}\";", scriptUrl);
            stringHelper.Append("}else");
            stringHelper.Append("{");
            stringHelper.Append("window.location.href=\"{0}\";", scriptUrl);
            stringHelper.Append("}");
            
            RegisterStartupScript("Redirect", stringHelper.ToString());
        }
        #endregion

        #region ReturnBack 返回前一个页面

        /// <summary>
        /// 返回前一个页面
        /// </summary>
        public static void ReturnBack()
        {
            // Goes back two history entries, the same step MsgBox_Back takes after its alert.
            RegisterStartupScript("ReturnBack", "history.go(-2);");
        }
        #endregion

        #region OpenWindowByUrl 打开指定Url的窗口

        /// <summary>
        /// 打开指定Url的窗口
        /// </summary>
        /// <param name="url"></param>
        public static void OpenWindowByUrl(string url)
        {
            // Fixed key OpenWindow: only the first call in a request opens a window.
            RegisterStartupScript("OpenWindow", string.Format("window.open('{0}');", HttpUtility.JavaScriptStringEncode(url)));
        }
        #endregion

        #region OpenWindowByHtml 打开指定Html的窗口

        /// <summary>
        /// 打开指定Html的窗口
        /// </summary>
        /// <param name="html"></param>
        /// <param name="windowSet"></param>
        public static void OpenWindowByHtml(string html, string windowSet)
        {
            // Encoded once here. The result is placed inside double quotes in document.write, so
            // quotes and line breaks in the markup cannot end the literal.
            html = HttpUtility.JavaScriptStringEncode(html);

            StringHelper stringHelper = new StringHelper();
            stringHelper.AppendNewLine("function OpenWindow()");
            stringHelper.AppendNewLine("{");
            // Every call opens or reuses the window named childWindow. windowSet is the
            // window.open feature string, such as width=400,height=300, and is empty in the
            // one-argument overload.
            stringHelper.AppendNewLine("var childWindow = window.open('','childWindow','{0}');", HttpUtility.JavaScriptStringEncode(windowSet));
            stringHelper.AppendNewLine("childWindow.document.write(\"{0}\");", html);
            stringHelper.AppendNewLine("childWindow.document.close();");
            stringHelper.AppendNewLine("}");

            // The function definition is registered before the call so that it appears earlier
            // among the rendered startup scripts. Both keys are fixed, so a second
            // OpenWindowByHtml in the same request is ignored.
            ScriptHelper.RegisterStartupScript("RegisterOpenWindowByHtml", stringHelper.ToString());
            RegisterStartupScript("OpenWindowByHtml", "OpenWindow();");
        }

        /// <summary>
        /// 打开指定Html的窗口
        /// </summary>
        /// <param name="html"></param>
        public static void OpenWindowByHtml(string html)
        {
            OpenWindowByHtml(html, "");
        }
        #endregion

        #region Close 关闭当前窗口

        /// <summary>
        /// 关闭当前窗口
        /// </summary>
        public static void Close()
        {
            RegisterStartupScript("Close", "window.opener=null;window.close();");
        }

        #endregion
        #endregion

        #region ASP.NET ATLAS Common Helper Methods

        #region RegisterStartupScript_AJAX 注册页面脚本(用于Ajax)

        /// <summary>
        /// 注册页面的客户端脚本(用于Ajax)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="scriptText"></param>
        public static void RegisterStartupScript_AJAX(string key, string scriptText)
        {
            RegisterStartupScript_AJAX(key, scriptText, true);
        }

        /// <summary>
        /// 注册页面的客户端脚本(用于Ajax)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="scriptText"></param>
        /// <param name="isScriptTag"></param>
        public static void RegisterStartupScript_AJAX(string key, string scriptText, bool isScriptTag)
        {
            try
            {
                // Same page lookup as RegisterStartupScript, but with no IsStartupScriptRegistered
                // check in this method; registration goes straight to ScriptManager.
                System.Web.UI.Page page = HttpContext.Current.Handler as System.Web.UI.Page;

                if (!ValidationHelper.IsNullOrEmpty(page))
                {
                    System.Web.UI.ScriptManager.RegisterStartupScript(page, page.GetType(), key, scriptText, isScriptTag);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region MsgBox_AJAX 弹出提示框(用于Ajax)

        /// <summary>
        /// 弹出提示框(用于Ajax)
        /// </summary>
        /// <param name="message"></param>
        public static void MsgBox_AJAX(string message)
        {
            string validMsg = StringHelper.GetValidScriptMsg(message);
            // Uses the same key, MsgBox, as MsgBox, but registers through ScriptManager instead of
            // ClientScriptManager.
            RegisterStartupScript_AJAX("MsgBox", string.Format("alert('{0}');", validMsg));
        }
        #endregion

        #region Redirect_AJAX 跳转到指定的URL
        /// <summary>
        /// 跳转到指定的URL
        /// </summary>
        /// <param name="url"></param>
        public static void Redirect_AJAX(string url)
        {
            // Emits a call to a client function named redirect, which the page itself must define;
            // this class never registers it.
            RegisterStartupScript_AJAX("CommonUtilities_Redirect", string.Format("redirect('{0}');", HttpUtility.JavaScriptStringEncode(url)));
        }
        #endregion

        #region MsgBox_Redirect_AJAX 提示后跳转到指定的URL

        /// <summary>
        /// 提示后跳转到指定的URL
        /// </summary>
        /// <param name="message"></param>
        /// <param name="url"></param>
        public static void MsgBox_Redirect_AJAX(string message, string url)
        {
            string validMsg = StringHelper.GetValidScriptMsg(message);

            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("alert('{0}');", validMsg);
            // Unlike MsgBox_Redirect, this sets location.href of the current window only, with no
            // parent check.
            builder.AppendFormat("location.href='{0}';", HttpUtility.JavaScriptStringEncode(url));

            RegisterStartupScript_AJAX("MsgBox_Redirect", builder.ToString());
        }
        #endregion

        #region Close_AJAX 关闭当前窗口

        /// <summary>
        /// 关闭当前窗口
        /// </summary>
        public static void Close_AJAX()
        {
            // Same closing script as Close, registered through ScriptManager under the key Close.
            RegisterStartupScript_AJAX("Close", "window.opener=null;window.close();");
        }
        #endregion

        #region OpenWindowByUrl_AJAX 打开指定Url的窗口

        /// <summary>
        /// 打开指定Url的窗口
        /// </summary>
        /// <param name="url"></param>
        public static void OpenWindowByUrl_AJAX(string url)
        {
            // Same script and key as OpenWindowByUrl, registered through ScriptManager.
            RegisterStartupScript_AJAX("OpenWindow", string.Format("window.open('{0}');", HttpUtility.JavaScriptStringEncode(url)));
        }
        #endregion

        #endregion
    }
}
