using System;
using System.Reflection;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 反射辅助类
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// 按类型名创建实例。类型名可以带程序集名（"命名空间.类名, 程序集"），
        /// 不带时在已加载的程序集中查找。找不到类型时抛出 TypeLoadException。
        /// </summary>
        public static T CreateInstance<T>(string typeName)
        {
            Type type = GetType(typeName);
            if (type == null)
                throw new TypeLoadException(string.Format("找不到类型 {0}", typeName));

            // The type needs a public parameterless constructor. If the instance is not assignable
            // to T, an InvalidCastException is thrown.
            return (T)Activator.CreateInstance(type);
        }

        /// <summary>
        /// 获取对象的公共属性值，属性不存在时为 null
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null || string.IsNullOrEmpty(propertyName))
                return null;

            // Names match ignoring case, so "name" finds Name. Two properties that differ only in
            // case throw AmbiguousMatchException.
            PropertyInfo property = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
                return null;

            return property.GetValue(obj, null);
        }

        private static Type GetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;

            // Without an assembly name, Type.GetType searches only the calling assembly and
            // mscorlib.
            Type type = Type.GetType(typeName.Trim(), false, true);
            if (type != null)
                return type;

            // The first loaded assembly with a case-insensitive match wins.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName.Trim(), false, true);
                if (type != null)
                    return type;
            }

            return null;
        }
    }
}
