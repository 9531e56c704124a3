namespace RALDALIN.SDK.JalveVan
{
    /// <summary>
    /// post数据类型
    /// </summary>
    public enum PostDataFormatEnum
    {
        /// <summary>
        /// Posts the data as URL-encoded form fields.
        /// </summary>
        FormUrlEncoded,
        /// <summary>
        /// Posts the data as a JSON body.
        /// </summary>
        Json,

        /// <summary>
        /// 参考：https://c.runoob.com/front-end/854/
        /// </summary>
        Mutil,
    }
}
