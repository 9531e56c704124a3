/*
 * Overrides the base sync configuration so that customer-relation lookups for this ERP variant
 * return an empty list without using the database or the query.
 */
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam; 
namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CalroDor
{
    /// <summary>
    /// 资料同步
    /// </summary>
    public class Config : Base.Config
    {
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            return new List<RaldalinCustomerRelations>();
        
        }
    }
}
