/*
 * Appends rows of failed items of type T to an Excel file tied to a cached export result, and
 * records a failure in that result when building or appending fails. One ExportHelper<T> per type
 * argument is created on first use of Instance. SaveErrorList looks up the result by shop id and
 * cache key, creating and storing one with a fresh file path when none exists. It then lets the
 * caller's delegate turn that path and the items into ExcelData for ExcelHelper to append.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.UI.Utils
{
    public class ExportHelper<T> : RALDALIN.Client.Infrastructure.Excel.ExportHelper
    {
        private static ExportHelper<T> _instance;
        public static ExportHelper<T> Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ExportHelper<T>();
                }
                return _instance;
            }
        }

        #region 保存失败List
        /// <summary>
        /// 保存失败List
        /// </summary>
        public void SaveErrorList(int shopId, string cacheKey, HttpContext httpContext, List<T> errorList, BuildErrorExcelDelegate<T> buildErrorExcelEvent)
        {
            if (errorList == null || !errorList.Any())
            {
                return;
            }
            if (buildErrorExcelEvent == null)
            {
                return;
            }

            // Calls with the same shopId and cacheKey reuse the stored PhysicsPath, so successive
            // batches go to one file.
            var exportData = base.GetExportResult<RALDALIN.Client.Model.ExportResult.ExportResult>(shopId, cacheKey);
            if (exportData == null || string.IsNullOrWhiteSpace(exportData.PhysicsPath))
            {
                var fileName = this.GetExportFileName();//获取新的FileName 
                var physicsPath = base.GetFilePhysicsPath(httpContext, fileName);
                var relativeUrl = base.GetFileRelativeUrl(httpContext, fileName);

                exportData = new RALDALIN.Client.Model.ExportResult.ExportResult()
                {
                    DownLoadFileUrl = relativeUrl,
                    PhysicsPath = physicsPath,
                    State = Model.ExportResult.ExportStateType.IsExporting
                };
                SetExportResult<RALDALIN.Client.Model.ExportResult.ExportResult>(shopId, cacheKey, exportData);
            }

            try
            {
                ExcelData excelData = buildErrorExcelEvent.Invoke(exportData.PhysicsPath, errorList);
                var addResult = ExcelHelper.Instance.AppendData(excelData);
                // A failed append is rethrown so the catch below handles it like a delegate
                // exception.
                if (!addResult.isSuccess)
                {
                    throw new Exception(addResult.msg);
                }
            }
            catch (Exception ex)
            {
                ILog log = new LogHelper();
                // Only failures write State here; on success the stored result is left as it was.
                exportData.State = Model.ExportResult.ExportStateType.Fail;
                exportData.ErrorMsg = ex.Message;
                SetExportResult<RALDALIN.Client.Model.ExportResult.ExportResult>(shopId, cacheKey, exportData);
                log.WriteTraceLog(ex);
            }
        }
        #endregion
    }
}
