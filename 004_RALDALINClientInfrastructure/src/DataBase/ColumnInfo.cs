namespace RALDALIN.Client.Infrastructure.Struct
{
    /// <summary>
    /// 数据表列的元数据信息（由IDataBase.GetColumnInfos返回）
    /// </summary>
    public class ColumnInfo
    {
        /// <summary>
        /// 列序号
        /// </summary>
        public int ColumnID { get; set; }
        /// <summary>
        /// 列名
        /// </summary>
        public string ColumnName { get; set; }
        /// <summary>
        /// 列类型
        /// </summary>
        public string ColumnType { get; set; }
        /// <summary>
        /// 长度
        /// </summary>
        public int ColumnLength { get; set; }
        /// <summary>
        /// 精度
        /// </summary>
        public int ColumnPrecision { get; set; }
        /// <summary>
        /// 小数位数
        /// </summary>
        public int ColumnScale { get; set; }
        /// <summary>
        /// 是否允许为空
        /// </summary>
        public bool AllowNull { get; set; }
        /// <summary>
        /// 是否自增列
        /// </summary>
        public bool IsIdentity { get; set; }
        /// <summary>
        /// 是否主键
        /// </summary>
        public bool IsPK { get; set; }
        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue { get; set; }
        /// <summary>
        /// 说明
        /// </summary>
        public string Comment { get; set; }
    }
}
