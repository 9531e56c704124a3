/*
 * Carries out the system commands that msRecive forwards for message types starting with "sys.".
 * The lowercased type selects the action: launch the external update tool, delete a shop's folder
 * under App_Data\User, or stop sync for a shop in its database. "sys.stop" and "sys.restart" are
 * accepted without action, and any other type is logged.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Message;
using RALDALIN.Socket.Message;
using System;
using System.Diagnostics;
using System.IO;

namespace RALDALIN.Client.Receiver.Sys
{
    /// <summary>
    /// 系统消息处理
    /// </summary>
    public class SysHandler
    {

        public void OnMessageHandler(RALDALIN.Socket.Message.Message msg, object sender)
        {
            // When the call comes from msRecive, tp is non-empty, because msRecive checks it
            // before forwarding.
            switch (msg.tp.ToLower())
            {
                case "sys.update":
                    AutoUpdate();
                    break;
                case "sys.removeshop":
                    RemoveShop(msg);
                    break;
                case "sys.stopsync":
                    stopSync(msg);
                    break;
                case "sys.stop":
                    break;
                case "sys.restart":
                    break;
                default:
                    writeLog("接收消息:" + msg.tp + " " + msg.ctx);
                    break;
            }
        }

        // 停止同步
        public void stopSync(RALDALIN.Socket.Message.Message msg)
        {
            // The shop id comes from msg.t converted to an int, with 0 as the fallback; nothing
            // happens unless that shop's database passes a connection check.
            var shopId = ObjectExtensions.ToInt32IfNull(msg.t, 0);
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            if (!db.CheckConnection()) return;
            new RaldalinDal().StopSync(db, shopId);
            return;
        }

        /// <summary>
        /// 删除无用店铺
        /// </summary>
        /// <param name="msg"></param>
        public void RemoveShop(RALDALIN.Socket.Message.Message msg)
        {
            string shopcode = msg.t;
            // userDirect is App_Data\User under the folder reached by going up from the service's
            // base directory, and msg.t names the shop's folder inside it.
            string userDirect = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "User");
            string appDataDirect = userDirect + "/" + shopcode;
            string fullBase = Path.GetFullPath(userDirect).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullDir = Path.GetFullPath(appDataDirect).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Only a folder strictly inside User passes. With base C:\app\App_Data\User\, code
            // "42" resolves to ...\User\42 and continues. An empty code resolves to User itself
            // and "..\x" resolves outside it, so both return.
            if (fullDir.Length <= fullBase.Length || !fullDir.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // The folder is deleted recursively only when it holds a Web.config; a folder without
            // one is left in place.
            if (File.Exists(appDataDirect + "/" + "Web.config"))
            {
                DirectoryInfo di = new DirectoryInfo(appDataDirect);
                di.Delete(true);
            }
        }

        public void AutoUpdate()
        {
            //检查更新
            string targetDir = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.Parent.FullName, "UpdateTool", "RALDALIN.AutoUpdate.exe");
            writeLog(targetDir);
            // The updater sits in UpdateTool, one level above the folder RemoveShop uses. It is
            // started with the argument "auto" and is not waited for.
            Process pro = new Process();
            string args = "auto";
            ProcessStartInfo psi = new ProcessStartInfo(targetDir, args);
            pro.StartInfo = psi;
            writeLog("启动更新程序");
            pro.Start();
        }

        // 写日志
        private void writeLog(string info)
        {
            var log = LogHelper.GetLogger();
            log.Caption = "推送服务";
            log.Content.AppendNewLine(info);
            log.WriteLog(LogType.Default);
        }
    }
}
