using BSE3 = RALDALIN.Client.Business.Sync.ERP.Version.BSE3;
using CALDERIX = RALDALIN.Client.Business.Sync.ERP.Version.CALDERIX;
using D9 = RALDALIN.Client.Business.Sync.ERP.Version.D9;
using EVSALOR = RALDALIN.Client.Business.Sync.ERP.Version.EVSALOR;
using HYSW = RALDALIN.Client.Business.Sync.ERP.Version.HYSW;
using JALLAREX = RALDALIN.Client.Business.Sync.ERP.Version.JALLAREX;
using JIEZUO = RALDALIN.Client.Business.Sync.ERP.Version.JIEZUO;
using JJSMB = RALDALIN.Client.Business.Sync.ERP.Version.JJSMB;
using JRSPRJ = RALDALIN.Client.Business.Sync.ERP.Version.JRSPRJ;
using JinYe = RALDALIN.Client.Business.Sync.ERP.Version.JinYe;
using KingdeeK3 = RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3;
using KingdeeKIS = RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS;
using KmJxc = RALDALIN.Client.Business.Sync.ERP.Version.KmJxc;
using MY = RALDALIN.Client.Business.Sync.ERP.Version.MY;
using Macola = RALDALIN.Client.Business.Sync.ERP.Version.Macola;
using QSZG = RALDALIN.Client.Business.Sync.ERP.Version.QSZG;
using SINBA = RALDALIN.Client.Business.Sync.ERP.Version.SINBA;
using SOLMEVIO = RALDALIN.Client.Business.Sync.ERP.Version.SOLMEVIO;
using SP = RALDALIN.Client.Business.Sync.ERP.Version.SP;
using SSS4 = RALDALIN.Client.Business.Sync.ERP.Version.SSS4;
using SUDA = RALDALIN.Client.Business.Sync.ERP.Version.SUDA;
using SYREREX = RALDALIN.Client.Business.Sync.ERP.Version.SYREREX;
using TIGER = RALDALIN.Client.Business.Sync.ERP.Version.TIGER;
using WBDRP = RALDALIN.Client.Business.Sync.ERP.Version.WBDRP;
using YSRJ = RALDALIN.Client.Business.Sync.ERP.Version.YSRJ;
using YY = RALDALIN.Client.Business.Sync.ERP.Version.YY;
using YYU8 = RALDALIN.Client.Business.Sync.ERP.Version.YYU8;
using YouJia = RALDALIN.Client.Business.Sync.ERP.Version.YouJia;
using ZYRJ = RALDALIN.Client.Business.Sync.ERP.Version.ZYRJ;
using ZZRJ = RALDALIN.Client.Business.Sync.ERP.Version.ZZRJ;
using JWPOS = RALDALIN.Client.Business.Sync.ERP.Version.JWPOS;
using KingdeeWisdom = RALDALIN.Client.Business.Sync.ERP.Version.KingdeeWisdom;
using SiXun = RALDALIN.Client.Business.Sync.ERP.Version.SiXun;
using YiFei = RALDALIN.Client.Business.Sync.ERP.Version.YiFei;
using System;
using System.IO;
using System.Reflection;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using Xunit;
using V58 = RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58;
using A8 = RALDALIN.Client.Business.Sync.ERP.Version.A8;
using V1 = RALDALIN.Client.Business.Sync.ERP.Version.V1;
using V3 = RALDALIN.Client.Business.Sync.ERP.Version.V3;
using CM = RALDALIN.Client.Business.Sync.ERP.Version.CM;
using GM = RALDALIN.Client.Business.Sync.ERP.Version.GM;

namespace RALDALIN.Tests.Sync.Factory
{
    /// <summary>
    /// A shop's "Version" setting (App_Data/User/&lt;shop&gt;/Web.config, read through WebConfigHelper)
    /// names the ERP version; SyncFactory builds the handler's class name from it, after the
    /// version mapper files (App_Data/Mapper/&lt;family&gt;/&lt;ClassName&gt;.xml) have had their say.
    /// </summary>
    public class SyncFactoryTests
    {
        /// <summary>
        /// Writes a Web.config that holds only the Version key, at the path SyncFactory reads for
        /// that shop. An earlier file for the same shop is overwritten.
        /// </summary>
        private static void WriteShopVersion(int shopId, string version)
        {
            var path = WebConfigHelper.GetWebConfigPath(shopId.ToString());
            // The shop's folder may not exist yet. CreateDirectory does nothing when it already
            // does.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The version goes into the attribute unescaped, so it must not contain a quote, "<"
            // or "&".
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n"
                + "    <add key=\"Version\" value=\"" + version + "\" />\n  </appSettings>\n</configuration>\n");
        }

        /// <summary>
        /// One row a version folder: the shop's Version, the SyncFactory getter a job calls, and the
        /// folder's class that the getter must hand back as the interface it returns.
        /// </summary>
        private static int nextShopId = 9100;

