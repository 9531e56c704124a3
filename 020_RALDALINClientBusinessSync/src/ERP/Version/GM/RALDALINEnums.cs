namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    /// <summary>
    /// Codes the GM bill imports report.
    /// </summary>
    public static class RALDALINEnums
    {
        /// <summary>
        /// Result code of one bill import; anything else (0 by default) is a failure.
        /// </summary>
        public enum ResultCode
        {
            Ok = 1,
            Exists = 2
        }

        /// <summary>
        /// Status of an import record: 1 imported, 2 refused, 3 failed on an exception (the log
        /// DALs' status values).
        /// </summary>
        public enum OrderImportStatus
        {
            Success = 1,
            Failure = 2,
            LocalError = 3
        }

        /// <summary>
        /// usedtype of a bill line; 1 is an ordinary (single) product line.
        /// </summary>
        public enum ProductType
        {
            SINGLE = 1
        }
    }
}
