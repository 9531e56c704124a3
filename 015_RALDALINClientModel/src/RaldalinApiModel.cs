/*
 * Defines the generic API reply envelope with a status code, a typed result and a message, plus a
 * pair that links a WMS bill number to its ERP bill number.
 */
namespace RALDALIN.Client.Model
{
    public class ApiResult<T>
    {
        public int Code { get; set; }
        public T result { get; set; }
        public string message { get; set; }
    }

    public class WMSResult
    {
        /// <summary>
        /// WMS单号
        /// </summary>
        public string WMSBillNo { get; set; }
        /// <summary>
        /// ERP单号
        /// </summary>
        public string ERPBillNo { get; set; }
    }
}
