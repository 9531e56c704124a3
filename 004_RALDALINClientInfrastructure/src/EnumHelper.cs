/*
 * Reflection helpers for enums. They parse names into members, turn members or raw values into
 * names, underlying values or DescriptionAttribute text, and build a name-to-description map. T is
 * expected to be an enum type: GetUnderlyingType throws for any other type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace RALDALIN.Client.Infrastructure
{
   public class EnumHelper
    {
       public static T GetInstance<T>(string member)
       {
           if (!ValidationHelper.IsNullOrEmpty(member))
           {
               // Parsing ignores case, and a name that is not a member throws.
               return (T)Enum.Parse(typeof(T), member, true);
           }
           else
           {
               return default(T);
           }
       }

       public static T GetInstance<T>(object member)
       {
           // Any value is first turned into a string, so both names and numeric text can be
           // parsed.
           return GetInstance<T>(ConvertHelper.ToString(member));
       }

       /// <summary>
       /// 返回指定类型泛型枚举的值成员的名称
       /// </summary>
       /// <typeparam name="T"></typeparam>
       /// <param name="member"></param>
       /// <returns></returns>
       public static string GetMemberName<T>(object member)
       {
           if (ValidationHelper.IsNullOrEmpty(member))
           {
               return string.Empty;
           }
           // A string is returned unchanged without checking that it names a member.
           if (member.GetType().Equals(typeof(string)))
           {
               return member.ToString();
           }
           Type type = GetUnderlyingType(typeof(T));
           // A raw value is converted to the enum's underlying type before lookup; with a member A
           // = 1, passing 1 gives "A", and an undefined value gives null.
           member = ConvertHelper.ConvertTo(member, type);
           return Enum.GetName(typeof(T), member);
       }

       public static K GetMemberValue<T, K>(object member)
       {
           if (ValidationHelper.IsNullOrEmpty(member))
           {
               return default(K);
           }
           // A boxed int or char is cast straight to K, so K must be exactly that type.
           if (member.GetType().Equals(typeof(int)) || member.GetType().Equals(typeof(char)))
           {
               return (K)member;
           }
           object obj = member;
           if (member.GetType().Equals(typeof(string)))
           {
               // A string is parsed into the enum member before conversion.
               obj = GetInstance<T>(member);
           }
           if (ValidationHelper.IsNullOrEmpty(obj))
           {
               return default(K);
           }
           Type type = GetUnderlyingType(typeof(T));
           // The member is converted to its underlying integral value, then to K.
           return ConvertHelper.ConvertToValue<K>(ConvertHelper.ConvertTo(obj, type));
       }

       public static Type GetUnderlyingType(Type enumType)
       {
           return Enum.GetUnderlyingType(enumType);
       }

       /// <summary>
       /// 返回指定类型泛型枚举的值成员的描述信息
       /// </summary>
       /// <typeparam name="T"></typeparam>
       /// <param name="member"></param>
       /// <returns></returns>
       public static string GetMemberDescription<T>(object member)
       {
           if (ValidationHelper.IsNullOrEmpty(member))
           {
               return string.Empty;
           }

           //获取描述信息 
           Type type = typeof(T);
           //是否枚举类型 
           if (!type.IsEnum)
           {
               return string.Empty;
           }
           //获得成员名称 
           string name = GetMemberName<T>(member);
           //是否存在这个成员 
           if (ValidationHelper.IsNullOrEmpty(name))
           {
               return string.Empty;
           }
           FieldInfo field = type.GetField(name);
           //是否存在这个字段 
           if (ValidationHelper.IsNullOrEmpty(field))
           {
               return string.Empty;
           }
           // Inherited attributes are included, and only the first DescriptionAttribute is used.
           object customAttribute = field.GetCustomAttributes(typeof(DescriptionAttribute), true).FirstOrDefault();
           if (ValidationHelper.IsNullOrEmpty(customAttribute))
           {
               return string.Empty;
           }
           return ((DescriptionAttribute)customAttribute).Description;
       }

       /// <summary>
       /// 返回枚举值成员的描述信息（枚举类型取自值本身）
       /// </summary>
       public static string GetMemberDescription(Enum member)
       {
           if (member == null)
           {
               return string.Empty;
           }
           // Finds the generic overload by reflection and calls it with the value's runtime enum
           // type as T.
           MethodInfo method = typeof(EnumHelper).GetMethods()
               .First(m => m.Name == "GetMemberDescription" && m.IsGenericMethodDefinition);
           return (string)method.MakeGenericMethod(member.GetType()).Invoke(null, new object[] { member });
       }

       public static Dictionary<string, string> GetNamesAndDes<T>()
       {
           Dictionary<string, string> dic = new Dictionary<string, string>();
           string[] names = Enum.GetNames(typeof(T));

           for (int i = 0; i < names.Length; i++)
           {
               // Each name goes in as a string, which GetMemberName passes through, so the map is
               // name to description, with empty text where a member has none.
               dic.Add(names[i], GetMemberDescription<T>(names[i]).ToString());
           }
           return dic;
       }
    }
}
