/*
 * Wraps a single query result carried as JSON text.
 */
namespace RALDALIN.Client.Infrastructure.DataBase.Result
{
    public class PGSqlResultModel
    {
        /// <summary>
        /// [{"count":44063682}]
        /// </summary>
        public string data_json { get; set; }
    }
}
