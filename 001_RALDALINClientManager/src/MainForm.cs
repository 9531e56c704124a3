/*
 * A Windows Forms window that reports the state of three Windows services, installs missing
 * services from executables one folder above the application directory, starts and stops them, and
 * edits the web server's port in a config file. loadInfo is the shared refresh: it reads each
 * service's state into a label, shows or hides the install button, then reloads the port from the
 * config file. It runs on load, after start, after stop (marshalled back through Invoke), and
 * after save. Saving writes the config and then stops and restarts the installed web server.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RALDALIN.Client.Utils;
using RALDALIN.Client.Infrastructure;
using System.Threading;

namespace RALDALIN.Client.Manager
{
    public class MainForm : Form
    {
        #region   服务定义
        /// <summary>
        /// Service names passed to WinServiceHelper; state lookup, install, start and stop are all
        /// by name, so each must match the name given to ConfigService.
        /// </summary>
        string RaldalinWebServer = "RaldalinWebServer";
        string RALDALINClientService = "RaldalinClientService-v7";
        string RaldalinClientTool = "RaldalinClientTool";
        string RALDALINReveive = "RaldalinReveiver";
        /// <summary>
        /// Read from the application base directory in ReadSaveData and written beside the entry
        /// assembly in SaveData.
        /// </summary>
        string fileName = "RALDALINWebServer.cfg";
        #endregion
        private System.Windows.Forms.Label lbwebStateTitle;
        private System.Windows.Forms.Label lbWebServerState;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnquit;
        private System.Windows.Forms.Label lbSync;
        private System.Windows.Forms.Label lbSynctitle;
        private System.ComponentModel.IContainer components;
        private LinkLabel linkLabel1;
        private Button btnInStallWebServer;
        private Label label3;
        private Label lbReceiveState;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the URL held in linkLabel1.Text, which ReadSaveData builds from the saved port.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {                
                linkLabel1.Links[linkLabel1.Links.IndexOf(e.Link)].Visited = true;
                //调用系统默认的浏览器
                System.Diagnostics.Process.Start(linkLabel1.Text);
            }
            catch
            {
                // Any failure to open the link is caught and shown as a message instead of being
                // thrown.
                MessageBox.Show("由于权限问题不能打开地址！请到浏览器输入此地址进行浏览");
            }
            
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            loadInfo();
        }

        private void loadInfo()
        {
            #region  Web 服务器
            string stateName = "";
            int serciveDecide = 0;
            ServiceDic.getStateName(WinServiceHelper.getServiceState(RaldalinWebServer), out stateName, out serciveDecide);
            this.lbWebServerState.Text = stateName;
            // The install button is visible only while the web server service is not installed.
            if (WinServiceHelper.getServiceState(RaldalinWebServer) != WinServiceHelper.SvcState.NoInstall)
            {
                this.btnInStallWebServer.Visible = false;
            }
            else
            {
                this.btnInStallWebServer.Visible = true;
            }
            #endregion
            #region  后台同步服务
            // Only the web server, sync and receiver states are shown; the tool service has no
            // label.
            ServiceDic.getStateName(WinServiceHelper.getServiceState(RALDALINClientService), out stateName, out serciveDecide);
            this.lbSync.Text = stateName;
            #endregion
            #region 推送服务
            ServiceDic.getStateName(WinServiceHelper.getServiceState(RALDALINReveive), out stateName, out serciveDecide);
            this.lbReceiveState.Text = stateName;
            #endregion

            // Runs last, so the port box and link are reset to the file's contents after every
            // refresh.
            ReadSaveData();
        }

        /// <summary>
        /// Order matters: the installed web server is checked first, and when it is stopped and its
        /// port is busy the click returns before any other service is installed or started. The web
        /// server is installed last, so a fresh install is not started by this same click.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            // The handler runs on the UI thread, so the window does not respond until every
            // service has been handled.
            this.btnStart.Enabled = false;
            
            try
            {
                #region  Web服务器
                if (WinServiceHelper.getServiceState(RaldalinWebServer) != WinServiceHelper.SvcState.NoInstall)
                {
                   
                    // Only a stopped web server is started here, so the port is checked only then; a
                    // running one holds its own port.
                    if (WinServiceHelper.getServiceState(RaldalinWebServer) == System.ServiceProcess.ServiceControllerStatus.Stopped && PortInUse())
                    {
                        // Re-enabled here because the early return skips the re-enable at the end
                        // of the method.
                        this.btnStart.Enabled = true;
                        return;
                    }
                    new WinServiceHelper(RaldalinWebServer).Start();                   

                }                
                #endregion
                #region IM服务
                // The tool service is installed only on first use, but Start is called on every
                // click whether or not it was just installed.
                if (WinServiceHelper.getServiceState(RaldalinClientTool) == WinServiceHelper.SvcState.NoInstall)
                {
                    
                    String filepath = AppDomain.CurrentDomain.BaseDirectory;
                    Console.WriteLine(filepath);
                    // BaseDirectory ends in a backslash, so GetParent returns that folder itself
                    // and Parent goes one level up. For example, "C:\App\Manager\" gives
                    // "C:\App\RALDALIN.Client.IMService.exe".
                    String filepath2 = Directory.GetParent(filepath).Parent.FullName + "\\RALDALIN.Client.IMService.exe";
                    Boolean autoRun2 = true;
                    Console.WriteLine(filepath2);
                    String description2 = "管家婆数据同步服务-全程通";
                    WinServiceHelper.ConfigService(filepath2, RaldalinClientTool, autoRun2, description2);
                }
                new WinServiceHelper(RaldalinClientTool).Start();
                #endregion
                #region 后台同步服务 
                if (WinServiceHelper.getServiceState(RALDALINClientService) == WinServiceHelper.SvcState.NoInstall)
                {
                    String filepath = AppDomain.CurrentDomain.BaseDirectory;
                    Console.WriteLine(filepath);
                    String filepath2 = Directory.GetParent(filepath).Parent.FullName + "\\RALDALIN.Client.Service.exe";
                    Boolean autoRun2 = true;
                    Console.WriteLine(filepath2);
                    String description2 = "管家婆数据同步服务-全程通";
                    WinServiceHelper.ConfigService(filepath2, RALDALINClientService, autoRun2, description2);                    
                }
                new WinServiceHelper(RALDALINClientService).Start();
                #endregion
                #region 推送服务 
                if (WinServiceHelper.getServiceState(RALDALINReveive) == WinServiceHelper.SvcState.NoInstall)
                {
                    String filepath = AppDomain.CurrentDomain.BaseDirectory;
                    Console.WriteLine(filepath);
                    String filepath2 = Directory.GetParent(filepath).Parent.FullName + "\\RALDALIN.Client.Receiver.exe";
                    Boolean autoRun2 = true;
                    Console.WriteLine(filepath2);
                    String description2 = "管家婆数据同步推送服务-全程通";
                    WinServiceHelper.ConfigService(filepath2, RALDALINReveive, autoRun2, description2);    
                }
                new WinServiceHelper(RALDALINReveive).Start();
                #endregion
                #region  Web服务器
                // W3SVC is the IIS web service; the bundled web server is installed only when IIS
                // is absent and the web server itself is not yet installed.
                if (WinServiceHelper.IsExistService("W3SVC") == false && WinServiceHelper.getServiceState(RaldalinWebServer) == WinServiceHelper.SvcState.NoInstall)
                {
                    
                    String filepath = AppDomain.CurrentDomain.BaseDirectory;
                    Console.WriteLine(filepath);
                    String filepath2 = Directory.GetParent(filepath).Parent.FullName + "\\WebServer\\RALDALIN.Client.WebServer.exe";
                    Boolean autoRun2 = true;
                    Console.WriteLine(filepath2);
                    String description2 = "管家婆数据同步服务-全程通web服务器";
                    WinServiceHelper.ConfigService(filepath2, RaldalinWebServer, autoRun2, description2);                   

                }
                #endregion
                this.loadInfo();
            }
            catch {
                // Any exception aborts the remaining steps; services already started by this click
                // are left running.
                MessageBox.Show("启动失败！请稍后再试");
            }
             this.btnStart.Enabled = true;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            this.btnStop.Enabled = false;
            // Stopping runs on a thread-pool thread so the window stays responsive; all control
            // updates are sent back through Invoke.
            ThreadPool.QueueUserWorkItem(x =>
            {
                try
                {
                    #region 通知工具服务ClientTool
                    // The tool, sync and receiver services are stopped without an install check;
                    // only the web server is checked first.
                    new WinServiceHelper(RaldalinClientTool).Stop();
                    #endregion
                    #region 通知数据获取服务QctClientService
                    new WinServiceHelper(RALDALINClientService).Stop();
                    #endregion
                    #region 通知数据获取服务QCTReveive
                    new WinServiceHelper(RALDALINReveive).Stop();
                    #endregion
                    #region 本机web服务
                    if (WinServiceHelper.getServiceState(RaldalinWebServer) != WinServiceHelper.SvcState.NoInstall)
                    {
                        new WinServiceHelper(RaldalinWebServer).Stop();
                    }
                    #endregion

                    // loadInfo touches controls, so it must run on the UI thread via Invoke.
                    this.Invoke((MethodInvoker)(() => this.loadInfo()));
                }
                catch
                {
                    // This message box is shown from the pool thread and has no owner window.
                    MessageBox.Show("停止失败请稍后再试");
                }
                // Runs after both success and failure, so the stop button is always re-enabled.
                this.Invoke((MethodInvoker)(() => this.btnStop.Enabled = true));
            });
        }

        private void ReadSaveData()
        {
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            #region  配置文件不存在时，直接跳出方法
            if (!File.Exists(filePath))
            {
                // With no config file, txtPort and the link keep their designer defaults of 8080.
                return;
            }
            #endregion
            using (StreamReader sr = new StreamReader(filePath))
            {
                string line = sr.ReadToEnd();
                sr.Close();
                // Splits on CRLF or LF (as written under Mono) and drops blank lines.
                string[] arry_setting = line.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in arry_setting)
                {
                    // Lines for which ReadLine returns null are skipped; otherwise element 0 is
                    // matched as the key and element 1 is the value.
                    string[] str1 = ServiceDic.ReadLine(str);
                    if (str1 != null)
                    {
                        switch (str1[0])
                        {
                            // These keys are recognised but their values are ignored by this form.
                            case "apppath":
                                break;
                            case "vcatalog":
                                break;
                            case "clearlogdays":
                                break;
                            case "port":
                                txtPort.Text = string.IsNullOrEmpty(str1[1]) ? "8080" : str1[1];
                                linkLabel1.Text = "http://127.0.0.1:" + txtPort.Text.Trim();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The save button writes the file, refreshes (re-reading what was just written), then
        /// stops and starts the web server only if it is installed.
        /// </summary>
        private void btnquit_Click(object sender, EventArgs e)
        {
            SaveData();
            loadInfo();
            if (WinServiceHelper.getServiceState(RaldalinWebServer) != WinServiceHelper.SvcState.NoInstall)
            {
                new WinServiceHelper(RaldalinWebServer).Stop();
                new WinServiceHelper(RaldalinWebServer).Start();
            }
        }

        /// <summary>
        /// Writes one "key = value" line, e.g. "Port = 8080".
        /// </summary>
        private void WriteData(StreamWriter stream, string key, string value)
        {
            stream.WriteLine(string.Format("{0} = {1}", key, value));
        }                    
        /// <summary>
        /// Overwrites the whole file; AppPath, VCatalog and ClearLogDays are always written as
        /// fixed values, and only Port comes from the form, trimmed but not validated.
        /// </summary>
        private void SaveData()
        {
            // The file is placed in the entry assembly's folder, not necessarily the folder
            // ReadSaveData reads from.
            string path = Assembly.GetEntryAssembly().Location;
            using (StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(path), fileName), false))
            {
                sw.WriteLine("#WebServer参数");
                WriteData(sw, "AppPath", "/");
                WriteData(sw, "Port", txtPort.Text.Trim());
                WriteData(sw, "VCatalog", "/");
                WriteData(sw, "ClearLogDays", "7");
                sw.Close();
            }
        }

        /// <summary>
        /// Installs only and does not refresh, so the install button stays visible until the next
        /// loadInfo.
        /// </summary>
        private void btnInStallWebServer_Click(object sender, EventArgs e)
        {
            #region 安装web
            if (WinServiceHelper.getServiceState(RaldalinWebServer) == WinServiceHelper.SvcState.NoInstall)
            {

                String filepath = AppDomain.CurrentDomain.BaseDirectory;
                Console.WriteLine(filepath);
                String filepath2 = Directory.GetParent(filepath).Parent.FullName + "\\WebServer\\RALDALIN.Client.WebServer.exe";
                Boolean autoRun2 = true;
                Console.WriteLine(filepath2);
                String description2 = "管家婆数据同步服务-全程通web服务器";
                WinServiceHelper.ConfigService(filepath2, RaldalinWebServer, autoRun2, description2);

            }
            #endregion
        }

        /// <summary>
        /// A non-numeric port shows a message and returns false, so btnStart_Click goes on to start
        /// the web server anyway.
        /// </summary>
        public bool PortInUse()
        {
            int port = -1;
            if (!int.TryParse(txtPort.Text.Trim(), out port))
            {
                System.Windows.Forms.MessageBox.Show("请输入正确的端口号");
                return false;
            }
            bool result = false;
         
            IPEndPoint[] ipEndPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    result = true;
                    break;
                }
            }
            if (result)
            {
                // The caller shows no message of its own, so this is the only feedback when it
                // aborts the start.
                System.Windows.Forms.MessageBox.Show("端口已被占用");
            }
            return result;
        }
        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds designer-created components; controls added to Controls are
            // disposed by the base Form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: creates the controls, sets their defaults (port 8080), and wires the
        /// button, link and Load handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.lbwebStateTitle = new System.Windows.Forms.Label();
            this.lbWebServerState = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnquit = new System.Windows.Forms.Button();
            this.lbSync = new System.Windows.Forms.Label();
            this.lbSynctitle = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.btnInStallWebServer = new System.Windows.Forms.Button();
            this.lbReceiveState = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbwebStateTitle
            // 
            this.lbwebStateTitle.AutoSize = true;
            this.lbwebStateTitle.Location = new System.Drawing.Point(28, 76);
            this.lbwebStateTitle.Name = "lbwebStateTitle";
            this.lbwebStateTitle.Size = new System.Drawing.Size(119, 12);
            this.lbwebStateTitle.TabIndex = 0;
            this.lbwebStateTitle.Text = "Web服务器运行状态：";
            // 
            // lbWebServerState
            // 
            this.lbWebServerState.AutoSize = true;
            this.lbWebServerState.Location = new System.Drawing.Point(154, 76);
            this.lbWebServerState.Name = "lbWebServerState";
            this.lbWebServerState.Size = new System.Drawing.Size(41, 12);
            this.lbWebServerState.TabIndex = 1;
            this.lbWebServerState.Text = "未运行";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(28, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(119, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "Web服务器运行端口：";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(156, 31);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(164, 21);
            this.txtPort.TabIndex = 3;
            this.txtPort.Text = "8080";
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(105, 243);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(93, 23);
            this.btnStop.TabIndex = 4;
            this.btnStop.Text = "停止服务";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(245, 243);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(75, 23);
            this.btnStart.TabIndex = 5;
            this.btnStart.Text = "启动服务";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnquit
            // 
            this.btnquit.Location = new System.Drawing.Point(15, 243);
            this.btnquit.Name = "btnquit";
            this.btnquit.Size = new System.Drawing.Size(75, 23);
            this.btnquit.TabIndex = 6;
            this.btnquit.Text = "保存";
            this.btnquit.UseVisualStyleBackColor = true;
            this.btnquit.Click += new System.EventHandler(this.btnquit_Click);
            // 
            // lbSync
            // 
            this.lbSync.AutoSize = true;
            this.lbSync.Location = new System.Drawing.Point(154, 150);
            this.lbSync.Name = "lbSync";
            this.lbSync.Size = new System.Drawing.Size(41, 12);
            this.lbSync.TabIndex = 8;
            this.lbSync.Text = "未运行";
            // 
            // lbSynctitle
            // 
            this.lbSynctitle.AutoSize = true;
            this.lbSynctitle.Location = new System.Drawing.Point(10, 150);
            this.lbSynctitle.Name = "lbSynctitle";
            this.lbSynctitle.Size = new System.Drawing.Size(137, 12);
            this.lbSynctitle.TabIndex = 7;
            this.lbSynctitle.Text = "后台同步服务运行状态：";
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(151, 110);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(131, 12);
            this.linkLabel1.TabIndex = 9;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "http://127.0.0.1:8080";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // btnInStallWebServer
            // 
            this.btnInStallWebServer.Location = new System.Drawing.Point(218, 71);
            this.btnInStallWebServer.Name = "btnInStallWebServer";
            this.btnInStallWebServer.Size = new System.Drawing.Size(103, 23);
            this.btnInStallWebServer.TabIndex = 10;
            this.btnInStallWebServer.Text = "安装WebServer";
            this.btnInStallWebServer.UseVisualStyleBackColor = true;
            this.btnInStallWebServer.Click += new System.EventHandler(this.btnInStallWebServer_Click);
            // 
            // lbReceiveState
            // 
            this.lbReceiveState.AutoSize = true;
            this.lbReceiveState.Location = new System.Drawing.Point(154, 187);
            this.lbReceiveState.Name = "lbReceiveState";
            this.lbReceiveState.Size = new System.Drawing.Size(41, 12);
            this.lbReceiveState.TabIndex = 12;
            this.lbReceiveState.Text = "未运行";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(34, 187);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(113, 12);
            this.label3.TabIndex = 11;
            this.label3.Text = "推送服务运行状态：";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(365, 316);
            this.Controls.Add(this.lbReceiveState);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnInStallWebServer);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.lbSync);
            this.Controls.Add(this.lbSynctitle);
            this.Controls.Add(this.btnquit);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lbWebServerState);
            this.Controls.Add(this.lbwebStateTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "全程通服务管理器";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
