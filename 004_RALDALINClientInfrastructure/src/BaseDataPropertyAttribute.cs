/*
 * Property-level attributes that record a property name; the derived attribute takes an enum
 * member and stores that member's name, so a property can be tagged with a fixed set of names.
 */
namespace RALDALIN.Client.Infrastructure
{
    using System;


    /// <summary>
    /// 业务数据属性标注
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class BaseDataPropertyAttribute : Attribute
    {
        /// <summary>
        /// 属性名称
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        ///构造函数
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        public BaseDataPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }
    }

    /// <summary>
    /// 菜单链接属性标注
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class MenuLinkPropertyAttribute : BaseDataPropertyAttribute
    {
        /// <summary>
        /// EnumHelper.GetMemberName turns the MenuLinkProperty member into its declared name, which
        /// becomes PropertyName.
        /// </summary>
        public MenuLinkPropertyAttribute(MenuLinkProperty property)
            : base(RALDALIN.Client.Infrastructure.EnumHelper.GetMemberName<MenuLinkProperty>(property))
        { }
    }
}
