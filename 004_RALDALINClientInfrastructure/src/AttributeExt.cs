/*
 * Looks up a public property by exact, case-sensitive name on the runtime type of t and returns
 * the text of its first DescriptionAttribute.
 */
namespace RALDALIN.Client.Infrastructure
{
    using System.Linq;
    using System.Reflection;
    using System.ComponentModel;

    public static class AttributeExt
    {
        public static string GetDescription<T>(T t, string attributeName)
        {
            var type = t.GetType();

            // The result is null when no property has that name or the property has no
            // DescriptionAttribute; a null t throws at GetType.
            return type.GetProperties()
                .Where(item => item.Name == attributeName)
                .Select(item => (DescriptionAttribute[])item.GetCustomAttributes(typeof(DescriptionAttribute), false))
                .Select(v => v.Length > 0 ? v[0].Description : null).FirstOrDefault();
        }
    }
}
