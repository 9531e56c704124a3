/*
 * Wraps the ASP.NET request pipeline in static helpers. They read facts about the current request
 * (paths, host, client address, parameters, body), keep cookies and session values, write JSON,
 * scripts and file downloads to the response, and make outgoing HTTP calls. Many members read
 * HttpContext.Current, so they only work on a thread that is serving a request; some return an
 * empty value when there is none, and most do not check. The download overloads fill in defaults
 * and converge on DownloadFromHtml or Download(byte[]), which end the response. The HttpWebRequest
 * overloads likewise converge on the seven-argument version, which logs failures and returns an
 * empty string.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Data;
using System.IO;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using System.Web.Security;
using System.Web.Profile;

using RALDALIN.Client.Infrastructure.DataBase;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Management;
using System.Web.Script.Serialization;
using RALDALIN.Client.Infrastructure.Extension;
using System.Security.Cryptography;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// WEB信息辅助操作类
    /// </summary>
    public sealed class WebHelper
    {
        #region 请求相关属性
        /// <summary>
        /// 请求路径
        /// </summary>
        public static string RequestPath
        {
            get
            {
                // Returns "" instead of null when no request is active, so RequestPage and
                // RequestPathByServer can call string methods on the result without a null check.
                if (HttpContext.Current == null)
                {
                    return "";
                }
                else
                {
                    return HttpContext.Current.Request.Path;
                }
            }
        }

        /// <summary>
        /// url路径
        /// </summary>
        public static string RawUrl
        {
            get
            {
                // RawUrl keeps the query string while RequestPath does not: for
                // "/app/list.aspx?id=3" this returns the whole text, and RequestPath returns
                // "/app/list.aspx".
                if (HttpContext.Current == null)
                {
                    return "";
                }
                else
                {
                    return HttpContext.Current.Request.RawUrl;
                }
            }
        
        }

        /// <summary>
        /// 请求页面
        /// </summary>
        public static string RequestPage
        {
            get
            {
                try
                {
                    // Takes everything after the last slash. For "/app/list.aspx", p is 4 and the
                    // result is "list.aspx". For an empty path, p is -1 and Substring(0) returns
                    // "".
                    int p = RequestPath.LastIndexOf('/');
                    return RequestPath.Substring(p + 1);
                }
                catch
                {
                    // Any exception while taking the substring yields an empty page name rather
                    // than propagating.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// 应用程序虚拟路径
        /// </summary>
        public static string ApplicationPath
        {
            get
            {
                // The null-conditional makes this null, not "", outside a request. For an
                // application at the site root the value is "/".
                return System.Web.HttpContext.Current?.Request.ApplicationPath;
            }
        }

        /// <summary>
        /// 应用程序物理路径
        /// </summary>
        public static string ServerPhysicalPath
        {
            get
            {
                // Maps the application root ("~/") to its folder on disk. This is null when no
                // request is active.
                return System.Web.HttpContext.Current?.Server.MapPath("~/");
            }
        }

        /// <summary>
        /// 请求相对于主站的路径
        /// </summary>
        public static string RequestPathByServer
        {
            get
            {
                // Strips the application prefix from the request path. For ApplicationPath "/app"
                // and path "/app/a/b.aspx", Substring(4) gives "/a/b.aspx" and the result is
                // "~/a/b.aspx". At the root ("/"), "/x.aspx" becomes "x.aspx" and then "~/x.aspx".
                // It needs a live request, because ApplicationPath is null without one.
                string path = RequestPath.Substring(ApplicationPath.Length);
                if (path.StartsWith("/"))
                {
                    return "~" + path;
                }
                else
                {
                    return "~/" + path;
                }
            }
        }

        /// <summary>
        /// 地址
        /// </summary>
        public static string URL
        {
            get
            {
                return System.Web.HttpContext.Current?.Request.Url.ToString();
            }
        }


        /// <summary>
        /// 获取body请求的内容
        /// </summary>
        public static string GetReqBodyCtx
        {
            get
            {
                if (HttpContext.Current == null) return "";
                // Only GET is treated as having no body; every other method, including HEAD and
                // PUT, has its input stream read.
                if (HttpContext.Current.Request.HttpMethod == "GET") return "";
                // Reads from the input stream's current position, and disposing the reader also
                // disposes the stream. Read the body through this property once per request.
                using (StreamReader sr = new StreamReader(HttpContext.Current.Request.InputStream))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// 获取请求的域
        /// </summary>
        public static string Host
        {
            get
            {
                if (HttpContext.Current == null)
                {
                    return "";
                }
                // Host name only, without scheme or port.
                return HttpContext.Current.Request.Url.Host;
            }
        }

        /// <summary>
        /// 获取请求的域加端口号
        /// </summary>
        public static string HostAndPort
        {
            get
            {
                if (HttpContext.Current == null)
                {
                    return "";
                }
                // The port is always appended, even when it is the default. A request to
                // "example.com" over plain HTTP gives "example.com:80".
                return HttpContext.Current.Request.Url.Host + ":" + HttpContext.Current.Request.Url.Port.ToString();
            }
        }

        /// <summary>
        /// 根据URL获取域名（不包含端口号）
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <returns></returns>
        public static string GetDomain(string url)
        {
            string pattern = @"^https?://([^/:]+)(:(\d)+)?(/.*)?$";
            return RegexHelper.GetMatchValue(url, pattern, "$1");
        }

        /// <summary>
        /// 根据URL获取域名（包含端口号）
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <returns></returns>
        public static string GetDomainAndPort(string url)
        {
            string pattern = @"^https?://([^/:]+)(:(\d)+)?(/.*)?$";
            return RegexHelper.GetMatchValue(url, pattern, "$1$2");
         }

        /// <summary>
        /// 获取当前操作者的IP
        /// </summary>
        public static string ClientIP
        {
            get
            {
                if (HttpContext.Current == null) return "0.0.0.0";
                return GetIP();
            }
        }

        /// <summary>
        /// Tries the sources in a fixed order and returns the first non-empty one: the
        /// X-Forwarded-For server variable, then REMOTE_ADDR, then the "X-Real-IP" server variable,
        /// then UserHostAddress. It needs HttpContext.Current to be non-null, which ClientIP checks
        /// before calling.
        /// </summary>
        public static string GetIP()
        {
            string ip = string.Empty;
            // The forwarded header is returned as it stands. When the request went through several
            // proxies, the value is a comma-separated list such as "client, proxy1".
            ip = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            if (string.IsNullOrEmpty(ip))
            {
                ip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }

            if (string.IsNullOrEmpty(ip))
            {
                ip = HttpContext.Current.Request.ServerVariables["X-Real-IP"];
            }

            if (string.IsNullOrEmpty(ip))
            {
                ip = HttpContext.Current.Request.UserHostAddress;
            }

            if (string.IsNullOrEmpty(ip))
            {
                // Reached only when all four sources are empty.
                return "";
            }
            return ip;
        }

        
        #endregion 请求相关属性

        #region 参数处理
        /// <summary>
        /// 获取请求参数的集合
        /// </summary>
        public static NameValueCollection GetRequestParams()
        {
            // Picks one collection by the request method: the query string for GET and the form
            // for POST. Any other method, or no request at all, gives null, so callers must check
            // the result.
            if (HttpContext.Current == null || HttpContext.Current.Request == null)
            {
                return null;
            }

            HttpRequest request = HttpContext.Current.Request;
            // RequestType is compared with the exact uppercase strings "GET" and "POST".
            if (request.RequestType == "GET")
            {
                return request.QueryString;
            }
            else if (request.RequestType == "POST")
            {
                return request.Form;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 获取单个参数值
        /// </summary>
        /// <param name="paramName">参数名</param>
        /// <returns>若参数存在返回参数值，否则返回空字符串</returns>
        public static string GetRequestParam(string paramName)
        {
            if (HttpContext.Current == null || HttpContext.Current.Request == null)
            {
                return "";
            }

            HttpRequest request = HttpContext.Current.Request;
            // The query string wins over the form. If both carry "id", the query value is returned
            // and the form value is never looked at. A missing name gives "" rather than null.
            if (request.QueryString[paramName] != null)
            {
                return request.QueryString[paramName].ToString();
            }

            if (request.Form[paramName] != null)
            {
                return request.Form[paramName].ToString();
            }

            return "";
        }

        /// <summary>
        /// 获取单个参数值
        /// </summary>
        /// <param name="paramName">参数</param>
        /// <param name="encoding">字符编码</param>
        /// <returns></returns>
        public static string GetRequestParam(string paramName, Encoding encoding)
        {
            // Only usable during GET or POST requests: for other methods GetRequestParams returns
            // null and the Get call fails. Unlike the one-argument overload, this one reads only
            // the collection that matches the method, and then URL-decodes the value with the
            // given encoding.
            return UrlDecode(GetRequestParams().Get(paramName), encoding);
        }

        /// <summary>
        /// 获取全部参数数据
        /// </summary>
        /// <param name="exceptKey">需要排除的参数名</param>
        /// <returns></returns>
        public static string[] GetAllParamData(string exceptKey = null)
        {
            if (HttpContext.Current == null || HttpContext.Current.Request == null)
            {
                return null;
            }

            // Builds "key=value" strings from every query string item followed by every form item.
            // The array is sized for all of them and trimmed at the end.
            int getCount = HttpContext.Current.Request.QueryString.Count;
            int postCount = HttpContext.Current.Request.Form.Count;

            if (getCount + postCount <= 0)
            {
                return null;
            }

            string tempKey;
            string tempValue;
            string[] params_data = new string[getCount + postCount];

            int index = 0;

            for (int i = 0; i < getCount; i++)
            {
                // Keys are lowercased and trimmed before comparison, so exceptKey only matches
                // when it is given in lowercase.
                tempKey = HttpContext.Current.Request.QueryString.GetKey(i).ToLower().Trim();
                if (string.IsNullOrEmpty(exceptKey) || tempKey != exceptKey)
                {
                    // Values are fetched back by name through GetRequestParam, which checks the
                    // query string first. A name present in both collections yields two entries
                    // with the query value.
                    tempValue = GetRequestParam(tempKey);
                    params_data[index] = string.Format("{0}={1}", tempKey, tempValue);
                    index++;
                }
            }

            for (int i = 0; i < postCount; i++)
            {
                tempKey = HttpContext.Current.Request.Form.GetKey(i).ToLower().Trim();
                if (string.IsNullOrEmpty(exceptKey) || tempKey != exceptKey)
                {
                    tempValue = GetRequestParam(tempKey);
                    params_data[index] = string.Format("{0}={1}", tempKey, tempValue);
                    index++;
                }
            }

            // Drops the slots that excluded keys left unused. For query "?A=1&b=2", form "c=3" and
            // exceptKey "b", the array starts at length 3, index ends at 2, and the result is
            // ["a=1","c=3"].
            Array.Resize(ref params_data, index);
            return params_data;
        }
        #endregion 参数处理
        #region 跳转和导出


        #region 将相对地址改为UrlReferrer.LocalPath

        ///<summary>
        ///  将相对地址改为UrlReferrer.LocalPath
        /// </summary>
        public static string  ResolveURL(string filePath)
        {
            try
            {
                // Only a Page handler can resolve "~/" paths. For any other handler the cast gives
                // null, the call throws, and an empty string is returned.
                return (HttpContext.Current.Handler as Page).ResolveUrl(filePath);
            }
            catch
            {
                return string.Empty;
            }                    
        }

        #endregion 

        #region Redirect(跳转到指定URL)
        /// <summary>
        /// 跳转到指定URL
        /// </summary>
        /// <param name="url">URL</param>
        public static void Redirect(string url)
        {
            // Passing true ends the response after the redirect header is set. In ASP.NET this
            // aborts the current thread, so code after the call does not run.
            HttpContext.Current.Response.Redirect(url, true);
        }
        #endregion

        #region RedirectByFrame(使用框架跳转到指定URL)
        /// <summary>
        /// Writes an inline script that sends the browser to url, either in the current window or
        /// in the top-level frame. The url is passed as a format argument into a single-quoted
        /// JavaScript string.
        /// </summary>
        public static void RedirectByFrame(string url)
        {
            StringHelper sh = new StringHelper();
            sh.Append("<script type='text/javascript'>");    
            sh.Append("if (parent==null) {");
            sh.Append("window.location.href='{0}';",url);
            sh.Append(" }");
            sh.Append("else { ");            
            sh.Append(" top.location.href='{0}';", url);
            sh.Append(" }");
            sh.Append(" </script> ");
            // The response is not ended, so the page's own output continues after the script.
            HttpContext.Current.Response.Write(sh.ToString());        
                
        }
        #endregion

        #region CreateRelativeFilePath(创建原始文件名对应的随机相对地址)
        /// <summary>
        /// CreateRelativeFilePath(创建原始文件名对应的随机相对地址)
        /// </summary>
        /// <param name="relativeDirectoryPath">相对目录</param>
        /// <param name="originalFileName">原始文件名</param>
        /// <returns></returns>
        private static string CreateRelativeFilePath(string relativeDirectoryPath, string originalFileName)
        {
            // Builds a file path under relativeDirectoryPath that will not collide with existing
            // names. The original name is first converted by StringHelper.ResolvePinYin, then
            // split into stem and extension, with "-" and a generated code inserted between them.
            originalFileName = StringHelper.ResolvePinYin(originalFileName);
            string newRelativeFilePath = string.Empty;
            string newFileNameNoExtension = FileHelper.GetFileNameNoExtension(originalFileName) + "-";
            newFileNameNoExtension += StringHelper.GenerateCodeBy16() + "." + FileHelper.GetExtension(originalFileName);

            // The target directory is created on disk, mapped to a physical path, before the file
            // path is returned, so callers can write to the path at once.
            FileHelper.CreateDirectory(SysHelper.GetPhysicalPath(relativeDirectoryPath));
            // Adds a backslash only when the directory lacks a trailing separator. "upload/" with
            // "report.pdf" gives "upload/report-<code>.pdf", while "upload" gives
            // "upload\report-<code>.pdf".
            if (relativeDirectoryPath.EndsWith("\\") || relativeDirectoryPath.EndsWith("/"))
            {
                newRelativeFilePath += relativeDirectoryPath + newFileNameNoExtension;
            }
            else
            {
                newRelativeFilePath += relativeDirectoryPath + "\\" + newFileNameNoExtension;
            }
            return newRelativeFilePath;
        }
        #endregion

        #region DownloadFromFile(将文件导出为下载)
        /// <summary>
        /// 将文件导出为下载
        /// </summary>
        /// <param name="filePath">物理文件路径</param>
        public static void DownloadFromFile(string filePath)
        {
	        // Uses BaseInfo.DefaultEncoding, and the file name shown to the client is the last
	        // segment of filePath.
	        DownloadFromFile(filePath, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将文件导出为下载
        /// </summary>
        /// <param name="filePath">物理文件路径</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadFromFile(string filePath, Encoding encoding)
        {
	        string fileName = FileHelper.GetFileName(filePath);
	        DownloadFromFile(filePath,fileName,encoding);
        }

        /// <summary>
        /// 将文件导出为下载
        /// </summary>
        /// <param name="filePath">物理文件路径</param>
        /// <param name="fileName">文件名</param>
        public static void DownloadFromFile(string filePath, string fileName)
        {
            DownloadFromFile(filePath, fileName, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将文件导出为下载
        /// </summary>
        /// <param name="filePath">物理文件路径</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadFromFile(string filePath, string fileName, Encoding encoding)
        {
            // FileHelper.FileToBytes loads the whole file into memory before anything is sent.
            Download(FileHelper.FileToBytes(filePath), fileName, encoding);
        }
        #endregion

        #region DownloadFromDataSet(将数据集导出为下载)
        /// <summary>
        /// 将数据集导出为下载
        /// </summary>
        /// <param name="ds">数据集</param>
        /// <param name="fileName">文件名</param>
        public static void DownloadFromDataSet(DataSet ds, string fileName)
        {
             DownloadFromDataSet(ds, fileName, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将数据集导出为下载
        /// </summary>
        /// <param name="ds">数据集</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadFromDataSet(DataSet ds, string fileName, Encoding encoding)
        {
            // Only the first table of the data set is exported. Any further tables are ignored.
            DownloadFromDataTable(ds.Tables[0], fileName, encoding);
        }
        #endregion

        #region DownloadFromDataView(将数据视图导出为下载)
        /// <summary>
        /// 将数据视图导出为下载
        /// </summary>
        /// <param name="dv">数据视图</param>
        /// <param name="fileName">文件名</param>
        public static void DownloadFromDataView(DataView dv, string fileName)
        {
            DownloadFromDataView(dv, fileName, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将数据视图导出为下载
        /// </summary>
        /// <param name="dv">数据视图</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadFromDataView(DataView dv, string fileName, Encoding encoding)
        {
            // DataView.Table is the view's underlying table, so the whole table is exported
            // without the view's row filter or sort order.
            DownloadFromDataTable(dv.Table, fileName, encoding);
        }
        #endregion

        #region DownloadFromDataTable(将数据表导出为下载)
        /// <summary>
        /// 将数据表导出为下载
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="fileName">文件名</param>
        public static void DownloadFromDataTable(DataTable dt, string fileName)
        {
            // The table is sent as HTML markup produced by DbHelper.DataTableToHtml, under the
            // given file name; no extension is added.
            DownloadFromHtml(DbHelper.DataTableToHtml(dt), fileName);
        }

        /// <summary>
        /// 将数据表导出为下载
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadFromDataTable(DataTable dt, string fileName, Encoding encoding)
        {
            DownloadFromHtml(DbHelper.DataTableToHtml(dt), fileName, encoding);
        }
        #endregion

        #region DownloadCSVFromDataSet(将数据集导出为CSV下载)
        /// <summary>
        /// 将数据集导出为CSV下载
        /// </summary>
        /// <param name="ds">数据集</param>
        /// <param name="fileName">文件名</param>
        public static void DownloadCSVFromDataSet(DataSet ds, string fileName)
        {
            DownloadCSVFromDataSet(ds, fileName, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将数据集导出为CSV下载
        /// </summary>
        /// <param name="ds">数据集</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadCSVFromDataSet(DataSet ds, string fileName, Encoding encoding)
        {
            DownloadCSVFromDataTable(ds.Tables[0], fileName, encoding);
        }
        #endregion

        #region DownloadCSVFromDataView(将数据视图导出为CSV下载)
        /// <summary>
        /// 将数据视图导出为CSV下载
        /// </summary>
        /// <param name="dv">数据视图</param>
        /// <param name="fileName">文件名</param>
        public static void DownloadCSVFromDataView(DataView dv, string fileName)
        {
            DownloadCSVFromDataView(dv, fileName, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将数据视图导出为CSV下载
        /// </summary>
        /// <param name="dv">数据视图</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadCSVFromDataView(DataView dv, string fileName, Encoding encoding)
        {
            DownloadCSVFromDataTable(dv.Table, fileName, encoding);
        }
        #endregion

        #region DownloadCSVFromDataTable(将数据表导出为CSV下载)
        /// <summary>
        /// 将数据表导出为CSV下载
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="fileName">文件名</param>
        public static void DownloadCSVFromDataTable(DataTable dt, string fileName)
        {
            DownloadCSVFromDataTable(dt, fileName, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将数据表导出为CSV下载
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadCSVFromDataTable(DataTable dt, string fileName, Encoding encoding)
        {
            // ".csv" is always appended, so a fileName of "orders" downloads as "orders.csv".
            // Passing "orders.csv" gives "orders.csv.csv".
            DownloadFromString(DbHelper.DataTableToCSV(dt), fileName + ".csv", encoding);
        }
        #endregion

        #region DownloadFromHtml(将HTML字符串导出为下载)
        /// <summary>
        /// 将HTML字符串导出为下载
        /// </summary>
        /// <param name="html">Html字符串</param>
        /// <param name="fileName">文件名</param>
        public static void DownloadFromHtml(string html, string fileName)
        {
            DownloadFromHtml(html, fileName, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将HTML字符串导出为下载
        /// </summary>
        /// <param name="html">Html字符串</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadFromHtml(string html, string fileName, Encoding encoding)
        {
            // Marks the content type as a byte stream so the browser saves the response rather
            // than rendering it.
            HttpContext.Current.Response.ContentType = "application/cotet-stream";
            // The name is URL-encoded for the header, so "my report.xls" is sent as
            // "my+report.xls" and non-ASCII characters become %XX sequences.
            HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName));
            HttpContext.Current.Response.ContentEncoding = encoding;
            HttpContext.Current.Response.Write(html);
            // Ends the response. Any output written before this call in the same request stays in
            // front of the HTML, and no caller code after this runs.
            HttpContext.Current.Response.End();
        }
        #endregion

        #region DownloadFromControl(将控件导出为下载)
        /// <summary>
        /// 将控件导出为下载
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="fileName">文件名</param>
        public static void DownloadFromControl(Control control, string fileName)
        {
            DownloadFromControl(control, fileName, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将控件导出为下载
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadFromControl(Control control, string fileName, Encoding encoding)
        {
            System.IO.StringWriter sw = new System.IO.StringWriter();
            HtmlTextWriter htw = new HtmlTextWriter(sw);

            // A throwaway Page and HtmlForm are built so the control can render on its own outside
            // its real page.
            Page page = new Page();
            HtmlForm form = new HtmlForm();
            page.Controls.Add(form);
            form.Controls.Add(control);
            page.RenderControl(htw);

            StringHelper sh = new StringHelper();
            // The string built here is removed from the rendered markup. Only markup identical to
            // what StringHelper produces is stripped; anything else is left in the download.
            sh.AppendNewLine("<input type=\"hidden\" name=\"__VIEWSTATE\" id=\"");
            sh.AppendNewLine("__VIEWSTATE\" value=\"\" />");

            DownloadFromHtml(sw.ToString().Replace(sh.ToString(), ""), fileName, encoding);
        }
        #endregion

        #region DownloadFromString(将Unicode字符串导出为下载)
        /// <summary>
        /// 将Unicode字符串导出为下载
        /// </summary>
        /// <param name="text">Unicode字符串</param>
        /// <param name="fileName">文件名</param>
        public static void DownloadFromString(string text, string fileName)
        {
            DownloadFromString(text, fileName, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将Unicode字符串导出为下载
        /// </summary>
        /// <param name="text">Unicode字符串</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void DownloadFromString(string text, string fileName, Encoding encoding)
        {
            // The text is encoded with the given encoding before sending, so the bytes and the
            // response's ContentEncoding match.
            Download(ConvertHelper.StringToBytes(text, encoding), fileName, encoding);
        }
        #endregion

        #region Download(将字节数组导出为下载)
        /// <summary>
        /// 将字节数组导出为下载
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <param name="fileName">文件名</param>
        public static void Download(byte[] buffer, string fileName)
        {
            Download(buffer, fileName, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 将字节数组导出为下载
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <param name="fileName">文件名</param>
        /// <param name="encoding">字符编码</param>
        public static void Download(byte[] buffer, string fileName, Encoding encoding)
        {
            HttpContext.Current.Response.ContentType = "application/cotet-stream";
            HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName));
            // BinaryWrite sends the bytes as given. ContentEncoding, set after it, only affects
            // the charset declared for the response, because the caller has already encoded the
            // bytes.
            HttpContext.Current.Response.BinaryWrite(buffer);
            HttpContext.Current.Response.ContentEncoding = encoding;
            // Ends the response, as in DownloadFromHtml.
            HttpContext.Current.Response.End();
        }
        #endregion
        #endregion

        #region URL相关
        #region GetNoCacheURL(返回无缓存地址)
        /// <summary>
        /// 返回无缓存地址
        /// </summary>
        /// <param name="url">网址</param>
        /// <returns></returns>
        public static string GetNoCacheURL(string url)
        {
            // Appends a time-based random value so each URL is unique. "a.aspx" becomes
            // "a.aspx?DateTimeRandomString=…", and "a.aspx?x=1" becomes
            // "a.aspx?x=1&DateTimeRandomString=…".
            StringBuilder sb = new StringBuilder();
            sb.Append(url);
            sb.Append(url.IndexOf("?") != -1 ? "&" : "?");
            sb.AppendFormat("DateTimeRandomString={0}", StringHelper.DateTimeRandomString);
            return sb.ToString();
        }
        #endregion

        #region UrlEncode(URL编码)
        /// <summary>
        /// URL编码
        /// </summary>
        /// <param name="url">URL 地址</param>
        /// <returns></returns>
        public static string UrlEncode(string url)
        {
	        return UrlEncode(url,BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// URL编码
        /// </summary>
        /// <param name="url">URL 地址</param>
        /// <param name="encoding">字符编码</param>
        /// <returns></returns>
        public static string UrlEncode(string url, Encoding encoding)
        {
            // HttpUtility.UrlEncode encodes "/", ":" and "?" and turns spaces into "+". Use it on
            // a query value or path segment, not on a whole URL.
            return HttpUtility.UrlEncode(url, encoding);
        }
        #endregion

        #region UrlDecode(URL解码)
        /// <summary>
        /// URL解码
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <returns></returns>
        public static string UrlDecode(string url)
        {
            return UrlDecode(url, BaseInfo.DefaultEncoding);
        }

         /// <summary>
        /// URL解码
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <returns></returns>
        public static string UrlDecode(string url, Encoding encoding)
        {
            return HttpUtility.UrlDecode(url,encoding);
        }
        #endregion
        #endregion

        #region Cache相关
        #region Cookie相关
        #region ContainsCookie(检索是否存在Cookie实例)
        /// <summary>
        /// 检索是否存在Cookie实例
        /// </summary>
        /// <param name="cookieName">Cookie名称</param>
        /// <returns>返回检索结果</returns>
        public static bool ContainsCookie(string cookieName)
        {
            // Checks only the incoming request's cookies. A cookie set on the response earlier in
            // the same request is not seen here.
            if (ValidationHelper.IsNullOrEmpty(cookieName))
            {
                return false;
            }
            if (ValidationHelper.IsNullOrEmpty(HttpContext.Current.Request.Cookies[cookieName]))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region SetCookie(设置Cookie实例)
        /// <summary>
        /// 设置Cookie实例
        /// </summary>
        /// <param name="cookieName">Cookie名称</param>
        /// <param name="value">Vlaue值</param>
        public static void SetCookie(string cookieName, string value)
        {
            // Writes through the response cookie collection with no Expires, so the browser keeps
            // the cookie only for its session.
            HttpContext.Current.Response.Cookies[cookieName].Value = value;
        }

        /// <summary>
        /// 设置Cookie实例
        /// </summary>
        /// <param name="cookieName">Cookie名称</param>
        /// <param name="value">Vlaue值</param>
        /// <param name="expiresDate">失效日期</param>
        public static void SetCookie(string cookieName, string value, double expiresDate)
        {
            SetCookie(cookieName, value, expiresDate, string.Empty);
        }

        /// <summary>
        /// 设置Cookie实例
        /// </summary>
        /// <param name="cookieName">Cookie名称</param>
        /// <param name="value">Vlaue值</param>
        /// <param name="domain">域名</param>
        public static void SetCookie(string cookieName, string value, string domain)
        {
            // An expiry of 0 means no Expires is set anywhere in the chain, giving a session
            // cookie.
            SetCookie(cookieName, value, 0, domain);

        }

        /// <summary>
        /// 设置Cookie实例
        /// </summary>
        /// <param name="cookieName">Cookie名称</param>
        /// <param name="value">Vlaue值</param>
        /// <param name="expiresDate">失效日期</param>
        /// <param name="domain">域名</param>
        public static void SetCookie(string cookieName, string value, double expiresDate, string domain)
        {
            if (ValidationHelper.IsNullOrEmpty(cookieName))
            {
                return;
            }
            HttpCookie cookie;
            // When the request already carries the cookie, that request cookie object is reused
            // and modified before being appended to the response; otherwise a new one is made.
            if (!ContainsCookie(cookieName))
            {
                cookie = new HttpCookie(cookieName);
            }
            else
            {
                cookie = GetCookie(cookieName);
            }
            if (!ValidationHelper.IsNullOrEmpty(domain))
            {
                cookie.Domain = domain;
            }

            // expiresDate counts days from now and may be fractional or negative. For example, 7
            // gives now plus 7 days, 0.5 gives twelve hours, and -1 gives yesterday, which makes
            // the browser delete the cookie.
            if (expiresDate != 0)
            {
                cookie.Expires = DateTime.Now.AddDays(expiresDate);
            }
            cookie.Value = value;
            // The same expiresDate is passed on and applied again there. The result is the same
            // expiry, computed moments later.
            WebHelper.SetCookie(cookie, expiresDate);
        }

        /// <summary>
        ///  设置Cookie实例
        /// </summary>
        /// <param name="cookie">HttpCookie对象</param>
        public static void SetCookie(HttpCookie cookie)
        {
            // Defaults the cookie to expire 7 days from now.
            SetCookie(cookie, 7);
        }

        /// <summary>
        ///  设置Cookie实例
        /// </summary>
        /// <param name="cookie">HttpCookie对象</param>
        /// <param name="expiresDate">失效日期</param>
        public static void SetCookie(HttpCookie cookie, double expiresDate)
        {
            if (ValidationHelper.IsNullOrEmpty(cookie))
            {
                return;
            }
            if (expiresDate != 0)
            {
                cookie.Expires = DateTime.Now.AddDays(expiresDate);
            }

            // AppendCookie adds to the response collection. Calling this twice for the same name
            // sends two Set-Cookie headers.
            HttpContext.Current.Response.AppendCookie(cookie);
        }
        #endregion

        #region GetCookie(获取Cookie实例)
        /// <summary>
        /// 获取Cookie实例
        /// </summary>
        /// <param name="cookieName">Cookie名称</param>
        /// <returns>返回Cookie实例</returns>
        public static HttpCookie GetCookie(string cookieName)
        {
            if (ValidationHelper.IsNullOrEmpty(cookieName))
            {
                return null;
            }
            // Reads only the request. A missing name gives null here, and GetCookieValue turns
            // that into "".
            return HttpContext.Current.Request.Cookies[cookieName];
        }

        /// <summary>
        /// 获取Cookie实例的Value值
        /// </summary>
        /// <param name="cookieName">Cookie名称</param>
        /// <returns>返回Cookie实例的Value值</returns>
        public static string GetCookieValue(string cookieName)
        {
            if (ValidationHelper.IsNullOrEmpty(cookieName))
            {
                return string.Empty;
            }
            HttpCookie cookie = GetCookie(cookieName);
            if (ValidationHelper.IsNullOrEmpty(cookie))
            {
                return string.Empty;
            }
            return cookie.Value;
        }

        /// <summary>
        /// 获取Cookie实例指定Key的Value值
        /// </summary>
        /// <param name="cookieName">Cookie名称</param>
        /// <param name="key">键名</param>
        /// <returns>返回Cookie实例指定Key的Value值</returns>
        public static string GetCookieValue(string cookieName, string key)
        {
            if (ValidationHelper.IsNullOrEmpty(cookieName) || ValidationHelper.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            HttpCookie cookie = GetCookie(cookieName);
            if (ValidationHelper.IsNullOrEmpty(cookie))
            {
                return string.Empty;
            }
            // Reads a sub-key of a multi-valued cookie: for a cookie whose value is "a=1&b=2", key
            // "b" gives "2".
            return cookie[key];
        }
        #endregion

        #region RemoveCookie(移除Cookie实例)
        /// <summary>
        /// 移除Cookie实例
        /// </summary>
        /// <param name="cookieName">Cookie名称</param>
        public static void RemoveCookie(string cookieName)
        {
            if (ValidationHelper.IsNullOrEmpty(cookieName))
            {
                return;
            }
            if (ValidationHelper.IsNullOrEmpty(HttpContext.Current.Request.Cookies.Get(cookieName)))
            {
                return;
            }
            // Deletion is done by sending an empty cookie with the same name that expired a day
            // ago. This happens only when the request actually carried the cookie. The replacement
            // has no Domain set.
            SetCookie(new HttpCookie(cookieName), -1);
        }
        #endregion

        /// <summary>
        ///  添加Cookie实例
        /// </summary>
        /// <param name="cookie">Cookie对象</param>
        public static void AppendCookie(HttpCookie cookie)
        {
            if (ValidationHelper.IsNullOrEmpty(cookie))
            {
                return;
            }
            // Unlike SetCookie(HttpCookie), this leaves Expires exactly as the caller set it.
            HttpContext.Current.Response.AppendCookie(cookie);
        }
        #endregion

        #region Session相关
        #region Session相关
        #region SetSession(设置Session实例)
        /// <summary>
        /// 设置Session实例
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="key">键名</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public static void SetSession<T>(string key, T value)
        {
            try
            {
                if (ValidationHelper.IsNullOrEmpty(key))
                {
                    return;
                }
                // Needs session state to be available to the current handler. Without it Session
                // is null and the exception goes to the caller. An empty key is ignored silently.
                HttpContext.Current.Session[key] = value;
            }
            catch (Exception error)
            {
                throw error;
            }
        }

        /// <summary>
        /// 设置Session实例
        /// </summary>
        /// <param name="key">键名</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public static void SetSession(string key, string value)
        {
            try
            {
                SetSession<string>(key, value);
            }
            catch (Exception error)
            {
                throw error;
            }
        }
        #endregion

        #region GetSession(获取Session实例)
        /// <summary>
        /// 获取Session实例
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="key">key</param>
        /// <returns></returns>
        public static T GetSession<T>(string key)
        {
            try
            {
                if (ValidationHelper.IsNullOrEmpty(key))
                {
                    return default(T);
                }
                if (HttpContext.Current.Session[key] == null)
                {
                    return default(T);
                }
                // The stored object goes through ConvertHelper.ConvertToValue<T>. A missing key,
                // an absent session, or a failed conversion all give default(T), for example 0 for
                // int or null for a class.
                return ConvertHelper.ConvertToValue<T>(HttpContext.Current.Session[key]);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// 获取Session实例
        /// </summary>
        /// <param name="key">key</param>
        /// <returns></returns>
        public static string GetSession(string key)
        {
            try
            {
                if (ValidationHelper.IsNullOrEmpty(key))
                {
                    return string.Empty;
                }
                if (HttpContext.Current.Session[key] == null)
                {
                    return string.Empty;
                }
                // Uses "as", so a stored value that is not a string gives null, while a missing
                // key or any exception gives "".
                return HttpContext.Current.Session[key] as string;
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion

        #region RemoveSession(移除Session实例)
        /// <summary>
        /// 移除Session实例
        /// </summary>
        /// <param name="key">key</param>
        public static void RemoveSession(string key)
        {
            if (ValidationHelper.IsNullOrEmpty(key))
            {
                return;
            }
            // Session.Contents is the session itself, so this removes the single key from the
            // current session.
            HttpContext.Current.Session.Contents.Remove(key);
        }
        #endregion

        #region ClearSession()
        /// <summary>
        /// 清空所有Session
        /// </summary>
        public static void ClearSession()
        {
            // Removes every key but keeps the session and its ID alive.
            HttpContext.Current.Session.Clear();
        }
        #endregion
        #endregion
        #endregion
        #endregion
       
        #region RewriteUrl
        /// <summary>
        /// 重写Url
        /// </summary>
        /// <param name="toUrl">地址重写说明</param>
        public static void RewriteUrl(string toUrl)
        {
            string path;
            string queryString;
            // StringHelper.DecomposeUrl splits toUrl into path and query. RewritePath then changes
            // what the server processes for this request without telling the browser, and the
            // empty middle argument clears any path info.
            StringHelper.DecomposeUrl(toUrl, out path, out queryString);
            HttpContext.Current.RewritePath(path, string.Empty, queryString);
        } 
        #endregion
        #region ResponseEnd(取消脚本执行)
        /// <summary>
        /// 取消脚本执行
        /// </summary>
        public static void ResponseEnd()
        {
            HttpContext.Current.Response.End();
        }
        #endregion

        #region ResponseWrite(输出脚本)
        /// <summary>
        /// 输出脚本
        /// </summary>
        /// <param name="text">内容</param>
        public static void ResponseWrite(string text, bool isEnd=true)
        {
            try
            {
                // Clear discards anything already buffered for this response, so only text is
                // sent.
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.ContentType = "application/json;";
                HttpContext.Current.Response.Write(text);
                // When isEnd is true, Response.End aborts the thread. The empty catch hides other
                // failures, and the runtime re-raises the thread abort after the catch, so the
                // request still stops.
                if (isEnd)
                {
                    HttpContext.Current.Response.End();
                }
                
            }
            catch
            {
            }
        }
        #endregion
        #region Http请求
        #region HttpWebRequest(根据URL发起请求HTTP请求)
        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="parameters">参数 仅POST提交时有效</param>
        /// <param name="encoding">字符编码</param>
        /// <param name="cookie">Cookie</param>
        /// <param name="submitType">提交方式</param>
        /// <param name="timeout">超时毫秒数</param>
        /// <param name="contentType">内容格式</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url, string parameters, Encoding encoding, CookieContainer cookie, FormSubmitType submitType, int timeout, string contentType)
        {
            try
            {
                // Every shorter overload ends here. POST writes the encoded parameters as the
                // body; any other submit type sends a plain GET and ignores parameters. A null
                // cookie container means cookies are neither sent nor kept.
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);
                request.Timeout = timeout;
                request.CookieContainer = cookie;
                if (submitType == FormSubmitType.Post)
                {
                    // parameters must not be null for POST, because GetBytes throws; the request
                    // then goes to the catch, is logged, and returns "".
                    byte[] data = encoding.GetBytes(parameters);
                    request.Method = "POST";
                    if (ValidationHelper.IsNullOrEmpty(contentType))
                    {
                        // An empty contentType falls back to form encoding, so parameters should
                        // already look like "a=1&b=2".
                        request.ContentType = "application/x-www-form-urlencoded";
                    }
                    else
                    {
                        request.ContentType = contentType;
                    }
                    // ContentLength is the encoded byte count, not the character count. "名=1" in
                    // UTF-8 is 3 characters but 5 bytes.
                    request.ContentLength = data.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                string resultContent;

                // GetResponse throws for error status codes such as 404 or 500, so those reach the
                // catch as well.
                using (Stream stream = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
                {
                    // The body is decoded with the caller's encoding, whatever charset the server
                    // declares.
                    using (StreamReader reader = new StreamReader(stream, encoding))
                    {
                        resultContent = reader.ReadToEnd();
                    }
                }
                return resultContent;
            }
            catch (Exception e)
            {
                // Failures are logged with URL, parameters and message, and then reported only as
                // "". An empty response body and a failed request look the same to callers.
                ILog log = LogHelper.GetLogger();
                log.Caption = "请求网络资源失败";
                log.Content.AppendNewLine("url:{0}", url);
                log.Content.AppendNewLine("参数：{0}", parameters);
                log.Content.AppendNewLine("失败原因：");
                log.Content.Append(e.Message);
                log.WriteTraceLog(LogType.Error);
                return string.Empty;
            }
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="parameters">参数 仅POST提交时有效</param>
        /// <param name="encoding">字符编码</param>
        /// <param name="cookie">Cookie</param>
        /// <param name="submitType">提交方式</param>
        /// <param name="timeout">超时毫秒数</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url, string parameters, Encoding encoding, CookieContainer cookie, FormSubmitType submitType, int timeout)
        {
            return HttpWebRequest(url, parameters, encoding, cookie, submitType, timeout,string.Empty);
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="parameters">参数 仅POST提交时有效</param>
        /// <param name="encoding">字符编码</param>
        /// <param name="cookie">Cookie</param>
        /// <param name="submitType">提交方式</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url, string parameters, Encoding encoding, CookieContainer cookie, FormSubmitType submitType)
        {
            // The default timeout is 120000 ms, which is two minutes.
            return HttpWebRequest(url, parameters, encoding, cookie, submitType, 120000);
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="parameters">参数 仅POST提交时有效</param>
        /// <param name="encoding">字符编码</param>
        /// <param name="cookie">Cookie</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url, string parameters, Encoding encoding, CookieContainer cookie)
        {
            // With no submit type given, the request is a POST.
            return HttpWebRequest(url, parameters, encoding, cookie, FormSubmitType.Post);
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="parameters">参数 仅POST提交时有效</param>
        /// <param name="encoding">字符编码</param>
        /// <param name="submitType">提交方式</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url, string parameters, Encoding encoding, FormSubmitType submitType)
        {
            return HttpWebRequest(url, parameters, encoding, null, submitType);
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="parameters">参数 仅POST提交时有效</param>
        /// <param name="cookie">Cookie</param>
        /// <param name="submitType">提交方式</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url, string parameters, CookieContainer cookie, FormSubmitType submitType)
        {
            return HttpWebRequest(url, parameters, BaseInfo.DefaultEncoding, cookie, submitType);
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="parameters">参数 仅POST提交时有效</param>
        /// <param name="encoding">字符编码</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url, string parameters, Encoding encoding)
        {
            return HttpWebRequest(url, parameters, encoding, null);
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="parameters">参数 仅POST提交时有效</param>
        /// <param name="cookie">Cookie</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url, string parameters, CookieContainer cookie)
        {
            return HttpWebRequest(url, parameters, BaseInfo.DefaultEncoding, cookie);
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="parameters">参数 仅POST提交时有效</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url, string parameters)
        {
            return HttpWebRequest(url, parameters, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="encoding">字符编码</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url, Encoding encoding)
        {
            // The URL-only overloads send a GET with null parameters. For example,
            // HttpWebRequest(url) passes through this overload, then the default-cookie,
            // default-timeout and empty-content-type ones, and ends up as GET, DefaultEncoding, no
            // cookies and 120000 ms.
            return HttpWebRequest(url, null, encoding,FormSubmitType.Get);
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest(string url)
        {
            return HttpWebRequest(url, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// 根据URL发起HTTP请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="parameters">参数 仅POST提交时有效</param>
        /// <param name="contentType">内容格式</param>
        /// <returns></returns>
        public static string HttpWebRequest(string url, string parameters,string contentType,Encoding encoding)
        {
            // Always a POST with no cookies and a two-minute timeout, using the caller's content
            // type and encoding.
            return HttpWebRequest(url, parameters, encoding , null, FormSubmitType.Post,120000, contentType);

        }

        /// <summary>
        /// 发起HTTP请求把异常错误不记录入库中(注：此方法用于多处同时调用以发生异常，引起服务器瘫痪错误。)
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns>返回提交HTTP请求的结果</returns>
        public static string HttpWebRequest_NotLog(string url)
        {
            try
            {
                // A fixed GET with a 30-second timeout and DefaultEncoding for decoding. Every
                // failure returns "" without writing a log entry.
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);
                request.Timeout = 30000;
                request.CookieContainer = null;
                string resultContent;

                using (Stream stream = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream, BaseInfo.DefaultEncoding))
                    {
                        resultContent = reader.ReadToEnd();
                    }
                }
                return resultContent;
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion
        #endregion

        #region SetAttribute(设置自定义特性)
        /// <summary>
        /// 设置自定义特性
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="key">特性名</param>
        /// <param name="value">特性值</param>
        /// <param name="position">特性值位置</param>
        public static void SetAttribute(System.Web.UI.IAttributeAccessor control, string key, string value, AttributeValuePosition position)
        {
            SetAttribute(control, key, value, position, ';');
        }

        /// <summary>
        /// 设置自定义特性
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="key">特性名</param>
        /// <param name="value">特性值</param>
        /// <param name="position">特性值位置</param>
        /// <param name="separator">分隔符</param>
        public static void SetAttribute(System.Web.UI.IAttributeAccessor control, string key, string value, AttributeValuePosition position, char separator)
        {
            // Merges value into a separator-delimited attribute. For the existing "a;b;" with Last
            // and "c", TrimEnd gives "a;b" and the result is "a;b;c". For ";x" with First and "c",
            // the result is "c;x". An empty attribute is simply set to value.
            string theValue = control.GetAttribute(key);
            if (string.IsNullOrEmpty(theValue))
            {
                control.SetAttribute(key, value);
                return;
            }

            // A position other than First or Last leaves a non-empty attribute unchanged.
            if (position == AttributeValuePosition.First)
            {
                theValue = theValue.TrimStart(separator);
                control.SetAttribute(key, value + separator + theValue);
            }
            else if (position == AttributeValuePosition.Last)
            {
                theValue = theValue.TrimEnd(separator);
                control.SetAttribute(key, theValue + separator + value);
            }
        }
        #endregion

        #region 配置文件
        #region Profile
        /// <summary>
        /// 获取用户属性集
        /// </summary>
        public static ProfileBase Profile
        {
            get
            {
                // The profile of the user making the current request, as configured for ASP.NET
                // profiles.
                return HttpContext.Current.Profile;
            }
        }
        #endregion
        #endregion




        
        #region JSON转换
        public static string ToJSON(object obj)
        {
            // A new JavaScriptSerializer is made on each call, so its default settings, including
            // the MaxJsonLength limit, apply.
            JavaScriptSerializer jValue = new JavaScriptSerializer();
            return jValue.Serialize(obj);
        }

        public static T JSONToObject<T>(string json)
        {
            JavaScriptSerializer jValue = new JavaScriptSerializer();
            // json must match the shape of T; malformed input throws to the caller.
            return jValue.Deserialize<T>(json);
        }
        #endregion

        public static string GetIPArea(string ip,out string area,out string isp)
        {
            area = string.Empty;
            isp = string.Empty;
            if (ValidationHelper.IsNullOrEmpty(ip))
            {
                return string.Empty;
            }

            if(ip== "127.0.0.1")
                return string.Empty;
            try
            {
                string url = "http://www.ip138.com/ips.asp";
                string pattern = "<li>本站主数据：(.+?)</li>";
                string id = string.Format("ip={0}&action=2",ip);
                url = url + "?" + id;
                string portData = HttpWebRequest(url);
                // When the page contains both marker strings, it is treated as an interstitial.
                // The key token is pulled from it, a follow-up request to the same page carrying
                // that token is made (GET, gb2312, 3-second timeout, result discarded), and the
                // original URL is then fetched again.
                if (portData.IndexOf("jdfwkey") >= 0 && portData.IndexOf("如果您的页面没有自动跳转") >= 0)
                {
                    string rex2 = @"/?(jdfwkey=[^""]+)";
                    string url2 = RegexHelper.GetMatchValue(portData, rex2, "$1");
                    HttpWebRequest("http://www.ip138.com/ips.asp?" + url2, string.Empty, Encoding.GetEncoding("gb2312"), null, FormSubmitType.Get, 3000);
                    portData = HttpWebRequest(url);
                 }
                // Captures the text between a fixed label and the closing list item tag. Without a
                // match the later split works on whatever GetMatchValue returns.
                string msg = RegexHelper.GetMatchValue(portData, pattern, "$1");
                // Splits on single spaces. "A B" gives area "A" and isp "B". A single word leaves
                // isp empty, and a double space yields an empty second part.
                string[] areaIsp = msg.Trim().Split(' ');
                if (areaIsp.Length > 0)
                {
                    area = areaIsp[0];
                }
                if (areaIsp.Length > 1)
                {
                    isp = areaIsp[1];
                }

                return msg;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 是否当前请求为post
        /// </summary>
        public static bool IsPost
        {
            get
            {
                // Compares the method case-insensitively by lowercasing it; it needs a current
                // request.
                return HttpContext.Current.Request.HttpMethod.ToString().ToLower()=="post";
            }
        }

        /// <summary>
        /// 获取服务器地址IP
        /// </summary>
        /// <returns></returns>
        public static String GetAddressIP()
        {
            string AddressIP = String.Empty;
            ManagementObjectCollection moc2;
            try
            {
                ManagementClass cimobject2 = new ManagementClass("Win32_NetworkAdapterConfiguration");
                moc2 = cimobject2.GetInstances();
            }
            catch (NotImplementedException)
            {
                // Mono has no WMI, so no adapter can be listed there.
                return AddressIP;
            }
            foreach (ManagementObject mo in moc2)
            {
                string _ServiceName = mo["ServiceName"] as string;
                // Adapters are skipped when their lowercased service name contains any of the
                // listed substrings, which are compared as plain text.
                if ((bool)mo["IPEnabled"]== true
                    && _ServiceName.ToLower().Contains("vmnetadapter") == false
                    && _ServiceName.ToLower().Contains("vmware") == false
                    && _ServiceName.ToLower().Contains("ppoe") == false
                    && _ServiceName.ToLower().Contains("bthpan") == false
                    && _ServiceName.ToLower().Contains("tapvpn") == false
                    && _ServiceName.ToLower().Contains("ndisip") == false
                    && _ServiceName.ToLower().Contains("ndisip") == false
                    && _ServiceName.ToLower().Contains("kmloop") == false
                    && _ServiceName.ToLower().Contains("npcap") == false) 
                {
                    // IPAddress can hold both IPv4 and IPv6 entries, so each one is parsed and
                    // IPv6 addresses are skipped.
                    string[] addresses = mo["IPAddress"] as string[];
                    if (addresses != null)
                    {
                        foreach (string ipaddress in addresses)
                        {
                            IPAddress ip;
                            if (IPAddress.TryParse(ipaddress, out ip))
                            {
                                if (ip.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    // The first address that passes all checks ends the whole
                                    // search, so adapter order decides the result.
                                    if (ipaddress != "0.0.0.0")
                                    {
                                        return ipaddress;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return AddressIP;
        }


        /// <summary>
        /// Serializes obj with the GetJsonByObj extension and writes it through write. By default
        /// the response is not ended.
        /// </summary>
        public static void writJsonByObj(object obj, bool isEnd = false) {

            WebHelper.write(obj.GetJsonByObj(), isEnd);
        
        }

        public static void write(string json,bool isEnd= false) {

            // Clears buffered output so the JSON is the only body. Unlike ResponseWrite, isEnd
            // defaults to false here, so the page keeps running and may append more output.
            HttpContext.Current.Response.Clear();
           
            HttpContext.Current.Response.ContentType = "application/json";

            HttpContext.Current.Response.Write(json);

            if (isEnd)
            {
                HttpContext.Current.Response.End(); 
            }

        }

        /// <summary>
        /// Flush sends the headers and the content written so far right away. After this, headers
        /// such as content type or cookies can no longer be changed for the response.
        /// </summary>
        public static void writeContent(string ctx) {
            HttpContext.Current.Response.Write(ctx);
            HttpContext.Current.Response.Flush();
           
        }

        /// <summary> 
       /// SHA256 函数         
       /// </summary> 
       /// <param name="content">在字符串</param>         
       /// <returns>返回一个64字符大小的字符串</returns> 
       public static string SHA256Encrypt(string content)
       {
            // Hashes the text with SHA-256 and returns the digest as lowercase hex. content must
            // not be null.
            SHA256Managed sha256 = new SHA256Managed();
            // ASCIIEncoding turns every non-ASCII character into '?', so "é" and "?" give the same
            // bytes and the same hash.
            ASCIIEncoding enc = new ASCIIEncoding();
            byte[] hashedBytes;
            byte[] bytes = new byte[content.Length];
            bytes = enc.GetBytes(content);

            hashedBytes = sha256.ComputeHash(bytes);
            sha256.Clear();
            // The 32-byte digest becomes "AB-CD-…" through BitConverter. The dashes are removed
            // and the text is lowercased, for example bytes 0x0A,0xFF give "0aff", and the full
            // result is 64 characters.
            return BitConverter.ToString(hashedBytes).Replace("-", "").ToLower();
        }
    }
}
