using System;

namespace RALDALIN.Client.Model.CustomField
{
    /// <summary>
    /// 系统自定义的实体
    /// </summary>
    [Serializable]
    public class CustomFieldData
    {
        /// <summary>
        /// 本字段在界面编辑类型
        /// 1 : 文本编辑框(文本框输入)
        /// 2 : 文本下拉框(文本框输入,数据下拉约束)
        /// 3 : 基础资料编辑框(文本框输入,点击调出对话框选择,基础资料选择初始化下拉数据为BaseInfoTypeName节点的值)
        /// 该属性在界面的编辑类型通过 该值和 TypeName进行控制。
        /// </summary>
        public string EditKind { set; get; }
        /// <summary>
        /// 本字段最大输入字符长度,该属性根据 dtype 进行转换 
        /// dtype     0     1                2           3                 4           5                10
        /// 原类型：  char  numeric          date        datetime          bool        text             float
        /// dtype 					                                                       10000			
        /// 转换后字段：string                数字日期         string           bool       string(下拉约束)    数字(限定小数点位数)
        /// 1.当EditKind为1或者2时并且int%100<>0时则表示文本框 maxlenth 长度约束
        ///   为下列值时,除EditKind=3外不显示。
        ///   bit & 0x00000001 = 0 
        ///   bit & 0x00000002 = 0
        ///   bit & 0x00000004 = 0
        ///   bit & 0x00000008 = 0
        /// 2.当EditKind为1或者2时且int is null数值不空时字段表示是文本Text字段
        ///   bit & 0x00000010 = 1
        /// 3.当EditKind为3时int表示基础资料ID
        /// </summary>
        public string MaxByteLength { set; get; }
        /// <summary>
        /// 本字段在界面编辑是否只显示编号
        /// 0表示只显示编号
        /// 1表示只显示和编号
        /// 该属性在界面的编辑类型必须EditKind=3是才有效。
        /// </summary>
        public string DisplayField { set; get; }
        /// <summary>
        /// 本字段在界面的编辑类型必须EditKind=3是
        /// 弹出基础资料选择对话框
        /// 本字段在数据库是否为菜单项
        /// 该属性在界面的编辑类型必须EditKind=3是
        /// 0表示不是菜单项
        /// 1表示是菜单项
        /// </summary>
        public string DecimalScale { set; get; }
        /// <summary>
        /// 本字段的数据类型名称
        /// </summary>
        public string TypeName { set; get; }
        /// <summary>
        /// 本字段在界面的编辑类型是文本下拉框选择
        /// TypeName节点是文本下拉框对应的值
        /// </summary>
        public string BaseInfoTypeName { set; get; }
        /// <summary>
        /// 本字段是否允许删除
        /// 1表示允许
        /// 0表示不允许
        /// </summary>
        public string AllowDelete { set; get; }
        /// <summary>
        /// 本字段是否允许修改
        /// 1表示允许
        /// 0表示不允许
        /// </summary>
        public string AllowModify { set; get; }
        /// <summary>
        /// 是否允许修改使用状态
        /// 1表示允许
        /// 0表示不允许
        /// </summary>
        public string AllowModifyLabel { set; get; }
        /// <summary>
        /// 本字段是否必录项
        /// 1表示必录
        /// 0表示可以不输入
        /// </summary>
        public string Required { set; get; }
        /// <summary>
        /// 用户字段
        /// 字段名称
        /// </summary>
        public string DataField { set; get; }
        /// <summary>
        /// 本用户字段是否可以显示
        /// 1表示显示
        /// 0表示不显示
        /// </summary>
        public string IsVisible { set; get; }
        /// <summary>
        /// 本用户字段的标签颜色
        /// YELLOW/RED/BLACK
        /// </summary>
        public string LabelTextColor { set; get; }
        /// <summary>
        /// 本用户字段的标签描述
        /// </summary>
        public string Label { set; get; }
    }
}
