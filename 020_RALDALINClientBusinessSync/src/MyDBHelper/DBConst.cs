/*
 * Holds fixed database-name prefixes for qualifying object names per engine: SQL Server forms with
 * two dots or with dbo, a MySQL form and PostgreSQL forms.
 */
namespace RALDALIN.Client.Business.Sync.MyDBHelper
{
    public class DBConst
    {
        public const string QCTDBFullName = "raldalin_sys_data..";
        public const string QCTDBFullNameDBO = "raldalin_sys_data.dbo.";
        public const string QCTDBName = "raldalin_sys_data";
        public const string RALDALINMySqlDBFullName = "raldalin_sys_data.";
        public const string RALDALINPostgreSQLDBFullName = "grasp.";
        public const string RALDALINPostgreSQLDBName = "grasp";
    }
}
