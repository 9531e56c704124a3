namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Enums that callers name through the class (Enums.X.Member).
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Outcome written to an order or returned-order import log. 1 is success (the logs treat every
        /// other status as a failure); 2 and 3 are the failure and exception states of the order log,
        /// 2 and 7 the "no config" and "other" states of the returned-order log.
        /// </summary>
        public enum OrederImportLogState
        {
            success = 1,
            all = 2,
            erpExist = 3,
            mainError = 4,
            detailError = 5,
            middleTableError = 6,
            exception = 7,
        }
    }
}
