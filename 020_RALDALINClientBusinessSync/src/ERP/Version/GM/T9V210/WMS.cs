using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    /// <summary>
    /// WMS callbacks for T9V210 (Base.WMS) with the lookups the T9V210 bills share.
    /// </summary>
    public class WMS : Base.WMS
    {
        /// <summary>
        /// The bill of a voucher type already carrying a number (Number or UserDefined03), so a
        /// repeated callback does not create a second bill.
        /// </summary>
        public virtual DataTable GetOrderInfo(IDataBase db, string billNumber, int vchType)
        {
            db.AddInParam("Number", billNumber);
            db.AddInParam("VchType", vchType);
            return db.GetDataTable("select Vchcode,Number from DlyNdx where (Number=@Number or UserDefined03=@Number) and VchType=@VchType");
        }

        /// <summary>
        /// Serial numbers of a bill keyed by detail line (Dlyorder), each once. A posted bill
        /// (OrderStatus "2") keeps them in its voucher type's table, a draft in Sn_bakdly.
        /// </summary>
        public virtual Dictionary<string, List<string>> GetSerialNoDic(IDataBase db, string vchcode, string vchtype, RaldalinUpOrderBillConfig billConfig = null)
        {
            string snTable = "Sn_bakdly";
            if (billConfig != null && billConfig.OrderStatus == "2")
            {
                switch (vchtype.ToInt())
                {
                    case 11:
                    case 45:
                        snTable = "Sn_dlySale";
                        break;
                    case 6:
                    case 34:
                        snTable = "Sn_dlybuy";
                        break;
                    case 16:
                    case 17:
                    case 21:
                        snTable = "Sn_dlyother";
                        break;
                }
            }
            db.AddInParam("vchcode", vchcode);
            DataTable dt = db.GetDataTable($"select * from {snTable} where Vchcode=@vchcode");
            var dic = new Dictionary<string, List<string>>();
            if (dt == null)
                return dic;
            foreach (DataRow row in dt.Rows)
            {
                string dlyorder = row["Dlyorder"].ToString();
                if (!dic.ContainsKey(dlyorder))
                    dic[dlyorder] = new List<string>();
                if (!dic[dlyorder].Contains(row["snNo"].ToString()))
                    dic[dlyorder].Add(row["snNo"].ToString());
            }
            return dic;
        }
    }
}
