/*
 * OrderM2 for C9210 keeps the CMSQIIV210 behavior and only reads a product's tax from the ptype
 * tax column, doubling quotes in the id.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9210
{
    public class OrderM2 : CMSQIIV210.OrderM2
    {

        public override decimal GetOrderTax(IDataBase db, string typeId)
        {
            return db.GetDecimal("select tax from ptype where typeid='" + (typeId ?? "").Replace("'", "''") + "'");
        }


    }
}
