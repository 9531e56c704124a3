/*
 * Writes Error-type log entries whose caption joins a shop id and a title as
 * "shopId:{id}---{title}". One overload takes a content string; the other takes an exception and
 * walks its inner-exception chain.
 */
using System;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// LogHelper工厂
    /// </summary>
    public class LogHelperFactory
    {
        /// <summary>
        /// 保存日志（简化版，只包括备注和内容，不支持多级Exception）
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        public static void WriteLog(int shopId, string title, string content)
        {
            // Blank or whitespace-only content writes nothing.
            if (string.IsNullOrWhiteSpace(content))
            {
                return;
            }

            ILog logHelper = LogHelper.GetLogger();
            logHelper.Caption = $"shopId:{shopId}---{title}";
            logHelper.Content.AppendNewLine("错误内容：" + content);
            logHelper.WriteLog(LogType.Error);
        }

        /// <summary>
        /// 保存日志（支持多级Exception）
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="title"></param>
        /// <param name="ex"></param>
        /// <param name="content"></param>
        public static void WriteLog(int shopId, string title, Exception ex, string content = null)
        {
            // A null exception writes nothing; this also ends the recursion on InnerException
            // below.
            if (ex == null)
            {
                return;
            }

            ILog logHelper = LogHelper.GetLogger();
            logHelper.Caption = $"shopId:{shopId}---{title}";
            logHelper.Content.AppendNewLine("错误信息：" + ex.Message);
            logHelper.Content.AppendNewLine("堆栈跟踪：" + ex.StackTrace);

            if (!string.IsNullOrWhiteSpace(content))
            {
                logHelper.Content.AppendNewLine("错误内容：" + content);
            }

            logHelper.WriteLog(LogType.Error);

            // Only the top entry includes content. Each inner exception is logged by a recursive
            // call without content, with "---内部错误" appended to the title once per level, so a
            // chain of three exceptions gives three entries whose titles each grow by one more
            // suffix.
            WriteLog(shopId, title + "---内部错误", ex.InnerException);
        }
    }
}
