/*
 * Queries the processor address width through WMI and combines it with the operating system
 * version string.
 */
using System;
using System.Management;

namespace RALDALIN.Client.Infrastructure
{
    public class OSInfomation
    {
        public static string OSBit()
        {
            try
            {
                ConnectionOptions mConnOption = new ConnectionOptions();
                ManagementScope mMs = new ManagementScope(@"\\localhost", mConnOption);
                ObjectQuery mQuery = new ObjectQuery("select AddressWidth from Win32_Processor");  //32:X86,64:X64
                ManagementObjectSearcher mSearcher = new ManagementObjectSearcher(mMs, mQuery);
                string os = null;
                // With several processors the last one's AddressWidth is kept; with none, null is
                // returned. Any exception returns the fixed error text instead.
                foreach (ManagementObject m in mSearcher.Get())
                {
                    os = m["AddressWidth"].ToString();
                }
                return os;
            }
            catch
            {
                return "获取错误";
            }
        }

        public static string GetOsVersion()
        {
            string osBit = OSBit();
            string osVersion = Environment.OSVersion.ToString();
            // An OS string "S" and a width "64" give "S 64位"; when the query fails, the error text
            // takes the width's place.
            return string.Format("{0} {1}位", osVersion, osBit);
        }

    }
}
