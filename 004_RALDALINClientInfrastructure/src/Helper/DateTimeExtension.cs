namespace RALDALIN.Client.Infrastructure.Helper
{
    /// <summary>
    /// 日期时间的格式字符串（抽取表的 AddTime 等按此格式写入）
    /// </summary>
    public static class DateTimeExtension
    {
        public const string DateTimeFormatString = "yyyy-MM-dd HH:mm:ss";
    }
}
