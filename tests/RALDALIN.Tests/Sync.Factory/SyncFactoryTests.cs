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

namespace RALDALIN.Tests.Sync.Factory
{
    /// <summary>
    /// A shop's "Version" setting (App_Data/User/&lt;shop&gt;/Web.config, read through WebConfigHelper)
    /// names the ERP version; SyncFactory builds the handler's class name from it, after the
    /// version mapper files (App_Data/Mapper/&lt;family&gt;/&lt;ClassName&gt;.xml) have had their say.
    /// </summary>
    public class SyncFactoryTests
    {
        private static void WriteShopVersion(int shopId, string version)
        {
            var path = WebConfigHelper.GetWebConfigPath(shopId.ToString());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n"
                + "    <add key=\"Version\" value=\"" + version + "\" />\n  </appSettings>\n</configuration>\n");
        }

        /// <summary>
        /// One row a version folder: the shop's Version, the SyncFactory getter a job calls, and the
        /// folder's class that the getter must hand back as the interface it returns.
        /// </summary>
        private static int nextShopId = 9100;

        [Theory]
        [InlineData("FZDRP.V58", nameof(SyncFactory.GetRaldalinWmsBillCode), typeof(V58.WmsBillCode))]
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
            int shopId = System.Threading.Interlocked.Increment(ref nextShopId);
            WriteShopVersion(shopId, version);
            MethodInfo method = typeof(SyncFactory).GetMethod(getter, new[] { typeof(string) });
            object handler = method.Invoke(null, new object[] { shopId.ToString() });
            Assert.IsType(expected, handler);
            Assert.IsAssignableFrom(method.ReturnType, handler);
        }

        [Fact]
        public void MapperFileSendsAVersionToAnotherImplementation()
        {
            WriteShopVersion(9802, "FZDRP.V59");
            var dir = Path.Combine(SyncFactoryHelper.GetAppDataConfigPath(), "Mapper", "FZDRP");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "WmsBillCode.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
                + "<ArrayOfCodeImplementedMapper>\n  <CodeImplementedMapper>\n"
                + "    <VersionName>V59</VersionName><VersionCode>FZDRP.V59</VersionCode><Implemented>FZDRP.V58</Implemented>\n"
                + "  </CodeImplementedMapper>\n</ArrayOfCodeImplementedMapper>\n");
            Assert.IsType<V58.WmsBillCode>(SyncFactory.GetRaldalinWmsBillCode("9802"));
        }

        [Fact]
        public void VersionWithoutTheClassIsReported()
        {
            WriteShopVersion(9803, "FZDRP.V0");
            var ex = Assert.Throws<CustomReportException>(() => SyncFactory.GetRaldalinWmsBillCode("9803"));
            Assert.Contains("FZDRP.V0", ex.Message);
            Assert.Contains("WmsBillCode", ex.Message);
        }
    }
}
