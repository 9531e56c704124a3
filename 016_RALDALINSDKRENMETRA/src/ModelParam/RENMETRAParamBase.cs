/*
 * Common call fields that ParamBasicDataAdd and ParamBillAdd build on, such as database, API
 * parameter, sign, mobile and service id; interiorapi starts at 1.
 */
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class RENMETRAParamBase
    {
        public string managename { get; set; }
        public string dbname { get; set; }
        public string apiparam { get; set; }
        public int interiorapi { get; set; } = 1;
        public string apitype { get; set; }
        public string sign { get; set; }
        public string mobile { get; set; }
        public string serviceid { get; set; }
    }
}
