/*
 * Reports whether an ExcelHelper write succeeded and, if not, the error message.
 */
namespace RALDALIN.Client.Infrastructure.Excel
{
    /// <summary>
    /// 导出excel dto
    /// </summary>
    public class ExcelDataResult
    {
        public bool isSuccess { get; set; }
        public string msg { get; set; }
    }
}
