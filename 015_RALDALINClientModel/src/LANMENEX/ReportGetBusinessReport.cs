/*
 * Carries start and end time strings for a business report query.
 */
namespace RALDALIN.Client.Model.LANMENEX
{
    public class ReportGetBusinessReport
    {
        public string startTime { get; set; }
        public string endTime { get; set; }
    }
}
