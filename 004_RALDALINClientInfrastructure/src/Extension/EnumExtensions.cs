using System;

namespace RALDALIN.Client.Infrastructure.Extension
{
    /// <summary>
    /// EnumHelper 的扩展方法写法
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// 枚举成员的描述（DescriptionAttribute），没有时为空字符串
        /// </summary>
        public static string GetMemberDescription(this Enum value)
        {
            // This forwards to EnumHelper unchanged.
            return EnumHelper.GetMemberDescription(value);
        }

        /// <summary>
        /// 枚举T中成员（值或名称）的名称
        /// </summary>
        public static string GetMemberName<T>(this object member)
        {
            // This extends object, so it shows on every value. T names the enum searched.
            return EnumHelper.GetMemberName<T>(member);
        }

        /// <summary>
        /// 枚举T中成员（名称或值）的值
        /// </summary>
        public static K GetMemberValue<T, K>(this object member)
        {
            return EnumHelper.GetMemberValue<T, K>(member);
        }
    }
}
