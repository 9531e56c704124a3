/*
 * Runs as a Windows service that serves a site through an nginx process in front of a FastCGI
 * server process. OnStart first calls initParam, which resolves both executables, adopts instances
 * already running and reads RALDALINWebServer.cfg. It then patches the config files, and
 * BeforeStart frees or moves both ports before startNginx and startFastCGI launch what is not yet
 * running. OnStop re-runs initParam and kills FastCGI, then nginx.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using System.Net;
using System.Text;

namespace RALDALIN.Client.WebServer
{
    public partial class RALDALINWebService : ServiceBase
    {
        public RALDALINWebService()
        {
            InitializeComponent();
            this.CanPauseAndContinue = true;
            this.CanStop = true;
        }
        /// <summary>
        /// Set from the apppath key; when it is empty or '/', ReadSaveData fills it from the base
        /// directory's ancestors.
        /// </summary>
        private string path;
        private decimal udClearLogDays;
        /// <summary>
        /// Ports are held as text because they travel to and from config files; each use goes
        /// through int.Parse, so a non-numeric value throws there.
        /// </summary>
        private string port = "8080";
        private string CGIPort = "20800";
        private string vCatalog = @"/";

        /// <summary>
        /// Null means no instance was found or started; startNginx and startFastCGI launch only
        /// when their field is null.
        /// </summary>
        Process nginxProcess;
        Process raldalinCGIProcess;
        System.Threading.Timer preloadTimer;

        #region 参数

        private string raldalinCfgFileName = "RALDALINWebServer.cfg";

        /// <summary>
        /// Base directory of the service executable; the nginx, FastCGI and config paths all
        /// resolve relative to it.
        /// </summary>
        private string curDir = AppDomain.CurrentDomain.BaseDirectory;
        private string nginxFileName = string.Empty;
        private string raldalinCGIFileName = string.Empty;

        #endregion
        private string applicationFile = @"webServerNginx";

        protected override void OnStart(string[] args)
        {
            int portNum;
            if (!(Int32.TryParse(port, out portNum)))
            {
                throw new Exception(" 端口号错误！");
            }
            // From here on the ports come from RALDALINWebServer.cfg when that file exists,
            // replacing the field defaults.
            initParam();
            WriteLog("step0 reading Port:" + port);
            // Saves the config and points nginx.conf at the configured port before any conflict
            // check; if BeforeStart moves a port, both files are rewritten again.
            writeWebPort(port);
            // When no free port is found, neither process starts, but OnStart still returns
            // normally, so the service reports as running.
            if (!this.BeforeStart())
                return;
            WriteLog("step1 startNginx start Port:" + port);
            startNginx();
            WriteLog("step1 startNginx end");
            WriteLog("step2 startFastCGI start Port:" + CGIPort);
            startFastCGI();
            WriteLog("step2 startFastCGI end");
            WriteLog("WebService Start 结束");
        }

        /// <summary>
        /// Paths resolve from the base directory, e.g. base C:\app\svc\ gives
        /// C:\app\webServerNginx\RALDALIN.WebServer.Nginx.exe.
        /// </summary>
        private void initParam()
        {

            this.nginxFileName = Path.GetFullPath(Path.Combine(curDir, "..", "webServerNginx", "RALDALIN.WebServer.Nginx.exe"));
            // An nginx already running from this exact path is adopted, so startNginx will not
            // launch a second one.
            this.nginxProcess = ProcessHelper.GetProcessFirst(Path.GetFileNameWithoutExtension(this.nginxFileName), this.nginxFileName);

            this.raldalinCGIFileName = Path.GetFullPath(Path.Combine(curDir, "..", "..", "web", "bin", "RALDALIN.WebServer.FastCgi.exe"));
            this.raldalinCGIProcess = GetQCTCGIProcess();
            ReadSaveData();

        }


        protected override void OnStop()
        {

            WriteLog("WebService Stop 开始");
            // Re-resolves the paths and re-reads the config so the kill searches and their log
            // lines use current file names and ports.
            initParam();
            // The FastCGI server is stopped first with up to three attempts, then every nginx
            // process from its path with up to six.
            KillQCTCGIProess(3);
            KillNginxProcess(6);
            WriteLog("WebService Stop 结束");
        }

        #region 参数


        /// <summary>
        /// Reads "key = value" lines split on CRLF or LF; keys are matched in lower case, # lines are
        /// skipped, a later duplicate wins. A non-numeric clearlogdays throws from decimal.Parse.
        /// </summary>
        private void ReadSaveData()
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, raldalinCfgFileName);

            if (File.Exists(fileName))
            {
                using (StreamReader fileStreamReader = new StreamReader(fileName))
                {
                    string content = fileStreamReader.ReadToEnd();
                    fileStreamReader.Close();
                    string[] lines = content.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string item in lines)
                    {

                        string[] lineArr = ReadLine(item);
                        if (lineArr == null)
                            continue;
                        // ReadLine lowers keys, so the capitalised keys that SaveData writes, such
                        // as 'Port = 8080', match these cases; unknown keys are ignored.
                        switch (lineArr[0])
                        {
                            case "apppath":
                                path = lineArr[1];
                                break;
                            case "port":
                                this.port = (!string.IsNullOrEmpty(lineArr[1]) ? lineArr[1] : "8080");
                                break;
                            case "vcatalog":
                                this.vCatalog = (!string.IsNullOrEmpty(lineArr[1]) ? lineArr[1] : @"/");
                                break;
                            case "cgiport":
                                this.CGIPort = (!string.IsNullOrEmpty(lineArr[1]) ? lineArr[1] : "20800");
                                break;
                            case "clearlogdays":
                                udClearLogDays = decimal.Parse(lineArr[1]);
                                break;
                            default:
                                break;

                        }
                    }
                }
                // Runs only when the config file exists; a missing or '/' path is replaced by the
                // directory reached from the base directory through GetParent and two Parent
                // steps.
                if (string.IsNullOrEmpty(path) || path == @"/")
                {
                    var dp = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.Parent;
                    var dir = dp.FullName;
                    path = dir;
                }
            }
        }

        /// <summary>
        /// Splits at the first '=', so a value may itself contain '='. Comment lines, lines without
        /// '=' and lines starting with '=' give null.
        /// </summary>
        private string[] ReadLine(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
                return null;
            int index = s.IndexOf('=');
            if (index <= 0)
                return null;
            return new string[] { s.Substring(0, index).Trim().ToLower(), s.Substring(index + 1).Trim() };
        }

        /// <summary>
        /// 保存程序数据到本地文件
        /// </summary>
        private void SaveData(string _port, string _CGIPort)
        {
            // Overwrites the whole file beside the entry assembly; AppPath, VCatalog and
            // ClearLogDays are always written as '/', '/' and '7', whatever was read.
            string path = System.Reflection.Assembly.GetEntryAssembly().Location;
            using (StreamWriter fileStreamWriter = new StreamWriter(Path.Combine(Path.GetDirectoryName(path), raldalinCfgFileName), false))
            {
                fileStreamWriter.WriteLine("#WebServer参数");
                WriteData(fileStreamWriter, "AppPath", "/");
                WriteData(fileStreamWriter, "Port", _port);
                WriteData(fileStreamWriter, "VCatalog", "/");
                WriteData(fileStreamWriter, "ClearLogDays", "7");
                WriteData(fileStreamWriter, "CGIPort", _CGIPort);
                fileStreamWriter.Close();
            }
        }

        public void WriteData(StreamWriter stream, string key, string value)
        {
            stream.WriteLine(string.Format("{0} = {1}", key, value));
        }

        #endregion


        /// <summary>
        /// The two steps are wrapped separately, so a failed config save still lets nginx.conf be
        /// patched, and neither failure stops OnStart.
        /// </summary>
        private void writeWebPort(string port)
        {
            try
            {
                SaveData(port, CGIPort);
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\r\n" + ex.StackTrace);
            }

            try
            {
                string filePath = Path.GetFullPath(Path.Combine(curDir, "..", "webServerNginx", "conf", "nginx.conf"));
                string content = File.ReadAllText(filePath, Encoding.ASCII);
                // Any ' <port>;' already in the file, such as ' 8080;', counts as configured and
                // leaves the file untouched.
                if (content.IndexOf(" " + port + ";") == -1)
                {
                    string _content = string.Empty;
                    // Keeps the text before the first 'listen ', writes 'listen <port>', then
                    // everything from the next ';' on. With port 8081, 'listen       80;' becomes
                    // 'listen 8081;', and only the first listen directive changes.
                    _content = content.Remove(content.IndexOf("listen "));
                    _content += "listen " + port + content.Substring(content.IndexOf(";", content.IndexOf("listen")));
                    File.WriteAllText(filePath, _content, Encoding.ASCII);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// Returns false when a port can be neither freed nor replaced. The nginx port is settled
        /// first so that the CGI port choice can exclude it.
        /// </summary>
        private bool BeforeStart()
        {
            bool hasChangedPort =false;
            #region cehck nginx port
            // A busy nginx port is first put down to leftover nginx processes from this path;
            // another port is chosen only if it stays busy after they are killed.
            if (PortHelper.CheckPortInUse(int.Parse(this.port)))
            {
                List<Process> nginxProcesses = GetNginxProcess();
                WriteLog(string.Format("检测到端口：{0}被占用，检测发现有{1}个nginx进程。", this.port, (nginxProcesses == null ? "0" : nginxProcesses.Count.ToString())));

                if (nginxProcesses != null && nginxProcesses.Count > 0)
                {
                    try
                    {
                        KillNginxProcess(3);
                    }
                    catch (Exception ex)
                    {
                        WriteLog("KillNginxProcess(3)异常:" + ex.Message);
                    }
                }
                if (PortHelper.CheckPortInUse(int.Parse(this.port)))
                {
                    // 8080 is already a candidate, so a busy 8080 moves to 8088 when that is free.
                    this.port = PortHelper.GetUseablePortNginx(Int32.Parse(port)).ToString();
                    if (this.port == "-1")
                    {
                        WriteLog(string.Format("检测到端口：{0}仍被占用。请在CMD命令中输入 netstat -oa 后按回车键，查看一下端口{0}被哪个进程占用。解决端口号冲突的问题后请重启 {1}WebService{2} 服务。", this.port, Program.ProductName, Program.VersionNum));
                        return false;
                    }
                    hasChangedPort = true;
                }
            }
            #endregion
            #region check cgi port
            if (PortHelper.CheckPortInUse(int.Parse(this.CGIPort)))
            {
                Process cgiProcess = GetQCTCGIProcess();
                WriteLog(string.Format("检测到端口：{0}被占用，检测发现有{1}个cgi进程", this.CGIPort, (cgiProcess != null ? "1" : "0")));
                if (cgiProcess != null)
                {
                    try
                    {
                        KillQCTCGIProess(3);
                    }
                    catch (Exception ex)
                    {
                        WriteLog("KillFastCGIProess(3)异常:" + ex.Message);
                    }
                }
                if (PortHelper.CheckPortInUse(int.Parse(this.CGIPort)))
                {
                    WriteLog(string.Format("检测到端口：{0}仍被占用。开始更换端口。", this.CGIPort));
                    this.CGIPort = PortHelper.GetUseablePortForQCTCGI(int.Parse(this.port)).ToString();
                    if (this.CGIPort == "-1")
                    {
                        WriteLog("所有的20800*--20820*端口都被占用。请重启电脑解决");
                        return false;
                    }
                    hasChangedPort = true;
                }
            }
            #endregion
            // Catches a config that gives both ports the same number even when neither was busy;
            // nginx keeps its port and CGI moves.
            if (string.Compare(this.port, this.CGIPort,false)==0)
            {
                WriteLog(string.Format("检测到端口：{0}被Nginx使用。开始更换端口。", this.CGIPort));
                this.CGIPort = PortHelper.GetUseablePortForQCTCGI(int.Parse(this.port)).ToString();
                if (this.CGIPort == "-1")
                {
                    WriteLog("所有的20800*--20820*端口都被占用。请重启电脑");
                    return false;
                }
                hasChangedPort = true;
            }
         
            // Persists the new ports and patches fastcgi_pass and listen so nginx forwards to the
            // new CGI port; writeWebPort saves the config a second time with the same values.
            if (hasChangedPort==true )
            {
                SaveData(this.port, this.CGIPort);
                writeFastCGIPort(this.CGIPort);
                writeWebPort(this.port);
                WriteLog(string.Format("服务已自动更换端口为：{0}(nginx),{1}(CGI)", this.port, this.CGIPort));
            }
            return true;
        }

        private void writeFastCGIPort(string port)
        {
            // Looks in the conf folder of the nginx that startNginx runs. Errors are not caught, so a
            // missing directory or directive makes OnStart throw.
            string[] files = System.IO.Directory.GetFiles(Path.Combine(curDir, "..", applicationFile, "conf"), "*.conf");
            if (files.Length == 0)
                return;
            string filePath = files[0];
            string content = File.ReadAllText(filePath);
            if (content.IndexOf("127.0.0.1:" + port + ";" ) == -1)
            {
                string _content = string.Empty;
                _content = content.Remove(content.IndexOf("fastcgi_pass"));
                _content += "    fastcgi_pass   127.0.0.1:" + port + content.Substring(content.IndexOf(";", content.IndexOf("fastcgi_pass")));
                File.WriteAllText(filePath, _content, System.Text.Encoding.ASCII);
            }
        }

        private void startNginx()
        {
            // Passes the config with -c as an absolute path and uses the nginx folder as the
            // working directory, so relative paths inside nginx.conf resolve there.
            if (nginxProcess == null)
            {
                string nginxConfPath = Path.GetFullPath(Path.Combine(curDir, "..", "webServerNginx", "conf", "nginx.conf"));
                string nginxDir = Path.GetFullPath(Path.Combine(curDir, "..", "webServerNginx"));
                nginxProcess = Process.Start(
                    new ProcessStartInfo()
                    {
                        FileName = nginxFileName,
                        Arguments = " -c \"" + nginxConfPath + "\" ",
                        WorkingDirectory = nginxDir,
                        WindowStyle = ProcessWindowStyle.Hidden
                    }
                );

                //预热
                string s = "";
                // First tick after 2 seconds, then every 50 seconds, with s as the state handed to
                // preloadLogin.
                preloadTimer = new System.Threading.Timer(preloadLogin, s, 2000, 50000);
            }
        }
        /// <summary>
        /// Treats the state as an array of relative paths. Each tick requests the first non-empty
        /// path from the local nginx on the current port, then blanks it so the next tick moves on.
        /// When no entry is left, or anything throws, the timer is disposed.
        /// </summary>
        private void preloadLogin(object obj)
        {
            try
            {
           
                string[] objs = obj as string[];
                string url = string.Empty;
                int i = 0;
                for (i = 0; i < objs.Length; i++)
                {
                    url = objs[i];
                    if (!string.IsNullOrEmpty(url))
                    {
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(url))
                {
                    url = "http://127.0.0.1:" + port + "/" + url;
                    using (WebClient wc = new WebClient())
                    {
                        wc.DownloadString(url);
                    }
                    objs[i] = string.Empty;
                }
                else
                {
                    if (preloadTimer != null)
                    {
                        preloadTimer.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                if (preloadTimer != null)
                {
                    preloadTimer.Dispose();
                }
            }
        }

        /// <summary>
        /// Kills every nginx from this path, waits a second, kills any that remain, then
        /// re-queries. With none left it clears nginxProcess so a later startNginx launches afresh;
        /// otherwise it waits two seconds and retries, so tryCount 6 allows six passes.
        /// </summary>
        private bool KillNginxProcess(int tryCount)
        {

            List<Process> lstprocess = GetNginxProcess();
            if (lstprocess.Count > 0)
            {

                try
                {
                    for (int i = 0; i < lstprocess.Count; i++)
                    {
                        if (lstprocess[i] != null && !lstprocess[i].HasExited)
                        {
                            lstprocess[i].Kill();
                        }
                    }
                    Thread.Sleep(1000);
                    lstprocess = GetNginxProcess();
                    for (int i = lstprocess.Count - 1; i > -1; i--)
                    {
                        if (lstprocess[i] != null && !lstprocess[i].HasExited)
                        {
                            lstprocess[i].Kill();
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteLog("关闭nginx进程失败。ex.Message：" + e.Message + "\r\n ex.StackTrace：" + e.StackTrace + "\r\n ex.innerStack:" + (e.InnerException != null ? e.InnerException.StackTrace : string.Empty));
                }
            }

            lstprocess = GetNginxProcess();
            if (lstprocess.Count == 0)
            {
                WriteLog("成功关闭nginx进程。端口号：" + this.port + (PortHelper.CheckPortInUse(int.Parse(this.port)) ? "未释放" : "成功释放"));
                this.nginxProcess = null;
                return true;
            }
            else
            {
                tryCount--;
                if (tryCount > 0)
                {
                    Thread.Sleep(2000);
                    return KillNginxProcess(tryCount--);
                }
            }
            return false;
        }

        private List<Process> GetNginxProcess()
        {
            return ProcessHelper.GetProcesss(Path.GetFileNameWithoutExtension(nginxFileName), nginxFileName);

        }



        /// <summary>
        /// Listens on all interfaces at CGIPort with the web folder two levels above the base
        /// directory as root; nginx reaches it through the address that writeFastCGIPort patches.
        /// </summary>
        private void startFastCGI()
        {
            if (raldalinCGIProcess == null)
            {
                WriteLog(raldalinCGIFileName);
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = this.raldalinCGIFileName;
                psi.Arguments = @"/socket=tcp:0.0.0.0:" + this.CGIPort + @" /root=""" + Path.Combine(curDir, "..", "..", "web") + @""" /multiplex=True /applications=/:. /stoppable=True /printlog=True ";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                raldalinCGIProcess = Process.Start(psi);
                System.Threading.Thread.Sleep(200);

            }
        }

        /// <summary>
        /// Refreshes the stored handle when it is missing or has exited, kills that single process,
        /// and re-queries by path. A process that remains means a one-second wait and another pass,
        /// so tryCount 3 allows three passes.
        /// </summary>
        private bool KillQCTCGIProess(int tryCount)
        {

            if (raldalinCGIProcess == null || (raldalinCGIProcess != null && raldalinCGIProcess.HasExited))
                raldalinCGIProcess = GetQCTCGIProcess();
            if (raldalinCGIProcess != null && !raldalinCGIProcess.HasExited)
            {
                try
                {
                    raldalinCGIProcess.Kill();
                    raldalinCGIProcess = null;
                }
                catch (Exception e)
                {
                    WriteLog("关闭CGI进程失败。ex.Message：" + e.Message + "\r\n ex.StackTrace：" + e.StackTrace);
                }
            }
            raldalinCGIProcess = GetQCTCGIProcess();
            if (raldalinCGIProcess == null)
            {

                WriteLog("成功关闭fastCGI进程。端口号" + this.CGIPort + (PortHelper.CheckPortInUse(int.Parse(this.CGIPort)) ? "未释放" : "成功释放"));
                return true;
            }
            else
            {
                tryCount--;
                if (tryCount > 0)
                {
                    Thread.Sleep(1000);
                    return KillQCTCGIProess(tryCount--);
                }
            }
            return false;
        }

        private Process GetQCTCGIProcess()
        {
            return ProcessHelper.GetProcessFirst(Path.GetFileNameWithoutExtension(raldalinCGIFileName), raldalinCGIFileName);
        }

        /// <summary>
        /// Creates the logs folder under the base directory if needed and appends one line: local
        /// time to milliseconds, three spaces, the message, then CRLF.
        /// </summary>
        private void WriteLog(string str)
        {
            string fileName = string.Format("{0}WebService{1}.log", Program.ProductName, Program.VersionNum); ;
            string logDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"));
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }
            logDir = Path.GetFullPath(Path.Combine(logDir, fileName));
            string LogStr = string.Format("{0}   {1}{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), str, "\r\n");
            File.AppendAllText(logDir, LogStr);
        }
    }
}
