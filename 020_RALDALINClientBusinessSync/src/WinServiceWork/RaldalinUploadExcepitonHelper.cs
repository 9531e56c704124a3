/*
 * Uploads database errors that were queued by the exception collector to the remote service, using
 * a single background loop. Each dequeued error is matched to its registered shop info, reduced to
 * a call chain, masked and classified. Connection-check timeouts and unavailability are dropped.
 * Everything else is sent through RaldalinServiceAPI, and any failure while sending is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.SDK;
using System.Text.RegularExpressions;

namespace RALDALIN.Client.Business.Sync.WinServiceWork
{
    public class RaldalinUploadExcepitonHelper
    {
        private static bool _isStart = false;
        private static object _locker = new object();

        public static void StartUploadExcepiton()
        {
            lock (_locker)
            {
                if (_isStart)
                {
                    return;
                }
                // The flag is set under the lock, so concurrent callers start only one endless
                // loop.
                _isStart = true;

                Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        // The loop pauses only when nothing was uploaded, so a backlog drains
                        // without delay.
                        if (!ExcuseUpload())
                        {
                            Thread.Sleep(1000);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 上传异常
        /// </summary>
        public static bool ExcuseUpload()
        {
            DbExcepitonParam param;
            DataBaseExceptionCollector.exceptionQueue.TryDequeue(out param);

            if (param == null)
            {
                // An empty queue returns false, so the loop sleeps for one second.
                return false;
            }

            ExcepitonShopInfo shopInfo = DataBaseExceptionCollector.GetExcepitonShopInfo(param);
            if (shopInfo == null)
            {
                // An error whose shop info was never registered has already been dequeued, so it
                // is discarded here.
                return false;
            }
            GennerUploadParam(shopInfo, param);
            return true;
        }

        private static void GennerUploadParam(ExcepitonShopInfo shopInfo, DbExcepitonParam raldalinExtractError)
        {
            try
            {
                string method, keyInfo;
                method = GetTraceMethod(raldalinExtractError.error, out keyInfo);

                string errorMsg = dealErrorNsg(raldalinExtractError.error.Message);

                if (!string.IsNullOrEmpty(raldalinExtractError.error.InnerException?.Message))
                {
                    // A non-empty inner exception message replaces the masked outer message.
                    errorMsg = raldalinExtractError.error.InnerException?.Message;
                }

                EnumRALDALINErrorCode exceptionCode = GetExceptionCode(errorMsg);

                // The match needs "->" after checkconnection, so it only applies when
                // CheckConnection is not the last frame in the chain.
                if (!string.IsNullOrEmpty(method) && method.ToLower().Contains("checkconnection->"))
                {
                    if (exceptionCode == EnumRALDALINErrorCode.数据库读取超时 || exceptionCode == EnumRALDALINErrorCode.数据库不可用)
                        return;
                }

                var raldaLinExtractErrorLogParam = new RALDALINExtractErrorLogParam
                {
                    method = method,
                    erpVersionCode = shopInfo.version,
                    exceptionCodeType = exceptionCode,
                    exceptionKeyInfo = keyInfo ?? "",
                    exceptionMsg = errorMsg,
                    shopId = shopInfo.ShopId
                };

                RaldalinServiceAPI raldalinServiceAPI = new RaldalinServiceAPI(shopInfo.secret, shopInfo.token, shopInfo.ShopId);

                var result = raldalinServiceAPI.addExtractErrorLog(shopInfo.appId, raldaLinExtractErrorLogParam);
            }
            catch (Exception e)
            {
            }
        }

        private static string dealErrorNsg(string msg)
        {
            // This masks quoted names. For example, `用户 'sa' 登录失败` becomes `用户 "****" 登录失败`, and
            // text after 数据库 in double quotes becomes "****".
            return Regex.Replace(Regex.Replace(msg, "数据库\\s?\"(.*)\"", "数据库 \"****\"", RegexOptions.IgnoreCase),
                 "用户\\s?'(.*)'", "用户 \"****\"", RegexOptions.IgnoreCase);
        }

        private static EnumRALDALINErrorCode GetExceptionCode(string errorMsg)
        {
            // The first match wins, so login-failure text takes priority over every later pattern.
            if (errorMsg.Contains("登录失败"))
                return EnumRALDALINErrorCode.数据库登录失败;

            if (errorMsg.Contains("已成功与服务器建立连接，但是在登录前的握手期间发生错误")
                || errorMsg.Contains("指定的网络名不再可用")
                || errorMsg.Contains("远程主机强迫关闭了一个现有的连接")
                || errorMsg.Contains("信号灯超时时间已到")
                || errorMsg.Contains("找不到网络路径")
                || errorMsg.Contains("远程计算机拒绝网络连接")
                )
                return EnumRALDALINErrorCode.数据库不可用;

            if (errorMsg.Contains("连接超时时间已到")
                || errorMsg.Contains("等待的操作过时"))
                return EnumRALDALINErrorCode.数据库读取超时;

            if (errorMsg.Contains("Error reading data from the connection"))
            {
                return EnumRALDALINErrorCode.数据库不可用;
            }

            if (errorMsg.Contains("complete network request to host"))
            {
                return EnumRALDALINErrorCode.数据库不可用;
            }

            if (errorMsg.Contains("Your user name and password are not defined"))
            {
                return EnumRALDALINErrorCode.数据库不可用;
            }

            if (errorMsg.Contains("ORA-12537"))
            {
                return EnumRALDALINErrorCode.数据库不可用;
            }

            // Any message matching none of the patterns is classed as an extraction code error.
            return EnumRALDALINErrorCode.抽数代码错误;
        }


        private static string GetTraceMethod(Exception error, out string keyInfo)
        {
            StackTrace trace = new StackTrace(error, false);

            keyInfo = "";
            List<string> methodNames = new List<string>();

            // Frame 0 is where the exception was thrown. Walking from the highest index gives an
            // outer-to-inner chain such as "TimeCallBack->Extract->Query", and each method name is
            // kept only at its first appearance.
            for (int i = trace.FrameCount - 1; i >= 0; i--)
            {
                var frame = trace.GetFrame(i);
                var method = frame.GetMethod();
                if (method != null)
                {
                    if (!methodNames.Contains(method.Name))
                    {
                        methodNames.Add(frame.GetMethod().Name);
                    }
                }
            }

            return string.Join("->", methodNames);
        }
    }
}
