/*
 * Names where a default value is placed: first (0) or last (1).
 */
namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 默认值位置
    /// </summary>
    public enum AttributeValuePosition
    {
        First = 0,
        Last = 1
    }
}
