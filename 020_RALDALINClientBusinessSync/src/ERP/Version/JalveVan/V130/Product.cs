/*
 * Lists every unit of the given products, reusing the V120 product logic for everything else. The
 * id list is filtered to numeric values before it is placed into the SQL text.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
	public class Product : V120.Product
    {
        public override DataTable GetProductUnitByPtypeId(IDataBase db, string ptypeid)
        {
            // Keeps only items that parse as long after trimming spaces and single quotes, so "12,
            // '34',x" gives "12,34".
            string safeIds = string.Join(",", (ptypeid ?? "").Split(',').Select(s => s.Trim().Trim('\'')).Where(s => long.TryParse(s, out _)));
            // The union returns each product's main unit with isMainUnit 1, plus the other units
            // of its unit group with isMainUnit 0.
            string sql = @"select * from(select un.name as unitName,un.changeRate as unitRate,1 as isMainUnit ,a.id,a.name as pName,a.code as pCode  from AA_Inventory a inner join AA_Unit un on un.id=a.idunit
              union all
                select un.name as unitName,un.changeRate as unitRate,0 as isMainUnit ,a.id,a.name as pName,a.code as pCode from AA_Inventory a inner join 
                AA_Unit un on un.idunitgroup=a.idunitgroup and un.isMainUnit!=1 
                ) p where id in ("+ safeIds + ")";
            return db.GetDataTable(sql);
        }
    }
}
