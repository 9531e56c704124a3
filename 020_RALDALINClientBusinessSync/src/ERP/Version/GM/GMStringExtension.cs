namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    /// <summary>
    /// String helpers the GM adapters call as extensions.
    /// </summary>
    public static class GMStringExtension
    {
        public static bool StringIsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
