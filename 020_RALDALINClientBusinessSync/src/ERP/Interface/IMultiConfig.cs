/*
 * Contract for an ERP version to list the databases tied to a master database entry.
 */
using System.Collections.Generic;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract class IMultiConfig
    {
        public abstract List<RaldalinMultiDBInfo> GetMultiDbList(RaldalinMultiDBInfo masterDb);
    }
}
