using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 标记不参与Dapper写入的属性（仅供数据从sql转换时使用）
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DapperIgnoreAttribute : Attribute
    {
    }
}
