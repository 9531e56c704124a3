namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// Extension form of OrderImportUtil.SubOrderCommentLength, for callers that write comment.SubOrderCommentLength(n).
    /// </summary>
    public static class OrderCommentExtension
    {
        public static string SubOrderCommentLength(this string comment, int length = 255)
        {
            return OrderImportUtil.SubOrderCommentLength(comment, length);
        }
    }
}
