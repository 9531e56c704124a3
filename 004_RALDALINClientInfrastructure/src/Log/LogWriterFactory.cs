/*
 * Maps a writer name from configuration to a log writer, creating a new writer object on every
 * call. The name is lower-cased and trimmed, so " DBWriter " selects DBWriter. For the three
 * built-in names writerType is ignored; any other name creates the type named by writerType
 * through ReflectionHelper.
 */
namespace RALDALIN.Client.Infrastructure.Log
{
    /// <summary>
    /// 日志写入器工厂类
    /// </summary>
    public sealed class LogWriterFactory
    {
        /// <summary>
        /// 创建日志写入类
        /// </summary>
        /// <param name="writerName"></param>
        /// <param name="writerType"></param>
        /// <returns></returns>
        public static ILogWriter CreateWriter(string writerName, string writerType)
        {
            switch (writerName.ToLower().Trim())
            {
                case "dbwriter":
                    return new DBWriter();
                case "textwriter":
                    return new TextWriter();
                case "emailwriter":
                    return new EmailWriter();
                default:
                    return ReflectionHelper.CreateInstance<ILogWriter>(writerType);
                
            }
        }
    }
}
