/*
 * Paged request carrying the field list, from, where and orderBy clauses as separate strings.
 */
namespace RALDALIN.Client.Model.LANMENEX
{
    public class ScriptQueryModelParam : BasePageRequest
    {
        public string queryFields { get; set; }

        public string from { get; set; }

        public string where { get; set; }

        public string orderBy { get; set; }
    }
}
