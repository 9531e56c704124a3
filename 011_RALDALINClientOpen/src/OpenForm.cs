/*
 * Shows where a local web server can be reached and opens one of those addresses in a browser. The
 * constructor runs InitializeComponent before loadUrl, because loadUrl writes into the link labels
 * it creates. loadUrl reads the port from RALDALINWebServer.cfg beside the executable, then builds
 * a loopback URL and a LAN URL from the first usable IPv4 address that WMI reports. Either link or
 * the button passes its text to openHttp, which launches it and closes the form.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RALDALIN.ClientOpen
{
    public partial class OpenForm : Form
    {
        /// <summary>
        /// Port used in both shown URLs; keeps "8080" when the config file is absent or has no port
        /// entry.
        /// </summary>
        private string port = "8080";

        /// <summary>
        /// Set from the "cgiport" key, falling back to "20800" when that value is empty.
        /// </summary>
        private string CGIPort = "20800";

        /// <summary>
        /// Overwritten by loadUrl with the port read from the config file.
        /// </summary>
        private string httpUrl = "http://127.0.0.1:8080";

        /// <summary>
        /// Filled by ReadSaveData with a directory two levels above the base directory's parent
        /// when still empty or "/".
        /// </summary>
        private string path;

        private string raldalinCfgFileName = "RALDALINWebServer.cfg";

        public OpenForm()
        {
            InitializeComponent();
            loadUrl();
        }

        /// <summary>
        /// Entries are applied in file order, so a repeated key ends with its last value; unknown
        /// keys are ignored.
        /// </summary>
        private void ReadSaveData()
        {
            string str = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.raldalinCfgFileName);
            if (!File.Exists(str))
            {
                return;
            }
            using (StreamReader sr = new StreamReader(str))
            {
                // CRLF or LF (as written under Mono) separates entries, and blank lines are dropped.
                string[] s = sr.ReadToEnd().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < s.Length; i++)
                {
                    string[] str1 = this.ReadLine(s[i]);
                    if (str1 != null)
                    {
                        string str2 = str1[0];
                        if (str2 != null)
                        {
                            if (str2 == "port")
                            {
                                // A line such as "port =" gives an empty value, which restores the
                                // default instead of keeping an earlier one.
                                this.port = (string.IsNullOrEmpty(str1[1]) ? "8080" : str1[1]);
                            }
                            else if (str2 == "cgiport")
                            {
                                this.CGIPort = (string.IsNullOrEmpty(str1[1]) ? "20800" : str1[1]);
                            }
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(this.path) || this.path == "/")
            {
                string fullName = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.Parent.FullName;
                this.path = fullName;
            }
        }

        /// <summary>
        /// Splits at the first '=' only: "  Port = 90=1 " gives ["port", "90=1"]. It returns null
        /// for '#' comment lines, lines without '=', and lines starting with '=' (empty key).
        /// </summary>
        private string[] ReadLine(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
            {
                return null;
            }
            int num = s.IndexOf('=');
            if (num <= 0)
            {
                return null;
            }
            return new string[] { s.Substring(0, num).Trim().ToLower(), s.Substring(num + 1).Trim() };
        }

        public void loadUrl()
        {
            this.ReadSaveData();
            this.httpUrl = string.Concat("http://127.0.0.1:", this.port);
            this.linkLocalUrl.Text = this.httpUrl;
            this.linkLanUrl.Text = string.Concat("http://", this.GetAddressIP(), ":", this.port);
        }

        private void OpenForm_Load(object sender, EventArgs e)
        {
        }

        private void linkLocalUrl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = this.linkLocalUrl.Text.Trim();
            this.openHttp(str);
        }

        private void linkLanUrl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string str = this.linkLanUrl.Text.Trim();
            this.openHttp(str);
        }

        public string GetAddressIP()
        {
            string empty = string.Empty;
            ManagementObjectCollection adapters;
            try
            {
                adapters = (new ManagementClass("Win32_NetworkAdapterConfiguration")).GetInstances();
            }
            catch (NotImplementedException)
            {
                // Mono has no WMI, so no adapter can be listed there.
                return empty;
            }
            foreach (ManagementObject managementObject in adapters)
            {
                string item = managementObject["ServiceName"] as string;
                // An adapter passes only when IP is enabled and its lower-cased service name
                // contains none of the listed substrings.
                if ((!(bool)managementObject["IPEnabled"] || item.ToLower().Contains("vmnetadapter") || item.ToLower().Contains("vmware") || item.ToLower().Contains("ppoe") || item.ToLower().Contains("bthpan") || item.ToLower().Contains("tapvpn") || item.ToLower().Contains("ndisip") || item.ToLower().Contains("ndisip") || item.ToLower().Contains("kmloop") ? false : !item.ToLower().Contains("npcap")))
                {
                    string[] addresses = managementObject["IPAddress"] as string[];
                    if (addresses != null)
                    {
                        foreach (string str in addresses)
                        {
                            IPAddress pAddress;
                            if (IPAddress.TryParse(str, out pAddress) && pAddress.AddressFamily == AddressFamily.InterNetwork && str != "0.0.0.0")
                            {
                                return str;
                            }
                        }
                    }
                }
            }
            return empty;
        }

        /// <summary>
        /// The form closes after either launch succeeds; any other exception propagates and leaves
        /// it open.
        /// </summary>
        public void openHttp(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception) when (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono (6.8) doesn't pass an address on to the desktop's opener, so xdg-open
                // (Debian's xdg-utils) is started with it.
                Process.Start("xdg-open", url);
            }
            Close();
        }

        /// <summary>
        /// The button opens the loopback link's text, not the LAN one.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string str = this.linkLocalUrl.Text.Trim();
            this.openHttp(str);
        }
    }
}
