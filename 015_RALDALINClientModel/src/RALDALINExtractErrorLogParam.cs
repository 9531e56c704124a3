/*
 * Collects the fields of an error report for a shop: the failing method, an error code turned into
 * its description text, the message, the ERP version and key info as JSON.
 */
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Model
{
    public class RALDALINExtractErrorLogParam
    {
        /// <summary>
        /// 店铺ID
        /// </summary>
        public int shopId { get; set; }

        /// <summary>
        /// 错误码
        /// </summary>
        private EnumRALDALINErrorCode _exceptionCodeType;

        /// <summary>
        /// Write-only: the code is stored here and read back only as text through exceptionCode.
        /// </summary>
        public EnumRALDALINErrorCode exceptionCodeType
        {
            set
            {
                this._exceptionCodeType = value;
            }
        }

        /// <summary>
        /// 异常方法名称
        /// </summary>
        public string method { get; set; }

        /// <summary>
        /// 错误描述
        /// </summary>
        public string exceptionCode
        {
            get
            {
                // Converted on each read; if no code was ever set, this describes the enum's zero
                // value.
                return _exceptionCodeType.ToDescription();
            }
        }

        /// <summary>
        /// 异常信息
        /// </summary>
        public string exceptionMsg { get; set; }= "";

        /// <summary>
        /// erp版本
        /// </summary>
        public string erpVersionCode { get; set; } = "";

        /// <summary>
        /// 异常关键信息(json)
        /// </summary>
        public string exceptionKeyInfo { get; set; } = "";
    } 
}
