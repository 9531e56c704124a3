/*
 * Runs the push receiver as a Windows service. OnStart builds a UDP client from app settings,
 * routes the client's OnReceive events to a new msRecive handler, and starts the client with the
 * current shop list. A two-minute timer then keeps the client's userId in step with the user list.
 * The client and timer fields are shared by start, the timer callback and OnStop.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Timers;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Socket;
using RALDALIN.Socket.Message;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Receiver
{
    public partial class Service1 : ServiceBase
    {
        RALDALIN.Socket.UdpClient client;
        System.Timers.Timer timer1;

        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            receivePushMsg();
        }

        protected override void OnStop()
        {
            // client stays null when receivePushMsg failed before constructing it, and this check
            // keeps a failed start from throwing on stop.
            if (client != null)
            {
                client.Stop();
            }
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ex"></param>
        private void writeLog(string info, Exception ex = null)
        {
            var log = LogHelper.GetLogger();
            log.Caption = "全程通接收服务";
            // When an exception is given, it goes to the trace log first; the text is then written
            // at LogType.Execption.
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.Content.AppendNewLine(info);
            log.WriteLog(LogType.Execption);
        }

        /// <summary>
        /// 接收推送消息
        /// </summary>
        public void receivePushMsg()
        {
            // A failure here, such as a non-numeric port making int.Parse throw, is only logged
            // and skips the later steps, so the service keeps running without a client or timer.
            try
            {
                string push_url = WebConfigHelper.GetSiteAppSetting("pushServer");
                string server_port = WebConfigHelper.GetSiteAppSetting("serverPort");
                string clientPort = WebConfigHelper.GetSiteAppSetting("clientPort");
                var userlist = FileHelper.GetUserList();
                var shoplist = GetShops();

                //推送服务器
                string _push_url = "push-server.example";
                // An empty or missing pushServer falls back to the built-in host; the ports below
                // fall back to 8085 for the server and 0 for the local side.
                if (!string.IsNullOrEmpty(push_url))
                {
                    _push_url = push_url;
                }

                //服务器端口
                server_port = string.IsNullOrEmpty(server_port) ? "8085" : server_port;

                //本机端口
                clientPort = string.IsNullOrEmpty(clientPort) ? "0" : clientPort;

                client = new RALDALIN.Socket.UdpClient(_push_url, int.Parse(server_port), int.Parse(clientPort));
                //接受消息事件
                client.OnReceive += new Socket.UdpClient.dgReiveMsg(new msRecive().OnMessageHandler);
                // The pipe-joined list from GetShops is passed at start, and the timer later
                // replaces it through userId.
                client.Start(shoplist);

                timer1 = new System.Timers.Timer();
                timer1.Interval = 120000;//2分钟
                timer1.Elapsed += new ElapsedEventHandler(timer1_Elapsed);
                timer1.Enabled = true;
                timer1.Start();
            }
            catch (Exception ex)
            {
                writeLog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Joins the user list with '|' and trims the trailing separator: ["12","34"] gives
        /// "12|34|" and then "12|34"; an empty list gives "".
        /// </summary>
        public string GetShops()
        {
            List<string> userlist = FileHelper.GetUserList();
            string shoplist = "";
            foreach (var s in userlist)
            {
                shoplist = shoplist + s + "|";
            }

            shoplist = shoplist.TrimEnd(new char[] { '|' });
            return shoplist;
        }

        /// <summary>
        /// 定时同步用户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread every 120000 ms and overwrites userId, so the client's list
            // is never much more than two minutes old.
            client.userId = GetShops();
        }
    }
}