        /// <summary>
        /// Each row is the shop's Version as "&lt;family&gt;.&lt;folder&gt;", the SyncFactory
        /// getter a job calls, and the class in that folder. nameof keeps the getter names
        /// compile-checked, but only the single-string overload is ever called. The FZDRP mapper
        /// file written by the mapper test stays on disk and names only FZDRP.V59, which no row
        /// here uses.
        /// </summary>
        [Theory]
        [InlineData("FZDRP.V58", nameof(SyncFactory.GetRaldalinWmsBillCode), typeof(V58.WmsBillCode))]
        [InlineData("FZDRP.V58", nameof(SyncFactory.GetMember2), typeof(V58.Member2))]
        [InlineData("A8.V100", nameof(SyncFactory.GetReport), typeof(A8.V100.Report))]
        [InlineData("A8.V1006", nameof(SyncFactory.GetWMS), typeof(A8.V1006.WMS))]
        [InlineData("A8.V36", nameof(SyncFactory.GetExtractStock), typeof(A8.V36.ExtractStock))]
        [InlineData("A8.V97", nameof(SyncFactory.GetOrder), typeof(A8.V97.Order))]
        [InlineData("A8.V98", nameof(SyncFactory.GetOrder), typeof(A8.V98.Order))]
        [InlineData("A8.V984", nameof(SyncFactory.GetWMS), typeof(A8.V984.WMS))]
        [InlineData("A8.V985", nameof(SyncFactory.GetABill), typeof(A8.V985.ABill))]
        [InlineData("A8.V986", nameof(SyncFactory.GetConfig), typeof(A8.V986.Config))]
        [InlineData("A8.V988", nameof(SyncFactory.GetConfig), typeof(A8.V988.Config))]
        [InlineData("A8.V989", nameof(SyncFactory.GetConfig), typeof(A8.V989.Config))]
        [InlineData("A8.V99", nameof(SyncFactory.GetWMS), typeof(A8.V99.WMS))]
        [InlineData("A8.V991", nameof(SyncFactory.GetMember), typeof(A8.V991.Member))]
        [InlineData("A8.V992", nameof(SyncFactory.GetReport), typeof(A8.V992.Report))]
        [InlineData("A8.V993", nameof(SyncFactory.GetUpOutOrder), typeof(A8.V993.UpOutOrder))]
        [InlineData("A8.V994", nameof(SyncFactory.GetABill), typeof(A8.V994.ABill))]
        [InlineData("A8.V995", nameof(SyncFactory.GetCustomer), typeof(A8.V995.Customer))]
        [InlineData("V1.V110", nameof(SyncFactory.GetOrder), typeof(V1.V110.Order))]
        [InlineData("V1.V1988", nameof(SyncFactory.GetABill), typeof(V1.V1988.ABill))]
        [InlineData("V1.V199", nameof(SyncFactory.GetWLZ), typeof(V1.V199.WLZ))]
        [InlineData("V1.V1991", nameof(SyncFactory.GetCustomer), typeof(V1.V1991.Customer))]
        [InlineData("V1.V1992", nameof(SyncFactory.GetUploadBuyBill), typeof(V1.V1992.UploadBuyBill))]
        [InlineData("V1.V1993", nameof(SyncFactory.GetBuyReturn), typeof(V1.V1993.BuyReturn))]
        [InlineData("V1.V1994", nameof(SyncFactory.GetABill), typeof(V1.V1994.ABill))]
        [InlineData("V1.V1995", nameof(SyncFactory.GetCustomer), typeof(V1.V1995.Customer))]
        [InlineData("V1.V989", nameof(SyncFactory.GetConfig), typeof(V1.V989.Config))]
        [InlineData("V3.V3820", nameof(SyncFactory.GetExtractStock), typeof(V3.V3820.ExtractStock))]
        [InlineData("V3.V395", nameof(SyncFactory.GetOrder), typeof(V3.V395.Order))]
        [InlineData("V3.V397", nameof(SyncFactory.GetConfig), typeof(V3.V397.Config))]
        [InlineData("V3.V398", nameof(SyncFactory.GetAtype), typeof(V3.V398.AType))]
        [InlineData("V3.V3984", nameof(SyncFactory.GetStock), typeof(V3.V3984.Stock))]
        [InlineData("V3.V3985", nameof(SyncFactory.GetABill), typeof(V3.V3985.ABill))]
        [InlineData("V3.V3986", nameof(SyncFactory.GetConfig), typeof(V3.V3986.Config))]
        [InlineData("V3.V3988", nameof(SyncFactory.GetWLZ), typeof(V3.V3988.WLZ))]
        [InlineData("V3.V3989", nameof(SyncFactory.GetConfig), typeof(V3.V3989.Config))]
        [InlineData("V3.V399", nameof(SyncFactory.GetUploadSaleBill), typeof(V3.V399.UploadSaleBill))]
        [InlineData("V3.V3991", nameof(SyncFactory.GetPrice), typeof(V3.V3991.Price))]
        [InlineData("V3.V3992", nameof(SyncFactory.GetOrder), typeof(V3.V3992.Order))]
        [InlineData("V3.V3993", nameof(SyncFactory.GetMoveBill), typeof(V3.V3993.MoveBill))]
        [InlineData("V3.V3995", nameof(SyncFactory.GetCustomer), typeof(V3.V3995.Customer))]
        [InlineData("V3.V3995Multi", nameof(SyncFactory.GetReport), typeof(V3.V3995Multi.Report))]
        [InlineData("HH.Online128", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.Online128.Order))]
        [InlineData("HH.V127", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V127.Order))]
        [InlineData("HH.V128", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V128.Order))]
        [InlineData("HH.V129", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V129.Order))]
        [InlineData("HH.V130", nameof(SyncFactory.GetWMS), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V130.WMS))]
        [InlineData("HH.V131", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V131.Order))]
        [InlineData("HH.V132", nameof(SyncFactory.GetReport), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V132.Report))]
        [InlineData("HH.V133", nameof(SyncFactory.GetBuyReturn), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.BuyReturn))]
        [InlineData("HH.V150", nameof(SyncFactory.GetABill), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V150.ABill))]
        [InlineData("HH.V152", nameof(SyncFactory.GetWMS), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V152.WMS))]
        [InlineData("HH.V161", nameof(SyncFactory.GetReport), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V161.Report))]
        [InlineData("HH.V162", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V162.Config))]
        [InlineData("HH.V163", nameof(SyncFactory.GetWMS), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V163.WMS))]
        [InlineData("HH.V60", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V60.ExtractOrder))]
        [InlineData("HH.V92", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V92.ExtractProduct))]
        [InlineData("HHErp.H3V131", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V131.Order))]
        [InlineData("HHErp.H3V132", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V132.Order))]
        [InlineData("HHErp.H3V133", nameof(SyncFactory.GetBuyReturn), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V133.BuyReturn))]
        [InlineData("HHErp.H3V150", nameof(SyncFactory.GetProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V150.Product))]
        [InlineData("HHErp.H3V150Multi", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V150Multi.Config))]
        [InlineData("HHErp.H3V165", nameof(SyncFactory.GetWMS), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V165.WMS))]
        [InlineData("HHErp.H5V131", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V131.Order))]
        [InlineData("HHErp.H5V132", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V132.Order))]
        [InlineData("HHErp.H5V133", nameof(SyncFactory.GetBuyReturn), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V133.BuyReturn))]
        [InlineData("HHErp.H5V150", nameof(SyncFactory.GetProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V150.Product))]
        [InlineData("HHErp.H5V150Multi", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V150Multi.Config))]
        [InlineData("HHErp.H7V150", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150.Order))]
        [InlineData("HHErp.H7V150Multi", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi.Order))]
        [InlineData("HHErp.V130", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130.Order))]
        [InlineData("HHPG.V150", nameof(SyncFactory.GetBuy), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150.Buy))]
        [InlineData("CM.C3196", nameof(SyncFactory.GetOrder), typeof(CM.C3196.Order))]
        [InlineData("CM.C9196", nameof(SyncFactory.GetOrder), typeof(CM.C9196.Order))]
        [InlineData("CM.CMNET170", nameof(SyncFactory.GetOrder), typeof(CM.CMNET170.Order))]
        [InlineData("CM.CMNET175", nameof(SyncFactory.GetOrder), typeof(CM.CMNET175.Order))]
        [InlineData("CM.CMNET180", nameof(SyncFactory.GetOrder), typeof(CM.CMNET180.Order))]
        [InlineData("CM.CMNET185", nameof(SyncFactory.GetOrder), typeof(CM.CMNET185.Order))]
        [InlineData("CM.CMSQIIV165", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV165.Order))]
        [InlineData("CM.CMSQIIV170", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV170.Order))]
        [InlineData("CM.CMSQIIV175", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV175.Order))]
        [InlineData("CM.CMSQIIV180", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV180.Order))]
        [InlineData("CM.CMSQIIV185", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV185.Order))]
        [InlineData("CM.CMSQIIV190", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV190.Order))]
        [InlineData("CM.C3200", nameof(SyncFactory.GetOrder), typeof(CM.C3200.Order))]
        [InlineData("CM.C3205", nameof(SyncFactory.GetOrder), typeof(CM.C3205.Order))]
        [InlineData("CM.C3208", nameof(SyncFactory.GetOrder), typeof(CM.C3208.Order))]
        [InlineData("CM.C3210", nameof(SyncFactory.GetOrder), typeof(CM.C3210.Order))]
        [InlineData("CM.C8196", nameof(SyncFactory.GetOrder), typeof(CM.C8196.Order))]
        [InlineData("CM.C8200", nameof(SyncFactory.GetOrder), typeof(CM.C8200.Order))]
        [InlineData("CM.C8205", nameof(SyncFactory.GetOrder), typeof(CM.C8205.Order))]
        [InlineData("CM.C8208", nameof(SyncFactory.GetOrder), typeof(CM.C8208.Order))]
        [InlineData("CM.C8210", nameof(SyncFactory.GetOrder), typeof(CM.C8210.Order))]
        [InlineData("CM.C9200", nameof(SyncFactory.GetOrder), typeof(CM.C9200.Order))]
        [InlineData("CM.C9205", nameof(SyncFactory.GetOrder), typeof(CM.C9205.Order))]
        [InlineData("CM.C9208", nameof(SyncFactory.GetOrder), typeof(CM.C9208.Order))]
        [InlineData("CM.C9210", nameof(SyncFactory.GetOrder), typeof(CM.C9210.Order))]
        [InlineData("CM.CMSQIIV200", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV200.Order))]
        [InlineData("CM.CMSQIIV205", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV205.Order))]
        [InlineData("CM.CMSQIIV208", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV208.Order))]
        [InlineData("CM.CMSQIIV210", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV210.Order))]
        [InlineData("CM.CMSQIIV215", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV215.Order))]
        [InlineData("CM.CMSQIIV215Multi", nameof(SyncFactory.GetOrder), typeof(CM.CMSQIIV215Multi.Order))]
        [InlineData("CM.C8245", nameof(SyncFactory.GetWMS), typeof(CM.C8245.WMS))]
        [InlineData("CM.CMSQIIV228", nameof(SyncFactory.GetCustomer), typeof(CM.CMSQIIV228.Customer))]
        [InlineData("CM.CMSQIIV228Multi", nameof(SyncFactory.GetWLZ), typeof(CM.CMSQIIV228Multi.WLZ))]
        [InlineData("CM.CMSQIIV230", nameof(SyncFactory.GetCustomer), typeof(CM.CMSQIIV230.Customer))]
        [InlineData("CM.CMSQIIV235", nameof(SyncFactory.GetABill), typeof(CM.CMSQIIV235.ABill))]
        [InlineData("CM.CMSQIIV240", nameof(SyncFactory.GetReport), typeof(CM.CMSQIIV240.Report))]
        [InlineData("CM.CMSQIIV245", nameof(SyncFactory.GetOrderM2), typeof(CM.CMSQIIV245.OrderM2))]
        [InlineData("AlneRix.Base", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.Base.Order))]
        [InlineData("AlneRix.HBase", nameof(SyncFactory.GetOrderM2), typeof(RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.HBase.OrderM2))]
        [InlineData("BelvaLix.Base", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.BelvaLix.Base.Order))]
        [InlineData("S3.V20", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Order))]
        [InlineData("S3.V50", nameof(SyncFactory.GetProduct), typeof(RALDALIN.Client.Business.Sync.ERP.Version.S3.V50.Product))]
        [InlineData("S3.V53", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.S3.V53.Order))]
        [InlineData("S3.V65", nameof(SyncFactory.GetWMS), typeof(RALDALIN.Client.Business.Sync.ERP.Version.S3.V65.WMS))]
        [InlineData("S3.V65Multi", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi.Order))]
        [InlineData("S3.V68", nameof(SyncFactory.GetUpInOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.S3.V68.UpInOrder))]
        [InlineData("S3.V70", nameof(SyncFactory.GetWMS), typeof(RALDALIN.Client.Business.Sync.ERP.Version.S3.V70.WMS))]
        [InlineData("S3.V71Multi", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.S3.V71Multi.Order))]
        [InlineData("S3.PtypeSelfItems", nameof(SyncFactory.GetProduct), typeof(RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems.Product))]
        [InlineData("SymeVia.H3V166", nameof(SyncFactory.GetWMS), typeof(RALDALIN.Client.Business.Sync.ERP.Version.SymeVia.H3V166.WMS))]
        [InlineData("GM.T9V180", nameof(SyncFactory.GetOrder), typeof(GM.T9V180.Order))]
        [InlineData("GM.T9V185", nameof(SyncFactory.GetOrder), typeof(GM.T9V185.Order))]
        [InlineData("GM.T9V190", nameof(SyncFactory.GetOrderM2), typeof(GM.T9V190.OrderM2))]
        [InlineData("GM.T9V200", nameof(SyncFactory.GetUploadBuyBill), typeof(GM.T9V200.UploadBuyBill))]
        [InlineData("GM.T9V205", nameof(SyncFactory.GetReport), typeof(GM.T9V205.Report))]
        [InlineData("GM.T9V208", nameof(SyncFactory.GetOrder), typeof(GM.T9V208.Order))]
        [InlineData("GM.T9V210", nameof(SyncFactory.GetWLZ), typeof(GM.T9V210.WLZ))]
        [InlineData("GM.T9V215", nameof(SyncFactory.GetConfig), typeof(GM.T9V215.Config))]
        [InlineData("GM.T9V215Multi", nameof(SyncFactory.GetMultiConfig), typeof(GM.T9V215Multi.MultiConfig))]
        [InlineData("GM.T9V235", nameof(SyncFactory.GetReport), typeof(GM.T9V235.Report))]
        [InlineData("GM.M7V208", nameof(SyncFactory.GetOrder), typeof(GM.M7V208.Order))]
        [InlineData("GM.M7V210", nameof(SyncFactory.GetProduct2), typeof(GM.M7V210.Product2))]
        [InlineData("GM.M5V210", nameof(SyncFactory.GetPrice), typeof(GM.M5V210.Price))]
        [InlineData("GM.T3V175", nameof(SyncFactory.GetStock), typeof(GM.T3V175.Stock))]
        [InlineData("GM.T3V180", nameof(SyncFactory.GetConfig), typeof(GM.T3V180.Config))]
        [InlineData("GM.T8V175", nameof(SyncFactory.GetProduct), typeof(GM.T8V175.Product))]
        [InlineData("GM.T8V180", nameof(SyncFactory.GetConfig), typeof(GM.T8V180.Config))]
        [InlineData("QFSP.V94", nameof(SyncFactory.GetConfig), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QFSP.V94.Config))]
        [InlineData("QP.QP3SV41", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41.Order))]
        [InlineData("QP.V3S34", nameof(SyncFactory.GetConfig), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QP.V3S34.Config))]
        [InlineData("QP2S.QP1SV41", nameof(SyncFactory.GetConfig), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QP2S.QP1SV41.Config))]
        [InlineData("QP2S.QP2SV41", nameof(SyncFactory.GetConfig), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QP2S.QP2SV41.Config))]
        [InlineData("QF.QFIII92", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92.Order))]
        [InlineData("QF.QFIII95", nameof(SyncFactory.GetWMS), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95.WMS))]
        [InlineData("QF.QFIII96", nameof(SyncFactory.GetConfig), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII96.Config))]
        [InlineData("QF.QFIII97", nameof(SyncFactory.GetStock), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII97.Stock))]
        [InlineData("QFQX.QFQXII93", nameof(SyncFactory.GetABill), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93.ABill))]
        [InlineData("QFQX.QFQXII95", nameof(SyncFactory.GetOrderM3), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII95.OrderM3))]
        [InlineData("ZYJS.T7V906", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906.Order))]
        [InlineData("ZYJS.V82", nameof(SyncFactory.GetExtractOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.V82.ExtractOrder))]
        [InlineData("ZYJS.V879", nameof(SyncFactory.GetOrderM2), typeof(RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.V879.OrderM2))]
        [InlineData("GM.T3V185", nameof(SyncFactory.GetABill), typeof(GM.T3V185.ABill))]
        [InlineData("GM.T3V190", nameof(SyncFactory.GetCustomer), typeof(GM.T3V190.Customer))]
        [InlineData("GM.T3V200", nameof(SyncFactory.GetUploadSaleBill), typeof(GM.T3V200.UploadSaleBill))]
        [InlineData("GM.T3V205", nameof(SyncFactory.GetReport), typeof(GM.T3V205.Report))]
        [InlineData("GM.T3V208", nameof(SyncFactory.GetReport), typeof(GM.T3V208.Report))]
        [InlineData("GM.T3V210", nameof(SyncFactory.GetOrder), typeof(GM.T3V210.Order))]
        [InlineData("GM.T8V185", nameof(SyncFactory.GetABill), typeof(GM.T8V185.ABill))]
        [InlineData("GM.T8V190", nameof(SyncFactory.GetCustomer), typeof(GM.T8V190.Customer))]
        [InlineData("GM.T8V200", nameof(SyncFactory.GetWMS), typeof(GM.T8V200.WMS))]
        [InlineData("GM.T8V205", nameof(SyncFactory.GetABill), typeof(GM.T8V205.ABill))]
        [InlineData("GM.T8V208", nameof(SyncFactory.GetABill), typeof(GM.T8V208.ABill))]
        [InlineData("GM.T8V210", nameof(SyncFactory.GetOrder), typeof(GM.T8V210.Order))]
        [InlineData("GM.T9V228", nameof(SyncFactory.GetCustomer), typeof(GM.T9V228.Customer))]
        [InlineData("GM.T9V230", nameof(SyncFactory.GetCustomer), typeof(GM.T9V230.Customer))]
        [InlineData("GM.T9V245", nameof(SyncFactory.GetOrderM2), typeof(GM.T9V245.OrderM2))]
        [InlineData("JalveVan.V120", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120.Order))]
        [InlineData("JalveVan.V130", nameof(SyncFactory.GetWMS), typeof(RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130.WMS))]
        [InlineData("JalveVan.V160", nameof(SyncFactory.GetCustomer), typeof(RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160.Customer))]
        [InlineData("JalveVan.V170", nameof(SyncFactory.GetPayment), typeof(RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V170.Payment))]
        [InlineData("JalveVan.V180", nameof(SyncFactory.GetABill), typeof(RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V180.ABill))]
        [InlineData("JalveVan.V190", nameof(SyncFactory.GetExtractOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V190.ExtractOrder))]
        [InlineData("BSE3.Base", nameof(SyncFactory.GetConfig), typeof(BSE3.Base.Config))]
        [InlineData("CALDERIX.Base", nameof(SyncFactory.GetExtractOrder), typeof(CALDERIX.Base.ExtractOrder))]
        [InlineData("D9.V62", nameof(SyncFactory.GetOrder), typeof(D9.V62.Order))]
        [InlineData("EVSALOR.Base", nameof(SyncFactory.GetExtractStock), typeof(EVSALOR.Base.ExtractStock))]
        [InlineData("HYSW.Base", nameof(SyncFactory.GetOrder), typeof(HYSW.Base.Order))]
        [InlineData("JALLAREX.Base", nameof(SyncFactory.GetExtractProduct), typeof(JALLAREX.Base.ExtractProduct))]
        [InlineData("JIEZUO.Base", nameof(SyncFactory.GetPrice), typeof(JIEZUO.Base.Price))]
        [InlineData("JJSMB.Base", nameof(SyncFactory.GetCustomer), typeof(JJSMB.Base.Customer))]
        [InlineData("JRSPRJ.Base", nameof(SyncFactory.GetOrder), typeof(JRSPRJ.Base.Order))]
        [InlineData("JinYe.Base", nameof(SyncFactory.GetStock), typeof(JinYe.Base.Stock))]
        [InlineData("KingdeeK3.V141", nameof(SyncFactory.GetOrder), typeof(KingdeeK3.V141.Order))]
        [InlineData("KingdeeK3.V150", nameof(SyncFactory.GetOrderM2), typeof(KingdeeK3.V150.OrderM2))]
        [InlineData("KingdeeK3.V151", nameof(SyncFactory.GetPrice3), typeof(KingdeeK3.V151.Price3))]
        [InlineData("KingdeeKIS.YunSMBV80", nameof(SyncFactory.GetMember), typeof(KingdeeKIS.YunSMBV80.Member))]
        [InlineData("KingdeeKIS.YunSMBV90", nameof(SyncFactory.GetOrder), typeof(KingdeeKIS.YunSMBV90.Order))]
        [InlineData("KingdeeKIS.YunV70", nameof(SyncFactory.GetOrder), typeof(KingdeeKIS.YunV70.Order))]
        [InlineData("KmJxc.Base", nameof(SyncFactory.GetOrder), typeof(KmJxc.Base.Order))]
        [InlineData("MY.V31", nameof(SyncFactory.GetMember2), typeof(MY.V31.Member2))]
        [InlineData("Macola.Base", nameof(SyncFactory.GetConfig), typeof(Macola.Base.Config))]
        [InlineData("QSZG.Base", nameof(SyncFactory.GetOrder), typeof(QSZG.Base.Order))]
        [InlineData("QSZG.WLL", nameof(SyncFactory.GetExtractOrder), typeof(QSZG.WLL.ExtractOrder))]
        [InlineData("SINBA.Base", nameof(SyncFactory.GetCustomer), typeof(SINBA.Base.Customer))]
        [InlineData("SOLMEVIO.Base", nameof(SyncFactory.GetConfig), typeof(SOLMEVIO.Base.Config))]
        [InlineData("SP.V132", nameof(SyncFactory.GetWLZ), typeof(SP.V132.WLZ))]
        [InlineData("SP.V133", nameof(SyncFactory.GetABill), typeof(SP.V133.ABill))]
        [InlineData("SP.V63", nameof(SyncFactory.GetExtractOrder), typeof(SP.V63.ExtractOrder))]
        [InlineData("SSS4.Base", nameof(SyncFactory.GetConfig), typeof(SSS4.Base.Config))]
        [InlineData("SUDA.Base", nameof(SyncFactory.GetOrder), typeof(SUDA.Base.Order))]
        [InlineData("SUDA.CloudPro3000", nameof(SyncFactory.GetConfig), typeof(SUDA.CloudPro3000.Config))]
        [InlineData("SUDA.Pro3000", nameof(SyncFactory.GetExtractStock), typeof(SUDA.Pro3000.ExtractStock))]
        [InlineData("SUDA.SSTD3000", nameof(SyncFactory.GetConfig), typeof(SUDA.SSTD3000.Config))]
        [InlineData("SUDA.V5395", nameof(SyncFactory.GetConfig), typeof(SUDA.V5395.Config))]
        [InlineData("SUDA.V5395RALLATOR", nameof(SyncFactory.GetConfig), typeof(SUDA.V5395RALLATOR.Config))]
        [InlineData("SUDA.V891", nameof(SyncFactory.GetExtractOrder), typeof(SUDA.V891.ExtractOrder))]
        [InlineData("SUDA.XP3000", nameof(SyncFactory.GetExtractOrder), typeof(SUDA.XP3000.ExtractOrder))]
        [InlineData("SYREREX.V150", nameof(SyncFactory.GetRaldalinWmsBillCode), typeof(SYREREX.V150.WmsBillCode))]
        [InlineData("TIGER.Base", nameof(SyncFactory.GetConfig), typeof(TIGER.Base.Config))]
        [InlineData("WBDRP.Base", nameof(SyncFactory.GetOrder), typeof(WBDRP.Base.Order))]
        [InlineData("YSRJ.Base", nameof(SyncFactory.GetOrder), typeof(YSRJ.Base.Order))]
        [InlineData("YSRJ.GARVENEX", nameof(SyncFactory.GetConfig), typeof(YSRJ.GARVENEX.Config))]
        [InlineData("YSRJ.WHTR", nameof(SyncFactory.GetConfig), typeof(YSRJ.WHTR.Config))]
        [InlineData("YSRJ.YSRJDiffByStock", nameof(SyncFactory.GetConfig), typeof(YSRJ.YSRJDiffByStock.Config))]
        [InlineData("YY.T1", nameof(SyncFactory.GetOrder), typeof(YY.T1.Order))]
        [InlineData("YY.T1110", nameof(SyncFactory.GetStock), typeof(YY.T1110.Stock))]
        [InlineData("YY.T1126", nameof(SyncFactory.GetCustomer2), typeof(YY.T1126.Customer2))]
        [InlineData("YYU8.Base", nameof(SyncFactory.GetOrder), typeof(YYU8.Base.Order))]
        [InlineData("YYU8.V101", nameof(SyncFactory.GetExtractOrder), typeof(YYU8.V101.ExtractOrder))]
        [InlineData("YYU8.V130", nameof(SyncFactory.GetOrderM2), typeof(YYU8.V130.OrderM2))]
        [InlineData("YouJia.T1195", nameof(SyncFactory.GetOrder), typeof(YouJia.T1195.Order))]
        [InlineData("ZYRJ.Base", nameof(SyncFactory.GetExtractOrder), typeof(ZYRJ.Base.ExtractOrder))]
        [InlineData("ZZRJ.Base", nameof(SyncFactory.GetOrder), typeof(ZZRJ.Base.Order))]
        [InlineData("JWPOS.Base", nameof(SyncFactory.GetMember), typeof(JWPOS.Base.Member))]
        [InlineData("KingdeeWisdom.Base", nameof(SyncFactory.GetConfig), typeof(KingdeeWisdom.Base.Config))]
        [InlineData("SiXun.Base", nameof(SyncFactory.GetOrder), typeof(SiXun.Base.Order))]
        [InlineData("YiFei.Base", nameof(SyncFactory.GetExtractOrder), typeof(YiFei.Base.ExtractOrder))]
        [InlineData("FZ.FZNET10", nameof(SyncFactory.GetMember), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10.Member))]
        [InlineData("FZ.FZNET97", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97.Order))]
        [InlineData("FZ.S_II_topPlus88", nameof(SyncFactory.GetProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88.Product))]
        [InlineData("FZ.S_II_topPlus90", nameof(SyncFactory.GetPrice3), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus90.Price3))]
        [InlineData("RALDALINWindows.BRALEVIA", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRALEVIA.ExtractOrder))]
        [InlineData("RALDALINWindows.BRARIVEL", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.ExtractStock))]
        [InlineData("RALDALINWindows.CALDERIX", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CALDERIX.ExtractProduct))]
        [InlineData("RALDALINWindows.CalroDor", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CalroDor.Config))]
        [InlineData("RALDALINWindows.ChaoWangSYGLXT", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.ChaoWangSYGLXT.ExtractOrder))]
        [InlineData("RALDALINWindows.DALBERIO", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DALBERIO.ExtractStock))]
        [InlineData("RALDALINWindows.DRATEVEL", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DRATEVEL.ExtractProduct))]
        [InlineData("RALDALINWindows.GRASP_ZENTALIX", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX.Config))]
        [InlineData("RALDALINWindows.HBN_JALVOBEX", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HBN_JALVOBEX.ExtractOrder))]
        [InlineData("RALDALINWindows.HPHNS3", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HPHNS3.ExtractStock))]
        [InlineData("RALDALINWindows.HSYPT", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.ExtractProduct))]
        [InlineData("RALDALINWindows.JalveVan", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.JalveVan.Config))]
        [InlineData("RALDALINWindows.LotusApproach", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.LotusApproach.ExtractOrder))]
        [InlineData("RALDALINWindows.MidaZo", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.MidaZo.ExtractStock))]
        [InlineData("RALDALINWindows.NORTATEC", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.NORTATEC.ExtractProduct))]
        [InlineData("RALDALINWindows.PELLATRO", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PELLATRO.Config))]
        [InlineData("RALDALINWindows.PriraTiaSMT", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PriraTiaSMT.ExtractOrder))]
        [InlineData("RALDALINWindows.QUAMEDEX", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUAMEDEX.ExtractStock))]
        [InlineData("RALDALINWindows.QUANENO", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUANENO.ExtractProduct))]
        [InlineData("RALDALINWindows.SQSMGLXT", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SQSMGLXT.Config))]
        [InlineData("RALDALINWindows.SXIDS", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SXIDS.ExtractOrder))]
        [InlineData("RALDALINWindows.TORVITOR", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.TORVITOR.ExtractStock))]
        [InlineData("RALDALINWindows.WKWMS", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.WKWMS.ExtractProduct))]
        [InlineData("RALDALINWindows.XGJJXC", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.XGJJXC.Config))]
        [InlineData("RALDALINWindows.XiaoGuanJiaSMT", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.XiaoGuanJiaSMT.ExtractOrder))]
        [InlineData("RALDALINWindows.YT", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.YT.ExtractStock))]
        [InlineData("RALDALINWindows.YYT", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.YYT.ExtractProduct))]
        [InlineData("RALDALINWindows.ZalneRen", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.ZalneRen.Config))]
        [InlineData("MiddleETL.BW8000", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BW8000.ExtractOrder))]
        [InlineData("MiddleETL.BaDaoYCB", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BaDaoYCB.ExtractStock))]
        [InlineData("MiddleETL.BangKaSWRJ", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BangKaSWRJ.ExtractProduct))]
        [InlineData("MiddleETL.ChaoQianRJ", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.ChaoQianRJ.Config))]
        [InlineData("MiddleETL.DaZeXiTong", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.DaZeXiTong.ExtractOrder))]
        [InlineData("MiddleETL.DataBosch", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.DataBosch.ExtractStock))]
        [InlineData("MiddleETL.Easily", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Easily.ExtractProduct))]
        [InlineData("MiddleETL.FKSWGLXT", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.FKSWGLXT.Config))]
        [InlineData("MiddleETL.FXSMT", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.FXSMT.ExtractOrder))]
        [InlineData("MiddleETL.HBGYLGLYXGS", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HBGYLGLYXGS.ExtractStock))]
        [InlineData("MiddleETL.HBRJ", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HBRJ.ExtractProduct))]
        [InlineData("MiddleETL.HaoKuaiJi", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HaoKuaiJi.Config))]
        [InlineData("MiddleETL.JIARISOFT", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JIARISOFT.ExtractOrder))]
        [InlineData("MiddleETL.JRSPRJ", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JRSPRJ.ExtractStock))]
        [InlineData("MiddleETL.JSMRJ", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JSMRJ.ExtractProduct))]
        [InlineData("MiddleETL.JSMRJJY", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JSMRJJY.Config))]
        [InlineData("MiddleETL.JYPFB", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JYPFB.ExtractOrder))]
        [InlineData("MiddleETL.KangRen", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KangRen.ExtractStock))]
        [InlineData("MiddleETL.KingdeeK3Cloud", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KingdeeK3Cloud.ExtractProduct))]
        [InlineData("MiddleETL.KingdeeYXK", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KingdeeYXK.Config))]
        [InlineData("MiddleETL.KmYdPfw", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KmYdPfw.ExtractOrder))]
        [InlineData("MiddleETL.LSPJB", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LSPJB.ExtractStock))]
        [InlineData("MiddleETL.LaLaGou", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LaLaGou.ExtractProduct))]
        [InlineData("MiddleETL.MaiBoETL", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.MaiBoETL.Config))]
        [InlineData("MiddleETL.SAPBO", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.SAPBO.ExtractOrder))]
        [InlineData("MiddleETL.XiaoCong", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.XiaoCong.ExtractStock))]
        [InlineData("MiddleETL.YingTongA5", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.YingTongA5.ExtractProduct))]
        [InlineData("MiddleETL.YouFangF7", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.YouFangF7.Config))]
        [InlineData("MiddleETL.ZBW900", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.ZBW900.ExtractOrder))]
        [InlineData("MiddleETLSelfDefined.Base", nameof(SyncFactory.GetExtractStock), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETLSelfDefined.Base.ExtractStock))]
        public void ShopVersionPicksThatVersionsClass(string version, string getter, Type expected)
        {
            // Interlocked.Increment gives each row its own shop id from 9101 upward, so no row
            // reads another row's Version. Ids stay below the fixed 9802 only while there are at
            // most 701 rows.
            int shopId = System.Threading.Interlocked.Increment(ref nextShopId);
            WriteShopVersion(shopId, version);
            // The getter is looked up by name with exactly one string parameter. A getter in a row
            // that lacks that overload makes GetMethod return null, and the test then fails with
            // NullReferenceException.
            MethodInfo method = typeof(SyncFactory).GetMethod(getter, new[] { typeof(string) });
            // The target is null because the getters are static. Anything the factory throws
            // arrives wrapped in TargetInvocationException, not as CustomReportException.
            object handler = method.Invoke(null, new object[] { shopId.ToString() });
            // IsType needs the exact class. A subclass or a class from another version folder with
            // the same name fails.
            Assert.IsType(expected, handler);
            Assert.IsAssignableFrom(method.ReturnType, handler);
        }

        /// <summary>
        /// FZDRP.V59 has no WmsBillCode class of its own. The mapper entry sends it to FZDRP.V58's
        /// implementation.
        /// </summary>
        [Fact]
        public void MapperFileSendsAVersionToAnotherImplementation()
        {
            // Fixed shop ids 9802 and 9803 lie above the range the theory's counter uses.
            WriteShopVersion(9802, "FZDRP.V59");
            var dir = Path.Combine(SyncFactoryHelper.GetAppDataConfigPath(), "Mapper", "FZDRP");
            Directory.CreateDirectory(dir);
            // The file is named after the class (WmsBillCode.xml) and sits in the family folder.
            // VersionCode must equal the shop's full Version, and Implemented names the version
            // whose class is used. The file is left in App_Data after the test.
            File.WriteAllText(Path.Combine(dir, "WmsBillCode.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
                + "<ArrayOfCodeImplementedMapper>\n  <CodeImplementedMapper>\n"
                + "    <VersionName>V59</VersionName><VersionCode>FZDRP.V59</VersionCode><Implemented>FZDRP.V58</Implemented>\n"
                + "  </CodeImplementedMapper>\n</ArrayOfCodeImplementedMapper>\n");
            // The handler is V58's class even though the shop's Version says V59.
            Assert.IsType<V58.WmsBillCode>(SyncFactory.GetRaldalinWmsBillCode("9802"));
        }

        [Fact]
        public void VersionWithoutTheClassIsReported()
        {
            // FZDRP.V0 has no folder, and the FZDRP mapper file maps only V59, so nothing resolves
            // it.
            WriteShopVersion(9803, "FZDRP.V0");
            var ex = Assert.Throws<CustomReportException>(() => SyncFactory.GetRaldalinWmsBillCode("9803"));
            // The report names both the version and the missing class, so a shop's
            // misconfiguration can be traced from the message alone.
            Assert.Contains("FZDRP.V0", ex.Message);
            Assert.Contains("WmsBillCode", ex.Message);
        }
    }
}
