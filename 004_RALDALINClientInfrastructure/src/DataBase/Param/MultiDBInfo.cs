/*
 * Holds the connection settings of one database entry, keyed by ID and shopId, together with a
 * runtime IDataBase handle.
 */
namespace RALDALIN.Client.Infrastructure.DataBase.Param
{
    public class MultiDBInfo
    {
        public int ID { get; set; }
        public int shopId { get; set; }
        public int IsMaster { get; set; }
        public string dbName { get; set; }
        public string dbServer { get; set; }
        public string dbType { get; set; }
        public int port { get; set; }
        public string dbUser { get; set; }
        public string dbPsw { get; set; }

        /// <summary>
        /// Newtonsoft.Json skips this handle, so only the connection fields are serialized.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IDataBase DB { get; set; }
    }
}
