using System;

namespace RALDALIN.Tests.Infrastructure.DataBase
{
    /// <summary>
    /// Where the database servers of these tests are: read from the environment, by default the
    /// PostgreSQL and MariaDB that .ci/run starts on this machine.
    /// </summary>
    internal static class Settings
    {
        internal static string Get(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        internal static string PgHost { get { return Get("RALDALIN_TEST_PG_HOST", "127.0.0.1"); } }
        internal static string PgUser { get { return Get("RALDALIN_TEST_PG_USER", "raldalin"); } }
        internal static string PgPassword { get { return Get("RALDALIN_TEST_PG_PASSWORD", "raldalin"); } }
        internal static string PgDb { get { return Get("RALDALIN_TEST_PG_DB", "raldalin_test"); } }

        internal static string MyHost { get { return Get("RALDALIN_TEST_MYSQL_HOST", "127.0.0.1:3306"); } }
        internal static string MyUser { get { return Get("RALDALIN_TEST_MYSQL_USER", "raldalin"); } }
        internal static string MyPassword { get { return Get("RALDALIN_TEST_MYSQL_PASSWORD", "raldalin"); } }
        internal static string MyDb { get { return Get("RALDALIN_TEST_MYSQL_DB", "raldalin_test"); } }
    }
}
