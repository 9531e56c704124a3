namespace RALDALIN.Client.Model.Common
{
    /// <summary>
    /// Base of a chain. NoAndName adds No and TypeIdAndName adds TypeId, so an instance of a
    /// subtype can be used wherever an IdAndName is expected.
    /// </summary>
    public class IdAndName
    {
        /// <summary>
        /// 标识
        /// </summary>
        public string Id { set; get; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { set; get; }
    }
    /// <summary>
    /// Inherits Id and Name and adds No.
    /// </summary>
    public class NoAndName : IdAndName
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string No { set; get; }
    }
    /// <summary>
    /// Inherits Id, Name and No and adds TypeId.
    /// </summary>
    public class TypeIdAndName : NoAndName
    {
        /// <summary>
        /// 类别ID
        /// </summary>
        public string TypeId { set; get; }
    }
}
