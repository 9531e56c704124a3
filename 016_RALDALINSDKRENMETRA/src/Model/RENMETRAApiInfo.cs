/*
 * Holds the settings for one API account: identifiers, signing key, server address, extra
 * parameter, expiry and structure type. Only GraspCloudMobile and GraspCloudServerID have logic.
 * Their getters replace a null or empty value with a default that depends on structureType, so
 * structureType should be set before either of them is first read.
 */
using RALDALIN.SDK.RENMETRA.Enum;

namespace RALDALIN.SDK.RENMETRA.Model
{
    public class RENMETRAApiInfo
    {
        private string _GraspCloudMobile = null;
        private string _GraspCloudServerID = null;

        /// <summary>
        /// E6LDPUAPI传送内容的UserId
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// E6LDPUAPI传送内容的DBName
        /// </summary>
        public string DBName { get; set; }

        /// <summary>
        /// API访问用的SignKey
        /// </summary>
        public string SignKey { get; set; }

        /// <summary>
        /// API访问地址
        /// </summary>
        public string ApiServerAddress { get; set; }

        /// <summary>
        /// 附加参数
        /// </summary>
        public string ApiParam { get; set; }

        /// <summary>
        /// E6LDPUAPI传送内容的GraspCloudMobile
        /// </summary>
        public string GraspCloudMobile
        {
            get
            {
                // With the CS structure type a missing value reads as an empty string, and with
                // any other type it reads as "0". The default is written back into the backing
                // field, so it stays after the first read: reading as non-CS stores "0", and a
                // later switch to CS still returns "0".
                if (structureType == RENMETRAStructureType.CS)
                {
                    _GraspCloudMobile = string.IsNullOrEmpty(_GraspCloudMobile) ? "" : _GraspCloudMobile;
                }
                else
                {
                    _GraspCloudMobile = string.IsNullOrEmpty(_GraspCloudMobile) ? "0" : _GraspCloudMobile;
                }
                return _GraspCloudMobile;
            }
            set
            {
                _GraspCloudMobile = value;
            }
        }

        /// <summary>
        /// E6LDPUAPI传送内容的GraspCloudServerID
        /// </summary>
        public string GraspCloudServerID
        {
            get
            {
                // This follows the same rule as GraspCloudMobile: an empty string for CS, "0"
                // otherwise, and the result is stored back on the first read.
                if (structureType == RENMETRAStructureType.CS)
                { 
                    _GraspCloudServerID = string.IsNullOrEmpty(_GraspCloudServerID) ? "" : _GraspCloudServerID;
                }
                else { 
                    _GraspCloudServerID = string.IsNullOrEmpty(_GraspCloudServerID) ? "0" : _GraspCloudServerID;
                }
                return _GraspCloudServerID;
            }
            set
            {
                _GraspCloudServerID = value;
            }
        }

        /// <summary>
        /// 连接数据库的对象类别
        /// </summary>
        public RENMETRAStructureType structureType { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public string ExpirationTime { get; set; }

    }
}
