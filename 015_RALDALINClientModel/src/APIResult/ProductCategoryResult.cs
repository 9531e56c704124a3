using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// Success and Code are strings, so compare against the text values rather than bool or number.
    /// </summary>
    public class ProductCategoryResultBase
    {
        /// <summary>
        /// Soap格式
        /// </summary>
        public string Format { get; set; }
        /// <summary>
        /// 请求成功（True 成功 False 失败）
        /// </summary>
        public string Success { get; set; }
        /// <summary>
        /// 错误码（0000表示正常，其他负数错误）
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 信息说明
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// Generic envelope; Content takes whatever shape T describes for the call made.
    /// </summary>
    public class ProductCategoryResult<T> : ProductCategoryResultBase
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        public T Content { get; set; }
    }

    /// <summary>
    /// 商品类型
    /// </summary>
    public class ProductCategoryDetail
    {
        /// <summary>
        /// 商品类型ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 父类型ID
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string CateName { get; set; }

        /// <summary>
        /// Children nests the same type, so the category tree can be walked recursively; it may be
        /// null on leaves.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// 父级链
        /// </summary>
        public string ParentChain { get; set; }
        /// <summary>
        /// 类型ID
        /// </summary>
        public string TypeId { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public string Spell { get; set; }

        /// <summary>
        /// 是否有子节点
        /// </summary>
        public string isChild { get; set; }

        /// <summary>
        /// 子节点
        /// </summary>
        public List<ProductCategoryDetail> Children { get; set; }
    }
}
