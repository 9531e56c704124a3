namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    /// <summary>
    /// String helpers the GM adapters call as extensions.
    /// </summary>
    public static class GMStringExtension
    {
        /// <summary>
        /// Cuts a bill comment to the byte length the ERP column takes (OrderImportUtil's rule).
        /// </summary>
        public static string SubOrderCommentLength(this string comment, int length = 255)
        {
            return OrderImportUtil.SubOrderCommentLength(comment, length);
        }

        public static bool StringIsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
