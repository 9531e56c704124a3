using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Model.ExportResult;
using RALDALIN.Client.UI.Utils;
using Xunit;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// The pages' export state: failed rows of an upload go to one Excel file per shop and key, and the
    /// cached ExportResult tells the page whether the file is being written, where it is, or why it failed.
    /// </summary>
    public class ExportStateTests
    {
        /// <summary>
        /// Runs a delegate inside a request so ExportHelper gets a real HttpContext.
        /// </summary>
        private class InRequest : IHttpHandler
        {
            private readonly Action<HttpContext> action;
            public InRequest(Action<HttpContext> action) { this.action = action; }
            public bool IsReusable => false;
            public void ProcessRequest(HttpContext context) => action(context);
        }

        private static ExcelData Sheet(string path, List<string> rows) => new ExcelData
        {
            sheetName = "errors", filePath = path, RowHead = new List<string> { "row" },
            RowData = rows.ConvertAll(r => new List<string> { r }),
        };

        private static ExportResult Save(string key, List<string> rows, BuildErrorExcelDelegate<string> build)
        {
            ExportResult state = null;
            UiSite.Run(new InRequest(ctx =>
            {
                ExportHelper<string>.Instance.SaveErrorList(93105, key, ctx, rows, build);
                // Read back in the same request, right after the save, while the export state is
                // still cached.
                state = ExportHelper<string>.Instance.GetExportResult<ExportResult>(93105, key);
            }), "/UI/Customer/ajax.ashx", "", null);
            return state;
        }

        [Fact]
        public void Failed_rows_of_one_key_go_to_one_file_while_exporting()
        {
            // A fresh key per test keeps cached state from other runs out.
            var key = "export-" + Guid.NewGuid().ToString("N");
            var first = Save(key, new List<string> { "a", "b" }, Sheet);
            // A second save under a key that is still exporting reuses the first file rather than
            // starting another.
            var second = Save(key, new List<string> { "c" }, Sheet);

            Assert.Equal(ExportStateType.IsExporting, first.State);
            Assert.Equal(first.PhysicsPath, second.PhysicsPath);
            // The file lives under the site root's ExcelDownLoad folder, and the URL is the same
            // relative path.
            Assert.Equal(Path.Combine(UiSite.Root, "ExcelDownLoad", Path.GetFileName(first.PhysicsPath)), first.PhysicsPath);
            Assert.Equal("/ExcelDownLoad/" + Path.GetFileName(first.PhysicsPath), first.DownLoadFileUrl);
            Assert.True(File.Exists(first.PhysicsPath));
        }

        [Fact]
        public void A_file_that_cant_be_written_marks_the_export_failed_and_no_rows_start_none()
        {
            var key = "export-" + Guid.NewGuid().ToString("N");
            // An empty row list starts no export, so no file path is set.
            Assert.Null(Save(key, new List<string>(), Sheet).PhysicsPath);

            // A throwing writer must leave the state as Fail, with the exception's message as
            // ErrorMsg.
            var state = Save(key, new List<string> { "a" }, (path, rows) => throw new IOException("disk full"));

            Assert.Equal(ExportStateType.Fail, state.State);
            Assert.Equal("disk full", state.ErrorMsg);
        }

        [Theory]
        [InlineData("import", "export_result_excel_uploaderp", "GetSetProductExportResult")]
        [InlineData("customer", "export_UploadCustomer_result_uploaderp", "GetUploadErpCustomerExportResult")]
        public void Upload_pages_read_back_their_export_state(string page, string key, string mth)
        {
            IHttpHandler handler = page == "import" ? (IHttpHandler)new RALDALIN.Client.UI.UI.Import.ajax() : new RALDALIN.Client.UI.UI.Customer.ajax();
            UiSite.ConfiguredShop(93106);
            // The state is seeded under the key each page reads, before its handler runs.
            var json = UiSite.Run(handler, "/UI/Import/ajax.ashx", "mth=" + mth, 93106, prepare: () =>
                ExportHelper<string>.Instance.SetExportResult(93106, key, new ExportResult { State = ExportStateType.Fail, ErrorMsg = "disk full" }));
            Assert.Contains("\"ErrorMsg\":\"disk full\"", json);
        }
    }
}
