using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Web;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 网络辅助类
    /// </summary>
    public static class NetHelper
    {
        /// <summary>
        /// 当前请求的客户端IP：先取代理转发头 X-Forwarded-For 的第一个地址，再取连接地址；不在网站请求中时为空字符串
        /// </summary>
        public static string ClientIP
        {
            get
            {
                // Null outside an ASP.NET request, for example on a background thread.
                HttpContext context = HttpContext.Current;
                if (context == null)
                    return string.Empty;

                HttpRequest request;
                // Request throws HttpException where no request exists yet, such as during
                // application start-up.
                try
                {
                    request = context.Request;
                }
                catch (HttpException)
                {
                    return string.Empty;
                }

                // With several proxies the header reads "a, b", and only the first entry "a" is
                // returned.
                string forwarded = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (!string.IsNullOrEmpty(forwarded))
                    return forwarded.Split(',')[0].Trim();

                return request.UserHostAddress ?? string.Empty;
            }
        }

        /// <summary>
        /// 本机对外的IPv4地址：第一个已启用、非回环网卡的IPv4地址，没有时为 127.0.0.1
        /// </summary>
        public static string WANIP
        {
            get
            {
                // Interfaces are checked in the order the OS lists them, so with several active
                // adapters that order decides the result.
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;

                    foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                    {
                        // IPv6 and loopback addresses are skipped.
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address.Address))
                            return address.Address.ToString();
                    }
                }

                return IPAddress.Loopback.ToString();
            }
        }

        /// <summary>
        /// 发送邮件。发件人和SMTP服务器取配置文件 system.net/mailSettings/smtp 节。
        /// </summary>
        /// <param name="to">收件人</param>
        /// <param name="subject">标题</param>
        /// <param name="body">内容</param>
        public static void SendEmail(string to, string subject, string body)
        {
            SmtpSection smtp = null;
            System.Configuration.Configuration config = BaseInfo.GetConfiguration();
            // When no configuration is returned, the message and client keep their default values.
            if (config != null)
                smtp = NetSectionGroup.GetSectionGroup(config).MailSettings.Smtp;

            using (MailMessage message = new MailMessage())
            using (SmtpClient client = new SmtpClient())
            {
                if (smtp != null)
                {
                    if (!string.IsNullOrEmpty(smtp.From))
                        message.From = new MailAddress(smtp.From);
                    // Port and SSL are applied only together with a host.
                    if (!string.IsNullOrEmpty(smtp.Network.Host))
                    {
                        client.Host = smtp.Network.Host;
                        client.Port = smtp.Network.Port;
                        client.EnableSsl = smtp.Network.EnableSsl;
                    }
                    // Credentials are set only when a user name is configured.
                    if (!string.IsNullOrEmpty(smtp.Network.UserName))
                        client.Credentials = new NetworkCredential(smtp.Network.UserName, smtp.Network.Password);
                }

                // to may contain several addresses separated by commas.
                message.To.Add(to);
                message.Subject = subject;
                message.Body = body;
                client.Send(message);
            }
        }
    }
}
