/*
 * Passes single-line text messages between processes over a named pipe. GetPipeName builds a pipe
 * name from a title plus an MD5 of the application folder, so copies running from different
 * folders use different pipes. startNamedPipeServer blocks in a loop, taking one connection at a
 * time, reading one line and handing it to a callback on another thread. stopNamedPipeServer
 * clears the shared static flag and closes the current pipe stream. writeNamedPipeInfo is the
 * client side that sends one line.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 进程通信
    /// </summary>
    public class ProcessCommunication
    {
        public static bool isRunNamedPipeServer;
        public static NamedPipeServerStream namePipeServer;

        //获取指定的管道名称
        public static string GetPipeName(string title)
        {
            // The base directory is trimmed of a trailing backslash, stripped of "\bin" and
            // lowercased before hashing, so the same folder reached with or without a "\bin" part,
            // or in different letter case, maps to one name.
            string folderMd5 = EncryptHelper.MD5By32(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\').Replace("\\bin", "").ToLower());
            return title + "_" + folderMd5;
        }

        //启动命名管道服务器
        public static void startNamedPipeServer(string pipeName, Action<string> ac)
        {
            try
            {
                isRunNamedPipeServer = true;
                PipeSecurity ps = new PipeSecurity();
                // Only the current Windows user is granted access to the pipe.
                ps.SetAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
                // Each pass creates a new server instance and waits for one client. A new instance
                // is needed because disposing the reader also closes the stream it wraps.
                while (isRunNamedPipeServer)
                {
                    //当客户端有连接到服务器 服务器将返回一个命名的管道流，允许客户端与服务器端共享信息.
                    namePipeServer = new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Message,
                        PipeOptions.Asynchronous, 1024, 1024, ps, HandleInheritability.None);
                    namePipeServer.WaitForConnection();
                    using (StreamReader sr = new StreamReader(namePipeServer))
                    {
                        // Only the first line of each connection is read; the callback runs on a
                        // separate thread so the loop can go straight back to waiting.
                        string message = sr.ReadLine();

                        ThreadHelper.StartNew(() =>
                        {
                            ac(message);
                        });
                    }

                }

            }
            catch (Exception ex)
            {
                ILog logHelper = LogHelper.GetLogger();
                logHelper.Caption = "=管道通信错误=";
                logHelper.Content.AppendNewLine("错误信息：" + ex.Message);
                logHelper.Content.AppendNewLine("堆栈跟踪：" + ex.StackTrace);
                logHelper.WriteLog(LogType.Error);
            }
            finally
            {
                // Any exit, normal or after a logged exception, clears the flag and closes the
                // pipe, so the server does not restart itself.
                stopNamedPipeServer();
            }
        }

        //关闭命名管道服务器
        public static void stopNamedPipeServer()
        {
            isRunNamedPipeServer = false;
            if (namePipeServer != null)
            {
                if (namePipeServer.IsConnected)
                {
                    namePipeServer.Disconnect();
                }
                namePipeServer.Close();
            }
        }
        //向管道服务器写消息
        public static void writeNamedPipeInfo(string pipeName, string info)
        {
            // Connect waits up to 10000 ms, that is 10 seconds, for a server instance to become
            // available.
            int connectTimeOut = 10000;
            using (var namedPipeClientStream = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                namedPipeClientStream.Connect(connectTimeOut); //开始指定管道服务器
                using (StreamWriter sw = new StreamWriter(namedPipeClientStream))
                {
                    // AutoFlush sends the line out before the writer and client stream are
                    // disposed.
                    sw.AutoFlush = true;
                    sw.WriteLine(info);
                }
            }
        }
    }
}
