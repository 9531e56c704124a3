/*
 * Delegate types for a web browser download-complete event and for running control actions with
 * no, one or several arguments.
 */
using System.Windows.Forms;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// Web浏览器完成下载事件处理器
    /// </summary>
    public delegate void WebBrowserDownloadCompleteHandler(object sender, WebBrowserDownloadCompleteEventArgs e);

    /// <summary>
    /// 执行控件方法
    /// </summary>
    public delegate void InvokeControlHandler();
    public delegate void InvokeControlHasParamHandler(object parameter);
    /// <summary>
    /// Arguments arrive together as one object array.
    /// </summary>
    public delegate void InvokeControlHasParamsHandler(object[] parameters);  
}
