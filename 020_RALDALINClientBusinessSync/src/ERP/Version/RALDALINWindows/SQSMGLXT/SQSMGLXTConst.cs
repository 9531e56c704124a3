/*
 * Holds DBF file paths relative to a shop's base folder, some table names, and getMainPath, which
 * reads the app setting "foxBasePath" keyed by the shop id as a string.
 */
using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SQSMGLXT
{
    public class SQSMGLXTConst
    {
        /// <summary>
        /// These two relative paths are the same ones getSql in ExtractStock writes out in full
        /// after the base path.
        /// </summary>
        public const string SPBMK = @"\SysDATA\SPBMK.DBF";
        public const string GZBMK = @"\SysDATA\GZBMK.DBF";
        public const string KHBMK = @"\SysDATA\KHBMK.DBF";
        public const string PFTHK = @"PFTHK";
        public const string PFTHK_D = @"PFTHK_MX";
        public const string SPPFK = @"SPPFK";
        public const string SPPFK_D = @"SPPFK_MX";


        public static string getMainPath(int shopId) {
            return  WebConfigHelper.GetappSettings(shopId.ToString(), "foxBasePath");
        }
    }
}
